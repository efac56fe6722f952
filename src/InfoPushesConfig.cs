/*
 * Loads informational push entries from a JSON resource, schedules daily local notifications from
 * them, and turns a stored message into a popup that starts a search. Awake registers the
 * component with Notifications for the "info_push" event type. It then parses the
 * "Configs/info_pushes" resource into an ordered list and a map keyed by push_id.
 * ScheduleNotifications walks the list from a position derived from the day of use. ShowInfoPopup
 * finds the entry by the message's custom_id and, when the popup's delegate runs, acts on the
 * entry's search_type. Awake has to run before the other methods, since they read the collections
 * it fills.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using MiniJSON;

public class InfoPushData {
    public InfoPushData () {
    }

    public string push_id {
        get;
        set;
    }

    public string push_text {
        get;
        set;
    }

    public string push_full_text {
        get;
        set;
    }

    public string button_sign {
        get;
        set;
    }

    public string search_type {
        get;
        set;
    }

    public string search_keyword {
        get;
        set;
    }

    public int rate {
        get;
        set;
    }

    /// <summary>
    /// Every key must be present: a missing key throws KeyNotFoundException from the indexer, and a
    /// null value throws on ToString. rate goes through Convert.ToInt32, so an integral JSON number
    /// converts directly and a fractional one is rounded.
    /// </summary>
    public static InfoPushData FromDict(Dictionary<string, object> data) {
        return new InfoPushData {
            push_id = data["push_id"].ToString(),
            push_text = data["push_text"].ToString(),
            push_full_text = data["push_full_text"].ToString(),
            button_sign = data["button_sign"].ToString(),
            search_type = data["search_type"].ToString(),
            search_keyword = data["search_keyword"].ToString(),
            rate = Convert.ToInt32(data["rate"]),
        };
    }
}

public class InfoPushesConfig : MonoBehaviour, NotificationsListner {
    /// <summary>
    /// Assigned in Awake and null before then.
    /// </summary>
    public static InfoPushesConfig instance = null;
    /// <summary>
    /// The list keeps file order for the day-based rotation. The map below gives lookup by push_id,
    /// and its Add throws ArgumentException on a repeated id, so ids in the config must be unique.
    /// </summary>
    List<InfoPushData> infoPushes = new List<InfoPushData>();
    Dictionary<string, InfoPushData> infoPushesById = new Dictionary<string, InfoPushData>();

    public InfoPushesConfig() {
    }

    /// <summary>
    /// An out-of-range index returns null instead of throwing.
    /// </summary>
    public InfoPushData getInfoPush (int i) {
        if (i < 0 || i >= infoPushes.Count) {
            return null;
        }
        return infoPushes[i];
    }

    void Awake () {
        // With this registration, Notifications routes notifications whose user data carries
        // event_type "info_push" to this component.
        Notifications.instance.addNotificationListner("info_push", this);
        instance = this;
        TextAsset text = (TextAsset)Resources.Load("Configs/info_pushes");
        Dictionary<string, object> data = Json.Deserialize(text.text) as Dictionary<string, object>;
        // The cast requires a top-level object with a "belbetraPushes" array of objects; any other
        // shape throws here.
        List<object> pushes = (List<object>)data["belbetraPushes"];
        foreach (object push in pushes) {
            InfoPushData pushdata = InfoPushData.FromDict((Dictionary<string, object>)push);
            infoPushes.Add(pushdata);
            infoPushesById.Add(pushdata.push_id, pushdata);
        }
    }

    public void ScheduleNotifications() {
        DateTime time = Utils.localTime();

        int dayOfUse = Saves.dayOfUse;
        dayOfUse = dayOfUse >= 0? dayOfUse: 0;
        // A negative day count is clamped to 0. An empty list makes the modulo throw
        // DivideByZeroException. For example, with 12 entries and dayOfUse 25, the rotation starts
        // at index 1.
        int index = dayOfUse % infoPushes.Count;
        for(int i=0; i < 30; i ++) {
            // When the draw exceeds the entry's rate, the next entry is used instead. The larger
            // rate is, the more likely the entry is kept. The replacement is used without a second
            // draw.
            if (Utils.RandomValue(0, 100) > infoPushes[index].rate) {
                index ++;
                index %= infoPushes.Count;
            }
            Dictionary<string, string> data = new Dictionary<string, string>();
            // The event_type is "info_push", so this id comes back to this component's handlers.
            data.Add("push_info_id", infoPushes[index].push_id);

            // Each notification falls at 17:00 of its day, and the delay is measured against a
            // fresh clock read. If it is 18:30 now, the first delay is about -5400 s, which
            // scheduleLocalNotification drops. The second delay is then about 81000 s (22.5 h).
            time = time.Date.AddHours(17);
            Notifications.instance.scheduleLocalNotification(infoPushes[index].push_text, Localization.localize("str_need_to_know"), (time - Utils.localTime()).TotalSeconds, "info_push", data);
            time = time.AddDays(1);

            // Advancing once per day shows consecutive entries on consecutive days. After a skip,
            // the index moves twice in one iteration.
            index ++;
            index %= infoPushes.Count;
        }
    }

    public void OnNotificationReceived(IDictionary<string, string> data) {
        Debug.Log("OnNotificationReceived 1");
    }

    public void OnNotificationClicked(IDictionary<string, string> data) {
        Debug.Log("OnNotificationClicked 1");
    }

    public void AddFirstMessage () {
        // The config must contain an entry with id "push1"; otherwise the indexer throws.
        MessageInfo mi = new MessageInfo(infoPushesById["push1"]);
        Saves.addOrUpdateMessage(mi);
    }

    public void ShowInfoPopup(MessageInfo mi) {
        // The message is saved as viewed before the lookup, so it stays viewed even if an unknown
        // custom_id makes the lookup throw.
        mi.viewed = true;
        Saves.addOrUpdateMessage(mi);
        InfoPushData ip = infoPushesById[mi.custom_id];
        Debug.Log("ShowInfoPopup 2");
        // An empty full text falls back to the short text, and an empty button_sign falls back to
        // the localized "str_ready".
        TextPopup.push().setTitle(Localization.localize("str_need_to_know")).
                           setInfo(ip.push_full_text.Length > 0? ip.push_full_text: ip.push_text).
                           setBtnLabel(ip.button_sign.Length > 0? ip.button_sign: Localization.localize("str_ready")).
            setDel(() => {
                // Runs only when the popup invokes its delegate. An unlisted search_type does
                // nothing. "foulder" opens the analog search window without using the keyword. The
                // other cases resolve the keyword with GetVariants and use only the first match,
                // and they open nothing when there is no match. "drug" sends no analytics event.
                switch (ip.search_type) {
                case "foulder":
                    WinManager.instance.PushWin(WinType.WinTypeAnalogSearches);
                    break;
                case "analogue":
                {
                    Analitycs.sendEvent("Search_start", new Dictionary<string, object> { 
                        {"search_type", "analog_search_by_substance"}, {"from", "info_push"}, 
                        {"search_keyword", ip.search_keyword}});
                    List<Belbetra.ItemInfo> items = SpellCheckerOnlyTree.instance.GetVariants(
                        ip.search_keyword, Belbetra.ItemType.ItemTypeDrug);
                    if (items.Count > 0) {
                        DrugListWin.showForAnalogs(items[0].ItemId, items[0].ItemName, HystorySearchType.AnalogBySubstance, false, -1);
                    }
                    break;
                }
                case "drug": {
                    List<Belbetra.ItemInfo> items = SpellCheckerOnlyTree.instance.GetVariants(ip.search_keyword, 
                        Belbetra.ItemType.ItemTypeDrug);
                    if (items.Count > 0) {
                        DrugInfoWin win = WinManager.instance.PushWin(WinType.WinTypeDrugInfoWin).GetComponent<DrugInfoWin>();
                        win.setDrugData(items[0].ItemId, "info_push", string.Empty);
                    }
                    break;
                }
                case "sympthom": 
                {
                    Analitycs.sendEvent("Search_start", new Dictionary<string, object> { 
                        {"search_type", "symptom_search"}, {"from", "info_push"},
                        {"search_keyword", ip.search_keyword}});
                    List<Belbetra.ItemInfo> items = SpellCheckerOnlyTree.instance.GetVariants(ip.search_keyword, 
                        Belbetra.ItemType.ItemTypeSymptome);
                    if (items.Count > 0) {
                        string str = items[0].ItemName;
                        List<int> ids = new List<int> { items[0].ItemId };
                        DrugListWin.showForSymptoms(str, ids, new List<string>{items[0].ItemName});
                    }
                    break;
                }
                case "substances": 
                {
                    Analitycs.sendEvent("Search_start", new Dictionary<string, object> { 
                        {"search_type", "substances_search"}, {"from", "info_push"},
                        {"search_keyword", ip.search_keyword}});
                    List<Belbetra.ItemInfo> items = SpellCheckerOnlyTree.instance.GetVariants(ip.search_keyword, 
                        Belbetra.ItemType.ItemTypeSubstance);
                    if (items.Count > 0) {
                        DrugListWin.showForSubstances(items[0].ItemId, items[0].ItemName);
                    }
                    break;
                }
                case "category": 
                {
                    Analitycs.sendEvent("Search_start", new Dictionary<string, object> { 
                        {"search_type", "category_search"}, {"from", "info_push"},
                        {"search_keyword", ip.search_keyword}});
                    List<Belbetra.ItemInfo> items = SpellCheckerOnlyTree.instance.GetVariants(ip.search_keyword, 
                        Belbetra.ItemType.ItemTypeCategory);
                    if (items.Count > 0) {
                        DrugListWin.showForCategories(items[0], items[0].ItemName);
                    }

                    break;
                }
                }
            }
        );
    }
}
