/*
 * Runs the app's startup and session lifecycle as a Unity component. StartGame is a coroutine that
 * creates prefabs, starts each subsystem in a fixed order, yields frames between steps and moves
 * the splash progress bar. When it finishes it sets startInitedComplete and runs startActivity,
 * which starts the per-session services, server login and A/B group setup. Focus gain runs
 * startActivity again, but it does nothing until that flag is set. Pause and quit both call
 * closeApp to save state, and checkVersion compares a remotely fetched minimum version and reports
 * the result through a checkVersionDel.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using MiniJSON;

/// <summary>
/// Receives false only when the server names a version that Utils.isRightVersion rejects;
/// unreadable or empty answers give true.
/// </summary>
public delegate void checkVersionDel(bool isRight);

public class AppLoader : MonoBehaviour
{
    public Splash splash = null;

    public GameObject[] prefabsForCreateFirst = null;

    public GameObject[] prefabsForCreateLast = null;

    /// <summary>
    /// Set in Awake, so a later AppLoader instance replaces an earlier one.
    /// </summary>
    public static AppLoader instance = null;

    /// <summary>
    /// Gates startActivity, so focus events that arrive before StartGame completes do no work.
    /// </summary>
    private bool startInitedComplete = false;

    public void Awake()
    {    
        instance = this;
    }
    
    void OnApplicationQuit()
    {
        Debug.Log("AppLoader::OnApplicationQuit");
        closeApp();
    }
    
    void OnApplicationPause(bool pause)
    {
        Debug.Log("AppLoader::OnApplicationPause " + pause);
        // Only pausing triggers closeApp; resuming is handled through OnApplicationFocus.
        if(pause)
        {
            closeApp();
        }
    }

    void OnApplicationFocus(bool focusStatus)
    {
        Debug.Log("AppLoader::OnApplicationFocus " + focusStatus);
        if(focusStatus)
        {
            // After startup, each focus gain reruns startActivity, which counts a new session each
            // time.
            StartCoroutine(startActivity());
        }
    }

    public IEnumerator StartGame() 
    {
        Debug.Log("AppLoader::StartGame");

        splash.setProgress(0.05f);
        yield return new WaitForSeconds(0.05f);

        splash.setProgress(0.1f);

        // One prefab is created per frame, which keeps the splash responsive during loading.
        foreach (var pref in prefabsForCreateFirst) {
            Instantiate(pref);
            yield return null;
        }

        Saves.StartUnit();
        yield return null;

        splash.setProgress(0.2f);

        Advertisement.instanse.Init();
        Localization.instance.StartUnit();
        ShopConfig.instance.StartUnit();
        
        yield return null;
        splash.setProgress(0.3f);

        Belbetra.DatabaseController.instance.StartDB();
        UserExpiriensNotifScheduler.instance.StartUnit();

        yield return null;

        SpellCheckerOnlyTree.instance.createIndex();            
        StorageSearchController.instance.createIndex();

        splash.setProgress(0.4f);

        // Yielding the enumerator makes StartGame wait until WinManager's session start has fully
        // run.
        yield return WinManager.instance.StartSession();

        splash.setProgress(0.5f);

        foreach (var pref in prefabsForCreateLast) {
            Instantiate(pref);
            yield return null;
        }
        
        splash.setProgress(0.6f);

        Debug.Log("AppLoader::StartGame 2");

        // Must be set before the next line, or startActivity would skip its whole body.
        startInitedComplete = true;
        StartCoroutine(startActivity());

        splash.setProgress(0.7f);
        // The splash hides at once, because startActivity first yields a frame and then continues
        // on later frames.
        splash.hideSplash();
    }

    private IEnumerator startActivity()
    {
        if(startInitedComplete)
        {
            yield return null;

            Debug.Log("AppLoader::startActivity ");
            Notifications.instance.StartUnit();
            
            yield return null;

            Debug.Log("AppLoader::startActivity 1");
            Advertisement.instanse.StartSession();

            Debug.Log("AppLoader::startActivity 2");
            Analitycs.StartSession();

            yield return null;            

            // Incremented on every startActivity run, including focus regains, and persisted later
            // by Saves.save.
            Saves.sessionNumber ++;

            // The first session does no server work; later sessions create a user when no positive
            // id is stored, or log in otherwise.
            if(Saves.sessionNumber > 1)
            {
                if(Saves.userId <= 0)
                {
                    ServerConnector.createUser((int id) =>
                    {
                        Debug.Log("appStart id " + id);
                        Saves.userId = id;
                        Saves.save();                   
                    });
                }
                else
                {
                    ServerConnector.loginUser((bool b) =>
                    {
                        Debug.Log("loginUser " + b);
                    });
                }
            }

            Debug.Log("AppLoader::startActivity 3");
            
            yield return null;
            if(Saves.sessionNumber != 1) 
            {
                Analitycs.sendEvent("App_start", "");
            }
            else
            {
               // The first session sends App_first_start instead of App_start and picks the A/B
               // groups below.
               InfoPushesConfig.instance.AddFirstMessage();

                int freeLengthRoll = Utils.RandomValue(0, 100);                              
                // Utils.RandomValue returns 0..100 inclusive, so the three bands get 34, 33 and 34
                // values. The group is picked only on session 1 and kept by setFirstStartParams.
                if(freeLengthRoll <= 33)
                {
                    Saves.ABConfig1 = "AB_subscriptio_free_3days";                    
                }
                else if(freeLengthRoll <= 66)
                {
                    Saves.ABConfig1 = "AB_subscriptio_free_1week";
                }
                else
                {
                    Saves.ABConfig1 = "AB_subscriptio_free_1month";
                }

                // This second roll is independent of the first and uses the same bands, giving
                // nine possible group pairs.
                int tierRoll = Utils.RandomValue(0, 100);
                if(tierRoll <= 33)
                {
                    Saves.ABConfig2 = "AB_subscriptio_tier1";                    
                }
                else if(tierRoll <= 66)
                {
                    Saves.ABConfig2 = "AB_subscriptio_tier2";
                }
                else
                {                    
                    Saves.ABConfig2 = "AB_subscriptio_tier3";
                }

                Saves.setFirstStartParams();

                Analitycs.sendEvent("App_first_start", "");
            }

            Debug.Log("AppLoader::startActivity 4");

            yield return null;
            // Opens profile editing only when no profile exists and the search page is the top
            // window.
            if(Saves.getActiveProfile() == null && WinManager.instance.getTopWindowGO().GetComponent<SearchPage>() != null)
            {
                WinManager.instance.PushWin(WinType.WinTypeProfileEdit);
            }

            Debug.Log("AppLoader::startActivity 5");

            yield return null;
            // The check runs asynchronously, so appStart below is called without waiting for the
            // version result.
            checkVersion( (bool validVersion) =>
            {
                if(!validVersion)
                {
                    ForceUpdatePopup.push();
                }
            });

            ServerConnector.instance.appStart();
        }
        yield return null;
    }
    
    /// <summary>
    /// Called on both pause and quit, so a pause followed by a quit saves and schedules
    /// notifications twice.
    /// </summary>
    void closeApp()
    {
        Debug.Log("AppLoader::closeApp start");
        
        NotificationScheduler.scheduleAllnotif();
        Analitycs.StopSession();
        Saves.save();

        Debug.Log("AppLoader::closeApp end");
    }

      
    public static void checkVersion(checkVersionDel del)
    {
        // Without a WebLoader the delegate is never called.
        if(WebLoader.instanse == null)
        {
            return;
        }

        WebLoader.instanse.loadDataParam("http://www.service-host.example/service.php", 
            new Dictionary<string, object>{{"action", "kg_get_minversion_belbetra"}},
            (string configStr) =>
            {
                int len = configStr.Length;
                // Text before the first brace is dropped; for "ok{\"version\":\"2\"}", firstBrace
                // is 2 and the substring keeps len-2 characters starting at the brace.
                int firstBrace = configStr.IndexOf("{");
                
                Debug.Log(" ----- checkVersion ----- : " + configStr);
                // A response with no JSON object counts as a valid version.
                if(firstBrace < 0)
                {
                    del(true);
                    return;
                }
                
                configStr = configStr.Substring(firstBrace, len-firstBrace);
                
                Dictionary<string, object> responseData = Json.Deserialize(configStr) as Dictionary<string, object>;
                if(responseData != null && responseData.ContainsKey("version"))
                {
                    // A missing key or non-object JSON falls to the else branch and also counts as
                    // valid.
                    del(Utils.isRightVersion(responseData["version"].ToString()));
                }
                else
                {
                    del(true);
                }
            }
        );
    }
}
