/*
 * Screen for creating or editing one Reminder. The drug list is built from the title bar's search
 * field, and dose, doses per day, time of day, repeat and period are picked with three-slot button
 * groups filled from RemindConfig. setReminder must supply the reminder before Start, which labels
 * every group from the config and then restores the reminder's saved choices. Chosen names live in
 * choisenDrugs, and their chips join createdChoisenBtns once their add animation finishes;
 * addDrug, removeDrugForReminded and MoveInputField keep chips, search field and scroll area
 * stacked 50 units per drug. saveClicked copies the on-screen state back into the reminder,
 * rebuilds its schedule, stores it and calls backClicked.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using UnityEngine.UI;
using Belbetra;

public class ReminderEdit : Window {

    public ScrollRect scroll;
    public RectTransform scrollRectTransform;

    public Text doseTitleLabel;
    public CheckBtns doseBtns;

    public Text dosePerDayTitleLabel;
    public CheckBtns countInDayBtns;
    public CheckBtns whenInDayBtns;

    /// <summary>
    /// Times are minutes since midnight, as built by h * 60 + m in the time pickers; for example
    /// 8:30 is 510.
    /// </summary>
    public int time1;
    public int time2;
    public int time3;

    public Button time1Btn;
    public Text time1Label;

    public Button time2Btn;
    public Text time2Label;

    public Button time3Btn;
    public Text time3Label;

    public Text lengthTitleLabel;
    public Button lengthBtn;
    public Text lengthLabel;

    public Text periodicalTitleLabel;
    public CheckBtns periodicalBtns;

    public Text notifTitleLabel;
    public CheckBtns notifBtns;

    /// <summary>
    /// Set by setReminder; Start and saveClicked dereference it, so it must be non-null before
    /// Start runs.
    /// </summary>
    private Reminder reminder;
    /// <summary>
    /// Drug names in the order added, duplicates allowed; its Count sets each new chip's row and
    /// the search field's offset.
    /// </summary>
    List<string> choisenDrugs = new List<string>();
    /// <summary>
    /// Only chips whose add animation has completed; removeDrugForReminded searches this list
    /// alone.
    /// </summary>
    List<SearchVarBtn> createdChoisenBtns = new List<SearchVarBtn>();

    public ReminderEdit() : base() {
        isOverlayMainMenu = true;
    }
    // Use this for initialization
    public override void Start () {
        base.Start();
        scrollRectTransform = scroll.GetComponent<RectTransform>();
        titleBar.setTitle(Localization.localize("str_reminder"));
        titleBar.setSearchPlaceholder(Localization.localize("str_reminder_name_placeholder"));
        titleBar.setBackClickDel(() => {
            backClicked();
        });
        titleBar.setInputFieldInfo("");
        // The 31-unit shift matches the offset MoveInputField uses when no drug is chosen.
        titleBar.shiftSearchField(31);
        titleBar.setSearchTextChanged(TextChanged);
        // When the search finds nothing, the placeholder cell is relabelled as an add button and
        // its search icon hidden, because tapping it adds the typed text as a drug.
        titleBar.setshowNothigFoundCellDel((NothingFoundCell cell) => {
            cell.searchBtnLabel.text = Localization.localize("str_add");
            cell.searchIcon.gameObject.SetActive(false);
        });
        titleBar.setSubmitSearch((string newText) => {
            // Submitting adds a drug only for three or more characters and only when the result is
            // unambiguous: one variant adds that variant's name, no variant adds the raw text, and
            // two or more variants leave the list unchanged.
            if(newText.Length > 2) {
                List<ItemInfo> variantes = SpellCheckerOnlyTree.instance.GetVariants(newText, ItemType.ItemTypeDrug, 0f);
                if(variantes.Count == 1) {
                    titleBar.clearSearches();
                    addDrug(variantes[0].ItemName);
                }

                if (variantes.Count == 0) {
                    titleBar.clearSearches();
                    addDrug(newText);
                } 
            }
        });

        doseTitleLabel.text = Localization.localize("str_dose_per_once");
        dosePerDayTitleLabel.text = Localization.localize("str_dose_per_day");
        lengthTitleLabel.text = Localization.localize("str_length_day");
        periodicalTitleLabel.text = Localization.localize("str_periodical");
        notifTitleLabel.text = Localization.localize("str_notif_repeat");



        // Only the first three config entries get buttons; later entries are reached through the
        // "more" popups, which relabel slot 2.
        for (int i = 0; i < RemindConfig.instance.dose_count.Count; i++) {
            if (i >= 3) break;
            doseBtns.setBtnLabel(i, i, RemindConfig.instance.dose_count[i]);
        }
        // Selects the first dose as a default before the saved value is restored further down.
        doseBtns.btnClicked(0);

        // Changing doses per day relabels the time-of-day buttons with that entry's time_config
        // ids. Three doses a day leave no choice, so the group is locked with all buttons on and
        // all three time buttons enabled; otherwise the group is unlocked and its first option
        // selected.
        countInDayBtns.setDelegate((int i) => {
            for (int j = 0; j < RemindConfig.instance.dose_per_day[i].time_config.Count; j++) {
                if (j >= 3) break;
                whenInDayBtns.setBtnLabel(j, j, Localization.localize("str_" + RemindConfig.instance.dose_per_day[i].time_config[j].id));
            }

            if (RemindConfig.instance.dose_per_day[i].count == 3) {
                whenInDayBtns.setClickable(false);
                whenInDayBtns.activeAllBtns();

                setStateTimeBtn(0, true);
                setStateTimeBtn(1, true);
                setStateTimeBtn(2, true);
            } else {
                whenInDayBtns.setClickable(true);
                whenInDayBtns.btnClicked(0);
            }
        });

        // Enables the time buttons for the chosen time-of-day option under the active
        // doses-per-day entry. With one dose only button i is on; with two, option 0 enables times
        // 0 and 1, option 1 enables times 1 and 2, option 2 enables times 0 and 2. Other counts
        // change nothing.
        whenInDayBtns.setDelegate((int i) => {
            switch (RemindConfig.instance.dose_per_day[countInDayBtns.activeElement].count) {
                case 1:
                    setStateTimeBtn(0, i == 0);
                    setStateTimeBtn(1, i == 1);
                    setStateTimeBtn(2, i == 2);
                    break;
                case 2:
                    setStateTimeBtn(0, i == 0 || i == 2);
                    setStateTimeBtn(1, i == 0 || i == 1);
                    setStateTimeBtn(2, i == 1 || i == 2);
                    break;
                case 3:
                    setStateTimeBtn(0, true);
                    setStateTimeBtn(1, true);
                    setStateTimeBtn(2, true);
                    break;
            }
        });

        // Both delegates above are registered before this first click on the count group.
        for (int i = 0; i < RemindConfig.instance.dose_per_day.Count; i++) {
            if (i >= 3) break;
            countInDayBtns.setBtnLabel(i, i, Localization.localize("str_" + RemindConfig.instance.dose_per_day[i].count_str));
        }
        countInDayBtns.btnClicked(0);

        for (int i = 0; i < RemindConfig.instance.notif_repeate.Count; i++) {
            if (i >= 3) break;
            notifBtns.setBtnLabel(i, i, Localization.localize("str_notif_repeat_" + RemindConfig.instance.notif_repeate[i]));
        }
        notifBtns.setActiveBtn(0);

        for (int i = 0; i < RemindConfig.instance.periodical.Count; i++) {
            if (i >= 3) break;
            periodicalBtns.setBtnLabel(i, i, Localization.localize("str_" + RemindConfig.instance.periodical[i].id));
        }
        periodicalBtns.setActiveBtn(0);

        // If the saved dose sits past the third config entry, the last button is relabelled to
        // carry that entry's index and made active.
        for (int i = 0; i < RemindConfig.instance.dose_count.Count; i++) {
            if (RemindConfig.instance.dose_count[i].Equals(reminder.dose_count)) {
				if (i < 3) {
	                doseBtns.setActiveBtn(i);
				}
				else {
					doseBtns.setBtnLabel (2, i, RemindConfig.instance.dose_count [i]);
					doseBtns.setActiveBtn(2);
				}
            }
        }

        lengthLabel.text = reminder.days_length.ToString();

        // Picks the last config entry equal to the saved repeat value, or 0 when none matches. The
        // slot is capped at 2 while the config index is kept, so index 4 shows on slot 2 carrying
        // index 4.
        int notifIndex = 0;
        for (int i = 0; i < RemindConfig.instance.notif_repeate.Count; i++) {
            if (RemindConfig.instance.notif_repeate[i] == reminder.notyfRepeate) {
                notifIndex = i;
            }
        }
        int intex = notifIndex;
        if(intex > 2) {
            intex = 2;
        }
        notifBtns.setBtnLabel(intex, notifIndex, Localization.localize("str_notif_repeat_" + RemindConfig.instance.notif_repeate[notifIndex]));
        notifBtns.btnClicked(intex);

        // Same lookup and slot capping as the repeat group, matched on the period id.
        int periodIndex = 0;
        for (int i = 0; i < RemindConfig.instance.periodical.Count; i++) {
            if (RemindConfig.instance.periodical[i].id.Equals(reminder.periodical)) {
                periodIndex = i;
            }
        }
        intex = periodIndex;
        if (intex > 2) {
            intex = 2;
        }
        periodicalBtns.setBtnLabel(intex, periodIndex, Localization.localize("str_" + reminder.periodical));
        periodicalBtns.btnClicked(intex);

        // Saved names go through addDrug, so each gets a chip and an add animation like a new
        // pick.
        foreach (string d in reminder.names) {
            addDrug(d);
        }

        time1 = reminder.time_1;
        time2 = reminder.time_2;
        time3 = reminder.time_3;

        // Labels are filled whether or not a time is used; setStateTimeBtn only shows or hides
        // them.
        time1Label.text = Utils.minToHMStr(time1);
        time2Label.text = Utils.minToHMStr(time2);
        time3Label.text = Utils.minToHMStr(time3);

        // Count is restored before time of day, because the count group's delegate relabels and
        // resets the time-of-day group.
        int countDayIndex = 0;
        for (int i = 0; i < RemindConfig.instance.dose_per_day.Count; i++) {
            if (RemindConfig.instance.dose_per_day[i].count == reminder.dose_per_day) {
                countDayIndex = i;
            }
        }
        intex = countDayIndex;
        if (intex > 2) {
            intex = 2;
        }
        countInDayBtns.setBtnLabel(intex, countDayIndex, Localization.localize("str_" + RemindConfig.instance.dose_per_day[countDayIndex].count_str));
        countInDayBtns.btnClicked(intex);

        // A time-of-day choice exists only for one or two doses a day; with three, every time
        // button was already switched on.
        if(reminder.dose_per_day <= 2) {
            int whenOnceIndex = 0;
            for (int i = 0; i < RemindConfig.instance.dose_per_day[countDayIndex].time_config.Count; i++) {
                if (RemindConfig.instance.dose_per_day[countDayIndex].time_config[i].id.Equals(reminder.time_config)) {
                    whenOnceIndex = i;
                }
            }
            intex = whenOnceIndex;
            if (intex > 2) {
                intex = 2;
            }
            whenInDayBtns.setBtnLabel(intex, whenOnceIndex, Localization.localize("str_" + RemindConfig.instance.dose_per_day[countDayIndex].time_config[whenOnceIndex].id));
            whenInDayBtns.btnClicked(intex);
        }
    }

    /// <summary>
    /// Highlights the reminders entry of the main menu while this screen is shown.
    /// </summary>
    public override void active() {
        Debug.Log("ReminderEdit::active");
        base.active();
        MainMenu.instance.activeReminders();
    }

    /// <summary>
    /// saveClicked writes the screen's edits into the reminder held here.
    /// </summary>
    public void setReminder(Reminder _reminder) {
        reminder = _reminder;
    }

    /// <summary>
    /// Index 1 maps to the second and 2 to the third time button; any other index, 0 included,
    /// picks the first. An off button is disabled with its label hidden and a white image; an on
    /// button is blue.
    /// </summary>
    void setStateTimeBtn(int i, bool active) {
        Button btn = time1Btn;
        Text label = time1Label;
        switch (i) {
            case 1:
                btn = time2Btn;
                label = time2Label;
                break;
            case 2:
                btn = time3Btn;
                label = time3Label;
                break;
        }

        label.gameObject.SetActive(active);
        btn.enabled = active;
        btn.image.color = active ? WinManager.getBlueColor() : new Color(1, 1, 1);
    }

    public void saveClicked() {
        // A reminder needs at least one drug name; without one a warning is shown and nothing is
        // saved.
        if(choisenDrugs.Count == 0) {
            WarningPopup.push().setText(Localization.localize("str_you_mast_add_drug_name"), true);
        } else {
            // The drug list is replaced as a whole, so removed chips drop out of the saved
            // reminder.
            reminder.clearDrugs();
            foreach(string s in choisenDrugs) {
                reminder.addDrug(s);
            }

            // per_day and days are the values chosen on this screen, the same that are stored below.
            Dictionary<string, object> args = new Dictionary<string, object> {
                        { "drug_name", choisenDrugs[0] },
                        { "items_number", choisenDrugs.Count.ToString() },
                        { "per_day", RemindConfig.instance.dose_per_day[countInDayBtns.activeElement].count },
                        { "days", int.Parse(lengthLabel.text) },
                    };

            // Each group's active element is used as an index into its config list.
            reminder.dose_count = doseBtns.getActiveBtnLabel();
            reminder.days_length = int.Parse(lengthLabel.text);
            reminder.notyfRepeate = RemindConfig.instance.notif_repeate[notifBtns.activeElement];
            reminder.periodical = RemindConfig.instance.periodical[periodicalBtns.activeElement].id;
            reminder.dose_per_day = RemindConfig.instance.dose_per_day[countInDayBtns.activeElement].count;
            // time_config is written only for one or two doses a day; with three, the stored value
            // is left as it was and analytics gets a fixed id.
            if (reminder.dose_per_day <= 2) {
                reminder.time_config = RemindConfig.instance.dose_per_day[countInDayBtns.activeElement].time_config[whenInDayBtns.activeElement].id;
                args.Add("time_config", reminder.time_config);
            } else {
                args.Add("time_config", "morning_dinner_evning");
            }

            reminder.time_1 = time1;
            reminder.time_2 = time2;
            reminder.time_3 = time3;

            // The schedule is built from the newly copied times before the isTimeNActive checks
            // below.
            reminder.CreateSchadule();

            if (reminder.isTime1Active()) {
                args.Add("time_morning", Utils.minToHMStr(reminder.time_1));
            }

            if (reminder.isTime2Active()) {
                args.Add("time_dinner", Utils.minToHMStr(reminder.time_2));
            }

            if (reminder.isTime3Active()) {
                args.Add("time_evning", Utils.minToHMStr(reminder.time_3));
            }

            // The add event is sent only while id is 0; it runs before addOrUpdateReminder, so it
            // sees the id the reminder had on entry.
            if (reminder.id == 0) {
                Analitycs.sendEvent("Reminder_add", args);
            }

            Saves.addOrUpdateReminder(reminder);

            backClicked();
        }
    }

    public void time1Clicked() {
        TimePickerPopup.push(Localization.localize("str_morning"), (int h, int m) => {
            // Converts the picked hour and minute to minutes since midnight, e.g. 7:45 gives 465.
            time1 = h * 60 + m;
            time1Label.text = Utils.minToHMStr(time1);
        }, time1);
    }

    public void time2Clicked() {
        TimePickerPopup.push(Localization.localize("str_dinner"), (int h, int m) => {
            time2 = h * 60 + m;
            time2Label.text = Utils.minToHMStr(time2);
        }, time2);
    }

    public void time3Clicked() {
        TimePickerPopup.push(Localization.localize("str_evening"), (int h, int m) => {
            time3 = h * 60 + m;
            time3Label.text = Utils.minToHMStr(time3);
        }, time3);
    }

    public void lengthClicked() {
        // Passes the current length so the popup can mark it; the callback receives the chosen
        // number of days.
        ReminderLengthPopup.push((int i) => {
            lengthLabel.text = i.ToString();
        }, int.Parse(lengthLabel.text));
    }

    public void dosePerOnceMoreClicked() {
        // The popup offers the first four dose values, so dose_count needs at least four entries.
        // Picking index 3 relabels slot 2 with entry 3 and selects it; picks 0 to 2 land on their
        // own slot.
        ForVariantsPopup.push((int i) => {
            int index = i;
            if (index > 2) {
                index = 2;
            }
            doseBtns.setBtnLabel(index, i, RemindConfig.instance.dose_count[i]);
            doseBtns.btnClicked(index);
        }, Localization.localize("str_dose_per_once"),
            RemindConfig.instance.dose_count[0],
            RemindConfig.instance.dose_count[1],
            RemindConfig.instance.dose_count[2],
            RemindConfig.instance.dose_count[3],
            doseBtns.activeElement);
    }

    public void countInDayMoreClicked() {
        // Unlike the three-button row, the popup lists every doses-per-day entry; a choice past
        // the third is shown on slot 2 carrying its own index.
        List<string> labels = new List<string>();
        for (int i = 0; i < RemindConfig.instance.dose_per_day.Count; i++) {
            labels.Add(Localization.localize("str_" + RemindConfig.instance.dose_per_day[i].count_str));
        }

        PickerVariantsPopup.push(Localization.localize("str_dose_per_day"), labels, (int i) => {
            int index = i;
            if (index > 2) {
                index = 2;
            }
            countInDayBtns.setBtnLabel(index, i, labels[i]);
            countInDayBtns.btnClicked(index);
        }, countInDayBtns.activeElement);
    }

    public void periodicaleMoreClicked() {
        // Same pattern for the period group: every entry is listed and a choice past the third
        // lands on slot 2.
        List<string> labels = new List<string>();
        for (int i = 0; i < RemindConfig.instance.periodical.Count; i++) {
            labels.Add(Localization.localize("str_" + RemindConfig.instance.periodical[i].id));
        }
        PickerVariantsPopup.push(Localization.localize("str_periodical"), labels,(int i) => {
            int index = i;
            if (index > 2) {
                index = 2;
            }
            periodicalBtns.setBtnLabel(index, i, labels[i]);
            periodicalBtns.btnClicked(index);
        }, periodicalBtns.activeElement);
    }

    public void TextChanged(string text) {
        // A double space is replaced, written back to the input and the call returns without
        // searching. Each pass halves a run of spaces, so four spaces become two.
        if (text.IndexOf("  ") > -1) {
            text = text.Replace("  ", " ");
            titleBar.inputField.text = text;
            return;
        }

        // Old hints are cleared on every change; under three characters none are shown.
        titleBar.clearCells();
        if (text.Length >= 3) {

            List<ItemInfo> variantes = SpellCheckerOnlyTree.instance.GetVariants(text, ItemType.ItemTypeDrug, 0f);

            // With no match, the placeholder cell adds the typed text as a drug and logs a
            // nothing-found search event.
            if (variantes.Count == 0) {
                titleBar.showNothingFound(() => {
                    titleBar.clearSearches();
                    addDrug(text);

                    Dictionary<string, object> args = new Dictionary<string, object> {
                        { "search_type", "reminder" },
                        { "event_type", "nothig_found" },
                        { "from", "reminder_edit" },
                        { "search_keyword", text }
                    };
                    Analitycs.sendEvent("Search_start", args);
                });
            }

            // Each hint adds its item's name when tapped and logs the tap together with the typed
            // keyword.
            foreach (ItemInfo itemInfo in variantes) {
                titleBar.addCell(itemInfo, text, (ItemInfo ii) => {
                    titleBar.clearSearches();
                    addDrug(ii.ItemName);

                    Dictionary<string, object> args = new Dictionary<string, object> {
                        { "search_type", "reminder" },
                        { "event_type", "hint_tap" },
                        { "clicked_element", ii.ItemName },
                        { "search_keyword", text }
                    };
                    Analitycs.sendEvent("Search_start", args);
                });
            }
        }
    }

    void addDrug(string name) {
        SearchVarBtn drugBtn = createCell(name, "choiseIcon", () => {
            removeDrugForReminded(name);
        });
        drugBtn.transform.SetParent(titleBar.rt, false);
        // The chip starts left of the search area by its width, at the row for its index: Count is
        // read before the Add, so with two drugs chosen and a title bar of height h it starts at y
        // = -100 - h.
        drugBtn.rt.anchoredPosition = new Vector2(-titleBar.getSearchArea().rect.width, -choisenDrugs.Count * 50 - titleBar.rt.rect.height);

        // Added before the animations so animateNewDrug and MoveInputField count this drug.
        choisenDrugs.Add(name);
        animateNewDrug(drugBtn, name);
    }

    /// <summary>
    /// Removes the first list entry with this name, but the last matching chip, so duplicate names
    /// stay paired only by count. A chip is registered in createdChoisenBtns only when its add
    /// animation ends. A tap before then finds no button and leaves the list and chips as they are.
    /// </summary>
    void removeDrugForReminded(string s) {
        // The loop keeps the last matching chip.
        SearchVarBtn searchVarBtn = null;
        foreach (SearchVarBtn sva in createdChoisenBtns) {
            if (sva.nameStr.Equals(s)) {
                searchVarBtn = sva;
            }
        }
        if (searchVarBtn == null) {
            return;
        }
        // List.Remove drops only the first equal name.
        choisenDrugs.Remove(s);
        createdChoisenBtns.Remove(searchVarBtn);

        // The removed chip slides right by the search area's width, then goes back to the prefab
        // pool.
        AnimatedObject removeAO = new AnimatedObject(searchVarBtn.rt, AnimationController.animTime, () => {
            PrefabWorkController.Push(searchVarBtn.gameObject);
        });
        removeAO.setPosAnimationParam(
            new Vector2(0, searchVarBtn.rt.anchoredPosition.y),
            new Vector2(titleBar.getSearchArea().rect.width, searchVarBtn.rt.anchoredPosition.y)
        );
        AnimationController.instance.Add(removeAO);

        // Remaining chips are packed upward to their new index, 50 units per row below the title
        // bar.
        for (int i = 0; i < createdChoisenBtns.Count; i++) {
            AnimatedObject restackAO = new AnimatedObject(createdChoisenBtns[i].rt, AnimationController.animTime);
            restackAO.setPosAnimationParam(
                new Vector2(0, createdChoisenBtns[i].rt.anchoredPosition.y),
                new Vector2(0, -i * 50 - titleBar.rt.rect.height)
            );
            AnimationController.instance.Add(restackAO);
        }
        // Moves the search field and scroll area up by the freed row.
        MoveInputField();
    }

    void animateNewDrug(SearchVarBtn searchVarBtn, string s) {
        // The tap handler is set again here to remove by the chip's own nameStr.
        searchVarBtn.setDelegate(() => {
            removeDrugForReminded(searchVarBtn.nameStr);
        });

        EventDelegate markChosen = null;
        // Runs when the progress animation ends: the chip takes the chosen look and only then
        // becomes removable through createdChoisenBtns.
        markChosen = () => {
            searchVarBtn.setTopLine(true);
            searchVarBtn.setLineImgColor(new Color(1, 1, 1));
            searchVarBtn.setLeftImgColor(new Color(1, 1, 1));
            searchVarBtn.setTextColor(new Color(1, 1, 1));
            searchVarBtn.setImgColor(new Color(1, 1, 1));
            searchVarBtn.setImg("searchStopBtn");
            searchVarBtn.setImgScale(0.7f);

            createdChoisenBtns.Add(searchVarBtn);
        };
        // Count already includes this drug, so Count - 1 is its row; the first drug lands at -h,
        // just below a title bar of height h.
        float posY = - (choisenDrugs.Count - 1) * 50 - titleBar.rt.rect.height;
        AnimatedObject orderAO = new AnimatedObject(searchVarBtn.rt, AnimationController.animTime);
        orderAO.setPosAnimationParam(
            searchVarBtn.rt.anchoredPosition,
            new Vector2(0, posY)
        );
        AnimationController.instance.Add(orderAO);
        // Its timeOut is one animation time; p drives the chip's progress display, and markChosen
        // runs when it finishes.
        AnimatedObject processAO = new AnimatedObject(searchVarBtn.rt, AnimationController.animTime, markChosen, (float p) => {
            searchVarBtn.setProgress(p);
        });
        processAO.timeOut = AnimationController.animTime;
        AnimationController.instance.Add(processAO);
        MoveInputField();
    }

    /// <summary>
    /// Positions depend only on the chip count: the search area moves to y = -50 * Count + 10, or
    /// 31 with no drugs, so two drugs give -90. The scroll area's top follows 130 units lower: -99
    /// with none, -220 with two.
    /// </summary>
    void MoveInputField() {
        AnimatedObject inputFieldObject = new AnimatedObject(titleBar.getSearchArea(), AnimationController.animTime);
        inputFieldObject.setPosAnimationParam(
            titleBar.getSearchArea().anchoredPosition,
            new Vector2(titleBar.getSearchArea().anchoredPosition.x, - choisenDrugs.Count * 50 + (choisenDrugs.Count == 0 ? 31 : 10))
            );
        AnimationController.instance.Add(inputFieldObject);

        {
            AnimatedObject scrollRectObject = new AnimatedObject(scrollRectTransform, AnimationController.animTime);
            scrollRectObject.setTopPosAnimationParam(
                scrollRectTransform.offsetMax.y,
                -130 - choisenDrugs.Count * 50 + (choisenDrugs.Count == 0 ? 31 : 10)
                );
            AnimationController.instance.Add(scrollRectObject);
        }
    }

    SearchVarBtn createCell(string text, string icon, BtnClickDelegate _btnClickDelegate) {
        // Cells come from the prefab pool, and dropParams is called on the instance before text,
        // icon, scale, color and click handler are applied.
        GameObject cell = PrefabWorkController.Instantiate("Prefabs/elements/searchVarBtn");
        SearchVarBtn scb = cell.GetComponent<SearchVarBtn>();
        scb.dropParams();
        scb.setText(text);
        scb.setImg(icon);
        scb.setImgScale(0.6f);

        scb.setImgColor(new Color(1, 1, 1));
        scb.setDelegate(_btnClickDelegate);
        return scb;
    }
}
