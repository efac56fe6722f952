/*
 * Drives the five-button bottom menu, where the tab of the active window is highlighted. Most
 * click handlers do nothing when their tab is already active. Otherwise they highlight the tab,
 * send "main_menu_clicked" to the top window and push the matching window. Search instead always
 * pulls every window except the bottom one. update refreshes the unread-mail badge and the debug
 * marker. Awake publishes the static instance that RaitemePush relies on.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class MainMenu : MonoBehaviour {

    enum MainMenuBtnType
    {
        profile,
        search,
        favorites,
        reminders,
        mailBox
    }

    /// <summary>
    /// Holds the enum's first value, profile, until Start calls activeSearch.
    /// </summary>
    private MainMenuBtnType activeBtn;

	public Image			profileImg;
	public Image			searchImg;
	public Image			favoritsImg;
	public Image 			remindersImg;
	public Image 			mailBoxImg;

	public Text				profileLabel;
	public Text				searchLabel;
	public Text				favoritsLabel;
	public Text				remindersLabel;
	public Text				mailBoxLabel;

    public Text             warningLabel;

    [HideInInspector]
    public  static MainMenu instance;

	public Text				mailBoxRedCircleLabel;
	public Image			mailBoxRedCircleImg;
    
    void Awake()
    {
        instance = this;
    }

	void Start()
	{
		activeSearch ();
		setActiveProfileName ();
		profileLabel.text 		= Localization.localize("str_profiles");
		searchLabel.text 		= Localization.localize("str_main_search");
		favoritsLabel.text 		= Localization.localize("str_belbetra");
		remindersLabel.text 	= Localization.localize("str_reminders");
		mailBoxLabel.text		= Localization.localize("str_mail_box");
	}

	/// <summary>
	/// Lower-case name, so Unity does not call this every frame; it runs only when other code calls
	/// it.
	/// </summary>
	public void update()
	{
		int countUnViewMessages = 0;
		List<MessageInfo> messages = Saves.getMessages ();
		foreach (MessageInfo msg in messages) {
			if (!msg.viewed)
				++countUnViewMessages;
		}
		mailBoxRedCircleImg.gameObject.SetActive (countUnViewMessages > 0);
		// The count is written even when it is zero, but the badge is then hidden.
		mailBoxRedCircleLabel.text = countUnViewMessages.ToString ();

        // Cleared on every call so the " Debug!" suffix is not appended again and again.
        warningLabel.text = string.Empty;
        if (Logger.isLogBuild)
            warningLabel.text += " Debug!";
	}

	public void mailBoxClicked()
	{
		if (activeBtn != MainMenuBtnType.mailBox)
		{
			activeMailBox();
			WinManager.instance.sendSignalToTopWin("main_menu_clicked");
			WinManager.instance.PushWin(WinType.WinTypeMailBox);
		}
	}

	public void profileClicked()
	{
		if (activeBtn != MainMenuBtnType.profile)
		{
			activeProfile();
			WinManager.instance.sendSignalToTopWin("main_menu_clicked");
			WinManager.instance.PushWin(WinType.WinTypeProfiles);
		}
	}

	/// <summary>
	/// No active-tab check here, so tapping search again still pulls the stack back to its bottom
	/// window.
	/// </summary>
	public void searchClicked()
	{
		activeSearch();
		WinManager.instance.sendSignalToTopWin ("main_menu_clicked");
        WinManager.instance.pullAllButBottom ();
	}

	public void favoritsClicked()
	{
		if (activeBtn != MainMenuBtnType.favorites)
		{
			activeFavorits ();
			WinManager.instance.sendSignalToTopWin("main_menu_clicked");
			WinManager.instance.PushWin (WinType.WinTypeFavorites);
		}
	}

	public void remindersClicked()
	{
		if (activeBtn != MainMenuBtnType.reminders)
		{
			activeReminders ();
			WinManager.instance.sendSignalToTopWin("main_menu_clicked");
			WinManager.instance.PushWin (WinType.WinTypeRemindersWin);
		}
	}

    public static void RaitemePush(float delay = 0.5f)
    {
        // Invoke finds the method by its string name, so renaming _RaitemePush would stop the
        // delayed call without a compile error.
        instance.Invoke("_RaitemePush", delay);
    }
	private void _RaitemePush()
	{
        Raiteme.push ();
	}

	public void setActiveProfileName()
	{
		Profile profile = Saves.getActiveProfile ();
		if (profile != null)
			profileLabel.text 		= profile.name;
		else
			profileLabel.text 		= Localization.localize("str_profiles");
	}

	/// <summary>
	/// Resets every icon and label to grey (150/255 on each channel). Each active* method calls
	/// this first and then recolours its own tab blue, so only one tab is ever highlighted.
	/// </summary>
	void dropBtns()
	{
		profileImg.color = new Color(150.0f/255,150.0f/255,150.0f/255);
		searchImg.color = new Color(150.0f/255,150.0f/255,150.0f/255);
		favoritsImg.color = new Color(150.0f/255,150.0f/255,150.0f/255);
		remindersImg.color = new Color(150.0f/255,150.0f/255,150.0f/255);
		mailBoxImg.color = new Color(150.0f/255,150.0f/255,150.0f/255);

		profileLabel.color = new Color(150.0f/255,150.0f/255,150.0f/255);
		searchLabel.color = new Color(150.0f/255,150.0f/255,150.0f/255);
		favoritsLabel.color = new Color(150.0f/255,150.0f/255,150.0f/255);
		remindersLabel.color = new Color(150.0f/255,150.0f/255,150.0f/255);
		mailBoxLabel.color = new Color(150.0f/255,150.0f/255,150.0f/255);
	}

	/// <summary>
	/// Also stores the active tab, which the click handlers compare against to ignore repeat taps.
	/// </summary>
	public void activeMailBox()
	{
		dropBtns ();
		activeBtn = MainMenuBtnType.mailBox;
		mailBoxImg.color = new Color(25.0f/255,164.0f/255,216.0f/255);
		mailBoxLabel.color = new Color(25.0f/255,164.0f/255,216.0f/255);
	}

	public void activeProfile()
	{
		dropBtns ();
		activeBtn = MainMenuBtnType.profile;
		profileImg.color = new Color(25.0f/255,164.0f/255,216.0f/255);
		profileLabel.color = new Color(25.0f/255,164.0f/255,216.0f/255);
	}

	public void activeSearch()
	{
		dropBtns ();
		activeBtn = MainMenuBtnType.search;
		searchImg.color = new Color(25.0f/255,164.0f/255,216.0f/255);
		searchLabel.color = new Color(25.0f/255,164.0f/255,216.0f/255);
	}

	public void activeFavorits()
	{
		dropBtns ();
		activeBtn = MainMenuBtnType.favorites;
		favoritsImg.color = new Color(25.0f/255,164.0f/255,216.0f/255);
		favoritsLabel.color = new Color(25.0f/255,164.0f/255,216.0f/255);
	}

	public void activeReminders()
	{
		dropBtns ();
		activeBtn = MainMenuBtnType.reminders;
		remindersImg.color = new Color(25.0f/255,164.0f/255,216.0f/255);
        remindersLabel.color = new Color(25.0f/255, 164.0f/255, 216.0f/255);
	}
}
