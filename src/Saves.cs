/*
 * Persists the app's user state in two stores: a JSON dictionary kept in PlayerPrefs under
 * "UserInfo" for scalar settings, and a SQLite file for lists such as storage items, favorites,
 * reminders, messages, profiles, purchases and scheduled notifications. One lazily built instance
 * holds the connection and the parsed dictionary, and the static members reach both through it.
 * When the StorageItems table is missing, construction creates the tables and delete triggers,
 * moves any list data found in the JSON into them, and writes the trimmed JSON back. Scalar
 * setters only change the in-memory dictionary until save() is called, while database calls write
 * at once.
 */
using UnityEngine;
using System.Collections.Generic;
using MiniJSON;
using System;

using SQLite4Unity3d;
using System.Globalization;

// Класс, хранящий информацию о конкретном сохрании
public class Saves
{
    /// <summary>
    /// Opened on the file from DatabasePath when the instance is built; the static members reach
    /// the database through instance.conn.
    /// </summary>
    public SQLiteConnection conn;
    /// <summary>
    /// Counts calls to generateUserId on this instance; a negative server answer starts another
    /// attempt only while this is below 5.
    /// </summary>
    private int userIdGenTryCount = 0;
    /// <summary>
    /// Parsed settings. MiniJSON yields whole numbers as long and arrays as List&lt;object&gt;,
    /// which is why the int helpers cast through long and the JSON list readers ask for
    /// List&lt;object&gt;.
    /// </summary>
    private Dictionary<string, object> userInfo;
    /// <summary>
    /// Shared instance behind the instance property; every static member works on it.
    /// </summary>
    static Saves _instance;
    /// <summary>
    /// Cached active profile, filled on first request by getActiveProfile and replaced by
    /// setActiveProfile and saveProfile.
    /// </summary>
    static Profile activeProfile = null;

    public Saves(string json)
    {
        // The second argument is the library's storeDateTimeAsTicks flag, so DateTime columns such
        // as BoughtItem.endTime are stored as tick counts. The file is created if it does not
        // exist.
        conn = new SQLiteConnection(DatabasePath, true);
        Debug.Log("Saves json = " + json);
        // An empty string, as on first launch, starts an empty dictionary; otherwise MiniJSON
        // parses the text.
        if (json.Length == 0)
        {
            userInfo = new Dictionary<string, object>();
        }
        else
        {
            userInfo = Json.Deserialize(json) as Dictionary<string, object>;
        }
        // The moves below read through the static helpers, which must find this instance.
        _instance = this;

        // A missing StorageItems table is taken to mean a fresh database, so table creation and
        // the one-time move from JSON run only then. If that table exists, none of the others are
        // checked.
        if (conn.GetTableInfo("StorageItems").Count == 0)
        {
            conn.CreateTable<StorageItem>();
            conn.CreateTable<FavoriteData>();
            conn.CreateTable<Reminder>();
            conn.CreateTable<ReminderDrugId>();
            conn.CreateTable<ReminderDrugName>();
            conn.CreateTable<ReminderNotification>();
            conn.CreateTable<MessageInfo>();
            conn.CreateTable<BoughtItem>();
            conn.CreateTable<Profile>();
            conn.CreateTable<SearchData>();
            conn.CreateTable<UserExpirienceNotyfication>();

            // Deleting a Reminders row also deletes its drug ids, drug names and notifications,
            // matched on remId.
            conn.Execute(" CREATE TRIGGER reminders_delete AFTER DELETE ON Reminders "+
                         " BEGIN "+
                         " DELETE FROM ReminderDrugIds WHERE remId=OLD.id; "+
                         " DELETE FROM ReminderDrugNames WHERE remId=OLD.id; "+
                         " DELETE FROM ReminderNotifications WHERE remId=OLD.id; "+

                         " END; ");

            // Deleting a profile deletes the saved searches whose profileId points at it.
            conn.Execute(" CREATE TRIGGER profile_delete AFTER DELETE ON Profiles "+
                         " BEGIN "+
                         " DELETE FROM SearchDatas WHERE profileId=OLD.id; "+
                         " END; ");

            // Set when any key is moved out of userInfo, so the trimmed JSON is written back once
            // at the end instead of after each list.
            bool needSaveJson = false;

            // Each step reads a list from JSON, inserts it, then drops its key; an empty list
            // leaves the key untouched.
            List<StorageItem>  list = getStorageItemsFromJson();
            if (list.Count > 0)
            {
                conn.InsertAll(list);
                userInfo.Remove("StorageItems");
                needSaveJson = true;
            }

            List<FavoriteData>  favList = getFavoritsJson();
            if (favList.Count > 0)
            {
                conn.InsertAll(favList);
                userInfo.Remove("favorites");
                needSaveJson = true;
            }

            // getMessagesJSON can also read the separate PlayerPrefs key "messages"; only the
            // userInfo key is removed here.
            var messList = getMessagesJSON();
            if (messList.Count > 0)
            {
                conn.InsertAll(messList);
                userInfo.Remove("messages");
                needSaveJson = true;
            }

            var remindersList = getRemindersJSON();
            if (remindersList.Count > 0)
            {
                // The child rows below are keyed by reminder.id, so they are written after the
                // parent rows.
                conn.InsertAll(remindersList);
                foreach (var reminder in remindersList)
                {
                    conn.InsertAll(reminder.notyfications);
                    foreach (var dId in reminder.ids)
                    {
                        conn.Insert(new ReminderDrugId(reminder.id, dId));
                    }
                    foreach (var dName in reminder.names)
                    {
                        conn.Insert(new ReminderDrugName(reminder.id, dName));
                    }
                }
                userInfo.Remove("reminders");
                needSaveJson = true;
            }

            // Profiles are inserted before historyOfSearches, in the same way as reminders, so the
            // search rows are written after their parent profile. Profiles keep their ids, which
            // their searches and activeProfileId hold.
            var profilesList = getProfilesJson();
            if (profilesList.Count > 0)
            {
                // With "OR REPLACE", a row whose key is already taken overwrites the existing one
                // instead of aborting the move.
                conn.InsertAll(profilesList, "OR REPLACE");
                foreach (var profile in profilesList)
                {
                    conn.InsertAll(profile.historyOfSearches);
                }
                userInfo.Remove("profiles");
                needSaveJson = true;
            }

            if (needSaveJson)
            {
                // Scalar settings stay in the saved JSON; only the keys moved into the database
                // are gone from it.
                PlayerPrefs.SetString("UserInfo", Json.Serialize(userInfo));
                PlayerPrefs.Save();
            }
        }
    }

