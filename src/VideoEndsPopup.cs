/*
 * Shown after the video ends. Start fills localized texts and turns off auto hide. The button
 * closes the popup, logs an analytics event and opens a web page in the browser.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class VideoEndsPopup : Popup {
	public Text title;
	public Text info;
	public Text btnLabel;

	public static VideoEndsPopup push() {
		GameObject go = WinManager.instance.PushWin ("Prefabs/popup/VideoEndsPopup");

		VideoEndsPopup videoEndsPopup = go.GetComponent<VideoEndsPopup> ();

		return videoEndsPopup;
	}

	public override void Start () {
		base.Start ();

		isAutoHide = false;

		title.text = Localization.localize("str_do_you_want_know_more_title");
		info.text = Localization.localize("str_do_you_want_know_more");
		btnLabel.text = Localization.localize("str_want_know_more");
	}

	public void btnClicked() {
		backClicked ();


		Analitycs.sendEvent ("video_click", new Dictionary<string, object> {
			{ "place", "in_popup" }
		});

		Application.OpenURL ("http://www.advertised-product.example/?utm_source=aptechka&utm_medium=cpm&utm_content=video&utm_campaign=promo");
	}

	/// <summary>
	/// Also pulls a window after the base close.
	/// </summary>
	public override void backClicked() {
		base.backClicked ();

		WinManager.instance.PullWin ();
	}
}
