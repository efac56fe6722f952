/*
 * A two-button confirmation popup, opened as a window by push. Both buttons close it through
 * backClicked before running their callbacks. If either button text is null, localized default
 * labels are used and both callbacks passed to push are dropped, though setNoBtnDel can still
 * attach the second. Start turns off auto hide.
 */
using UnityEngine;
using UnityEngine.UI;

public delegate void BtnCalback();

public class TwoBtnPopUp : Popup {

	private BtnCalback btnDelegate;
	public Text title;
	public Text infoLabel;
	public Text stayLabel;
	public Text quitLabel;

	private BtnCalback noBtnDelegate;
	 
	public override void Start() {
		base.Start ();

		isAutoHide = false;
	}

	public static TwoBtnPopUp push(string titleText, string infoText, string stayBtnText = null, string quitBtnText = null, BtnCalback _btnDelegate = null, BtnCalback _noBtnDelegate = null) {
		GameObject go = WinManager.instance.PushWin ("Prefabs/popup/TwoBtnPopUp");
		TwoBtnPopUp twoBtnPopUp = go.GetComponent<TwoBtnPopUp> ();
		twoBtnPopUp.infoLabel.text = infoText;
		twoBtnPopUp.title.text = titleText.ToUpper ();

		// Custom labels and callbacks are used only when both texts are given.
		if (stayBtnText != null && quitBtnText != null) {
			twoBtnPopUp.stayLabel.text = stayBtnText;
			twoBtnPopUp.quitLabel.text = quitBtnText;
			twoBtnPopUp.btnDelegate = _btnDelegate;

			twoBtnPopUp.noBtnDelegate = _noBtnDelegate;
		} else {
			twoBtnPopUp.stayLabel.text = Localization.localize("str_ok");
			twoBtnPopUp.quitLabel.text = Localization.localize("str_no");
		}

		return twoBtnPopUp;
	}

	public Vector3 getLeftBtnPos() {
		return stayLabel.transform.position;
	}

	public Vector3 getRightBtnPos() {
		return quitLabel.transform.position;
	}

	/// <summary>
	/// Returns the popup so calls can be chained after push.
	/// </summary>
	public TwoBtnPopUp setNoBtnDel(BtnCalback _noBtnDelegate = null) {
		noBtnDelegate = _noBtnDelegate;

		return this;
	}

	/// <summary>
	/// backClicked runs first, so the popup is already closing when the callback runs.
	/// </summary>
	public void btnClicked() {
		backClicked ();

		if (btnDelegate != null) {
			btnDelegate ();
		}
	}

	public void quitClicked() {
		backClicked ();

		if (noBtnDelegate != null) {
			noBtnDelegate ();
		}
	}
}
