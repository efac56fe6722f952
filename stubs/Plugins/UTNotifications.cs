// Stand-in for the UTNotifications plug-in (local and remote notifications). Scheduled notifications are kept, and the
// host (the Player, as the phone) delivers taps, remote pushes and the registration id through the public methods below.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UTNotifications {
	public class ReceivedNotification {
		public readonly string title;
		public readonly string text;
		public readonly int id;
		public readonly IDictionary<string, string> userData;

		public ReceivedNotification(string title, string text, int id, IDictionary<string, string> userData) {
			this.title = title;
			this.text = text;
			this.id = id;
			this.userData = userData;
		}
	}

	public class ScheduledNotification {
		public DateTime triggerTime;
		public string title;
		public string text;
		public int id;
		public IDictionary<string, string> userData;
	}

	public class Manager {
		public delegate void OnSendRegistrationIdHandler(string providerName, string registrationId);

		private static Manager instance;
		public static Manager Instance { get { return instance ?? (instance = new Manager()); } }

		public event Action<ReceivedNotification> OnNotificationClicked;
		public event Action<IList<ReceivedNotification>> OnNotificationsReceived;
		public event OnSendRegistrationIdHandler OnSendRegistrationId;

		// What is scheduled, in scheduling order (the host reads it).
		public readonly List<ScheduledNotification> scheduled = new List<ScheduledNotification>();
		public bool initialized { get; private set; }

		public bool Initialize(bool willHandleReceivedNotifications) {
			Debug.Log("UTNotifications.Manager::Initialize " + willHandleReceivedNotifications);
			initialized = true;
			return true;
		}

		public void HideAllNotifications() {
			Debug.Log("UTNotifications.Manager::HideAllNotifications");
		}

		public void CancelAllNotifications() {
			Debug.Log("UTNotifications.Manager::CancelAllNotifications " + scheduled.Count);
			scheduled.Clear();
		}

		// A notification with the same id replaces the earlier one.
		public void ScheduleNotification(int triggerInSeconds, string title, string text, int id, IDictionary<string, string> userData) {
			scheduled.RemoveAll(n => n.id == id);
			ScheduledNotification sn = new ScheduledNotification { triggerTime = DateTime.Now.AddSeconds(triggerInSeconds), title = title, text = text, id = id, userData = userData };
			scheduled.Add(sn);
			Debug.Log("UTNotifications.Manager::ScheduleNotification id=" + id + " at " + sn.triggerTime.ToString("yyyy-MM-dd HH:mm:ss") + " (" + triggerInSeconds + "s) title=" + title + " text=" + text + " userData=" + MiniJSON.Json.Serialize(userData));
		}

		// Host: the user taps the n-th scheduled notification (0-based, scheduling order); it leaves the list.
		public ReceivedNotification DeliverTap(int n) {
			ScheduledNotification sn = scheduled[n];
			scheduled.RemoveAt(n);
			ReceivedNotification rn = new ReceivedNotification(sn.title, sn.text, sn.id, sn.userData);
			Debug.Log("UTNotifications.Manager::DeliverTap id=" + sn.id + " " + MiniJSON.Json.Serialize(sn.userData));
			OnNotificationClicked?.Invoke(rn);
			return rn;
		}

		// Host: a remote push arrives with this data ("title" and "text" or "message" keys give its title and text); tapped if tap.
		public ReceivedNotification DeliverPush(IDictionary<string, string> userData, bool tap) {
			string title, text;
			userData.TryGetValue("title", out title);
			if (!userData.TryGetValue("text", out text)) userData.TryGetValue("message", out text);
			ReceivedNotification rn = new ReceivedNotification(title, text, 0, userData);
			Debug.Log("UTNotifications.Manager::DeliverPush tap=" + tap + " " + MiniJSON.Json.Serialize(userData));
			OnNotificationsReceived?.Invoke(new List<ReceivedNotification> { rn });
			if (tap) OnNotificationClicked?.Invoke(rn);
			return rn;
		}

		// Host: the push provider hands over a registration id.
		public void SendRegistrationId(string providerName, string registrationId) {
			Debug.Log("UTNotifications.Manager::SendRegistrationId " + providerName + " " + registrationId);
			OnSendRegistrationId?.Invoke(providerName, registrationId);
		}

		// Tests: drop the instance with its handlers and scheduled list.
		public static void Reset() {
			instance = null;
		}
	}
}
