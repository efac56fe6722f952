/*
 * Models a medication reminder stored with SQLite4Unity3d and turns its settings into a list of
 * dated notifications; two link row types tie a reminder id to drug ids and to drug names. Dose
 * slots are held as minutes after midnight in time_1 to time_3. dose_per_day, from 1 to 3, and a
 * time_config key choose which slots are used, and the periodical id is looked up in RemindConfig
 * to get the day interval. CreateSchadule expands these settings into ReminderNotification entries
 * from now until createTime plus days_length. ToDict and FromDict round-trip the whole reminder,
 * drugs and notifications included, through a dictionary that MiniJSON can serialize.
 */
using System.Collections.Generic;
using UnityEngine;
using SQLite4Unity3d;
using MiniJSON;
using System;
using System.Linq;
[Table("ReminderDrugIds")]
public class ReminderDrugId
{
    public ReminderDrugId()
    {
    }
    public ReminderDrugId(int _remId, int _drugId)
    {
        remId = _remId;
        drugId = _drugId;
    }

    [PrimaryKey, AutoIncrement]
    public int id { get; set; }
    public int remId { get; set; }
    public int drugId { get; set; }
}

[Table("ReminderDrugNames")]
public class ReminderDrugName
{
    public ReminderDrugName()
    {
    }
    public ReminderDrugName(int _remId, string _drugName)
    {
        remId = _remId;
        drugName = _drugName;
    }
    
    [PrimaryKey, AutoIncrement]
    public int id { get; set; }
    public int remId { get; set; }
    public string drugName { get; set; }
}

[Table("Reminders")]
public class Reminder 
{
    private int _id = 0;

    /// <summary>
    /// names and ids are meant to match, but addDrug adds an id only when a drug is found, so their
    /// counts can differ.
    /// </summary>
    public List<string> names = new List<string>();
    public List<int> ids = new List<int>();
    public List<ReminderNotification>  notyfications = new List<ReminderNotification>();

    public Reminder()
    {        
        notyfRepeate = 0;
        days_length = 7;
        dose_count = "1/4";         
        periodical="every_day";
        dose_per_day = 1;
        time_config="morning";         
        active = true;                        
        numberOfReceptions = 0;                        
        // Config times are multiplied by 60 and later added to midnight as minutes, so a config
        // value of 8 gives 480, which is 08:00. The first dose-per-day entry needs at least three
        // time configs.
        time_1 = RemindConfig.instance.dose_per_day[0].time_config[0].time[0]*60;         
        time_2 = RemindConfig.instance.dose_per_day[0].time_config[1].time[0]*60;         
        time_3 = RemindConfig.instance.dose_per_day[0].time_config[2].time[0]*60;
        createTime = Utils.localTime();
    }

    [PrimaryKey, AutoIncrement]
    public int id { 
        get{return _id;}
        set
        {
            _id = value;
            foreach(ReminderNotification reminNotif in notyfications)
            {
                reminNotif.remId = _id;
            }
        }
    }

    public int notyfRepeate {get;set;}
    public int days_length {get;set;}
    public string dose_count {get;set;}         
    public string periodical {get;set;}
    public int dose_per_day {get;set;}
    public string time_config {get;set;}
    public int time_1 {get;set;}
    public int time_2 {get;set;}
    public int time_3 {get;set;}
    public bool active {get;set;}                        
    public int numberOfReceptions {get;set;}
    public DateTime createTime {get;set;}

    /// <summary>
    /// Replaces names, ids and notifications with what Saves holds for the current id, so id must
    /// be set first.
    /// </summary>
    public void getInfo()
    {
        names = Saves.getNamesForReminder(id);
        ids = Saves.getIdsForReminder(id);
        notyfications = Saves.getNotyfForReminder(id);
    }

    public override string ToString()
    {        
        return Json.Serialize(ToDict());
    }

    public void clearDrugs()
    {
        names.Clear();
        ids.Clear();
    }

    public void addDrug(string name)
    {        
        names.Add(name);        
        // The name is kept even when no drug id is found (an id of zero or less), so names can
        // outnumber ids.
        int id = Belbetra.DatabaseController.instance.getDrugIdForName(name);        
        if(id > 0)
        {
            ids.Add(id);
        }
    }

    /// <summary>
    /// Joins the names with ", ": ["A", "B"] gives "A, B", and an empty list gives an empty string.
    /// </summary>
    public string namesStr()
    {
        string result = string.Empty;
        for (int i =0; i< names.Count; i++)
        {
            result +=names[i];
            if(i < names.Count-1)
            {
                result +=", ";
            }
        }
        return result;
    }
    public string namesDoseStr()
    {
        return namesStr()+" ("+ dose_count +" "+Localization.localize("str_reminder_notif_count")+") ";
    }
    /// <summary>
    /// With one or two doses, a slot is active when time_config contains its part name, so
    /// "morning_evening" enables time 1 and time 3. Three doses enable every slot, and any other
    /// count enables none.
    /// </summary>
    public bool isTime1Active()
    {
        switch(dose_per_day)
        {
            case 1:
            case 2:
                return time_config.Contains("morning");
            case 3:
                return true;
            default:
                return false;
        }
    }

