using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using SQLite4Unity3d;
using System.IO;
using System.Linq;
using Belbetra;


public class UserExpiriensNotifScheduler : NotificationsListner {

    public SQLiteConnection conn;

    private static UserExpiriensNotifScheduler _instance = null;
    public static UserExpiriensNotifScheduler instance {
        get {
            if (_instance == null) {
                _instance = new UserExpiriensNotifScheduler ();
            }
            return _instance;
        }
    }

    public UserExpiriensNotifScheduler() {
        Notifications.instance.addNotificationListner ("user_expiriense", this);
        conn = new SQLiteConnection (DatabasePath, false);
    }

    public void StartUnit() {
        List<UserExpirienceNotyfication> notifications = Saves.getUserExpNotifys ();
        foreach (UserExpirienceNotyfication ue in notifications) {
            if ((ue.show_time - Utils.localTime ()).TotalSeconds < 5) {
                Saves.addOrUpdateMessage (new MessageInfo (ue));
                Saves.removeUserExpNotifys (ue.id);
            }
        }
    }

    private PushInfo GetPushInfo(string type) {
        List<PushInfo> pi = conn.Query<PushInfo>("SELECT * FROM PushInfos WHERE push_type=?", type);
        if (pi.Count > 0) {
            return pi [0];
        } else {
            return null;
        }
    }
    private DateTime getFreeDayForDateFree() {
        if (Saves.instance.conn.ExecuteScalar<int> ("SELECT Count(*) FROM UserExpirienceNotyfications WHERE is_date_free=1") > 0) {
            List<UserExpirienceNotyfication> notifications = Saves.instance.conn.Query<UserExpirienceNotyfication> ("SELECT max(show_time) as show_time FROM UserExpirienceNotyfications WHERE is_date_free=1");
            if (notifications.Count > 0) {
                return notifications [0].show_time.AddDays (1).Date;
            }
        }
        return Utils.localTime ().AddDays (1).Date;
    }

    public void searchCategoryEvent(string catName, int id) {
        PushInfo pi = GetPushInfo ("notyf_category_search");

        Debug.Log ("searchCategoryEvent catName = " + catName + " pushInfo = " + pi);

        if (pi != null) {
            UserExpirienceNotyfication upe = new UserExpirienceNotyfication ();
            upe.button_text = catName;
            upe.item_id = id;
            upe.notyf_type = pi.push_type;
            upe.push_text = string.Format(pi.push_text, catName, DatabaseController.instance.getMinCostForCategory(id).ToString("f2") + " р.");
            upe.search_keyword = catName;
            upe.search_type = "category";
            upe.is_date_free = pi.is_date_free;
            if (pi.is_date_free) {
                upe.show_time = getFreeDayForDateFree().AddMinutes(pi.time_minutes);
            }

            Saves.addOrUpdateUserExpNotifys (upe);
        }
    }
    public void searchDrugEvent(string drugName, int id) {
        PushInfo pi = GetPushInfo ("notyf_drug_search");
        if (pi != null) {
            UserExpirienceNotyfication upe = new UserExpirienceNotyfication ();
            upe.button_text = drugName;
            upe.item_id = id;
            upe.notyf_type = pi.push_type;
            upe.push_text = string.Format(pi.push_text, drugName, DatabaseController.instance.getMinCostSubstAnalog(id).ToString("f2") + " р.");
            upe.search_keyword = drugName;
            upe.search_type = "drug";
            upe.is_date_free = pi.is_date_free;
            if (pi.is_date_free) {
                upe.show_time = getFreeDayForDateFree().AddMinutes(pi.time_minutes);
            }

            Saves.addOrUpdateUserExpNotifys (upe);
        }
    }
    public void addFavoriteEvent(int drugId) {
        string name = DatabaseController.instance.getDrugSmallDataForId (drugId).Name;
        PushInfo pi = GetPushInfo ("notyf_favorite_add");
        if (pi != null) {
            UserExpirienceNotyfication upe = new UserExpirienceNotyfication ();
            upe.button_text = name;
            upe.item_id = drugId;
            upe.notyf_type = pi.push_type;
            upe.push_text = string.Format(pi.push_text, name, DatabaseController.instance.getMinCostSubstAnalog(drugId).ToString("f2") + " р.");
            upe.search_keyword = name;
            upe.search_type = "analogue";
            upe.is_date_free = pi.is_date_free;
            if (pi.is_date_free) {
                upe.show_time = getFreeDayForDateFree().AddMinutes(pi.time_minutes);
            }

            Saves.addOrUpdateUserExpNotifys (upe);
        }

        createPushForReview (name);
    }

