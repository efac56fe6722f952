/*
 * Asks whether a drug helped and logs the answer as a drug_like or drug_dont_like analytics event
 * carrying the drug name given to push.
 */
using UnityEngine;
using UnityEngine.UI;

public class RateDrugPopup : Popup {
    public Text titleLabel;
    public Text infoLabel;
    public Text yesLabel;
    public Text noLabel;

    private string drugName;

    public override void Start() {
        base.Start();
        noLabel.text = Localization.localize("str_no_it_isnt_help");
        yesLabel.text = Localization.localize("str_yes_its_help");
        infoLabel.text = Localization.localize("str_is_it_help_tell_us");
        titleLabel.text = Localization.localize("str_is_it_help");
    }

    public static RateDrugPopup push(string _drugName) {
        RateDrugPopup popup = WinManager.instance.PushWin("Prefabs/popup/RateDrugPopup").GetComponent<RateDrugPopup>();
        popup.isAutoHide = false;
        popup.drugName = _drugName;
        return popup;
    }

    public void yesClicked() {
        Analitycs.sendEvent("drug_like", drugName);
        backClicked();
    }

    public void noClicked() {
        Analitycs.sendEvent("drug_dont_like", drugName);
        backClicked();
    }

    /// <summary>
    /// Pulls two windows from the stack, this popup and the window directly beneath it, so
    /// answering or going back closes both.
    /// </summary>
    public override void backClicked() {
        WinManager.instance.PullWin();
        WinManager.instance.PullWin();
    }
}
