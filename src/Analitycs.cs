/*
 * Sends analytics events and user properties to Google Analytics, Amplitude, AppMetrica and
 * Firebase, and to a custom server endpoint through WebLoader. Awake stores the static instance,
 * configures Amplitude and starts the Google Analytics session. The static methods afterwards
 * reach the providers through that instance, so they depend on Awake having run. Both sendEvent
 * overloads attach the active profile's age, gender and region, plus the session number and app
 * user id, before reporting. The string overload also forwards to Firebase when its flag is set.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class Analitycs : MonoBehaviour {
    private static Analitycs instanse = null;
    private Amplitude amplitude;

    public GoogleAnalyticsV4 googleAnalytics;

    /// <summary>
    /// Set only at the end of Awake; StartSession returns early while it is false.
    /// </summary>
    private static bool isInitializet = false;
    /// <summary>
    /// Gates the Firebase call in the string overload of sendEvent.
    /// </summary>
    private static bool isFirbaseInitialized = false;

    public void Awake()
    {
        Debug.Log("Analitycs::Awake");
        instanse = this;

        this.amplitude = Amplitude.Instance;
        this.amplitude.logging = true;
        this.amplitude.init("YOUR_AMPLITUDE_API_KEY");

        instanse.googleAnalytics.bundleVersion = Application.version;

        instanse.googleAnalytics.StartSession();
        isInitializet = true;
    }

    public static void StartSession()
    {
        // After Awake, AppMetrica is resumed, and Amplitude user properties are refreshed only
        // when a profile exists, because updateUserInfo reads the profile's fields without null
        // checks.
        if(isInitializet == false)return;

        Debug.Log("Analitycs::StartSession 1");

        //yandex
        AppMetrica.Instance.ResumeSession ();
        //amplitude
        if(Saves.getActiveProfile() != null)updateUserInfo();
    }

    public static void StopSession()
    {
        if(isInitializet == false) StartSession();

        //yandex
        AppMetrica.Instance.PauseSession ();
        //gogole
        instanse.googleAnalytics.StopSession();
        //amplitude
        instanse.amplitude.endSession();
    }

    /// <summary>
    /// Requires an active profile, since its age, gender, name and region are read directly. Each
    /// property is unset before being appended, so Amplitude holds only the current value instead
    /// of adding to a list.
    /// </summary>
    public static void updateUserInfo()
    {
        //amplitude обновление информации о пользователе
        instanse.amplitude.setUserProperty("SessionNumber",Saves.sessionNumber);
        // Day and month are not zero-padded, and the time uses a 24-hour clock.
        instanse.amplitude.setUserProperty("FirstStartTime",string.Format("{0:d/M/yyyy HH:mm:ss}",Saves.firstStartTime));

        instanse.amplitude.unsetUserProperty("UserId");
        instanse.amplitude.appendUserProperty("UserId",Saves.appUserId);
        
        Profile ap = Saves.getActiveProfile();

        instanse.amplitude.unsetUserProperty("current_profile_age");
        instanse.amplitude.appendUserProperty("current_profile_age",ap.age);

        instanse.amplitude.unsetUserProperty("current_profile_gender");
        // Gender 0 maps to "female" and any other value to "male".
        instanse.amplitude.appendUserProperty("current_profile_gender",ap.gender == 0 ? "female" : "male" );

        instanse.amplitude.unsetUserProperty("current_profile_name");
        instanse.amplitude.appendUserProperty("current_profile_name",ap.name);

        instanse.amplitude.unsetUserProperty("current_profile_city");
        instanse.amplitude.appendUserProperty("current_profile_city",ap.regionData.RegionName);
        
        instanse.amplitude.unsetUserProperty("AB_181122_AB_subscriptio_free_length");
        // AB values are sent only when non-empty; an empty one leaves the property unset.
        if(Saves.ABConfig1.Length>0)instanse.amplitude.appendUserProperty("AB_181122_AB_subscriptio_free_length",Saves.ABConfig1);
        instanse.amplitude.unsetUserProperty("AB_181122_AB_subscriptio_tier");
        if(Saves.ABConfig2.Length>0)instanse.amplitude.appendUserProperty("AB_181122_AB_subscriptio_tier",Saves.ABConfig2);

        List<FavoriteData> favList = Saves.getFavorits();

        List<string> favNameList = new List<string>();

        foreach(FavoriteData fd in favList){
            // Favorites are stored by drug id, and each id is resolved to its display name through
            // the database controller.
            favNameList.Add(Belbetra.DatabaseController.instance.getDrugSmallDataForId(fd.drugId).Name);
        }

        instanse.amplitude.unsetUserProperty("favorits_drugs");
        instanse.amplitude.appendUserProperty<string>("favorits_drugs",favNameList);
    }

    /// <summary>
    /// The caller's dictionary is changed in place: gender, sessionNumber and userId (and
    /// regionName when available) are added with Dictionary.Add, so they must not already be
    /// present; age is added only if missing.
    /// </summary>
    public static void sendEvent(string name,Dictionary<string,object> param)
    {
        if(isInitializet == false) StartSession();

        Profile ap = Saves.getActiveProfile();

        string analiticsName = name;

        //для google аналитики
        if(param.ContainsKey("where"))
        {
            // For Google Analytics the "where" value becomes the event label, otherwise the name
            // is used; for example, name "open" with where "menu" logs action open and label menu.
            analiticsName = param["where"].ToString();
        }

        if(ap != null)
        {
            // With a profile, gender 1 is reported as male and any other value as female, with age
            // as the event value; without a profile, gender is empty and the value is 0.
            if(analiticsName.Length>0)instanse.googleAnalytics.LogEvent(name,analiticsName,ap.gender == 1 ? "Мale" : "Female",ap.age);
            else instanse.googleAnalytics.LogEvent(name,name,ap.gender == 1 ? "Мale" : "Female",ap.age);
        }
        else instanse.googleAnalytics.LogEvent(name,analiticsName,string.Empty,0);

        if(ap != null)
        {
            if(param.ContainsKey("age") == false)param.Add("age",ap.age);
            param.Add("gender",ap.gender == 1 ? "Мale" : "Female");
            if(ap.regionData != null)param.Add("regionName",ap.regionData.RegionName);
        }
        //yandex
        param.Add("sessionNumber",Saves.sessionNumber);
        param.Add("userId",Saves.appUserId);

        //Для amplitude
        instanse.amplitude.logEvent(name,param);

        if(AppMetrica.Instance == null) Debug.Log("AppMetrica.Instance == null");
        else AppMetrica.Instance.ReportEvent(name,param);
    }

    public static void sendEvent(string name,string secondParam = "")
    {
        if(isInitializet == false) StartSession();

        //Для гугла
        Debug.Log("sendEvent "+name);

        Profile ap = Saves.getActiveProfile();

        if(ap != null)
        {
            if(secondParam.Length>0)instanse.googleAnalytics.LogEvent(name,secondParam,ap.gender == 1 ? "Мale" : "Female",ap.age);
            else instanse.googleAnalytics.LogEvent(name,name,ap.gender == 1 ? "Мale" : "Female",ap.age);
        }
        else instanse.googleAnalytics.LogEvent(name,secondParam,string.Empty,0);

        Dictionary<string, object> param = new Dictionary<string, object>();
        if(ap != null)
        {
            if(param.ContainsKey("age") == false)param.Add("age",ap.age);
            param.Add("gender",ap.gender == 1 ? "Мale" : "Female");
            if(ap.regionData != null)param.Add("regionName",ap.regionData.RegionName);
        }
        // The optional second argument is sent under the key "param" only when it is non-empty.
        if(secondParam.Length>0)param.Add("param",secondParam);

        //для amplitude
        param.Add("userId",Saves.appUserId);
        param.Add("sessionNumber",Saves.sessionNumber);
        instanse.amplitude.logEvent(name,param);

        //Для яндекса
        if(AppMetrica.Instance == null) Debug.Log("AppMetrica.Instance == null");
        else AppMetrica.Instance.ReportEvent(name,param);

        //Для Firebase
        Firebase.Analytics.Parameter[] parList = new Firebase.Analytics.Parameter[param.Count];

        int index=0;
        foreach ( KeyValuePair<string,object> kvp in param)
        {
            // Boxed ints become numeric Firebase parameters and every other value is sent as its
            // string; for example, age 30 stays numeric while gender and userId go as text.
            bool isInt = (kvp.Value is int);
            
            if(isInt)
                parList[index] = new Firebase.Analytics.Parameter(kvp.Key, Convert.ToInt32(kvp.Value));
            else
                parList[index] = new Firebase.Analytics.Parameter(kvp.Key, kvp.Value.ToString());

            index++;
        }
        if(isFirbaseInitialized)
            Firebase.Analytics.FirebaseAnalytics.LogEvent(name, parList);

    }

    /// <summary>
    /// Revenue goes to Amplitude only; the other overload also passes the store receipt and its
    /// signature.
    /// </summary>
    public static void sendRevenue(string productId,int quantity,double price)
    {
        //amplitude
        instanse.amplitude.logRevenue(productId,quantity,price);
    }

    public static void sendRevenue(string productId,int quantity,double price,string receipt , string receiptSignature)
    {
        //amplitude
        instanse.amplitude.logRevenue(productId,quantity,price,receipt,receiptSignature);
    }

    static public void sendEventToOurServer(string eventData, bool writeInLog = true)
    {
        if (writeInLog)
            Debug.Log("sendEventToOurServer: " + eventData);        

        // user_id joins Saves.userId and appUserId with a slash, and user_save puts the app
        // version before the save string.
        Dictionary<string,object> param =  new Dictionary<string, object>{
            {"user_id",Saves.userId+"/"+Saves.appUserId},
            {"session_number",Saves.sessionNumber},
            {"time",(Utils.localTime()).ToString()},
            {"event_number", Saves.getEventNumber()},
            { "user_save", Application.version + " "+Saves.getStrSave()},
            {"data",eventData}
        };

        // The response callback is empty, so the result and any failure are ignored.
        WebLoader.SendDataToServer("send_event","eng_analitycs_service.php",param,
        (string responce)=>{
        });

        // Runs after the payload is built, so this call carries the event number read before the
        // increment.
        Saves.increaceEventNumber();
    }
}
