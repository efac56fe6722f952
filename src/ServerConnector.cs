/*
 * Most static methods here build an address from url, send it through WebLoader.instanse and
 * report the outcome through one of the delegates declared below. When a fire-and-forget call
 * fails, it is appended to serverRequests as a ServerRequest and written to PlayerPrefs. Awake
 * loads that queue again and updateServerStatus replays it until the server answers with 204 or
 * lower. Callbacks reach the queue through the static instance, so this component must have run
 * Awake before any failing call completes. appStart fetches the device location and starts the
 * sync pass, and appStop persists the queue.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

using MiniJSON;

/// <summary>
/// Callback shapes for the request methods below; each method chooses its own failure value, such
/// as false, -1 or null.
/// </summary>
public delegate void EventDelegateBool(bool result);
public delegate void EventDelegateComments(List<CommentData> comments);
public delegate void EventDelegateData(Dictionary<string, object> data);
public delegate void EventDelegateDataBool(Dictionary<string, object> data, bool result);
public delegate void EventDelegateFileData(byte[] data);
public delegate void EventDelegateFloat(float value);
public delegate void EventDelegateNumber(int number);
public delegate void EventDelegateReview(ReviewData review);
public delegate void EventDelegateReviews(List<ReviewData> reviews);

public class ServerConnector : MonoBehaviour
{
    /// <summary>
    /// Assigned in Awake. Static request callbacks use it to queue failed calls, so it must be set
    /// before any of them completes.
    /// </summary>
    public static ServerConnector instance = null;




    /// <summary>
    /// Receives the description text, or an empty string when the response lacks it.
    /// </summary>
    public delegate void loadOfficialDescriptionDel(string responce);

    /// <summary>
    /// Calls waiting to be retried, persisted under the PlayerPrefs key "serverRequests" as a JSON
    /// list of ServerRequest dictionaries.
    /// </summary>
    private List<ServerRequest> serverRequests = new List<ServerRequest>();

    #region Web Test API

    /// <summary>
    /// Base address for the relative paths below; every path appended to it must start with a
    /// slash.
    /// </summary>
    public static string url { get { return "http://api.medkit-app.example"; } }

    #endregion

    

    #region Unity Default Methods

    /// <summary>
    /// Registers the singleton and restores the queue saved by an earlier session.
    /// </summary>
    public void Awake()
    {
        instance = this;

        loadServerRequests();
    }

    public void Start()
    {
    }
    #endregion



    /// <summary>
    /// Reads the stored JSON array with "[]" as the default, so a first run yields an empty queue.
    /// Each element is rebuilt with ServerRequest.FromDict and appended to whatever the list
    /// already holds.
    /// </summary>
    private void loadServerRequests()
    {
        string requestDataStr = PlayerPrefs.GetString("serverRequests", "[]");
        List<object> requestData = Json.Deserialize(requestDataStr) as List<object>;

        foreach(object obj in requestData)
        {
            serverRequests.Add(ServerRequest.FromDict((Dictionary<string, object>)obj));
        }
    }


    /// <summary>
    /// Serializes the whole queue, then calls PlayerPrefs.Save so the write is flushed immediately
    /// instead of at application exit.
    /// </summary>
    private void saveServerRequests()
    {
        List<object> requestData = new List<object>();

        foreach (ServerRequest sr in serverRequests)
        {
            requestData.Add(sr.ToDict());
        }

        PlayerPrefs.SetString("serverRequests", Json.Serialize(requestData));

        PlayerPrefs.Save();
    }





    /// <summary>
    /// Sends the location lookup and then starts the sync pass. updateServerStatus is called right
    /// after the lookup is sent and does not depend on its result.
    /// </summary>
    public void appStart()
    {
        // The location fields in Saves change only when the response parses and reports success.
        // An exception or any other status keeps the previous values, which createUser and
        // updateUser send later.
        WebLoader.instanse.sendRequestGet("http://ip-api.com/json", delegate (long responceCode, string responceData)
        {
            GeoData gd = null;

            try
            {
                gd = GeoData.FromString(responceData);
            }
            catch (Exception)
            {
                return;
            }

            if (gd == null) { return; }
            if (gd.status != GeoData.SuccessResult) { return; }

            Saves.country = gd.country;
            Saves.city = gd.city;
            Saves.regionName = gd.regionName;
        });

        updateServerStatus();
    }

    /// <summary>
    /// Persists the queue so requests that failed during this session are retried on the next
    /// start.
    /// </summary>
    public void appStop()
    {
        saveServerRequests();
    }

    /// <summary>
    /// Does nothing until Saves.userId is positive. It then asks each profile, storage item and
    /// favorite to sync itself, and replays each queued request.
    /// </summary>
    private void updateServerStatus()
    {
        if(Saves.userId <= 0) {
            return;
        }

        List<Profile> profiles = Saves.getProfiles();

        foreach(Profile pr in profiles)
        {
            pr.serverUpdate();
        }

        List<StorageItem> storageItems = Saves.getStorageItems();

        foreach (StorageItem si in storageItems)
        {
            si.serverUpdate();
        }

        foreach (FavoriteData fd in Saves.getFavorits())
        {
            fd.serverUpdate();
        }

        foreach(ServerRequest sr in serverRequests)
        {
            // Each callback captures its own sr, because foreach gives a fresh variable per
            // iteration, so a response removes exactly the request that produced it.
            WebLoader.GetResponseData getResponseData = delegate (long responceCode, string dataStr)
            {
                Dictionary<string, object> prevResponse = null;
                // If the body does not parse to an object, prevResponse stays null and only the
                // status code decides.
                try
                {
                    prevResponse = (Dictionary<string, object>)Json.Deserialize(dataStr);
                }
                catch (Exception)
                {

                }

                bool isAptekaServerError = false;

                if (prevResponse != null && prevResponse.ContainsKey("type"))
                {
                    // A response whose "type" field contains "yii" counts as a final rejection, so
                    // the request is dropped instead of being retried on every pass.
                    isAptekaServerError = prevResponse["type"].ToString().Contains("yii");
                }

                // Codes up to 204 count as delivered and any other code keeps the entry for the
                // next pass. For example, 201 removes the request and saves the queue at once,
                // while 500 leaves it queued.
                if (responceCode <= 204 || isAptekaServerError)
                {
                    serverRequests.Remove(sr);

                    saveServerRequests();
                }
            };

            // A queued request replays with its stored method; POST and PUT resend the stored
            // body, GET and DELETE send none.
            switch(sr.method)
            {
                case RequestMethod.Post:
                    WebLoader.instanse.sendRequestPost(sr.url, sr.data, getResponseData);
                break;
                case RequestMethod.Get:
                    WebLoader.instanse.sendRequestGet(sr.url, getResponseData);
                break;
                case RequestMethod.Put:
                    WebLoader.instanse.sendRequestPut(sr.url, sr.data, getResponseData);
                break;
                case RequestMethod.Delete:
                    WebLoader.instanse.sendRequestDelete(sr.url, getResponseData);
                break;
            }
        }
    }


    #region Aptechka Server Methods

    /// <summary>
    /// Calls back with true only when the server answers 404, meaning it has no record for this app
    /// id. Any other code, including 200, gives false.
    /// </summary>
    static public void checkUserId(string userId, EventDelegateBool del)
    {
        string relUrl = url + "/users/app-id/" + userId;
        WebLoader.instanse.sendRequestGet(relUrl, delegate (long responceCode, string responceData) {

            del(responceCode == 404);

        });
    }

    /// <summary>
    /// Registers this install as a new server user with device details, push settings and location,
    /// then calls back with the new id or -1.
    /// </summary>
    static public void createUser(EventDelegateNumber del)
    {
        string createTime = string.Format("{0:yyyy-MM-dd}", Saves.firstStartTime);
        string timezone = System.DateTime.UtcNow.ToString("zzz");
        string sessionsCount = Saves.sessionNumber.ToString();
        string device = SystemInfo.deviceModel;
        string platform = "android";
        string os = SystemInfo.operatingSystem;
        string language = Localization.systemLanguage();
        string appUserId = Saves.appUserId;
        bool reviewPushActive = Saves.reviewPushActive;
        bool commentPushActive = Saves.commentPushActive;
        bool pushActive = Saves.pushActive;
        string pushToken = Saves.pushToken;
        // token_active is sent as either true or false here, depending on whether a push token is
        // stored.
        bool tokenActive = pushToken.Length > 0;

        // The whole local save is uploaded as one string, and getUserForMigrate reads it back from
        // all_data.
        string allDataStr = Saves.getStrSave();

        Dictionary<string, object> data = new Dictionary<string, object>{
            {"created", createTime},
            {"timezone", timezone},
            {"sessions_count", sessionsCount},
            {"device", device},
            {"platform", platform},
            {"os", os},
            {"language", language},
            {"country", Saves.country},
            {"city", Saves.city},
            {"app_user_id", appUserId },
            {"review_push_notification", reviewPushActive },
            {"comment_push_notification", commentPushActive },
            {"push_notification", pushActive },
            {"push_token", pushToken },
            {"token_active", tokenActive },
            {"all_data", allDataStr }
        };

        string relUrl = url + "/users";

        WebLoader.instanse.sendRequestPost(relUrl, data, delegate (long responceCode, string dataStr) {

            // Codes up to 201 are success, but the body must also be an object with an "id".
            // Otherwise the raw body goes to analytics and the caller gets -1.
            if(responceCode <= 201)
            {
                Dictionary<string, object> responceData = (Dictionary<string, object>)Json.Deserialize(dataStr);
                if(responceData != null && responceData.ContainsKey("id"))
                {
                    // del runs before updateServerStatus, so if the caller stores the id in
                    // Saves.userId, the sync pass sees it and is not skipped.
                    del(System.Convert.ToInt32(responceData["id"]));
                    instance.updateServerStatus();
                }
                else
                {
                    string analEvent = "server_error";

                    Dictionary<string, object> parameters = new Dictionary<string, object>
                    {
                        {"event", "create_user"},
                        {"data", dataStr}
                    };

                    Analitycs.sendEvent(analEvent, parameters);

                    del(-1);
                }
            }
            else
            {
                del(-1);
            }
            
        });
    }

    /// <summary>
    /// Fetches a user by server id and returns its all_data save, parsed into a dictionary. The
    /// callback gets (data, true) on success, and (null, false) for a code above 201, a missing
    /// field or a parse exception.
    /// </summary>
    static public void getUserForMigrate(int serverId, EventDelegateDataBool del)
    {
        string relUrl = url + "/users/" + serverId;

        WebLoader.instanse.sendRequestGet(relUrl, delegate (long responceCode, string responceData) {

            if (responceCode <= 201)
            {
                try
                {
                    Dictionary<string, object> responceDict = (Dictionary<string, object>)Json.Deserialize(responceData);
                    if (responceDict != null && responceDict.ContainsKey("all_data"))
                    {
                        string allDataStr = responceDict["all_data"].ToString();

                        Debug.Log("allDataStr 1 = " + allDataStr);
                        // all_data arrives as a JSON string nested inside the response, so it is
                        // deserialized a second time.
                        Dictionary<string, object> allData = (Dictionary<string, object>)Json.Deserialize(allDataStr);

                        del(allData, true);
                    }
                    else
                    {
                        del(null, false);
                    }
                }
                catch (Exception e)
                {
                    // Cast or parse failures are sent to analytics and the console with the
                    // exception message and stack trace before failure is reported.
                    string analEvent = "server_error";

                    Dictionary<string, object> parameters = new Dictionary<string, object>
                    {
                        {"event", "create_user"},
                        {"data", responceData},
                        {"exception", e.Message},
                        {"StackTrace", e.StackTrace}
                    };

                    Analitycs.sendEvent(analEvent, parameters);

                    Debug.Log("create_user exception Message:" + e.Message + ", StackTrace: " + e.StackTrace);

                    if (del != null)
                    {
                        del(null, false);
                    }
                }
            }
            else
            {
                del(null, false);
            }


        });
    }

    /// <summary>
    /// Reports a login with the device's timezone offset. A negative Saves.userId fails at once
    /// without a request, while zero is still sent.
    /// </summary>
    static public void loginUser(EventDelegateBool del)
    {
        if(Saves.userId < 0)
        {
            del(false);
            return;
        }

        string relUrl = url + "/users/log-in/" + Saves.userId;

        // The "zzz" format gives a signed hours:minutes offset string.
        string timezone = System.DateTime.UtcNow.ToString("zzz");

        Dictionary<string, object> data = new Dictionary<string, object>{
            {"timezone", timezone }
        };

        WebLoader.instanse.sendRequestPost(relUrl, data, delegate (long responceCode, string dataStr) {

            del(responceCode <= 201);
            
        });
    }

    /// <summary>
    /// Uploads current push settings, location and the full local save to the existing user record
    /// with PUT. A failure is reported as false and is not queued.
    /// </summary>
    static public void updateUser(EventDelegateBool del)
    {
        if (Saves.userId < 0)
        {
            del(false);
            return;
        }

        bool pushActive = Saves.pushActive;
        bool reviewPushActive = Saves.reviewPushActive;
        bool commentPushActive = Saves.commentPushActive;
        string pushToken = Saves.pushToken;

        string allDataStr = Saves.getStrSave();

        Dictionary<string, object> data = new Dictionary<string, object>{
            {"push_notification", pushActive},
            {"push_token", pushToken},
            {"review_push_notification", reviewPushActive},
            {"comment_push_notification", commentPushActive},
            {"country", Saves.country},
            {"city", Saves.city},
            {"all_data", allDataStr }
        };

        // token_active is added only when a token exists, so an empty token leaves the field out
        // rather than sending false.
        if(pushToken.Length > 0) {
            data.Add(
                "token_active", true
            );
        }

        string relUrl = url + "/users/" + Saves.userId;

        WebLoader.instanse.sendRequestPut(relUrl, data, delegate (long responceCode, string responceData) {

            del(responceCode <= 201);

        });
    }

    /// <summary>
    /// DELETE succeeds on codes up to 204, which includes a No Content reply. A failure here is not
    /// queued.
    /// </summary>
    static public void deleteProfile(int sid, EventDelegateBool del)
    {
        string relUrl = url + "/profiles/" + sid;
        WebLoader.instanse.sendRequestDelete(relUrl, delegate (long responceCode, string responceData) {

            del(responceCode <= 204);
        });
    }

    /// <summary>
    /// Creates the server record for a profile and calls back with its new id or -1. It needs a
    /// non-negative Saves.userId and an active profile, because is_active compares this profile's
    /// id with the active one's.
    /// </summary>
    static public void createProfile(Profile pr, EventDelegateNumber del)
    {
        if(Saves.userId < 0) {
            del(-1);
            return;
        }

        Profile apr = Saves.getActiveProfile();

        if(apr == null)
        {
            Debug.Log("createProfile apr == null");
            del(-1);
            return;
        }

        string createTime = string.Format("{0:yyyy-MM-dd}", pr.createTime);

        bool isActive = pr.id == apr.id;

        string name = pr.name;

        // gender 1 maps to "male"; every other value, including 0, maps to "female".
        string sex = pr.gender == 1 ? "male" : "female";

        int age = pr.age;

        // The profile's own region name is sent as city, not the location stored in Saves.
        string city = pr.regionData.RegionName;


        Dictionary<string, object> data = new Dictionary<string, object>{
            {"user_id", Saves.userId},
            {"created", createTime},
            {"is_active", isActive},
            {"name", name},
            {"sex", sex},
            {"age", age},
            {"city", city}
        };

        string relUrl = url + "/profiles";


        WebLoader.instanse.sendRequestPost(relUrl, data, delegate (long responceCode, string dataStr) {

            if(responceCode <= 201)
            {
                Dictionary<string, object> responceData = Json.Deserialize(dataStr) as Dictionary<string, object>;

                if(responceData != null && responceData.ContainsKey("id")) {
                    del(System.Convert.ToInt32(responceData["id"]));
                }
                else
                {
                    string analEvent = "server_error";

                    Dictionary<string, object> parameters = new Dictionary<string, object>
                    {
                        {"event", "create_profile"},
                        {"data", dataStr}
                    };

                    Analitycs.sendEvent(analEvent, parameters);

                    del(-1);
                }
            }
            else
            {
                del(-1);
            }


        });
    }

    /// <summary>
    /// Logs a search for a profile that already has a server id. A failure is reported as false and
    /// the same body is queued for replay.
    /// </summary>
    static public void createSearchHistory(Profile pr, SearchData sd, EventDelegateBool del)
    {
        if(pr.server_id < 0) {
            del(false);
            return;
        }

        Dictionary<string, object> data = new Dictionary<string, object>{
            {"profile_id", pr.server_id},
            {"type", sd.type.ToString()},
            {"category", sd.category},
            {"query", sd.getStringForTexts()},
            {"result", sd.resultCount}
        };

        string relUrl = url + "/search-histories";
        WebLoader.instanse.sendRequestPost(relUrl, data, delegate (long responceCode, string dataStr) {

            del(responceCode <= 201);

            // The queue stores the same data dictionary object, so the request is persisted
            // exactly as it was sent.
            if (responceCode > 201)
            {
                instance.serverRequests.Add(new ServerRequest(relUrl, data, RequestMethod.Post));
                instance.saveServerRequests();
            }
        });        
    }

    /// <summary>
    /// Sends a dosing schedule. daily_norm joins time_config with the dose times: dose_per_day 2
    /// with time_1 480 and time_2 1200 gives "08:00 20:00 ", trailing space included.
    /// </summary>
    static public void createSchame(Reminder _reminder, EventDelegateBool del)
    {
        string time = string.Empty;
        DateTime time_node = DateTime.UtcNow;

        if (_reminder.dose_per_day >= 1)
        {
            // Each time is rebuilt from the date of time_node, so every value counts minutes from
            // midnight and is not added to the previous dose. Only hours and minutes are
            // formatted.
            time_node = time_node.Date.AddMinutes(_reminder.time_1);
            time += string.Format("{0:HH:mm}", time_node) + " ";
        }
        if (_reminder.dose_per_day >= 2)
        {
            time_node = time_node.Date.AddMinutes(_reminder.time_2);
            time += string.Format("{0:HH:mm}", time_node) + " ";
        }
        // A dose_per_day above 3 still produces only three times.
        if (_reminder.dose_per_day >= 3)
        {
            time_node = time_node.Date.AddMinutes(_reminder.time_3);
            time += string.Format("{0:HH:mm}", time_node) + " ";
        }

        Dictionary<string, object> data = new Dictionary<string, object>{
            {"title", _reminder.namesStr()},
            {"pieces", _reminder.dose_count},
            {"daily_norm", _reminder.time_config + " " + time},
            {"periodicity", _reminder.periodical},
            {"time", _reminder.days_length}
        };

        string relUrl = url + "/using-schemas";

        WebLoader.instanse.sendRequestPost(relUrl, data, delegate (long responceCode, string dataStr) {

            del(responceCode <= 201);

            if (responceCode > 201)
            {
                instance.serverRequests.Add(new ServerRequest(relUrl, data, RequestMethod.Post));
                instance.saveServerRequests();
            }
        });
    }


    

    /// <summary>
    /// Deletes a storage item by server id. Codes up to 204 succeed, and anything else queues a
    /// bodyless DELETE for replay.
    /// </summary>
    static public void deleteDrugFromStorage(int sid, EventDelegateBool del)
    {
        string relUrl = url + "/users-drugs/" + sid;
        WebLoader.instanse.sendRequestDelete(relUrl, delegate (long responceCode, string responceData) {

            del(responceCode <= 204);

            if (responceCode > 204)
            {
                instance.serverRequests.Add(new ServerRequest(relUrl, null, RequestMethod.Delete));
                instance.saveServerRequests();
            }
        });
    }

    /// <summary>
    /// Adds a drug to the user's storage and calls back with its server id or -1. A body without an
    /// id is reported to analytics, but the request is never queued.
    /// </summary>
    static public void createDrugInStorage(StorageItem si, EventDelegateNumber del)
    {
        Dictionary<string, object> data = new Dictionary<string, object>{
            {"user_id", Saves.userId},
            {"drug_id", si.drugId},
            {"title", si.drugName}
        };

        string relUrl = url + "/users-drugs";

        WebLoader.instanse.sendRequestPost(relUrl, data, delegate (long responceCode, string dataStr) {

            if (responceCode <= 201)
            {
                Dictionary<string, object> responceData = Json.Deserialize(dataStr) as Dictionary<string, object>;

                if (responceData != null && responceData.ContainsKey("id"))
                {
                    del(System.Convert.ToInt32(responceData["id"]));
                }
                else
                {
                    string analEvent = "server_error";

                    Dictionary<string, object> parameters = new Dictionary<string, object>
                    {
                        {"event", "create_drug_in_storage"},
                        {"data", dataStr}
                    };

                    Analitycs.sendEvent(analEvent, parameters);

                    del(-1);
                }
            }
            else
            {
                del(-1);
            }


        });
    }

    /// <summary>
    /// Deletes a favorite by server id, queuing a bodyless DELETE when the code is above 204.
    /// </summary>
    static public void deleteDrugFromFavorites(int sid, EventDelegateBool del)
    {
        string relUrl = url + "/users-favourites/" + sid;
        WebLoader.instanse.sendRequestDelete(relUrl, delegate (long responceCode, string responceData) {

            del(responceCode <= 204);

            if (responceCode > 204)
            {
                instance.serverRequests.Add(new ServerRequest(relUrl, null, RequestMethod.Delete));
                instance.saveServerRequests();
            }

        });
    }

    /// <summary>
    /// Adds a favorite and calls back with its server id or -1. As in createDrugInStorage, a
    /// failure is not queued.
    /// </summary>
    static public void addDrugInFavorites(int drugId, EventDelegateNumber del)
    {
        Dictionary<string, object> data = new Dictionary<string, object>{
            {"user_id", Saves.userId},
            {"drug_id", drugId}
        };

        string relUrl = url + "/users-favourites";

        WebLoader.instanse.sendRequestPost(relUrl, data, delegate (long responceCode, string dataStr) {

            if (responceCode <= 201)
            {
                Dictionary<string, object> responceData = Json.Deserialize(dataStr) as Dictionary<string, object>;

                if (responceData != null && responceData.ContainsKey("id"))
                {
                    del(System.Convert.ToInt32(responceData["id"]));
                }
                else
                {
                    string analEvent = "server_error";

                    Dictionary<string, object> parameters = new Dictionary<string, object>
                    {
                        {"event", "create_drug_in_storage"},
                        {"data", dataStr}
                    };

                    Analitycs.sendEvent(analEvent, parameters);

                    del(-1);
                }
            }
            else
            {
                del(-1);
            }


        });
    }


    /// <summary>
    /// Requests a banner for a placement. The callback gets the parsed object for codes up to 204,
    /// and null for a negative user id, another code or a body that is not an object.
    /// </summary>
    static public void getAdv(AdvType advType, EventDelegateData del)
    {
        if(Saves.userId < 0)
        {
            del(null);
            return;
        }

        string advTypeStr = string.Empty;

        // Only main and search produce a path segment; any other AdvType leaves it empty.
        switch(advType)
        {
            case AdvType.main:
                advTypeStr = "main";
            break;
            case AdvType.search:
                advTypeStr = "search";
            break;
        }

        string relUrl = url + "/advertising-campaigns/get-banner/" + advTypeStr + "/" + Saves.userId;

        WebLoader.instanse.sendRequestGet(relUrl, delegate (long responceCode, string responceData) {

            Dictionary<string, object> responceDict = null;

            if(responceCode <= 204)
            {
                try
                {
                    responceDict = Json.Deserialize(responceData) as Dictionary<string, object>;
                }
                catch
                {

                }
            }

            del(responceDict);

        });
    }

    /// <summary>
    /// Counts a banner view. A failure is queued as a bodyless POST, so the view is still counted
    /// on a later sync.
    /// </summary>
    static public void increaseAdvView(int advId, EventDelegateBool del)
    {
        if (Saves.userId < 0)
        {
            del(false);
            return;
        }

        string realUrl = url + "/advertising-campaigns/view-banner/" + Saves.userId + "/" + advId;

        WebLoader.instanse.sendRequestPost(realUrl, null, delegate (long responceCode, string dataStr)
        {
            del(responceCode <= 201);

            if(responceCode > 201)
            {
                instance.serverRequests.Add(new ServerRequest(realUrl, null, RequestMethod.Post));
                instance.saveServerRequests();
            }
        });
    }

    /// <summary>
    /// Counts a banner click, with the same queuing on failure as increaseAdvView.
    /// </summary>
    static public void increaseAdvClick(int advId, EventDelegateBool del)
    {
        if (Saves.userId < 0)
        {
            del(false);
            return;
        }

        string realUrl = url + "/advertising-campaigns/click-banner/" + Saves.userId + "/" + advId;

        WebLoader.instanse.sendRequestPost(realUrl, null, delegate (long responceCode, string dataStr)
        {
            del(responceCode <= 201);

            if (responceCode > 201)
            {
                instance.serverRequests.Add(new ServerRequest(realUrl, null, RequestMethod.Post));
                instance.saveServerRequests();
            }
        });
    }

    /// <summary>
    /// Downloads a file from a server-relative path. The bytes go straight to loadingEndDel, and
    /// progress reports are ignored.
    /// </summary>
    static public void loadImage(string imgUrl, EventDelegateFileData loadingEndDel)
    {
        string relUrl = url + imgUrl;

        WebLoader.instanse.loadFile(relUrl, 
            delegate (byte[] res) {

                loadingEndDel(res);

            }, 
            delegate (float p) { 
                
            });
    }

    /// <summary>
    /// Marks a push as delivered with a bodyless PUT, which is queued for replay when the code is
    /// above 201.
    /// </summary>
    static public void pushDelevery(int pushId, EventDelegateBool del)
    {
        if (Saves.userId < 0)
        {
            del(false);
            return;
        }

        string realUrl = url + "/push-campaigns/delivered/" + Saves.userId + "/" + pushId;

        WebLoader.instanse.sendRequestPut(realUrl, null, delegate (long responceCode, string responceData)
        {
            del(responceCode <= 201);

            if (responceCode > 201)
            {
                instance.serverRequests.Add(new ServerRequest(realUrl, null, RequestMethod.Put));
                instance.saveServerRequests();
            }
        });
    }

    /// <summary>
    /// Marks a push as opened, queued for replay when the code is above 201.
    /// </summary>
    static public void pushOpened(int pushId, EventDelegateBool del)
    {
        if (Saves.userId < 0)
        {
            del(false);
            return;
        }

        string realUrl = url + "/push-campaigns/opened/" + Saves.userId + "/" + pushId;

        WebLoader.instanse.sendRequestPut(realUrl, null, delegate (long responceCode, string responceData) {

            del(responceCode <= 201);

            if (responceCode > 201)
            {
                instance.serverRequests.Add(new ServerRequest(realUrl, null, RequestMethod.Put));
                instance.saveServerRequests();
            }
        });
    }

    /// <summary>
    /// Marks a mail as opened, queued for replay when the code is above 201.
    /// </summary>
    static public void mailOpened(int mailId, EventDelegateBool del)
    {
        if (Saves.userId < 0)
        {
            del(false);
            return;
        }

        string realUrl = url + "/mail-campaigns/opened/" + Saves.userId + "/" + mailId;

        WebLoader.instanse.sendRequestPut(realUrl, null, delegate (long responceCode, string responceData) {

            del(responceCode <= 201);

            if (responceCode > 201)
            {
                instance.serverRequests.Add(new ServerRequest(realUrl, null, RequestMethod.Put));
                instance.saveServerRequests();
            }
        });
    }

    /// <summary>
    /// Returns the parsed response body and does not queue failures. The callback gets null for a
    /// negative user id, a code above 201 or a body that is not an object.
    /// </summary>
    static public void mailDelivered(int mailId, EventDelegateData del)
    {
        if (Saves.userId < 0)
        {
            del(null);
            return;
        }

        string realUrl = url + "/mail-campaigns/delivered/" + Saves.userId + "/" + mailId;

        WebLoader.instanse.sendRequestPut(realUrl, null, delegate (long responceCode, string responceData) {

            if (responceCode <= 201)
            {
                Dictionary<string, object> responce = null;
                try
                {
                    responce = (Dictionary<string, object>)Json.Deserialize(responceData);
                }
                catch
                {

                }

                del(responce);
            }
            else
            {
                del(null);
            }
        });
    }

    /// <summary>
    /// Marks a mail link as clicked, queued for replay when the code is above 201.
    /// </summary>
    static public void mailClicked(int mailId, EventDelegateBool del)
    {
        if (Saves.userId < 0)
        {
            del(false);
            return;
        }

        string realUrl = url + "/mail-campaigns/clicked/" + Saves.userId + "/" + mailId;

        WebLoader.instanse.sendRequestPut(realUrl, null, delegate (long responceCode, string responceData) {

            del(responceCode <= 201);

            if (responceCode > 201)
            {
                instance.serverRequests.Add(new ServerRequest(realUrl, null, RequestMethod.Put));
                instance.saveServerRequests();
            }
        });
    }

    /// <summary>
    /// Posts a new review with the values as given. A failed post is queued together with its body.
    /// </summary>
    static public void addReview(int drugId, int rating, int weight, string sender, string message, EventDelegateBool del)
    {
        Dictionary<string, object> data = new Dictionary<string, object>{
            {"user_id", Saves.userId},
            {"drug_id", drugId},
            {"sender", sender},
            {"weight", weight},
            {"grade", rating},
            {"text", message}
        };

        string realUrl = url + "/drug-reviews";

        WebLoader.instanse.sendRequestPost(realUrl, data, delegate (long responceCode, string dataStr) {

            del(responceCode <= 201);

            if (responceCode > 201)
            {
                instance.serverRequests.Add(new ServerRequest(realUrl, data, RequestMethod.Post));
                instance.saveServerRequests();
            }
        });
    }

    /// <summary>
    /// Loads one page of reviews without checking the status code. A body that is not an array of
    /// objects throws inside the try, and the catch still delivers the reviews parsed before the
    /// error, possibly none.
    /// </summary>
    static public void getReviews(int drugId, int page, EventDelegateReviews del)
    {
        string relUrl = url + "/drug-reviews/drug-id/" + drugId + "/page/" + page;
        WebLoader.instanse.sendRequestGet(relUrl, delegate (long responceCode, string responceData) {

            List<ReviewData> reviews = new List<ReviewData>();

            try
            {
                List<object> responceDict = (List<object>)Json.Deserialize(responceData);

                foreach(object obj in responceDict)
                {
                    reviews.Add(ReviewData.FromDictionary((Dictionary<string, object>)obj));
                }

                del(reviews);
            }
            catch
            {
                del(reviews);
            }
        });
    }

    /// <summary>
    /// The status code is not checked. A parse error or an exception from FromDictionary yields
    /// null.
    /// </summary>
    static public void getMyReview(int drugId, EventDelegateReview del)
    {
        string relUrl = url + "/drug-reviews/user-id/" + Saves.userId + "/drug-id/" + drugId;
        WebLoader.instanse.sendRequestGet(relUrl, delegate (long responceCode, string responceData) {

            try
            {
                Dictionary<string, object> responceDict = (Dictionary<string, object>)Json.Deserialize(responceData);

                del(ReviewData.FromDictionary(responceDict));
            }
            catch
            {
                del(null);
            }
        });
    }

    /// <summary>
    /// Updates the review whose id is in the path; the body carries no drug id. A failure queues a
    /// PUT with the same body.
    /// </summary>
    static public void updateReview(int review_drug_id, int rating, int weight, string sender, string message, EventDelegateBool del)
    {
        Dictionary<string, object> data = new Dictionary<string, object>{
            {"user_id", Saves.userId},
            {"sender", sender},
            {"weight", weight},
            {"grade", rating},
            {"text", message}
        };

        string realUrl = url + "/drug-reviews/" + review_drug_id;

        WebLoader.instanse.sendRequestPut(realUrl, data, delegate (long responceCode, string dataStr) {

            del(responceCode <= 201);

            if (responceCode > 201)
            {
                instance.serverRequests.Add(new ServerRequest(realUrl, data, RequestMethod.Put));
                instance.saveServerRequests();
            }
        });
    }

    /// <summary>
    /// The server returns the average as a number, possibly quoted. Quotes are stripped and the
    /// value is parsed with the invariant culture, so "4.5" in quotes gives 4.5 under any device
    /// locale. If parsing fails, the callback is never called.
    /// </summary>
    static public void getDrugRating(int drugId, EventDelegateFloat del)
    {
        string relUrl = url + "/drug-reviews/average-grade/" + drugId;
        WebLoader.instanse.sendRequestGet(relUrl, delegate (long responceCode, string responceData) {

            try
            {
                Debug.Log("responceData = " + responceData);
                del((float)System.Convert.ToDouble(responceData.Replace("\"", string.Empty), System.Globalization.CultureInfo.InvariantCulture));
            }
            catch
            {
                
            }
        });
    }

    /// <summary>
    /// Quotes are stripped before parsing, so a quoted 12 gives 12. If parsing fails, the callback
    /// is never called.
    /// </summary>
    static public void getDrugReviewCount(int drugId, EventDelegateNumber del)
    {
        string relUrl = url + "/drug-reviews/drug-id/" + drugId + "/count";
        WebLoader.instanse.sendRequestGet(relUrl, delegate (long responceCode, string responceData) {

            try
            {
                Debug.Log("responceData = " + responceData);
                del(System.Convert.ToInt32(responceData.Replace("\"", string.Empty)));
            }
            catch
            {

            }
        });
    }

    /// <summary>
    /// Posts a comment. A code above 201 queues it for replay and reports false; any other code
    /// reports true.
    /// </summary>
    static public void addComment(int drugRevId, string sender, string message, EventDelegateBool del)
    {
        Dictionary<string, object> data = new Dictionary<string, object>{
            {"user_id", Saves.userId},
            {"drug_review_id", drugRevId},
            {"sender", sender},
            {"text", message}
        };

        string realUrl = url + "/drug-review-comments";

        WebLoader.instanse.sendRequestPost(realUrl, data, delegate (long responceCode, string dataStr) {

            Debug.Log("responceCode = " + responceCode + ", dataStr = " + dataStr);

            if (responceCode > 201)
            {
                instance.serverRequests.Add(new ServerRequest(realUrl, data, RequestMethod.Post));
                instance.saveServerRequests();

                del(false);
            }
            else
            {
                del(true);
            }

        });
    }

    /// <summary>
    /// Loads one page of comments without checking the status code. A parse failure still delivers
    /// the comments parsed so far.
    /// </summary>
    static public void getComments(int drugRevId, int page, EventDelegateComments del)
    {
        string relUrl = url + "/drug-review-comments/drug-review-id/" + drugRevId + "/page/" + page;
        WebLoader.instanse.sendRequestGet(relUrl, delegate (long responceCode, string responceData) {

            List<CommentData> comments = new List<CommentData>();

            try
            {
                List<object> responceDict = (List<object>)Json.Deserialize(responceData);

                foreach (object obj in responceDict)
                {
                    comments.Add(CommentData.FromDictionary((Dictionary<string, object>)obj));
                }

                del(comments);
            }
            catch
            {
                del(comments);
            }
        });
    }

    #endregion

    #region Lekarstva API

    /// <summary>
    /// Goes through WebLoader.SendDataToServer with an action name and a script name, not through
    /// the REST base address. The callback always gets a string, which is empty when the field is
    /// missing or the response does not parse.
    /// </summary>
    static public void loadOfficialDescription(int id, loadOfficialDescriptionDel requestResultDel)
    {
        Dictionary<string, object> data = new Dictionary<string, object>();
        data.Add("id", id);

        WebLoader.SendDataToServer("getOfficialDescription", "belbetra.php", data, delegate (string responce) {

            Dictionary<string, object> descriptionData = null;

            try {
                descriptionData = Json.Deserialize(responce) as Dictionary<string, object>;
            } catch {

            }

            if(descriptionData != null && descriptionData.ContainsKey("OfficialDescription")) {
                requestResultDel(descriptionData["OfficialDescription"].ToString());
            } else {
                requestResultDel(string.Empty);
            }

        });
    }

    #endregion

    #region Functions
    /// <summary>
    /// Reports only whether Unity sees a network connection, not whether the server responds.
    /// </summary>
    static public bool isInternetAvailible
    {
        get
        {
            return (Application.internetReachability != NetworkReachability.NotReachable);
        }
    }
    #endregion
}
