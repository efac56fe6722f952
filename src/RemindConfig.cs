/*
 * Reads the reminder settings from the Resources text asset Configs/remind_config, parsed with
 * MiniJSON, into lists of periods, dose counts, doses per day and times of day. These are
 * published through a static instance that Reminder reads. Awake parses the config and registers
 * this object for the "reminders" notification channel. ScheduleNotifications rebuilds each saved
 * reminder's schedule and queues local notifications for the active ones, and clicking one of them
 * opens the reminders screen.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using MiniJSON;
public class Periodical
{
    public string id {get;set;}
    public int interval_days {get;set;}

    public static Periodical FromDict(Dictionary<string, object> data)
    {
        // Both keys must be present, or the dictionary indexer throws KeyNotFoundException.
        Periodical per = new Periodical();
        per.id = data["id"].ToString();
        per.interval_days = System.Convert.ToInt32(data["interval_days"]);

        return per;
    }
}

public class TimeConfig
{
    public TimeConfig()
    {
        time = new List<int>();
    }
    public string id {get;set;}
    public List<int> time {get;set;}

    public static TimeConfig FromDict(Dictionary<string, object> data)
    {
        TimeConfig tim = new TimeConfig();
        tim.id = data["id"].ToString();
        // The "time" value must deserialize as a List<object>; each number goes through
        // Convert.ToInt32, so whole numbers parsed as long are accepted.
        foreach(object v in ((List<object>)(data["time"])))
        {
            tim.time.Add(System.Convert.ToInt32(v));
        }
        return tim;
    }
}

public class DosePerDay
{
    public DosePerDay()
    {
        time_config = new List<TimeConfig>();
    }
    public int count {get;set;}
    public string count_str {get;set;}
    public List<TimeConfig> time_config {get;set;}

    public static DosePerDay FromDict(Dictionary<string, object> data)
    {
        DosePerDay dos = new DosePerDay();
        dos.count = System.Convert.ToInt32(data["count"]);
        dos.count_str = data["count_str"].ToString();
        foreach(object v in ((List<object>)(data["time_config"])))
        {
            // Each entry is a nested object, parsed in order; Reminder takes its default times
            // from the first DosePerDay entry's first three time configs.
            dos.time_config.Add(TimeConfig.FromDict((Dictionary<string, object>)v));
        }
        return dos;
    }
}

public class RemindConfig : MonoBehaviour, NotificationsListner {
    public static RemindConfig instance = null;
    public RemindConfig()
    {        
        dose_count = new List<string>();
        notif_repeate = new List<int>();
        periodical = new List<Periodical>();
        dose_per_day = new List<DosePerDay>();
    }
    public List<string> dose_count {get;set;}
    public List<int> notif_repeate {get;set;}
    public List<Periodical> periodical {get;set;}
    public List<DosePerDay> dose_per_day {get;set;}
    
    void Awake()
    {
        // Reminder's constructor reads instance.dose_per_day, so no Reminder may be built before
        // this Awake has finished parsing.
        instance = this;        
        Notifications.instance.addNotificationListner("reminders", this);
        TextAsset docConfigJson = (TextAsset)Resources.Load("Configs/remind_config");
        string docConfigJsonString = docConfigJson.text;
        Dictionary<string, object> data = Json.Deserialize(docConfigJsonString) as Dictionary<string, object>;
        foreach(object v in ((List<object>)(data["notif_repeate"])))
        {
            notif_repeate.Add(System.Convert.ToInt32(v));
        }
        foreach(object v in ((List<object>)(data["dose_count"])))
        {
            dose_count.Add(v.ToString());
        }
        foreach(object v in ((List<object>)(data["periodical"])))
        {
            periodical.Add(Periodical.FromDict((Dictionary<string, object>)v));
        }
        foreach(object v in ((List<object>)(data["dose_per_day"])))
        {
            dose_per_day.Add(DosePerDay.FromDict((Dictionary<string, object>)v));
        }
    }

    public void ScheduleNotifications()
    {
        List<Reminder> reminders = Saves.getReminders();
        foreach(Reminder reminder in reminders)
        {
            // The schedule is rebuilt from the current time before the active check, because
            // rebuilding drops past times and can switch the reminder to inactive.
            reminder.CreateSchadule();

            if (reminder.active)
            {
                foreach (ReminderNotification reminNotif in reminder.notyfications)
                {
                    // The delay is the number of seconds from now to each notification time;
                    // CreateSchadule only adds times later than now, so the delay starts out
                    // positive.
                    Notifications.instance.scheduleLocalNotification(reminNotif.text, Localization.localize("str_reminder_push_title"), (reminNotif.notifTime - Utils.localTime()).TotalSeconds, "reminders", null);
                }
            }
        }        
    }
    
    public void OnNotificationClicked(IDictionary<string, string> data)
    {
        MainMenu.instance.remindersClicked();
    }

    public void OnNotificationReceived(IDictionary<string, string> data)
    {
        
    }

}