    public void addReminderEvent(Reminder re) {
        createPushForReview (re.names [0]);
    }

    public void addStorageEvent(StorageItem si) {
        createPushForReview(si.drugName);
        createPushForExparationDate (si);
    }

    public void storageUpdateEvent(StorageItem si) {
        Saves.removeUserExpNotifyForItemId (si.id);
        createPushForExparationDate (si);

        PushInfo pi = GetPushInfo ("notyf_storage_count");
        if (pi != null && si.residue <= 3) {
            UserExpirienceNotyfication upe = new UserExpirienceNotyfication ();
            upe.button_text = Localization.localize ("str_belbetra");
            upe.item_id = si.id;
            upe.notyf_type = pi.push_type;
            upe.push_text = string.Format(pi.push_text, si.drugName, si.residue);
            upe.search_keyword = string.Empty;
            upe.search_type = "storage";
            upe.is_date_free = pi.is_date_free;
            int dayAdd = 0;
            for (int i = 0; i < pi.repeats; i++) {
                dayAdd += 7;
                upe.show_time = Utils.localTime().Date.AddDays(dayAdd).AddMinutes(pi.time_minutes);
                // Each repeat is a tip of its own.
                upe.id = 0;
                Saves.addOrUpdateUserExpNotifys (upe);
            }
        }
    }
    private void createPushForExparationDate(StorageItem si) {
        PushInfo pi = GetPushInfo ("notyf_exparation_date");
        if (pi != null) {
            if ((si.expirationTime - Utils.localTime ()).TotalSeconds > 0) {
                UserExpirienceNotyfication upe = new UserExpirienceNotyfication ();
                upe.button_text = Localization.localize ("str_belbetra");
                upe.item_id = si.id;
                upe.notyf_type = pi.push_type;
                upe.push_text = string.Format(pi.push_text, si.drugName);
                upe.search_keyword = string.Empty;
                upe.search_type = "storage";
                upe.is_date_free = pi.is_date_free;
                upe.show_time = si.expirationTime.Date.AddDays (-30).AddMinutes (pi.time_minutes);
                Saves.addOrUpdateUserExpNotifys (upe);
                upe.show_time = si.expirationTime.Date.AddDays(-14).AddMinutes(pi.time_minutes);
                upe.id = 0;
                Saves.addOrUpdateUserExpNotifys(upe);
                upe.show_time = si.expirationTime.Date.AddDays(-7).AddMinutes(pi.time_minutes);
                upe.id = 0;
                Saves.addOrUpdateUserExpNotifys(upe);
            }
        }
    }
    private void createPushForReview(string drugName) {
        PushInfo pi = GetPushInfo ("notyf_create_review_for_drug_add");
        if (pi != null) {
            UserExpirienceNotyfication upe = new UserExpirienceNotyfication ();
            upe.button_text = drugName;
            upe.item_id = -1;
            upe.notyf_type = pi.push_type;
            upe.push_text = string.Format(pi.push_text, drugName);
            upe.search_keyword = drugName;
            upe.search_type = "drug";
            upe.is_date_free = pi.is_date_free;
            if (pi.is_date_free) {
                upe.show_time = getFreeDayForDateFree ().AddMinutes (pi.time_minutes);
            }

            Saves.addOrUpdateUserExpNotifys (upe);
        }
    }

    public void ScheduleNotifications() {
        List<UserExpirienceNotyfication> notifications = Saves.getUserExpNotifys ();
        foreach (UserExpirienceNotyfication ue in notifications) {
            if ((ue.show_time - Utils.localTime ()).TotalSeconds > 5) {
                Notifications.instance.scheduleLocalNotification (
                    ue.push_text, Localization.localize("str_reminder_push_title"), 
                    (ue.show_time - Utils.localTime ()).TotalSeconds, "user_expiriense", new Dictionary<string, string> () {
                        { "push_user_exp_id", ue.id.ToString() }
                    });
            }
        }
    }

    public void OnNotificationReceived (IDictionary<string, string> data) {
    
    }
    public void OnNotificationClicked(IDictionary<string, string> data) {
        Debug.Log ("OnNotificationClicked 1");
        if (!data.ContainsKey ("push_user_exp_id")) {
            return;
        }
        UserExpirienceNotyfication ue = Saves.getUserExpNotify (Convert.ToInt32 (data ["push_user_exp_id"]));
        Debug.Log ("OnNotificationClicked 2");
        if (ue != null) {
            MessageInfo mi = new MessageInfo (ue);
            mi.viewed = true;
            Saves.removeUserExpNotifys (ue.id);
            ShowPopup (mi);
        }
    }