    public bool isTime2Active()
    {
        switch(dose_per_day)
        {
            case 1:
            case 2:
                return time_config.Contains("dinner");
            case 3:
                return true;
            default:
                return false;
        }
    }
    public bool isTime3Active()
    {
        switch(dose_per_day)
        {
            case 1:
            case 2:
                return time_config.Contains("evening");
            case 3:
                return true;
            default:
                return false;
        }
    }
    /// <summary>
    /// Maps slot index 0..2 to time_1..time_3 for three doses a day; any other index falls back to
    /// time_1.
    /// </summary>
    private int getTimeForI(int i)
    {
        switch(i)
        {
            case 0:
                return time_1;
            case 1:
                return time_2;
            case 2:
                return time_3;                            
        }
        return time_1;
    }
    
    /// <summary>
    /// For two doses a day, picks the i-th of the two slots named in time_config: "dinner_evening"
    /// with i = 1 gives time_3. An unknown key or an index above 1 falls back to time_1.
    /// </summary>
    private int getTimeForTimeOfDayAndI(int i)
    {
        switch(time_config)
        {
            case "morning_dinner":
                switch(i)
                {
                    case 0:
                        return time_1;
                    case 1:
                        return time_2;
                }
                break;
            case "dinner_evening":
                switch(i)
                {
                    case 0:
                        return time_2;
                    case 1:
                        return time_3;
                }
                break;
            case "morning_evening":
                switch(i)
                {
                    case 0:
                        return time_1;
                    case 1:
                        return time_3;
                }
                break;
        }
        return time_1;
    }
    
    /// <summary>
    /// For one dose a day, picks the single slot named by time_config; an unknown key falls back to
    /// time_1.
    /// </summary>
    private int getTimeForTimeOfDay()
    {
        switch(time_config)
        {
            case "morning":
                return time_1;
            case "dinner":
                return time_2;
            case "evening":
                return time_3;                
        }
        return time_1;
    }

    public void CreateSchadule()
    {
        // Rebuilding starts from an empty list and a zero count, so an inactive reminder ends with
        // no notifications.
        notyfications.Clear();
                        
        numberOfReceptions = 0;
        if(!active)
        {
            return;
        }
        // Days are scanned from the current time rather than from createTime, so the days of the
        // period that have already passed produce nothing.
        DateTime dateEnd = createTime.AddDays(days_length);                
        DateTime currentDate = Utils.localTime();
        while((currentDate - dateEnd).TotalDays<0)
        {
            for (int i=0; i<dose_per_day; i++)
            {
                switch(dose_per_day)
                {

                    case 1:
                            // Each slot is placed at the current day's midnight plus its minutes,
                            // which also discards the time of day carried over from the previous
                            // step.
                            currentDate = currentDate.Date.AddMinutes(getTimeForTimeOfDay());                            
                        break;
                    case 2:
                            currentDate = currentDate.Date.AddMinutes(getTimeForTimeOfDayAndI(i));                                                    
                        break;
                    case 3:
                            currentDate = currentDate.Date.AddMinutes(getTimeForI(i));                                                    
                        break;
                }                

                if((currentDate-Utils.localTime()).TotalSeconds>0)
                {
                    numberOfReceptions++;
                    notyfications.Add(new ReminderNotification(currentDate, id, namesDoseStr()));
                    // A notyfRepeate of 1 adds a repeat 15 minutes later, and 2 or more also adds
                    // one at 30 minutes, so one reception can yield up to three notifications.
                    if(notyfRepeate>0)
                    {                    
                        notyfications.Add(new ReminderNotification(currentDate.AddMinutes(15), id, namesDoseStr()));
                    }
                    if(notyfRepeate>1)
                    {
                        notyfications.Add(new ReminderNotification(currentDate.AddMinutes(30), id, namesDoseStr()));                    
                    }
                
                }
            }
            int daysToAdd = 0;
            // If several periodical entries share the id, the last one wins; with no match,
            // daysToAdd stays 0, which gives a one-day step.
            for(int i=0; i< RemindConfig.instance.periodical.Count; i++)
            {
                if(RemindConfig.instance.periodical[i].id.Equals(periodical))
                {
                    daysToAdd = RemindConfig.instance.periodical[i].interval_days;
                }
            }
            // The step is interval_days + 1 days from the last slot time. With interval_days 1,
            // starting on a Monday, slots land on Monday, Wednesday, Friday and onward until the
            // end date.
            currentDate = currentDate.AddDays(daysToAdd+1);
        }
        // A reminder with no future reception is switched off, and ScheduleNotifications then
        // treats it as inactive.
        if(numberOfReceptions ==0)
        {
            active = false;
        }
    }

