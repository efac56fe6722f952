/*
 * A message popup that slides in from the bottom and out to the top.
 */
using UnityEngine;
using UnityEngine.UI;

public class WarningPopup : Popup
{
	public Text textLabel;

	public override eTranslation appearTranslation { 
		get {
			return eTranslation.TranslationBottom;
		}
	}

	public override eTranslation disappearTranslation { 
		get {
			return eTranslation.TranslationTop;
		}
	}

	public static WarningPopup  push()
	{
		GameObject go = WinManager.instance.PushWin("Prefabs/popup/WarningPopUp");
		WarningPopup instance = go.GetComponent<WarningPopup>();
		return instance;
	}

	/// <summary>
	/// Auto hide stays on unless the caller passes false.
	/// </summary>
	public void setText(string str, bool _isAutoHide = true) {
		isAutoHide = _isAutoHide;

		textLabel.text = str;
	}
}
