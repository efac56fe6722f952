/*
 * Shows a modal popup with a title, a message and one button. push creates it through WinManager
 * and fills it in; btnClicked closes it, then runs the optional callback.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class BtnPopUp : Popup
{

	public Text title, infoLabel, stayLabel;
    BtnCalback btnDelegate;

	public override void Start()
	{
		base.Start();
		isAutoHide = false;
	}

	/// <summary>
	/// The title is upper-cased. The callback is kept only when custom button text is given, so
	/// with null text the button reads the localized OK and only closes the popup.
	/// </summary>
	public static BtnPopUp push(string titleText, string infoText, string stayBtnText = null, BtnCalback _btnDelegate = null)
	{
		BtnPopUp wind = WinManager.instance.PushWin(@"Prefabs/popup/BtnPopup").GetComponent<BtnPopUp>();
        wind.infoLabel.text = infoText;
        wind.title.text = titleText.ToUpper();
        if (stayBtnText != null)
        {
            wind.stayLabel.text = stayBtnText;
            wind.btnDelegate = _btnDelegate;
        }
        else
        {
            wind.stayLabel.text = Localization.localize("str_ok");
        }
		return wind;
	}
		
	public void btnClicked()
	{
		backClicked();
        if (btnDelegate != null)
        {
            btnDelegate();
        }

	}
}
