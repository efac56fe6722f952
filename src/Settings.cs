/*
 * Sets up the settings window. It localizes the labels, binds three push-notification checkboxes
 * to the saved preferences, and shows the user id with the app version. The mail button leaves the
 * window through a mailto link that carries device details, and the rate button leaves through
 * Raiteme. The main push switch governs the two narrower ones: turning it off clears both, in
 * Saves and on screen.
 */
using System;

using UnityEngine;
using UnityEngine.UI;

public class Settings : Window {
    public Image pushActivePoint;
    public Text mailBtnLabel;
    public Text doYouWantMailUsLabel;
    public Text rateBtnLabel;
    public Text doYouWantRateUsLabel;
    public Text version;
    public Text pushNotifLabel;
    public CheckBox pushCheckBox;
    public Text reviewPushNotifLabel;
    public CheckBox reviewPushCheckBox;
    public Text commentPushNotifLabel;
    public CheckBox commentPushCheckBox;

    public override void Start()
    {
        base.Start();

        titleBar.hideInputField();
        titleBar.hideSettingsBtn();
        titleBar.setTitle(Localization.localize("str_settings"));

		mailBtnLabel.text = Localization.localize("str_mail_us");
        doYouWantMailUsLabel.text = Localization.localize("str_do_you_want_mail_us");
        rateBtnLabel.text = Localization.localize("str_rate_us");
        doYouWantRateUsLabel.text = Localization.localize("str_do_you_want_rate_us");
        pushNotifLabel.text = Localization.localize("str_push_notification");

        // The delegate is set before isActive is assigned; that assignment does not fire the
        // delegate, which only a click does.
        pushCheckBox.setChangeStateDel(new CheckBoxEventDelegate(pushBtnClicked));
        pushCheckBox.isActive = Saves.pushActive;

        reviewPushNotifLabel.text = Localization.localize("str_pushes_for_review");
        reviewPushCheckBox.setChangeStateDel(new CheckBoxEventDelegate(reviewPushBtnClicked));
        reviewPushCheckBox.isActive = Saves.reviewPushActive;

        commentPushNotifLabel.text = Localization.localize("str_pushes_for_comments");
        commentPushCheckBox.setChangeStateDel(new CheckBoxEventDelegate(commentPushBtnClicked));
        commentPushCheckBox.isActive = Saves.commentPushActive;

        version.text = Saves.userId.ToString() + " - " + Application.version;
	}

    public void mailBtnClicked()
	{
		// The three leading newlines leave room for the user's own message above the device
		// details.
		string text = "\n\n\nПлатформа: " + Application.platform.ToString();
		text += "\nВерсия: " + Application.version;
		text += "\nОС: " + SystemInfo.operatingSystem;
		text += "\nУстройство: " + SystemInfo.deviceModel;
		text += "\nОЗУ: " + SystemInfo.systemMemorySize;
		text += "\nИдентификатор: " + Saves.userId;
		// EscapeURL writes spaces as '+', which a mailto body would show literally. Replacing '+'
		// with %20 is sound because any real '+' in the text was already escaped to %2B.
		text = WWW.EscapeURL(text);
		text = text.Replace("+", "%20");
		Application.OpenURL("mailto:support@vendor.example?subject=Belbetra%20feedback&body="+text);
	}

	public void raiteBtnClicked()
	{
		Raiteme.raitme();
	}

    public void pushBtnClicked(CheckBox cb)
    {
        Debug.Log ("pushBtnClicked");

        // Stores the box's current state; the cb argument is not used.
        Saves.pushActive = pushCheckBox.isActive;
        // Turning the main switch off forces both sub-preferences off, in Saves and in their
        // boxes. Turning it back on leaves them off, so each has to be re-enabled separately.
        if(pushCheckBox.isActive == false)
        {
            Saves.reviewPushActive = false;
            Saves.commentPushActive = false;

            reviewPushCheckBox.isActive = false;
            commentPushCheckBox.isActive = false;
        }
    }

    /// <summary>
    /// Persists only the review switch; the comment switch handler below does the same for its own
    /// preference.
    /// </summary>
    public void reviewPushBtnClicked(CheckBox cb)
    {
        Debug.Log ("reviewPushBtnClicked");

        Saves.reviewPushActive = reviewPushCheckBox.isActive;
    }

    public void commentPushBtnClicked(CheckBox cb)
    {
        Debug.Log ("commentPushBtnClicked");

        Saves.commentPushActive = commentPushCheckBox.isActive;
    }
}