    /// <summary>
    /// The first access anywhere parses the "UserInfo" PlayerPrefs string, opens the database and
    /// may run the move from JSON.
    /// </summary>
    public static Saves instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new Saves(PlayerPrefs.GetString("UserInfo", string.Empty));
            }
            return _instance;
        }
    }

    /// <summary>
    /// Checks PlayerPrefs, not the loaded instance, so it stays false until save() or the move from
    /// JSON has written a non-empty string.
    /// </summary>
    public static bool isSaveCreated()
    {
        return (PlayerPrefs.GetString("UserInfo", string.Empty).Length > 0);
    }

    /// <summary>
    /// Writes only the dictionary; database rows are not part of this string. Going through
    /// instance builds it first if needed.
    /// </summary>
    public static void save()
    {
        string str = Json.Serialize(instance.userInfo);
        PlayerPrefs.SetString("UserInfo", str);
        PlayerPrefs.Save();
    }

    /// <summary>
    /// The same JSON that save() writes, returned without touching PlayerPrefs.
    /// </summary>
    public static string getStrSave()
    {
        return Json.Serialize(instance.userInfo);
    }

    /// <summary>
    /// Replaces the whole dictionary with the caller's one but keeps the current server user id.
    /// Example: stored serverUserId 42 and any value in _save gives 42 afterwards; if the stored id
    /// is -1 (absent), the setter skips it and whatever _save holds remains.
    /// </summary>
    public static void setSave(Dictionary<string, object> _save)
    {
        // Read before the swap; afterwards the getter would see the value from _save.
        int userIdStored = userId;
        instance.userInfo.Clear();
        instance.userInfo = _save;
        // Чтобы userId не перезаписалась
        userId = userIdStored;
        save();
    }
    
    #region System
    
    public static void StartUnit()
    {
    }
    
    // Универсальные функции для сохранения/загрузки
    
    static void AddOrUpdateValueInt(string key, int param)
    {
        // Ints are stored as long, the type MiniJSON gives parsed numbers, so GetValueOrDefaultInt
        // unboxes the same way for values set in this session and values loaded from JSON.
        if (instance.userInfo.ContainsKey(key))
        {
            instance.userInfo[key] = (long)param;
        }
        else
        {
            instance.userInfo.Add(key, (long)param);
        }
    }

    /// <summary>
    /// Unboxing needs the stored object to be exactly a long; a string or a double under the key
    /// throws InvalidCastException. A missing key returns def.
    /// </summary>
    static int GetValueOrDefaultInt(string key, int def)
    {
        if (instance.userInfo.ContainsKey(key))
        {
            return (int)((long)instance.userInfo[key]);
        }
        return def;
    }
    
    static void AddOrUpdateValueObj<T>(string key, T param)
    {
        if (instance.userInfo.ContainsKey(key))
        {
            instance.userInfo[key] = param;
        }
        else
        {
            instance.userInfo.Add(key, param);
        }
    }

    /// <summary>
    /// The cast is exact: a stored value of another type throws, and a null stored under the key
    /// throws when T is a value type such as bool. A missing key returns def.
    /// </summary>
    static T GetValueOrDefaultObj<T>(string key, T def)
    {
        if (instance.userInfo.ContainsKey(key))
        {
            return (T)instance.userInfo[key];
        }
        return def;
    }
    #endregion
    
    #region Raitime
    /// <summary>
    /// Hidden for good once clicked; otherwise hidden for 24 hours after being set false. Example:
    /// set false at 10:00 UTC, next day at 09:59 TotalHours is about 23.98 so false, at 10:00 it is
    /// 24 so true. With no hide time stored it shows.
    /// </summary>
    public static bool isRaitmeBadgeShowed
    {
        get
        {
            if (GetValueOrDefaultObj<bool>("RaitmeClicked", false) == true)
            {
                return false;
            } 
            string hideTimeStr = GetValueOrDefaultObj<string>("RaitmeBadgeHideTime", string.Empty);
            if (hideTimeStr.Length > 0)
            {
                // The pattern must match the one the setter writes: unpadded day and month,
                // 24-hour time, invariant culture, UTC.
                DateTime hideTime = DateTime.ParseExact(hideTimeStr, "d/M/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
                return (DateTime.UtcNow - hideTime).TotalHours >= 24;
            }
            return true;
        }
        set
        {

            // Setting true writes nothing, so an earlier hide time still applies until its 24
            // hours pass.
            if (value == false)
            {
                AddOrUpdateValueObj<string>("RaitmeBadgeHideTime", String.Format(CultureInfo.InvariantCulture, "{0:d/M/yyyy HH:mm:ss}", DateTime.UtcNow));
            }
        }
    }

    /// <summary>
    /// Once set, the getter returns false whatever the hide time; no member here writes false to
    /// this key.
    /// </summary>
    public static void setRaitmeClicked()
    {
        AddOrUpdateValueObj<bool>("RaitmeClicked", true);
    }

    #endregion
    
    #region Analitycs
    
    public static int sessionNumber
    {
        get
        {
            return GetValueOrDefaultInt("sessionNumber", 0) ;
        }
        set
        {
            AddOrUpdateValueInt("sessionNumber", value);
        }
    }

    /// <summary>
    /// Whole days since first start, truncated: 1.9 days gives 1. Reading it records a first start
    /// time if none is stored, through firstStartTime.
    /// </summary>
    public static int dayOfUse
    {
        get
        {
            TimeSpan tsp = DateTime.UtcNow - firstStartTime;
            return (int)tsp.TotalDays;
        }
    }

    public static DateTime firstStartTime
    {
        get
        {
            // A getter with a side effect: with nothing stored it records now in userInfo
            // (persisted only by a later save()) and returns now. The stored text drops sub-second
            // precision, so a later read can be up to a second earlier than this first return.
            string firstStartStr = GetValueOrDefaultObj<string>("firstStartTime", string.Empty);
            if (firstStartStr.Length > 0)
            {
                return DateTime.ParseExact(firstStartStr,"d/M/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
            }
            AddOrUpdateValueObj<string>("firstStartTime", string.Format(CultureInfo.InvariantCulture, "{0:d/M/yyyy HH:mm:ss}", DateTime.UtcNow));
            return DateTime.UtcNow;
        }
    }

    public static void setFirstStartParams()
    {
        string firstStartStr = GetValueOrDefaultObj<string>("firstStartTime", string.Empty);
        if (firstStartStr.Length == 0)
        {
            // Backdates the first start by ten minutes only when none is stored; an existing value
            // is kept. generateUserId runs in either case.
            AddOrUpdateValueObj<string>("firstStartTime", string.Format(CultureInfo.InvariantCulture, "{0:d/M/yyyy HH:mm:ss}", DateTime.UtcNow.AddMinutes(-10)));
        }

        generateUserId();
    }

    /// <summary>
    /// Stores one random 10-character id at once, then asks the server about a second random
    /// candidate. On true that candidate replaces the first, the server creates the user, and the
    /// returned id is set as userId and saved. On false it calls itself again with new strings
    /// while fewer than five attempts are counted. Each attempt overwrites appUserId before
    /// waiting.
    /// </summary>
    private static void generateUserId()
    {
        AddOrUpdateValueObj<string>("appUserId", Utils.getRandomStr(10));
        var tmpAppUserId = Utils.getRandomStr(10);
        instance.userIdGenTryCount++;
        ServerConnector.checkUserId(tmpAppUserId,(r) =>
        {
			if (r == true)
            {
                AddOrUpdateValueObj<string>("appUserId", tmpAppUserId);
                 ServerConnector.createUser((id) =>
                {
                    Debug.Log("generateUserId id " + id);
                    userId = id;
                    save();
                });
            }
            else if (instance.userIdGenTryCount < 5)
            {
                generateUserId();
            }
        });
    }

    public static string country
    {
        get
        {
            return GetValueOrDefaultObj<string>("country", string.Empty);
        }
        set
        {
            string oldVal = country;
            AddOrUpdateValueObj<string>("country", value);
			// Only a changed value calls ServerConnector.updateUser; setting the same country
			// again just rewrites the key. regionName and pushToken follow the same pattern.
			if (!oldVal.Equals(value))
            {
                ServerConnector.updateUser((b) =>
                {
                });
            }
            
        }
    }

    /// <summary>
    /// Unlike country and regionName, a change here is only stored, with no server call.
    /// </summary>
    public static string city
    {
        get
        {
            return GetValueOrDefaultObj<string>("city", string.Empty);
        }
        set
        {
            AddOrUpdateValueObj<string>("city", value);
        }
    }

    public static string regionName
    {
        get
        {
            return GetValueOrDefaultObj<string>("regionName", string.Empty);
        }
        set
        {
            string oldVal = regionName;
            AddOrUpdateValueObj<string>("regionName", value);
			if (!oldVal.Equals(value))
            {
                ServerConnector.updateUser((b) =>
                {
                });
            }
            
        }
    }

    public static string pushToken
    {
        get
        {
            return GetValueOrDefaultObj<string>("pushToken", string.Empty);
        }
        set
        {
            string oldVal = pushToken;
            AddOrUpdateValueObj<string>("pushToken", value);
            if (!oldVal.Equals(value))
            {
                ServerConnector.updateUser((b) =>
                {
                });
            }

        }
    }

    /// <summary>
    /// With nothing stored this starts generateUserId but still returns the empty string it read.
    /// generateUserId stores a random id before any server reply, so the next read sees that id.
    /// </summary>
    public static string appUserId
    {
        get
        {
            string founduserId = GetValueOrDefaultObj<string>("appUserId", string.Empty);
            if (founduserId.Length == 0)
            {
                generateUserId();
            }
            return founduserId;
        }
    }

    /// <summary>
    /// -1 means no server user yet. The setter drops zero and negative values, so a stored positive
    /// id can only be replaced by another positive one.
    /// </summary>
    public static int userId
    {
        get
        {
            return GetValueOrDefaultInt("serverUserId", -1);
        }
        set
        {
            Debug.Log("Save userId set userId = " + userId + " value = " + value);
            if (value > 0)
            {
                AddOrUpdateValueInt("serverUserId", value);
            }
            
        }
    }

    /// <summary>
    /// This and the following version and config strings read as empty until first set; they change
    /// only userInfo.
    /// </summary>
    public static string dbVersion
    {
        get
        {
            return GetValueOrDefaultObj<string>("dbVersion", string.Empty);
        }
        set
        {
            AddOrUpdateValueObj<string>("dbVersion", value);
        }
    }

    public static string dbShopVersion
    {
        get
        {
            return GetValueOrDefaultObj<string>("dbShopVersion", string.Empty);
        }
        set
        {
            AddOrUpdateValueObj<string>("dbShopVersion", value);
        }
    }

    public static string dbPushVersion
    {
        get
        {
            return GetValueOrDefaultObj<string>("dbPushVersion", string.Empty);
        }
        set
        {
            AddOrUpdateValueObj<string>("dbPushVersion", value);
        }
    }

    public static string dbLocalizeVersion
    {
        get
        {
            return GetValueOrDefaultObj<string>("dbLocalizeVersion", string.Empty);
        }
        set
        {
            AddOrUpdateValueObj<string>("dbLocalizeVersion", value);
        }
    }

    public static string ABConfig1
    {
        get
        {
            return GetValueOrDefaultObj<string>("ABConfig1", string.Empty);
        }
        set
        {
            AddOrUpdateValueObj<string>("ABConfig1", value);
        }
    }

    public static string ABConfig2
    {
        get
        {
            return GetValueOrDefaultObj<string>("ABConfig2", string.Empty);
        }
        set
        {
            AddOrUpdateValueObj<string>("ABConfig2", value);
        }
    }

    /// <summary>
    /// Defaults to true when never stored. Unlike country, each set calls
    /// ServerConnector.updateUser, even when the value is unchanged.
    /// </summary>
    public static bool pushActive
    {
        get
        {
            return GetValueOrDefaultObj<bool>("pushActive", true);
        }
        set
        {
            AddOrUpdateValueObj<bool>("pushActive", value);
            ServerConnector.updateUser((b) =>
            {
            });
        }
    }

    /// <summary>
    /// Same default and unconditional server call as pushActive.
    /// </summary>
    public static bool reviewPushActive
    {
        get
        {
            return GetValueOrDefaultObj<bool>("reviewPushActive", true);
        }
        set
        {
            AddOrUpdateValueObj<bool>("reviewPushActive", value);
            ServerConnector.updateUser((b) =>
            {
            });
        }
    }

    public static bool commentPushActive
    {
        get
        {
            return GetValueOrDefaultObj<bool>("commentPushActive", true);
        }
        set
        {
            AddOrUpdateValueObj<bool>("commentPushActive", value);
            ServerConnector.updateUser((b) =>
            {
            });
        }
    }

    /// <summary>
    /// Defaults to true and, unlike the push flags, is stored without any server call.
    /// </summary>
    public static bool isNotifApruved
    {
        get
        {
            return GetValueOrDefaultObj<bool>("isNotifApruved", true);
        }
        set
        {
            AddOrUpdateValueObj<bool>("isNotifApruved", value);
        }
    }

    #endregion
    
    #region Profile
     /// <summary>
     /// Reads the pre-database profiles array from userInfo for the constructor's move. A missing
     /// key gives an empty list; an element that is not a JSON object makes the cast throw.
     /// </summary>
     public static List<Profile> getProfilesJson()
    {
        List<object> profilesList = GetValueOrDefaultObj<List<object>>("profiles", null);
        if (profilesList == null)
            return new List<Profile>();

        List<Profile> profiles = new List<Profile>();

        foreach (object profileDict in profilesList)
        {
            profiles.Add(Profile.FromDict((Dictionary<string, object>)profileDict));
        }
        return profiles;
    }

    /// <summary>
    /// When several profiles share a name the first row the query returns is used; no match returns
    /// null.
    /// </summary>
    public static Profile getProfileByName(string name)
    {
        List<Profile> l = instance.conn.Query<Profile>("SELECT * FROM Profiles WHERE name=?", name);
        if (l.Count > 0)
        {
            return l[0];
        }

        return null;
    }

    public static Profile getProfileById(int id)
    {
        List<Profile> l = instance.conn.Query<Profile>("SELECT * FROM Profiles WHERE id=?", id);
        if (l.Count > 0)
        {
            return l[0];
        }

        return null;
    }

    public static List<Profile> getProfiles()
    {
        return  instance.conn.Query<Profile>("SELECT * FROM Profiles");
    }

    public static List<SearchData> getSearchesForProfile(int id)
    {
        return  instance.conn.Query<SearchData>("SELECT * FROM SearchDatas WHERE profileId=?", id);
    }

    /// <summary>
    /// 0 when there is no active profile, else that profile's age.
    /// </summary>
    public static int getMinAge()
    {
        int minAge = 0;
        Profile active = getActiveProfile();
        if (active != null)
        {
            minAge = active.age;
        }
        return minAge;
    }
    
    /// <summary>
    /// The id comes from userInfo, where -1 (unset) matches no row. A hit is cached with its
    /// searches loaded; a miss is not cached, so each call queries again until a matching row
    /// exists.
    /// </summary>
    public static Profile getActiveProfile()
    {
        if (activeProfile == null)
        {
            int activeId = GetValueOrDefaultInt("activeProfileId", -1);
            List<Profile> l = instance.conn.Query<Profile>("SELECT * FROM Profiles WHERE id=?", activeId);
            if (l.Count == 0)
            {
                return null;
            }
            activeProfile = l[0];
            activeProfile.loadSearches();
        }
        return activeProfile;
    }

    /// <summary>
    /// The id is stored even when no row has it; then the cache is left alone and getActiveProfile
    /// keeps returning the profile it already holds.
    /// </summary>
    public static void setActiveProfile(int id)
    {
        AddOrUpdateValueInt("activeProfileId", id);
        List<Profile> l = instance.conn.Query<Profile>("SELECT * FROM Profiles WHERE id=?", id);

        if (l.Count > 0)
        {
            activeProfile = l[0];
            activeProfile.loadSearches();
        }
    }

    /// <summary>
    /// Asks the server to delete the profile by server_id without waiting, then deletes the local
    /// row, which also drops its searches through the profile_delete trigger. An unknown id does
    /// nothing.
    /// </summary>
    public static void removeProfile(int id)
    {
        Profile profile = getProfileById(id);
        if (profile != null)
        {
            ServerConnector.deleteProfile(profile.server_id, (b) =>
            {
            });
            
            instance.conn.Execute("DELETE FROM Profiles WHERE id=?", id);
        }
    }

    public static int getProfileCount()
    {
        return instance.conn.ExecuteScalar<int>("SELECT Count(*) FROM Profiles");
    }
    
    /// <summary>
    /// A positive id means an existing row to update; otherwise a new row is inserted. Example:
    /// with no profiles, the first insert makes the count 1 and it becomes active; a second new
    /// profile does not. needSendToserver false skips markAsUpdated, serverUpdate and updateUser.
    /// </summary>
    public static void saveProfile(Profile profile, bool needSendToserver = true)
    {
        if (profile.id >0)
        {
            instance.conn.Update(profile);
            
            // When the edited profile is the active one, the cache switches to this object and its
            // searches are reloaded.
            int activeId = GetValueOrDefaultInt("activeProfileId", -1);
            if (activeId == profile.id)
            {
                activeProfile = profile;
                activeProfile.loadSearches();
            }

            if (needSendToserver)
            {
                profile.markAsUpdated();
            }
        }
        else
        {

            instance.conn.Insert(profile);
            
            // last_insert_rowid is kept per connection, so this reads the rowid of the insert just
            // above as long as nothing else inserts on conn in between.
            profile.id = instance.conn.ExecuteScalar<int>("SELECT last_insert_rowid()");

            if (getProfileCount() == 1)
            {
                AddOrUpdateValueInt("activeProfileId", profile.id);
                activeProfile = profile;
                activeProfile.loadSearches();
            }

            if (needSendToserver)
            {
                profile.serverUpdate();
            }
        }

        if (needSendToserver)
        {
            ServerConnector.updateUser((b) =>
            {
            });
        }
    }
    #endregion
    
    #region Messages
    
     /// <summary>
     /// Without a messages key in userInfo it reads the separate "messages" PlayerPrefs string,
     /// defaulting to "[]". The foreach casts each element to a dictionary, so a non-object element
     /// throws InvalidCastException.
     /// </summary>
     public static List<MessageInfo> getMessagesJSON()
     {
         List<object> messagesObj =  GetValueOrDefaultObj<List<object>>("messages", null);

         if (messagesObj == null)
         {
             messagesObj = Json.Deserialize(PlayerPrefs.GetString("messages","[]")) as List<object>;
         }

         List<MessageInfo> messages = new List<MessageInfo>();

         foreach (Dictionary<string, object> di in  messagesObj)
         {
             messages.Add(MessageInfo.FromDict(di));
         }
         return messages;
     }
     
     public static List<MessageInfo> getMessages()
     {
         return instance.conn.Query<MessageInfo>("SELECT * FROM MessageInfos");
     }
     
     /// <summary>
     /// An id of 0 or less marks a message not yet in the table; it is inserted and given its new
     /// rowid.
     /// </summary>
     public static int addOrUpdateMessage(MessageInfo p)
     {
         if (p.id <= 0)
         {
             return addMessage(p);
         }

         instance.conn.Update(p);
         
         return p.id;
     }
     
     /// <summary>
     /// Writes the new rowid back into p and returns it, the same insert-then-read pattern as the
     /// other add methods.
     /// </summary>
     public static int  addMessage(MessageInfo p)
     {   
         instance.conn.Insert(p);
         int lastId = instance.conn.ExecuteScalar<int>("SELECT last_insert_rowid()");
         p.id = lastId;
         return p.id;
     }

    #endregion

    #region NotifyVsUserExperince

    public static List<UserExpirienceNotyfication> getUserExpNotifys()
    {
        return instance.conn.Query<UserExpirienceNotyfication>("SELECT * FROM UserExpirienceNotyfications");
    }

    public static UserExpirienceNotyfication getUserExpNotify(int id)
    {
        var l = instance.conn.Query<UserExpirienceNotyfication>("SELECT * FROM UserExpirienceNotyfications WHERE id=?", id);
        if (l.Count > 0)
        {
            return l[0];
        }
        return null;
    }

    /// <summary>
    /// Matches on item_id rather than the notification's own id; removeStorageItem passes a storage
    /// item id here.
    /// </summary>
    public static void removeUserExpNotifyForItemId(int id)
    {
        instance.conn.Execute("DELETE FROM UserExpirienceNotyfications WHERE item_id=?", id);
    }
	
	public static void removeUserExpNotifys(int id)
    {
        instance.conn.Execute("DELETE FROM UserExpirienceNotyfications WHERE id=?", id);
    }

    public static int addUserExpNotifys(UserExpirienceNotyfication p)
    {
        instance.conn.Insert(p);
        int lastId = instance.conn.ExecuteScalar<int>("SELECT last_insert_rowid()");
        p.id = lastId;
        return p.id;
    }

    public static void updateUserExpNotifys(UserExpirienceNotyfication si)
    {
        instance.conn.Update(si);
    }

    /// <summary>
    /// Rejects a show_time already behind Utils.localTime(), returning -1 with nothing written; a
    /// show_time equal to now passes. Example: 5 seconds in the past gives -5 and returns -1.
    /// </summary>
    public static int addOrUpdateUserExpNotifys(UserExpirienceNotyfication p)
    {
        if ((p.show_time - Utils.localTime()).TotalSeconds < 0)
        {
            Debug.Log("addOrUpdateUserExpNotifys not edded p.show_time = " + p.show_time);
            return -1;
        }
        if (p.id <= 0)
        {
            return addUserExpNotifys(p);
        }

        updateUserExpNotifys(p);

        return p.id;
    }

    #endregion

    #region Reminder

    public static List<Reminder> getRemindersJSON()
    {
        List<object> remsobj = GetValueOrDefaultObj<List<object>>("reminders", null);
        if (remsobj == null)
            return new List<Reminder>();

        List<Reminder> rems = new List<Reminder>();

        foreach (Dictionary<string, object> di in remsobj)
        {
            rems.Add(Reminder.FromDict(di));
        }
        return rems;
    }


    /// <summary>
    /// Counts ReminderDrugIds rows, one per drug link, not Reminders rows: a reminder with three
    /// drugs adds three.
    /// </summary>
    public static int getRemindersCount()
    {
        return instance.conn.ExecuteScalar<int>("SELECT Count(*) FROM ReminderDrugIds");
    }

    public static bool isInReminders(int drugId)
    {
        var list = instance.conn.Query<ReminderDrugId>("SELECT id FROM ReminderDrugIds WHERE drugId=?", drugId);
        return (list.Count > 0);
    }

    public static List<Reminder> getReminders()
    {
        List<Reminder> rems = instance.conn.Query<Reminder>("SELECT * FROM Reminders");
        foreach (Reminder rem in rems)
        {
            rem.getInfo();
        }
        return rems;
    }

    /// <summary>
    /// Only drugName is selected, so the other fields of each mapped row stay at defaults; only the
    /// names are returned.
    /// </summary>
    public static List<string> getNamesForReminder(int id)
    {
        var names = new List<string>();
        var list = instance.conn.Query<ReminderDrugName>("SELECT drugName FROM ReminderDrugNames WHERE remId=?", id);
        foreach (var i in list)
        {
            names.Add(i.drugName);
        }
        return names;
    }

    /// <summary>
    /// Same as getNamesForReminder but for drug ids; only drugId is selected.
    /// </summary>
    public static List<int> getIdsForReminder(int id)
    {
        var drugIds = new List<int>();

        var list = instance.conn.Query<ReminderDrugId>("SELECT drugId FROM ReminderDrugIds WHERE remId=?", id);

        foreach (var i in list)
        {
            drugIds.Add(i.drugId);
        }
        return drugIds;
    }

    public static List<ReminderNotification> getNotyfForReminder(int id)
    {
        return instance.conn.Query<ReminderNotification>("SELECT * FROM ReminderNotifications WHERE remId=? ", id);
    }

     /// <summary>
     /// p.id is set to the new rowid before the reminder goes to the notification scheduler.
     /// </summary>
     public static int addReminder(Reminder p)
     {
         instance.conn.Insert(p);
         int lastId = instance.conn.ExecuteScalar<int>("SELECT last_insert_rowid()");
         p.id = lastId;
         UserExpiriensNotifScheduler.instance.addReminderEvent(p);
         return p.id;
     }

    /// <summary>
    /// Child rows are rebuilt rather than compared: after the insert or update, every drug id, name
    /// and notification row for p.id is deleted and written again from p. For a new reminder
    /// addReminder runs first, so p.id already holds the rowid the children use.
    /// </summary>
    public static int addOrUpdateReminder(Reminder p)
    {
        if (p.id <= 0)
        {
            addReminder(p);
        }
        else
        {
            updateReminderItem(p);
        }

        instance.conn.Execute(" DELETE FROM ReminderDrugIds WHERE remId=?", p.id);
        instance.conn.Execute(" DELETE FROM ReminderDrugNames WHERE remId=?", p.id);
        instance.conn.Execute(" DELETE FROM ReminderNotifications WHERE remId=?", p.id);
        instance.conn.InsertAll(p.notyfications);
        foreach (var dId in p.ids)
        {
            instance.conn.Insert(new ReminderDrugId(p.id, dId));
        }
        foreach (var dName in p.names)
        {
            instance.conn.Insert(new ReminderDrugName(p.id, dName));
        }
        return p.id;
    }

    public static void updateReminderItem(Reminder p)
    {
        instance.conn.Update(p);
    }

    /// <summary>
    /// Only the parent row is deleted here; the reminders_delete trigger removes its child rows.
    /// </summary>
    public static void removeReminder(int id)
    {
        instance.conn.Execute("DELETE FROM Reminders WHERE id=?", id);

    }


    #endregion
    
    #region Storage

    /// <summary>
    /// Reads the pre-database storage list for the move; a missing key gives an empty list and each
    /// element must be a JSON object.
    /// </summary>
    public static List<StorageItem> getStorageItemsFromJson()
    {
        List<object> stobj = GetValueOrDefaultObj<List<object>>("StorageItems", null);
        if (stobj == null)
            return new List<StorageItem>();

        List<StorageItem> items = new List<StorageItem>();
        
        foreach (Dictionary<string, object> di in stobj)
        {
            items.Add(StorageItem.FromDict(di));
        }

        return items;
    }


    public static int  getStorageItemsCount()
    {
        return instance.conn.ExecuteScalar<int>("SELECT Count(*) FROM StorageItems");
    }

    public static bool isInStorage(int drugId)
    {
        var list = instance.conn.Query<StorageItem>("SELECT id FROM StorageItems WHERE drugId=?", drugId);
        return (list.Count > 0);
    }

    /// <summary>
    /// The row is read before the delete so its server_id is still known afterwards. Its
    /// notifications are then removed, the search index rebuilt, and, for a positive server_id, the
    /// server asked to delete it without waiting.
    /// </summary>
    public static void removeStorageItem(int id)
    {
        List<StorageItem> sis = instance.conn.Query<StorageItem>("SELECT * FROM StorageItems WHERE id=?", id);
        instance.conn.Execute("DELETE FROM StorageItems WHERE id=?", id);
        removeUserExpNotifyForItemId(id);
        StorageSearchController.instance.recreateIndex();
        if (sis.Count > 0 && sis[0].server_id > 0)
            ServerConnector.deleteDrugFromStorage(sis[0].server_id, (b) => { });
    }
    
     public static List<StorageItem> getStorageItems()
     {
         
         return instance.conn.Query<StorageItem>("SELECT * FROM StorageItems");
     }
     
     /// <summary>
     /// p.id is set from last_insert_rowid before p is passed on, so serverUpdate, the scheduler
     /// and the analytics event all see the stored id.
     /// </summary>
     public static int  addStorageItem(StorageItem p)
     {   
         instance.conn.Insert(p);
         int lastId = instance.conn.ExecuteScalar<int>("SELECT last_insert_rowid()");
         p.id = lastId;
         p.serverUpdate();
         UserExpiriensNotifScheduler.instance.addStorageEvent(p);
         StorageSearchController.instance.recreateIndex();

         Dictionary<string, object> parameters = new Dictionary<string, object>();
         parameters.Add("drug_name", p.drugName);
         Analitycs.sendEvent("drug_added_to_storage", parameters);
         
         return lastId;
     }

    /// <summary>
    /// Updates the row by its primary key and tells the scheduler; unlike addStorageItem the search
    /// index is not rebuilt.
    /// </summary>
    public static void updateStorageItem(StorageItem si)
    {
        instance.conn.Update(si);
        UserExpiriensNotifScheduler.instance.storageUpdateEvent(si);
    }
     
     public static int addOrUpdateStorageItem(StorageItem p)
     {
         if (p.id <= 0)
         {
             return addStorageItem(p);
         }

         updateStorageItem(p);
         
         return p.id;
     }
     

    #endregion
    
    #region Favorits
    /// <summary>
    /// Elements may be objects or bare numbers: objects go through FavoriteData.fromDictionary,
    /// anything else becomes a drug id through Convert.ToInt32. Example: [12, {...}] gives one
    /// favorite for drug 12 and one from the dictionary. A missing key gives an empty list.
    /// </summary>
    public static List<FavoriteData> getFavoritsJson()
    {
        List<FavoriteData> favs = new List<FavoriteData>();
        List<object> favs_obj = GetValueOrDefaultObj<List<object>>("favorites", new List<object>());
        foreach (var o in favs_obj)
        {
            if (o is Dictionary<string, object>)
            {
                favs.Add(FavoriteData.fromDictionary((Dictionary<string, object>)o));
            }
            else
            {
                favs.Add(new FavoriteData(Convert.ToInt32(o)));
            }
        }
        
        return favs;
    }

    public static int getFavoritesCount()
    {
        return instance.conn.ExecuteScalar<int>("SELECT Count(*) FROM FavoriteTable");
    }

    /// <summary>
    /// Checks drugId first, so a drug already in favorites is not inserted or sent twice.
    /// </summary>
    public static void addToFavorite(int drugId)
    {
        if (!isInFavorite(drugId))
        {
            FavoriteData fd = new FavoriteData(drugId);
            instance.conn.Insert(fd);
            fd.serverUpdate();
            UserExpiriensNotifScheduler.instance.addFavoriteEvent(drugId);
        }
    }

    public static void removeFromFavorite(int drugId)
    {
        List<FavoriteData> fds = instance.conn.Query<FavoriteData>("SELECT * FROM FavoriteTable WHERE drugId=?", drugId);
        instance.conn.Execute("DELETE FROM FavoriteTable WHERE drugId=?", drugId);

        // The local row is removed first. The server record, when there is one, is deleted without
        // waiting and its result is ignored.
        if (fds.Count > 0 && fds[0].serverId > 0)
            ServerConnector.deleteDrugFromFavorites(fds[0].serverId, (b) => { });
    }

    public static bool isInFavorite(int drugId)
    {
        var list = instance.conn.Query<FavoriteData>("SELECT drugId FROM FavoriteTable WHERE drugId=?", drugId);
        return (list.Count > 0);
    }

    public static void saveFavoriteItem(FavoriteData fd)
    {
        instance.conn.Update(fd);
    }

    public static List<FavoriteData> getFavorits()
    {
        return instance.conn.Query<FavoriteData>("SELECT * FROM FavoriteTable");
    }
        
    #endregion

    #region Shop
    public static int getBoughtCount()
    {
        return instance.conn.ExecuteScalar<int>("SELECT Count(*) FROM BoughtItems");
    }

    /// <summary>
    /// Used by addShopItem so each transaction id is recorded once.
    /// </summary>
    public static bool isTransactionExist(string transactionId)
    {
        return (instance.conn.Query<BoughtItem>("SELECT id FROM BoughtItems WHERE transactionId=?", transactionId).Count > 0);
    }

    /// <returns> 0 всё ок, 1 такой товар есть, 2 такой товар не найден</returns>
    public static int addShopItem(string inapp_id, string transactionId, string receipt, DateTime boughtTime, DateTime exparationTime, bool testPeriod)
    {
        // The unknown-product check runs before the duplicate check, so an unknown inapp_id
        // returns 2 even for a transaction already recorded.
        ShopItem item = ShopConfig.instance.getShopItemForInappId(inapp_id);
        if (item == null)
        {
            Debug.Log("addShopItem not added 2 " + inapp_id + ", transactionId = " + transactionId);
            return 2;
        }

        if (isTransactionExist(transactionId))
        {
            Debug.Log("addShopItem not added " + inapp_id + ", transactionId = " + transactionId);
            return 1;
        }
        
        Debug.Log("add item !!!! " + inapp_id + ", transactionId = " + transactionId);

        // inapp_id is copied from the config item, not from the argument.
        BoughtItem boughtItem = new BoughtItem();
        boughtItem.inapp_id = item.inapp_id;
        boughtItem.boughtTime = boughtTime;
        boughtItem.receipt = receipt;
        boughtItem.transactionId = transactionId;
        boughtItem.testPeriod = testPeriod;
        boughtItem.endTime = exparationTime;

        instance.conn.Insert(boughtItem);

        return 0;
    }

    public static void updateShopItem(BoughtItem boughtItem)
    {
        instance.conn.Update(boughtItem);
    }
    
    public static List<BoughtItem> getBoughtItems()
    {
        return instance.conn.Query<BoughtItem>("SELECT * FROM BoughtItems");
    }

    /// <summary>
    /// Selects the row or rows with the latest endTime; stored as ticks, a larger value is later.
    /// When several share it, only the first returned is checked, and it counts only while
    /// getLeftSeconds is above 0; otherwise null.
    /// </summary>
    public static BoughtItem getCurrentSubscription()
    {
        List<BoughtItem> list = instance.conn.Query<BoughtItem>("SELECT * FROM BoughtItems WHERE endTime = (SELECT max(endTime) FROM BoughtItems)");
        if (list.Count > 0)
        {
            if (list[0].getLeftSeconds() > 0)
            {
                return list[0];
            }

            return null;
        }
        return null;
    }

    #endregion

    #region Search
    
    /// <summary>
    /// Reads six slots, paramName0 to paramName5, skipping empty ones, so the list runs oldest
    /// first.
    /// </summary>
    private static List<string> getLastParamSearches(string paramName)
    {
        List<string> result = new List<string>();
        for (int i = 0; i <= 5; i++)
        {
            string searchData = GetValueOrDefaultObj<string>(paramName + i, string.Empty);
            if (searchData.Length > 0)
            {
                result.Add(searchData);
            }
        }

        return result;

    }
    
    /// <summary>
    /// Writes value[i] to slot i; slots past value.Count keep whatever they held.
    /// </summary>
    private static void setLastParamSearches(List<string> value, string paramName)
    {
        for (int i = 0; i < value.Count; i++)
        {
            AddOrUpdateValueObj<string>(paramName + i, value[i]);
        }
    }
    
    /// <summary>
    /// Moves s to the newest end: an equal entry is removed first, s is appended, then the oldest
    /// drop while more than six remain. Example: [a,b,c] plus b gives [a,c,b].
    /// </summary>
    private static void addLastParamSearches(string s, string paramName)
    {
        List<string> list = getLastParamSearches(paramName);
        for (int i = 0; i < list.Count; i++)
        {
            if (list[i].Equals(s))
            {
                list.RemoveAt(i);
                break;
            }
        }

        list.Add(s);
        while (list.Count > 6)
        {
            list.RemoveAt(0);
        }
        setLastParamSearches(list,paramName);
    }

    /// <summary>
    /// Checks the cached field only; it does not load the active profile from the database, so
    /// nothing is added before that cache is filled.
    /// </summary>
    public static void addSearchForActiveProfile(SearchData sd)
    {
        
        if (activeProfile != null)
        {
            activeProfile.addSearch(sd);
        }
    }

    #endregion

    #region otherParams
    
    /// <summary>
    /// Fixed file name under Application.persistentDataPath; the constructor opens it.
    /// </summary>
    private static string DatabasePath {
        get {
            var DatabaseName = "Save.db3";

            return Application.persistentDataPath + "/" + DatabaseName;
        }
    }

    public static void setVersionIsOk(bool t = true)
    {
        PlayerPrefs.SetInt("VersionIsOk", (t) ? 1 : 0);
    }

    /// <summary>
    /// Kept directly in PlayerPrefs, outside userInfo, so save() and setSave leave it alone; unset
    /// reads as true.
    /// </summary>
    public static bool getVersionIsOk()
    {
        return (PlayerPrefs.GetInt("VersionIsOk", 1) == 1);
    }

    /// <summary>
    /// Read then write on a PlayerPrefs int that starts at 1: the first call stores 2.
    /// </summary>
    public static void increaceEventNumber()
    {
        PlayerPrefs.SetInt("EventNumber", getEventNumber() + 1);
    }

    public static int getEventNumber()
    {
        return PlayerPrefs.GetInt("EventNumber", 1);
    }

    /// <summary>
    /// Three PlayerPrefs keys per product: the display string under itemId itself, plus itemId +
    /// "_curency" and itemId + "_value".
    /// </summary>
    public static void setCost(string itemId, string costStr, float value, string curency)
    {
        PlayerPrefs.SetString(itemId, costStr);
        PlayerPrefs.SetString(itemId + "_curency", curency);
        PlayerPrefs.SetFloat(itemId + "_value", value);
    }

    public static string getCost(string inappId)
    {
        return PlayerPrefs.GetString(inappId, string.Empty);
    }

    /// <summary>
    /// 0 when no value was ever set for this product.
    /// </summary>
    public static float getCostValue(string inappId)
    {
        return PlayerPrefs.GetFloat(inappId + "_value", 0f);
    }

    #endregion
    
}
