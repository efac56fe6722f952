/*
 * Edits a profile's name, gender and age, then hands the profile on to the region window, which
 * does the saving. Start picks the profile: the one given through setProfile, else the active
 * saved one, else a new one for a first run. fillDataFromProfile then copies it into the controls.
 * The gender buttons flip womanActive and nameChanged colours the name border as the user types.
 * saveClicked copies the controls back into the profile, logs an analytics event and pushes
 * ProfileChoiseRegion with that same profile.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ProfileEdit : Window {
    public Text infoLabel;
    public Text placeholderLabel;

    [Space(10)]
    public Text genderInfoLabel;
    public Text famaleLabel;
    public Text maleLabel;

    [Space(10)]
    public Text ageInfoLabel;
    public Text saveBtnLabel;

    [Space(10)]
    public InputField inputField;

    public RectTransform genderHolder;
    public RectTransform ageHolder;

    [Space(10)]
    public Slider ageSlider;
    public Text ageValueLabel;

    [Space(10)]
    public RectTransform womanBtn;
    public RectTransform manBtn;
    public Image womanBtnImg;
    public Image manBtnImg;
    public Sprite conturSprite;
    public Sprite filledSprite;

    public Image inputFieldBorderImg;

    /// <summary>
    /// True when the female option is chosen; gender 0 maps to female and 1 to male on both load
    /// and save.
    /// </summary>
    private bool womanActive;

    private Profile profile;

    public override void Start() {
        base.Start();
        infoLabel.text = Localization.localize("str_profile_create_info");
        placeholderLabel.text = Localization.localize("str_profile_name_placeholder");
        genderInfoLabel.text = Localization.localize("str_choise_gender");
        famaleLabel.text = Localization.localize("str_female");
        maleLabel.text = Localization.localize("str_male");
        ageInfoLabel.text = Localization.localize("str_set_age");
        saveBtnLabel.text = Localization.localize("str_next");

        titleBar.hideInputField();
        // With no active profile this is the first profile: it gets a fixed default name, the name
        // field is hidden, the gender and age blocks move up 60 units into its place, and the back
        // button is hidden.
        if(profile == null) {
            profile = Saves.getActiveProfile();
            if(profile == null) {
                profile = new Profile();
                profile.name = "Вы";
                inputField.gameObject.SetActive(false);
                genderHolder.anchoredPosition = new Vector2(genderHolder.anchoredPosition.x, genderHolder.anchoredPosition.y + 60);
                ageHolder.anchoredPosition = new Vector2(ageHolder.anchoredPosition.x, ageHolder.anchoredPosition.y + 60);

                titleBar.hideBackBtn();
            }
        }
        fillDataFromProfile();

        // Each gender button takes half the window image width less 40; e.g. a width of 720 gives
        // 320.
        int btnWidth = (int)(image.rectTransform.rect.width / 2 - 40);
        womanBtn.sizeDelta = new Vector2(btnWidth, womanBtn.sizeDelta.y);
        manBtn.sizeDelta = new Vector2(btnWidth, manBtn.sizeDelta.y);
    }

    public override void active() {
        base.active();
        MainMenu.instance.activeProfile();
    }

    public void nameChanged() {
        // The border takes the accept colour only when the name is non-empty and no saved profile
        // already has it; otherwise it takes the same reject colour that saveClicked uses for an
        // empty name.
        if(inputField.text.Length > 0 && Saves.getProfileByName(inputField.text) == null)
          inputFieldBorderImg.color = new Color(26.0f / 255.0f, 164.0f / 255.0f, 216.0f / 255.0f);
        else
          inputFieldBorderImg.color = new Color(230.0f / 255.0f, 40.0f / 255.0f, 40.0f / 255.0f);
    }

    private void fillDataFromProfile() {
        inputField.text = profile.name;
        ageSlider.value = profile.age;
        ageValueLabel.text = profile.age.ToString();

        womanActive = profile.gender == 0;
        // The selected option shows conturSprite and a white label, and the other shows
        // filledSprite and a black label; maileClicked and femaileClicked repeat this same update.
        womanBtnImg.sprite = womanActive ? conturSprite : filledSprite;
        manBtnImg.sprite = womanActive ? filledSprite : conturSprite;

        famaleLabel.color = womanActive ? new Color(1, 1, 1) : new Color(0, 0, 0);
        maleLabel.color = !womanActive ? new Color(1, 1, 1) : new Color(0, 0, 0);
    }

    public void setProfile(Profile _profile) {
        profile = _profile;
    }

    public void maileClicked() {
        womanActive = false;
        womanBtnImg.sprite = womanActive ? conturSprite : filledSprite;
        manBtnImg.sprite = womanActive ? filledSprite : conturSprite;

        famaleLabel.color = womanActive ? new Color(1, 1, 1) : new Color(0, 0, 0);
        maleLabel.color = !womanActive ? new Color(1, 1, 1) : new Color(0, 0, 0);
    }

    public void femaileClicked() {
        womanActive = true;
        womanBtnImg.sprite = womanActive ? conturSprite : filledSprite;
        manBtnImg.sprite = womanActive ? filledSprite : conturSprite;

        famaleLabel.color = womanActive ? new Color(1, 1, 1) : new Color(0, 0, 0);
        maleLabel.color = !womanActive ? new Color(1, 1, 1) : new Color(0, 0, 0);
    }

    public void saveClicked() {
        Debug.Log("ProfileEdit::saveClicked");
        // The trimmed text is written back to the field, so a name of only spaces ends up empty
        // and is rejected here.
        inputField.text = inputField.text.Trim();
        if(inputField.text.Length == 0) {
            inputFieldBorderImg.color = new Color(230.0f / 255.0f, 40.0f / 255.0f, 40.0f / 255.0f);
            return;
        }

        profile.name = inputField.text;
        profile.age = (int)ageSlider.value;
        profile.gender = womanActive ? 0 : 1;

        // Profile_set is logged when no profile is active yet and Profile_add otherwise; both
        // carry the same sex and age fields.
        if(Saves.getActiveProfile() == null) {
            String name = "Profile_set";
            var map = new Dictionary<string, object>();
            map.Add("sex", profile.gender == 0 ? "female" : "male");
            map.Add("age", profile.age.ToString());
            Analitycs.sendEvent(name, map);
        } else {
            String name = "Profile_add";
            var map = new Dictionary<string, object>();
            map.Add("sex", profile.gender == 0 ? "female" : "male");
            map.Add("age", profile.age.ToString());
            Analitycs.sendEvent(name, map);
        }

        Debug.Log("saveClicked profile = " + profile);
        // Nothing is saved here; the region window receives this profile object and saves it once
        // a region is chosen.
        ProfileChoiseRegion win = WinManager.instance.PushWin(WinType.WinTypeProfileChoiseRegion).GetComponent<ProfileChoiseRegion>();
        win.setProfile(profile);
    }

    public void sliderAgeMuved() {
        ageValueLabel.text = ageSlider.value.ToString("f0");
    }
}
