/*
 * Shows a popup with a title, a text and one button, opened from its prefab by push and filled in
 * through setters that return the popup for chaining; the button closes it and then runs an
 * optional callback.
 */
using Belbetra;
using UnityEngine;
using UnityEngine.UI;

public class TextPopup : Popup
{
    public Text titleLabel;
    public Text infoLabel;
    public Text btnLabel;

    BtnClickDelegate del;
    public override void Start()
    {
        base.Start();

        isAutoHide = false;
    }

    public static TextPopup push()
    {
        return WinManager.instance.PushWin("Prefabs/popup/TextPopup").GetComponent<TextPopup>();
    }

    public TextPopup setTitle(string title)
    {
        titleLabel.text = title;
        return this;
    }

    public TextPopup setInfo(string info)
    {
        infoLabel.text = info;
        return this;
    }

    public TextPopup setBtnLabel(string _btnLabel)
    {
        btnLabel.text = _btnLabel;
        return this;
    }

    public TextPopup setDel(BtnClickDelegate _del)
    {
        del = _del;
        return this;
    }

    /// <summary>
    /// backClicked runs before the callback, and a null callback only closes the popup.
    /// </summary>
    public void btnClick()
    {
        backClicked();
        if(del!=null)
        {
            del();
        }
    }
}
