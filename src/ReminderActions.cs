/*
 * A popup of actions for one reminder: remove, change, close or copy. Each action first logs a
 * Reminder_managed event naming the action, then changes the saved reminder and closes the popup.
 * After remove, close and copy, active is called on the window now on top so that it redraws from
 * the saved data. Change opens the reminder editor instead.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ReminderActions : Popup {
    public Text titleLabel;

    [Space(10)]
    public Text removeLabel;
    public Text closeLabel;
    public Text copyLabel;
    public Text changeLabel;

    private Reminder reminder;

    public static ReminderActions push(Reminder _reminder) {
        ReminderActions w = WinManager.instance.PushWin("Prefabs/popup/ReminderActions").GetComponent<ReminderActions>();
        w.setReminder(_reminder);
        return w;
    }

    public override void Start() {
        base.Start();
        removeLabel.text = Localization.localize("str_remove");
        closeLabel.text = Localization.localize("str_close");
        copyLabel.text = Localization.localize("str_copy");
        changeLabel.text = Localization.localize("str_change");
        // isAutoHide is set here in Start, while the reminder and title are set by push right
        // after the window is created.
        isAutoHide = false;
    }

    private void setReminder(Reminder _reminder) {
        reminder = _reminder;
        titleLabel.text = reminder.namesStr().ToUpper();
    }

    public void removeClicked() {
        String name = "Reminder_managed";
        var map = new Dictionary<string, object>();
        map.Add("manage_type", "remove");
        Analitycs.sendEvent(name, map);

        Saves.removeReminder(reminder.id);
        backClicked();
        WinManager.instance.getTopWindowGO().GetComponent<Window>().active();
    }

    public void changeClicked() {
        String name = "Reminder_managed";
        var map = new Dictionary<string, object>();
        map.Add("manage_type", "change");
        Analitycs.sendEvent(name, map);

        backClicked();
        // The editor is pushed after the popup closes and is given the same reminder object.
        ReminderEdit w = WinManager.instance.PushWin(WinType.WinTypeReminderEditWin).GetComponent<ReminderEdit>();
        w.setReminder(reminder);
    }

    public void closeClicked() {
        String name = "Reminder_managed";
        var map = new Dictionary<string, object>();
        map.Add("manage_type", "close");
        Analitycs.sendEvent(name, map);

        // Closing keeps the reminder but marks it inactive and saves it, so ReminderCell then
        // shows it in its closed state.
        reminder.active = false;
        Saves.addOrUpdateReminder(reminder);
        backClicked();
        WinManager.instance.getTopWindowGO().GetComponent<Window>().active();
    }

    public void copyClicked() {
        String name = "Reminder_managed";
        var map = new Dictionary<string, object>();
        map.Add("manage_type", "copy");
        Analitycs.sendEvent(name, map);

        // The copy is the saved reminder under a new id, with its drugs and notifications; the
        // original keeps its id. The window below is refreshed to show the result.
        Reminder copy = Saves.getReminders().Find(r => r.id == reminder.id);
        copy.id = 0;
        Saves.addOrUpdateReminder(copy);
        backClicked();
        WinManager.instance.getTopWindowGO().GetComponent<Window>().active();
    }

}
