using System.Collections.Generic;

/// <summary>
/// Receives the notifications of one event_type (Notifications keeps the listeners by it).
/// </summary>
public interface NotificationsListner
{
	void OnNotificationClicked(IDictionary<string, string> data);
	void OnNotificationReceived(IDictionary<string, string> data);
}
