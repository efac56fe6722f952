/*
 * Popup where the user enters the id of an earlier user, so that user's save is fetched from the
 * server and applied here. Start fills the labels, shows the current Saves.userId and focuses the
 * mobile input; Update blinks a separate cursor image while the field is empty. sendBtnClicked
 * logs the attempt, validates the id, shows the Loader and requests the data, replacing the local
 * save on success.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Belbetra;
using Mopsicus.Plugins.MobileInput;


public class LoadSavePopup : Popup {

	public Text title;
	public Text shiftToInfoLabel;
	public Text shiftFromInfoLabel;
	public Text codeLabel;

	public Image cursor;
	public InputField inputField;

	MobileInput mobInput;
	public Text placeholder;
	public Text inputFieldText;
	
	public Text sendBtnLabel;

	/// <summary>
	/// Time within the current blink cycle: the cursor is hidden for the first 0.75 s of each 1.5 s
	/// period and shown for the rest, then the timer restarts.
	/// </summary>
	float cursorBlinkT;
	const float cursorBlinkPeriod = 1.5f;

	public LoadSavePopup () : base(){
		Debug.Log("LoadSavePopup");
		isOverlayMainMenu = false;
	}

	new public static LoadSavePopup push(){
		return (WinManager.instance.PushWin ("Prefabs/popup/LoadSavePopup").GetComponent<LoadSavePopup> ());
	}

	override public eTranslation appearTranslation {get{return eTranslation.TranslationBottom;}}

	override public eTranslation disappearTranslation { get { return eTranslation.TranslationTop; } }

	public override void Start (){
		Debug.Log("LoadSavePopup Start ");
		base.Start ();
		title.text = string.Empty;
		shiftToInfoLabel.text = Localization.localize("str_info_for_shift_to");
		shiftFromInfoLabel.text = Localization.localize("str_info_for_shift_from");
		codeLabel.text = Saves.userId.ToString();
		sendBtnLabel.text = Localization.localize ("str_ok");
		placeholder.text = string.Empty;

		isAutoHide = false;
		mobInput = inputField.GetComponent<MobileInput> ();
		mobInput.SetFocus (true);
	}

	public override void Update (){
		base.Update ();
		if (inputField.text.Length == 0) {
			cursorBlinkT += Time.deltaTime;
			cursor.gameObject.SetActive (cursorBlinkT > cursorBlinkPeriod * 0.5f ? true : false);		
			if(cursorBlinkT > cursorBlinkPeriod) cursorBlinkT = 0;
		} else {
			if (cursor.IsActive ())
				cursor.gameObject.SetActive (false);
		}
	}

	/// <summary>
	/// The analytics event goes out before any check, so rejected inputs are logged too. Text that
	/// does not parse becomes 0 and is rejected by the &lt;= 0 check, but if Saves.userId is itself
	/// 0, the same-id message is shown first.
	/// </summary>
	public void sendBtnClicked(){
		Debug.Log ("CommentSendPopup sendBtnClicked");

		// Analitic
		string eventName = "load_save_clicked";
		Dictionary<string, object> parameters = new Dictionary<string, object>();
		parameters.Add("old_id", inputField.text);
		parameters.Add("user_id", Saves.userId );
		Analitycs.sendEvent(eventName, parameters);

		if (inputField.text.Length == 0) {
			WarningPopup.push ().setText (Localization.localize ("str_shift_aptechka_error_2"), true);
			return;
		}

		int oldSaveId;
		if (!int.TryParse (inputField.text, out oldSaveId))
			oldSaveId = 0;
		Debug.Log ("oldSaveId = " + oldSaveId);
		if (oldSaveId == Saves.userId) {
			WarningPopup.push ().setText (Localization.localize ("str_shift_aptechka_error_1"), true);
			return;
		}

		if (oldSaveId <= 0) {
			WarningPopup.push ().setText (Localization.localize ("str_shift_aptechka_error_2"), true);
			return;
		}

		Loader.Push ();

		ServerConnector.getUserForMigrate (oldSaveId, delegate(Dictionary<string, object> json, bool success) {
			if (success) {
				Saves.setSave(json);
			} else {
				WarningPopup.push ().setText (Localization.localize ("str_internet_or_server_error"), true);
			}
			Loader.Pull();
			WinManager.instance.getTopWindow().active();
		});

		// The popup closes right away without waiting for the reply; the callback later
		// reactivates whatever window is on top at that time.
		backClicked ();
	}
}
