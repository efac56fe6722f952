/*
 * Notice popup that is created with push and then configured by chaining setContent and
 * hideBackBtn, since each returns the popup.
 */
using UnityEngine;
using UnityEngine.UI;

public class NoticePopup : Popup
{
	public Text		titleLabel;
	public Text		textLabel;
	public Image	img;

	public static NoticePopup push()
	{
		return WinManager.instance.PushWin("Prefabs/popup/NoticePopup").GetComponent<NoticePopup>();
	}

	public NoticePopup setContent(string titleStr,string textStr,string imgName,bool _isAutoHide = false)
	{
		// Unlike the Popup default, auto-hide stays off unless the caller asks for it.
		isAutoHide = _isAutoHide;
		titleLabel.text = titleStr;
		textLabel.text = textStr;
		img.sprite = WinManager.instance.getSprite (imgName,"nullImg");
		// The height is fixed at 60 and the width keeps the sprite's aspect ratio, so a 120x40
		// sprite is shown at 180x60.
		img.rectTransform.sizeDelta = new Vector2 (img.sprite.rect.width * 60.0f / img.sprite.rect.height,60.0f);
		return this;
	}

	public  NoticePopup	hideBackBtn(bool t)
	{
		backBtn.gameObject.SetActive (!t);
		return this;
	}
}
