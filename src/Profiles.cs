/*
 * Lists the saved profiles as pooled cells in a scroll area and offers adding, deleting and
 * restoring profiles. Each time the window becomes active, fill returns the old cells to the pool
 * and builds one cell per saved profile, stacked from top to bottom. updateScroll re-lays the same
 * cells when their heights change. updateActive refreshes them after the active profile is
 * switched.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class Profiles : Window {
    public RectTransform scroll;

    public Text addProfileBtnLabel;
    public Text loadSaveBtnLabel;
    public Text profileInfoLabel;

    private List<ProfileCell> createdProfiles = new List<ProfileCell>();

    public override void Start() {
        base.Start();
        titleBar.hideInputField();
        titleBar.setTitle(Localization.localize("str_profiles"));

        profileInfoLabel.text = Localization.localize("str_profile_add_info");
        addProfileBtnLabel.text = Localization.localize("str_add_profile");
        loadSaveBtnLabel.text = Localization.localize("str_shift_aptechka");
    }

    public override void active() {
        base.active();
        fill();
        MainMenu.instance.activeProfile();
    }

    private void fill() {
        foreach(ProfileCell pc in createdProfiles) {
            PrefabWorkController.Push(pc.gameObject);
        }
        createdProfiles.Clear();

        var profiles = Saves.getProfiles();

        // Cells start 100 units down and are spaced by their height plus 10; e.g. two 120-high
        // cells sit at y = -100 and -230, nextY ends at 360 and the content is 460 high.
        int nextY = 100;
        foreach(Profile p in profiles) {
            GameObject go = PrefabWorkController.Instantiate("Prefabs/elements/profileListCell");
            ProfileCell pc = go.GetComponent<ProfileCell>();
            createdProfiles.Add(pc);
            pc.setProfile(p, this);

            go.transform.SetParent(scroll.gameObject.transform, false);
            pc.rt.anchoredPosition = new Vector2(0, -nextY);

            nextY += (int)pc.rt.sizeDelta.y + 10;
        }

        scroll.sizeDelta = new Vector2(scroll.sizeDelta.x, nextY + 100);
    }

    public void loadSaveClicked() {
        // With no connection a warning is shown and nothing is requested. Otherwise a loader
        // covers the screen until updateUser reports back, and then either the load popup or an
        // error warning opens.
        if(!ServerConnector.isInternetAvailible) {
            WarningPopup.push().setText(Localization.localize("str_internet_error"), true);
            return;
        }

        Loader.Push();
        ServerConnector.updateUser((b) => {
            Loader.Pull();
            if(b) {
                LoadSavePopup.push();
            } else {
                WarningPopup.push().setText(Localization.localize("str_internet_or_server_error"), true);
            }
        });
    }

    public void addProfileClicked() {
        ProfileEdit win = WinManager.instance.PushWin(WinType.WinTypeProfileEdit).GetComponent<ProfileEdit>();
        // A fresh Profile is passed so that ProfileEdit edits a new one rather than falling back
        // to the active profile.
        win.setProfile(new Profile());
    }

    public void deleteProfile(int profileId) {
        Saves.removeProfile(profileId);
        fill();
    }

    public void updateScroll() {
        int nextY = 100;
        foreach(ProfileCell pc in createdProfiles) {
            pc.rt.anchoredPosition = new Vector2(0, -nextY);
            nextY += (int)pc.rt.sizeDelta.y + 10;
        }

        // Uses the same layout as fill but with a 50-unit bottom margin; the two-cell example
        // above would give a height of 410.
        scroll.sizeDelta = new Vector2(scroll.sizeDelta.x, nextY + 50);
    }

    public void updateActive() {
        foreach(ProfileCell pc in createdProfiles) {
            pc.updateInfo();
        }
        // Needs an active profile with region data, because its sex, age and town go into the
        // Profile_switched event.
        Profile p=Saves.getActiveProfile();
        String name = "Profile_switched";
        var map = new Dictionary<string, object>();
        map.Add("sex", p.gender == 0 ? "female" : "male");
        map.Add("age", p.age.ToString());
        map.Add("town", p.regionData.RegionName);
        Analitycs.sendEvent(name, map);
        MainMenu.instance.setActiveProfileName();
    }

}