    public Dictionary<string, object> ToDict()
    {
        Dictionary<string, object> dict =  new Dictionary<string, object>();
        dict.Add("id", id);
        dict.Add("numberOfReceptions", numberOfReceptions);
        dict.Add("notyfRepeate", notyfRepeate);
        dict.Add("days_length", days_length);
        dict.Add("dose_count", dose_count);
        dict.Add("periodical", periodical);
        dict.Add("dose_per_day", dose_per_day);
        dict.Add("time_config", time_config);
        dict.Add("time_1", time_1);
        dict.Add("time_2", time_2);
        dict.Add("time_3", time_3);  
        // This pattern must match the one that FromDict passes to ParseExact; if either changes,
        // the other must change with it.
        dict.Add("createTime", string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:d/M/yyyy HH:mm:ss}", createTime));               
        dict.Add("active", active?1:0);
        // Names are copied into a List<object>, the shape MiniJSON returns for arrays, while ids
        // are added as the List<int> itself.
        List<object> names_temp = new List<object>();
        foreach(string name in names)
        {
            names_temp.Add(name);
        }
        dict.Add("names", names_temp);
        dict.Add("ids", ids);
        List<object> notyfications_temp = new List<object>();
        foreach(ReminderNotification rem in notyfications)
        {
            notyfications_temp.Add(rem.ToDict());
        }
        dict.Add("reminders", notyfications_temp);          
        
        return dict;
    }
    
    public static Reminder FromDict(Dictionary<string, object> data )
    {                                                                  
        // The constructor's defaults, including the times taken from RemindConfig, are overwritten
        // from the dictionary; createTime keeps the current time only when the stored string is
        // empty.
        Reminder result = new Reminder();
        Debug.Log("FromDict data = "+Json.Serialize(data));
        // The id is assigned while notyfications is still empty, so the setter changes nothing
        // here; remId is set on each notification below instead.
        result.id = Convert.ToInt32(data["id"]);                
        result.numberOfReceptions = Convert.ToInt32(data["numberOfReceptions"]);                
        result.notyfRepeate = Convert.ToInt32(data["notyfRepeate"]);
        result.days_length = Convert.ToInt32(data["days_length"]);                
        result.dose_count = data["dose_count"].ToString();
        result.periodical = data["periodical"].ToString();
        result.dose_per_day = Convert.ToInt32(data["dose_per_day"]);
        result.time_config = data["time_config"].ToString();
        result.active = (Convert.ToInt32(data["active"]) == 0)?false:true;
    Debug.Log("FromDict 2");    
        result.time_1 = Convert.ToInt32(data["time_1"]);
        result.time_2 = Convert.ToInt32(data["time_2"]);
        result.time_3 = Convert.ToInt32(data["time_3"]);
        string createTime = data["createTime"].ToString();
        if(createTime.Length>0)
        {
            result.createTime = DateTime.ParseExact(createTime, "d/M/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
        }
        Debug.Log("FromDict 3");    
        List<object> names = (List<object>)(data["names"]);
        foreach (object o in names)
        {
            result.names.Add(o.ToString());
        }
        if (data.ContainsKey("ids"))
        {
            Debug.Log("ids type = "+ (data["ids"].GetType()).ToString());
            
            // A dictionary built by ToDict that has not gone through JSON still holds the
            // List<int>, which is then shared. After MiniJSON parsing it is a List<object>, and
            // its numbers are converted one by one.
            if (data["ids"] is List<int>)
            {
                result.ids = (List<int>)(data["ids"]);
            } else
            {
                List<object> ids = (List<object>)(data["ids"]);
                foreach (object o in ids)
                {
                    result.ids.Add(Convert.ToInt32(o));
                }
            }
        }
        Debug.Log("FromDict 4");    
        // When ids are missing or their count differs from names, ids are looked up again by name
        // in place of any ids already read.
        if (!data.ContainsKey("ids") || result.ids.Count != result.names.Count)
        {
            result.ids = new List<int>();
            foreach (string s in result.names)
            {
                int id = Belbetra.DatabaseController.instance.getDrugIdForName(s);
                // Names with no drug id found are skipped, so the counts can still differ after
                // this lookup.
                if (id > 0)
                {
                    result.ids.Add(id);
                }
            }
        }
        Debug.Log("FromDict 5");    
        // The "reminders" key is required; each entry is parsed by ReminderNotification.FromDict
        // and tied to this reminder's id.
        List<object> notyfications = (List<object>)(data["reminders"]);
        foreach(object o in notyfications)
        {
            ReminderNotification notyf = ReminderNotification.FromDict((Dictionary<string,object>)o);
            notyf.remId = result.id;
            result.notyfications.Add(notyf);                
        }        
        return result;
    }
}