    public void ShowPopup(MessageInfo mi) {
        Saves.addOrUpdateMessage (mi);
        Debug.Log ("ShowInfoPopup 2");
        TextPopup.push().setTitle(Localization.localize("str_need_to_know"))
            .setInfo(mi.full_text)
            .setBtnLabel(mi.button_text.Length > 0 ? mi.button_text : Localization.localize("str_ready"))
            .setDel(() => {
                switch (mi.search_type) {
                    case "foulder":
                        WinManager.instance.PushWin (WinType.WinTypeAnalogSearches);
                        break;
                    case "analogue": {
                            Analitycs.sendEvent("Search_start", new Dictionary<string, object>() {
                                    { "search_type", "analog_search_by_substance" },
                                    { "from", "info_push" },
                                    { "search_keyword", mi.search_keyword}                                
                                });
                            List<ItemInfo> items = SpellCheckerOnlyTree.instance.GetVariants(mi.search_keyword, Belbetra.ItemType.ItemTypeDrug);
                            if (items.Count > 0) {
                                DrugListWin.showForAnalogs (items[0].ItemId, items[0].ItemName, HystorySearchType.AnalogBySubstance, false, -1);
                            }
                            break;
                        }
                    case "drug": {
                            List<ItemInfo> items = SpellCheckerOnlyTree.instance.GetVariants(mi.search_keyword, Belbetra.ItemType.ItemTypeDrug);
                            if (items.Count > 0) {
                                WinManager.instance.PushWin (WinType.WinTypeDrugInfoWin).GetComponent<DrugInfoWin> ().setDrugData (items[0].ItemId, "info_push");
                            }
                        }
                        break;
                    case "sympthom": {
                            Analitycs.sendEvent("Search_start", new Dictionary<string, object>() {
                                    { "search_type", "symptom_search" },
                                    { "from", "info_push" },
                                    { "search_keyword", mi.search_keyword}                                
                                });
                            List<ItemInfo> items = SpellCheckerOnlyTree.instance.GetVariants(mi.search_keyword, Belbetra.ItemType.ItemTypeSymptome);
                            if (items.Count > 0) {
                                string symptom_name = items[0].ItemName;
                                List<int> symptom_id_list = new List<int>() { items[0].ItemId };
                                DrugListWin.showForSymptoms (symptom_name, symptom_id_list, new List<string>() { items[0].ItemName });
                            }
                        }
                        break;
                    case "storage":
                        WinManager.instance.PushWin (WinType.WinTypeFavorites);
                        break;
                    case "substances": {
                            Analitycs.sendEvent("Search_start", new Dictionary<string, object>() {
                                    { "search_type", "substances_search" },
                                    { "from", "info_push" },
                                    { "search_keyword", mi.search_keyword}                                
                                });
                            List<ItemInfo> items = SpellCheckerOnlyTree.instance.GetVariants(mi.search_keyword, Belbetra.ItemType.ItemTypeSubstance);
                            if (items.Count > 0) {
                                DrugListWin.showForSubstances (items[0].ItemId, items[0].ItemName);
                            }
                        }
                        break;
                    case "category": {
                            Analitycs.sendEvent("Search_start", new Dictionary<string, object>() {
                                    { "search_type", "category_search" },
                                    { "from", "info_push" },
                                    { "search_keyword", mi.search_keyword}                                
                                });
                            List<ItemInfo> items = SpellCheckerOnlyTree.instance.GetVariants(mi.search_keyword, Belbetra.ItemType.ItemTypeCategory);
                            if (items.Count > 0) {
                                DrugListWin.showForCategories(items[0], items[0].ItemName);
                            }
                        }
                        break;
                }
            });
    }

    private string DatabasePath {
        get {
            string db_name = "push_config.db3";
            string filepath = Application.persistentDataPath + "/" + db_name;
            string filepath_stream = Application.streamingAssetsPath + "/" + db_name;
            #if !UNITY_EDITOR
            if (File.Exists(filepath) && !Utils.isVersionGreat(Saves.dbPushVersion)) {
                File.Delete(filepath);
                Debug.Log("Localization remove old db, old version = " + Saves.dbPushVersion + " new version = " + Application.version);
            }

            if (!File.Exists(filepath))
            {
                WWW loadDB = new WWW(filepath_stream);
                while (!loadDB.isDone) { }
                if (!string.IsNullOrEmpty(loadDB.error))
                {
                    Debug.LogError("Can't read " + loadDB.error);
                }
                else
                {
                    File.WriteAllBytes(filepath, loadDB.bytes);

                    Saves.dbPushVersion = Application.version;
                }
            }
            #endif
            return filepath;
        }
    }

}
