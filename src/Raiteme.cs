/*
 * A rate-the-app popup: push opens it with auto-hide turned off, and the static raitme records the
 * click in Saves and opens the app's store page; the button handler just calls raitme.
 */
using UnityEngine;
using UnityEngine.UI;

public class Raiteme : Popup {
    public Text rateTitleLabel;
    public Text rateBtnLabel;
    public Text doYouWantRateUsLabel;

    public override void Start() {
        base.Start();
        rateBtnLabel.text = Localization.localize("str_rate_us");
        doYouWantRateUsLabel.text = Localization.localize("str_do_you_want_rate_us");
        rateTitleLabel.text = Localization.localize("str_rate_title");
    }

    public static Raiteme push() {
        Raiteme w = WinManager.instance.PushWin("Prefabs/popup/raitemePopup").GetComponent<Raiteme>();
        w.isAutoHide = false;
        return w;
    }

    public static void raitme() {
        Saves.setRaitmeClicked();
        Debug.Log("Raiteme::raitme");
        Application.OpenURL("https://play.google.com/store/apps/details?id=com.ixsavik.belbetra");
    }

    public void raitmeClicked() {
        raitme();
    }

}
