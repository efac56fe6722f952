/*
 * Lists the saved reminders as cells in a scroll view, active ones first and inactive ones under
 * an old-reminders header, each opening ReminderActions when tapped. The list is rebuilt from
 * Saves every time the window becomes active, after the previous cells return to the pool, so
 * changes made on other screens show on return. The add button opens ReminderEdit with a new
 * Reminder.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using UnityEngine.UI;
using Belbetra;

public class Reminders : Window {

    public ScrollRect scroll;
    public Text addReminderBtnLabel;
    public Text remindersInfoLabel;
    public Text oldRemindersLabel;

    List<ReminderCell> createdReminders = new List<ReminderCell>();

    public Reminders() : base() {
        
    }
    // Use this for initialization
    public override void Start () {
        base.Start();
        titleBar.hideInputField();
        titleBar.setTitle(Localization.localize("str_reminders"));
        addReminderBtnLabel.text = Localization.localize("str_add_reminder");
        oldRemindersLabel.text = Localization.localize("str_old_reminders");
        remindersInfoLabel.text = Localization.localize("str_reminder_add_info");
    }

    public override void active() {
        base.active();
        fill();
        MainMenu.instance.activeReminders();
    }

    void fill() {
        foreach(ReminderCell _rc in createdReminders) {
            PrefabWorkController.Push(_rc.gameObject);
        }
        createdReminders.Clear();

        oldRemindersLabel.gameObject.SetActive(false);
        List<Reminder> reminders = Saves.getReminders();
        remindersInfoLabel.gameObject.SetActive(reminders.Count == 0);
        // The schedules are rebuilt before sorting, so the active flag used below reflects the
        // current time.
        foreach (Reminder reminder in reminders) {
            reminder.CreateSchadule();
        }
        oldRemindersLabel.gameObject.SetActive(reminders.Exists(r => !r.active));
        // Active reminders come first, since the flags are compared in reverse and true sorts
        // above false; within each group the older createTime goes first.
        reminders.Sort((Reminder lho, Reminder rho) => {
            if (lho.active == rho.active) {
                return lho.createTime.CompareTo(rho.createTime);
            }
            return rho.active.CompareTo(lho.active);
        });
        bool oldShowed = false;
        // y is the running top offset: cells stack by their own height from 10 downward, and the
        // content is sized 50 units past the last one.
        int y = 10;
        foreach (Reminder reminder in reminders) {
            GameObject cell = PrefabWorkController.Instantiate("Prefabs/elements/reminderListCell");
            ReminderCell rc = cell.GetComponent<ReminderCell>();

            createdReminders.Add(rc);
            rc.setReminder(reminder, this);
            // Each closure captures its own loop reminder, as a foreach variable is fresh per
            // iteration.
            rc.setDelegate(() => {
                ReminderActions.push(reminder);
            });

            // The header takes 25 units at the start of the inactive block and is shown only when
            // one exists.
            if (!oldShowed && !reminder.active) {
                oldShowed = true;
                oldRemindersLabel.gameObject.SetActive(true);
                oldRemindersLabel.rectTransform.anchoredPosition = new Vector2(0, -y - 12);
                y += 25;
            }

            cell.transform.SetParent(scroll.content, false);
            rc.rt.anchoredPosition = new Vector2(0, -y);
            y += (int)rc.rt.sizeDelta.y;
        }
        scroll.content.sizeDelta = new Vector2(scroll.content.sizeDelta.x, y + 50);
    }

    public void addReminderClicked() {
        ReminderEdit re = WinManager.instance.PushWin(WinType.WinTypeReminderEditWin).GetComponent<ReminderEdit>();
        // The new Reminder is set right after the push, so it is in place when ReminderEdit.Start
        // reads it.
        re.setReminder(new Reminder());
    }
}
