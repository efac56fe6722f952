/*
 * SQLite row for a reminder notification, linked to a reminder through remId, with a dictionary
 * form.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

using UnityEngine;

using SQLite4Unity3d;

[Table("ReminderNotifications")]
public class ReminderNotification
{
	public ReminderNotification() {
	}

	public ReminderNotification(DateTime _notifTime, int _remId, string _text) {
		remId = _remId;
		notifTime = _notifTime;
		text = _text;
	}

	[PrimaryKey, AutoIncrement]
	public int id { get; set; }

	public int remId { get; set; }

	public DateTime notifTime { get; set; }

	public string text { get; set; }

	/// <summary>
	/// Only text and notifTime are written, so id and remId come back as 0 from FromDict.
	/// </summary>
	public Dictionary<string, object> ToDict() {
		Dictionary<string, object> data = new Dictionary<string, object>();

		data.Add("text", text);
		data.Add("notifTime", string.Format(CultureInfo.InvariantCulture, "{0:d/M/yyyy HH:mm:ss}", notifTime));
		return data;
	}

	public static ReminderNotification FromDict(Dictionary<string, object> data) {
		ReminderNotification rn = new ReminderNotification();
		rn.text = data["text"].ToString();
		string notifTimeStr = data["notifTime"].ToString();
		// An empty time string leaves notifTime at its default DateTime value and skips parsing.
		if (notifTimeStr.Length > 0) {
			rn.notifTime = DateTime.ParseExact(notifTimeStr, "d/M/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
		}
		return rn;
	}
}
