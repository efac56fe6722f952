/*
 * A popup for writing a comment on a review; on start it sets its labels and focuses the native
 * mobile input. While the field is empty it blinks a drawn cursor. setReviewId must be called
 * after push to supply the review id, the drug id and the callback. Sending logs an analytics
 * event, posts the comment to the server, passes sender and text to the callback, and closes the
 * popup.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

using System.Collections.Generic;


using Mopsicus.Plugins.MobileInput;

using Belbetra;

public delegate void CommentSendPopupDel(string sender, string text);

public class CommentSendPopup : Popup
{
	public Text title;

	public Image cursor;
	public InputField inputField;
	private MobileInput mobInput;
	public Text placeholder;
	public Text inputFieldText;	
	public Text sendBtnLabel;

	public int reviewId;
	public int drugId;

	private float cursorBlinkT;
	private const float cursorBlinkPeriod = 1.5f;

	private CommentSendPopupDel sendDelegate;

	public CommentSendPopup()
	{
		
	}

	public static CommentSendPopup push()
	{
		
		return WinManager.instance.PushWin(@"Prefabs/popup/CommentSendPopup").GetComponent<CommentSendPopup>();
	}

	public override void Start()
	{
		Debug.Log("CommentSendPopup Start ");
		base.Start();

		title.text = Localization.localize("str_comment");
		sendBtnLabel.text = Localization.localize("str_send");

        this.placeholder.text = "";
		isAutoHide = false;
		mobInput = inputField.GetComponent<MobileInput>();
		mobInput.SetFocus(true);
	}

	/// <summary>
	/// The cursor is hidden for the first 0.75 s of each 1.5 s cycle and shown for the rest; once
	/// text is entered it stays hidden.
	/// </summary>
	public override void Update()
	{
		base.Update();
		if (inputField.text.Length == 0)
		{
			cursorBlinkT += Time.deltaTime;
            cursor.gameObject.SetActive(cursorBlinkT > 0.75f);			
			if (cursorBlinkT > cursorBlinkPeriod)
			{
				cursorBlinkT = 0f;				
			}
		} else
		{
			if (cursor.IsActive())
			{
				cursor.gameObject.SetActive(false);
			}
		}
	}

	public void setReviewId(int _reviewId, int _drugId, CommentSendPopupDel _sendDelegate)
	{
		Debug.Log("CommentSendPopup setReviewId");
		sendDelegate = _sendDelegate;
		reviewId = _reviewId;
		drugId = _drugId;
	}

	public void sendBtnClicked()
	{
		Debug.Log("CommentSendPopup sendBtnClicked");
		// The active profile's name is the author, unless it equals the literal checked below,
		// which is replaced by a localized sender name.
		string author = Saves.getActiveProfile().name;
		if (author.Equals("Вы"))
		{
			author = Localization.localize("str_default_review_sender_name");
		}
		Analitycs.sendEvent("comment_sent", new Dictionary<string, object> { { "sender", author },
            { "text", inputField.text }, 
			{ "user_id", Saves.userId }, 
			{ "drug_id", drugId } } );
		// The server callback ignores its flag, so the local callback and the close run at once
		// without waiting for a reply.
		ServerConnector.addComment(reviewId, author, inputField.text, delegate (bool t){} );

		sendDelegate(author, inputField.text);
		backClicked();
	}
}
