/*
 * Lets the user pick a region for a profile passed in through setProfile. setProfile must be
 * called before Start runs, because Start reads the profile's current region to preselect it.
 * Start fills and sizes the dropdown from the database's region names. OnDropDounChanged looks up
 * the chosen region and shows its info text. saveClicked writes the region id to the profile,
 * saves it, logs an analytics event and closes every window above the bottom one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class ProfileChoiseRegion : Window {

    public Text infoLabel;
    public Text saveBtnLabel;

    [Space(10)]
    public Dropdown dropdown;
    public Text regionInfoLabel;
    public RectTransform dropDownScroll;

    private Profile profile;
    private Belbetra.RegionCostCoef currentRegion;

    private List<string> regionNames = new List<string>();

    public override void Start() {
        base.Start();
        infoLabel.text = Localization.localize("str_choise_region");
        saveBtnLabel.text = Localization.localize("str_ready");

        RectTransform dropdownRT = dropdown.GetComponent<RectTransform>();
        // The list height is the window height minus the dropdown's vertical offset and three
        // fixed margins; e.g. a 900-high window with the dropdown at y = 100 gives 900 - 100 - 146
        // = 654.
        float scrollHeight = rt.rect.height - dropdownRT.anchoredPosition.y - 26 - 60 - 60;
        dropdown.template.sizeDelta = new Vector2(dropdown.template.sizeDelta.x, scrollHeight);

        dropdown.ClearOptions();
        regionNames = Belbetra.DatabaseController.instance.getAllRegionsNames();
        regionNames.Sort(delegate (string lhs, string rhs) { return lhs.CompareTo(rhs); });
        // Names are sorted with string.CompareTo, then the two city entries are moved to the
        // front; Moscow is inserted last, so it ends up first and Saint Petersburg second.
        if(regionNames.Contains("г.Санкт-Петербург")) {
            regionNames.Remove("г.Санкт-Петербург");
            regionNames.Insert(0, "г.Санкт-Петербург");
        }
        if(regionNames.Contains("г.Москва")) {
            regionNames.Remove("г.Москва");
            regionNames.Insert(0, "г.Москва");
        }
        dropdown.AddOptions(regionNames);

        if(profile.regionData != null) {
            dropdown.value = regionNames.IndexOf(profile.regionData.RegionName);
            OnDropDounChanged(dropdown.value);
        } else {
            OnDropDounChanged(0);
        }

        titleBar.hideInputField();
    }

    public override void active() {
        base.active();
        MainMenu.instance.activeProfile();
    }

    public void setProfile(Profile _profile) {
        profile = _profile;
    }

    public void saveClicked() {
        // currentRegion is set by Start, because both of its branches call OnDropDounChanged.
        profile.regionCCId = currentRegion.RegionCostCoefId;

        Saves.saveProfile(profile, true);
        String name = "Town_set";
        var map = new Dictionary<string, object>();
        map.Add("town", profile.regionData.RegionName);
        Analitycs.sendEvent(name, map);
        WinManager.instance.pullAllButBottom();

        MainMenu.instance.setActiveProfileName();
    }

    public void OnDropDounChanged(int n) {
        currentRegion = Belbetra.DatabaseController.instance.getRegionCCForName(regionNames[n]);
        regionInfoLabel.text = String.Empty;
        if(currentRegion.RegionInfo != null) {
            regionInfoLabel.text = currentRegion.RegionInfo;
        }
    }

}
