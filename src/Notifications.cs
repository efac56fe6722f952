/*
 * Wraps UTNotifications. A singleton created on first use attaches click, receive and registration
 * callbacks once. The callbacks route each notification by its user-data keys, either to a
 * listener registered for its event_type or to server and window actions, and send analytics. The
 * class also schedules local notifications, keeping a list of what it scheduled.
 * NotificationScheduler clears and reschedules all local notifications from two configs and, in
 * log builds, writes them sorted by delay. Saves.isNotifApruved gates StartUnit, clearing and
 * scheduling, and scheduleAllnotif does nothing until StartUnit has set initialized.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.IO;

public struct PushData {
    public string message;
    /// <summary>
    /// Delay in seconds from the moment of scheduling; read back only for the log dump.
    /// </summary>
    public double second;

    public PushData(string _message, double _second) {
        message = _message;
        second = _second;
    }
}

public class Notifications {
    /// <summary>
    /// Set after the callbacks are attached so repeated StartUnit calls do not attach them twice.
    /// </summary>
    public bool initialized = false;
    static Notifications _instance = null;
    List<PushData> pushDatas = new List<PushData>();
    /// <summary>
    /// One listener per event_type; registering the same type again replaces the earlier listener.
    /// </summary>
    Dictionary<string, NotificationsListner> pushListners = new Dictionary<string, NotificationsListner>();

    public static Notifications instance { 
        get { 
            if (_instance == null) {
                _instance = new Notifications();
            }
            return _instance; 
        }
    }

    public void addNotificationListner(string push_type, NotificationsListner listner) {
        // Removing first avoids the ArgumentException that Add throws on a duplicate key.
        if (pushListners.ContainsKey(push_type)) {
            pushListners.Remove(push_type);
        }
        pushListners.Add(push_type, listner);
    }

    public void StartUnit() {
        Debug.Log("Notifications::StartUnit " + Saves.isNotifApruved);

        // Returning here leaves initialized false, so scheduleAllnotif stays a no-op until
        // approval.
        if (!Saves.isNotifApruved) {
            return;
        }

        UTNotifications.Manager manager = UTNotifications.Manager.Instance;

        if (!initialized) { 

                                
            manager.OnNotificationClicked += (UTNotifications.ReceivedNotification notification) => {
                if (notification.userData != null) {
                    Debug.Log("Notifications::StartUnit::OnNotificationClicked: " + MiniJSON.Json.Serialize(notification.userData));

                    // Only the first matching key acts: event_type, then a review id together with
                    // drug_id, then push_c_id, then mail_c_id. Local notifications scheduled by
                    // this class always carry event_type, so they go to listeners.
                    if (notification.userData.ContainsKey("event_type")) {
                        if (pushListners.ContainsKey(notification.userData["event_type"])) {
                            pushListners[notification.userData["event_type"]].OnNotificationClicked(notification.userData);
                        }
                    } else if ((notification.userData.ContainsKey("drug_review_comment_id") ||
                               notification.userData.ContainsKey("drug_review_id")) &&
                               notification.userData.ContainsKey("drug_id")) {
                        DrugInfoWin win = WinManager.instance.PushWin(WinType.WinTypeDrugInfoWin).GetComponent<DrugInfoWin>();
                        // Convert.ToInt32 on the string value throws FormatException when drug_id
                        // is not numeric.
                        win.setDrugData(Convert.ToInt32(notification.userData["drug_id"]), 
                                        "deep_link", string.Empty);
                    } else if (notification.userData.ContainsKey("push_c_id")) {
                        ServerConnector.pushOpened(Convert.ToInt32(notification.userData["push_c_id"]), delegate(bool b) {});
                    } else if (notification.userData.ContainsKey("mail_c_id")) { 
                        ServerConnector.mailDelivered(Convert.ToInt32(notification.userData["mail_c_id"]), delegate(Dictionary<string, object> data) {
                            // The mail popup appears only when the server response contains
                            // "banner", and the message is saved as viewed first.
                            if (data != null && data.ContainsKey("banner")) {
                                MessageInfo mi = MessageInfo.FromServerData(data);
                                mi.viewed = true;
                                Saves.addOrUpdateMessage(mi);
                                MailPushPopup.push(mi);
                            }
                        });
                    }

                    // All user data goes to analytics whichever branch ran above.
                    Dictionary<string, object> data = new Dictionary<string, object>();
                    foreach(KeyValuePair<string, string> pair in notification.userData) {
                        data.Add(pair.Key, pair.Value);
                    }
                    Analitycs.sendEvent("push_app_start", data);
                } else {
                    Analitycs.sendEvent("push_app_start", string.Empty);
                }
                MainMenu.instance.update();
            };

            manager.OnNotificationsReceived += (IList<UTNotifications.ReceivedNotification> notifications) => {
                foreach (UTNotifications.ReceivedNotification notif in notifications)  {
                    if (notif.userData != null) {
                        Debug.Log("Notifications::StartUnit::OnNotificationsReceived: " + MiniJSON.Json.Serialize(notif.userData));


                        if (notif.userData.ContainsKey("event_type")) {
                            if (pushListners.ContainsKey(notif.userData["event_type"])) {
                                pushListners[notif.userData["event_type"]].OnNotificationReceived(notif.userData);
                            }
                        } else if (notif.userData.ContainsKey("push_c_id")) {
                            // On receipt a delivery is reported instead of an open, and review
                            // notifications take no action.
                            ServerConnector.pushDelevery(Convert.ToInt32(notif.userData["push_c_id"]), delegate(bool b) {});
                        } else if (notif.userData.ContainsKey("mail_c_id")) { 
                            ServerConnector.mailDelivered(Convert.ToInt32(notif.userData["mail_c_id"]), delegate(Dictionary<string, object> data) {
                                if (data != null && data.ContainsKey("banner")) {
                                    MessageInfo mi = MessageInfo.FromServerData(data);
                                    mi.viewed = true;
                                    Saves.addOrUpdateMessage(mi);
                                    // The message is saved once without an image and again with
                                    // imgPath under mail/<id>.jpg once the download succeeds. The
                                    // file is written after the path is saved.
                                    ServerConnector.loadImage(mi.imgUrl, delegate(byte[] res) {
                                        if (res != null) {
                                            Directory.CreateDirectory(Application.persistentDataPath + "/mail/");
                                            mi.imgPath =  Application.persistentDataPath + "/mail/" + mi.id.ToString() + ".jpg";
                                            Saves.addOrUpdateMessage(mi);
                                            System.IO.File.WriteAllBytes(mi.imgPath, res);
                                        }
                                    });
                                }
                            });
                        }
                        Dictionary<string, object> data = new Dictionary<string, object>();
                        foreach(KeyValuePair<string, string> pair in notif.userData) {
                            data.Add(pair.Key, pair.Value);
                        }
                        Analitycs.sendEvent("push_received", data);

                    } else {
                        Analitycs.sendEvent("push_received", string.Empty);
                    }
                }
               
                MainMenu.instance.update();
            };

            manager.OnSendRegistrationId += (string providerName, string registrationId) => {
                Saves.pushToken = registrationId;
            };
        }

        initialized = true;
        // Initialize runs on every approved call, even though the callbacks were attached only
        // once.
        manager.Initialize(true);

    }

    public void clearLocalNotifications() {
        if (!Saves.isNotifApruved) {
            return;
        }
        UTNotifications.Manager.Instance.HideAllNotifications();
        // Both shown and pending notifications are removed, and the list is cleared so the log
        // dump matches what remains scheduled.
        UTNotifications.Manager.Instance.CancelAllNotifications();
        pushDatas.Clear();
    }
    //seconds count!!!
    public void scheduleLocalNotification(string message, string title, double second, string type = "", Dictionary<string, string> _data = null) {
        // Negative delays and gated calls are dropped, logged only in log builds.
        if (!Saves.pushActive || !Saves.isNotifApruved || second < 0) {
            if (Logger.isLogBuild) {
                Debug.Log("pushActive = " + Saves.pushActive + " isNotifApruved = " + Saves.isNotifApruved + " second = " + second + ", message = " + message);
            }
            return;
        }
        try {
            
            string pushId = Utils.getRandomStr(6);
            Dictionary<string, string> data = new Dictionary<string, string>();
            data.Add("pushId", pushId);
            data.Add("message", message);
            data.Add("title", title);
            data.Add("second", second.ToString());
            // Always present, as an empty string when no type is given.
            data.Add("event_type", type);
            if (_data != null) {
                foreach(KeyValuePair<string, string> pair in _data) {
                    // A key in _data that repeats a reserved key such as "message" makes Add throw
                    // ArgumentException. Only IOException is caught below.
                    data.Add(pair.Key, pair.Value);
                }
            }

            // The delay is truncated to whole seconds. Ids run 1, 2, 3 and so on from the last
            // clear, so the third notification after a clear gets id 3.
            UTNotifications.Manager.Instance.ScheduleNotification((int)second, title, message, pushDatas.Count+1, data);
            pushDatas.Add(new PushData(message, second));

            if (Logger.isLogBuild) {
                Debug.Log("second = " + second + ", message = " + message);
            }

        } catch (IOException e) {
            Debug.Log(string.Format("LONFLError Pushwoosh scheduleLocalNotification: {0}", e.Message));
        }
    }

    public void clearPushDatas() {
        pushDatas.Clear();
    }

    public  List<PushData> getPushDatas() {
        // Returns the list itself, so the sort in scheduleAllnotif reorders it in place.
        return pushDatas;
    }
    
}



public class NotificationScheduler {
    public NotificationScheduler () {
    }

    public static void scheduleAllnotif() {
        if (!Notifications.instance.initialized) {
            return;
        }
        // Clearing first drops both old schedules and the recorded list before the two configs
        // schedule again.
        Notifications.instance.clearLocalNotifications();
        RemindConfig.instance.ScheduleNotifications();
        UserExpiriensNotifScheduler.instance.ScheduleNotifications();

        if (Logger.isLogBuild) {
            // Off mobile platforms the relative path resolves against the working directory.
            string path = "pushes.txt";
            if (Application.platform == RuntimePlatform.IPhonePlayer ||
                Application.platform == RuntimePlatform.Android) {
                path = Application.persistentDataPath + "/" + path;
            }

            List<PushData> pushes = Notifications.instance.getPushDatas();
            pushes.Sort(delegate(PushData left, PushData right) {
                return left.second.CompareTo(right.second);
            });

            StreamWriter OutputStream = new StreamWriter(path, false);
            foreach(PushData pd in pushes) {
                // Times are computed from the moment of the dump, not of scheduling, so they are
                // approximate.
                DateTime dt = Utils.localTime().AddSeconds(pd.second);
                OutputStream.WriteLine(dt.ToString() + " || " + pd.message);
                Debug.Log(dt.ToString() + " || " + pd.message);
            }
            OutputStream.Close();
        }
    }
}
