/*
 * Row of the profile list. It shows the name, gender and age, an indicator of whether this profile
 * is active, and a search history that expands on demand. setProfile loads the profile's searches,
 * collapses any open history, sets the localized labels and calls updateInfo. Clicking the row
 * makes this profile active and asks the owning Profiles window to refresh. Delete goes to that
 * window, and edit opens ProfileEdit for the profile.
 */
using UnityEngine;
using UnityEngine.UI;

public class ProfileCell : CellBase
{
    public Text nameLabel;
    public Text infoLabel;
    public Text historyLabel;
    public Text deleteLabel;
    public Text editLabel;
    public Button hideShowBtn;
    public RectTransform anchor;
    public Image activeFlag;

    private Profile profile;
    /// <summary>
    /// The owning window, called to refresh the active marks, recompute scrolling and delete
    /// profiles.
    /// </summary>
    private Profiles profilesWin;

    private bool isHistoryShows = false;

    public ProfileCell():base(CellType.ProfileCellType)
    {
        
    }

    public void setProfile(Profile _profile,Profiles _profilesWin)
    {
        profile = _profile;
        profile.loadSearches();
        profilesWin = _profilesWin;
        // If history is expanded, collapsing it removes its rows and restores the collapsed
        // height. profilesWin is assigned just before, so the scroll update inside has an owner.
        if (isHistoryShows)
            hideShowClicked();
        historyLabel.text = Localization.localize("str_profile_search_history");
        deleteLabel.text = Localization.localize("str_profile_delete");
        editLabel.text = Localization.localize("str_profile_edit");
        historyLabel.gameObject.SetActive(false);
        updateInfo();
    }

    public void updateInfo()
    {
        nameLabel.text = profile.name;
        infoLabel.text = "Пол: <color=#1aa4d8ff>" + (profile.gender == 1 ? "М" : "Ж") + "</color> Возраст: <color=#1aa4d8ff>" + profile.age.ToString() + "</color>";
        // 110 is the collapsed height that hideShowClicked also returns to.
        rt.sizeDelta = new Vector2(rt.sizeDelta.x,110.0f);
        Profile active = Saves.getActiveProfile();
        // The flag sits right and green only when this profile is the active one. With no active
        // profile, or another one active, it sits left and grey.
        if (active == null)
        {
            activeFlag.rectTransform.anchoredPosition = new Vector2(-11, activeFlag.rectTransform.anchoredPosition.y);
            activeFlag.color = new Color(145.0f / 255, 153.0f / 255, 145.0f / 255);
        }
        else if (profile.id == active.id)
        {
            activeFlag.rectTransform.anchoredPosition = new Vector2(11, activeFlag.rectTransform.anchoredPosition.y);
            activeFlag.color = new Color(140.0f/255, 200.0f/255, 103.0f/255);
        }
        else
        {
            activeFlag.rectTransform.anchoredPosition = new Vector2(-11, activeFlag.rectTransform.anchoredPosition.y);
            activeFlag.color = new Color(145.0f / 255, 153.0f / 255, 145.0f / 255);
        }
        // The expand button appears only when there is history to show.
        hideShowBtn.gameObject.SetActive(profile.historyOfSearches.Count > 0);
    }

    public void profileClicked()
    {
        if (isHistoryShows)
            hideShowClicked();
        Saves.setActiveProfile(profile.id);
        profilesWin.updateActive();
    }

    public void hideShowClicked()
    {
        // Old history rows are destroyed on every toggle, so expanding never stacks a second copy.
        foreach(Transform t in anchor.transform)
        {
            GameObject.Destroy(t.gameObject);
        }

        if (isHistoryShows)
            rt.sizeDelta = new Vector2(rt.sizeDelta.x,110.0f);
        else
        {
            // Newest search first, reading the list from its end, with rows 30 units apart going
            // down.
            for (int i = 0; i < profile.historyOfSearches.Count; ++i)
            {
                GameObject element = PrefabWorkController.Instantiate("Prefabs/elements/historyCell");
                HistoryCell historyCell = element.GetComponent<HistoryCell>();
                historyCell.setSearch(profile.historyOfSearches[profile.historyOfSearches.Count - i - 1]);
                element.transform.SetParent(anchor.gameObject.transform, false);
                historyCell.rt.anchoredPosition = new Vector2(0, -i * 30);
            }
            // 110 plus 30 per entry plus 30 more, so 3 entries give 110 + 90 + 30 = 230.
            rt.sizeDelta = new Vector2(rt.sizeDelta.x, 110.0f + profile.historyOfSearches.Count * 30 + 30);
        }

        isHistoryShows = !isHistoryShows;
        historyLabel.gameObject.SetActive(isHistoryShows);
        // The owner recomputes its scroll area for the row's new height.
        profilesWin.updateScroll();
    }

    public void deleteClicked()
    {
        profilesWin.deleteProfile(profile.id);
    }

    public void editClicked()
    {
        ProfileEdit win = WinManager.instance.PushWin(WinType.WinTypeProfileEdit).GetComponent<ProfileEdit>();
        win.setProfile(profile);
    }
}
