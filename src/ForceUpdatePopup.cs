/*
 * Shows a localized forced-update notice whose button opens the app's store page. isAutoHide is
 * cleared on start, and escape is overridden to do nothing.
 */
using UnityEngine;
using UnityEngine.UI;

public class ForceUpdatePopup : Popup
{
    public Text titleLabel;
    public Text textLabel;
    public Text btnLabel;

    public static ForceUpdatePopup push()
    {
        return WinManager.instance.PushWin("Prefabs/popup/ForceUpdatePopup").GetComponent<ForceUpdatePopup>();
    }

    public override void Start()
    {
        base.Start();

        titleLabel.text = Localization.localize("str_attention");
        textLabel.text = Localization.localize("str_force_update_text");
        btnLabel.text = Localization.localize("str_force_update_title");

        isAutoHide = false;
    }

    public void clicked()
    {
        Debug.Log("ForceUpdatePopup::clicked");
        Application.OpenURL("market://details?id=com.ixsavik.belbetra");
    }

    /// <summary>
    /// Left empty so escape cannot dismiss the notice.
    /// </summary>
    public override void esqapeClicked()
    {
    }
}
