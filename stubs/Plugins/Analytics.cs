// Stand-ins for the analytics SDKs (Amplitude, GoogleAnalyticsV4, AppMetrica, Firebase Analytics): every call is logged.
using System;
using System.Collections.Generic;
using UnityEngine;

public class Amplitude {
	private static Amplitude instance;
	public static Amplitude Instance { get { return instance ?? (instance = new Amplitude()); } }

	public bool logging;

	private void log(string text) {
		if (logging) Debug.Log("Amplitude::" + text);
	}

	public void init(string apiKey) { log("init " + apiKey); }
	public void endSession() { log("endSession"); }
	/// <summary>
	/// Events only reach the Unity log, and only while logging is true; nothing is queued or
	/// uploaded to Amplitude as the real SDK does.
	/// </summary>
	public void logEvent(string eventType, IDictionary<string, object> eventProperties) { log("logEvent " + eventType + " " + MiniJSON.Json.Serialize(eventProperties)); }
	public void logRevenue(string productId, int quantity, double price) { log("logRevenue " + productId + " " + quantity + " " + price); }
	public void logRevenue(string productId, int quantity, double price, string receipt, string receiptSignature) { log("logRevenue " + productId + " " + quantity + " " + price + " receipt=" + receipt + " signature=" + receiptSignature); }
	public void setUserProperty(string property, int value) { log("setUserProperty " + property + "=" + value); }
	public void setUserProperty(string property, string value) { log("setUserProperty " + property + "=" + value); }
	public void unsetUserProperty(string property) { log("unsetUserProperty " + property); }
	public void appendUserProperty(string property, string value) { log("appendUserProperty " + property + " " + value); }
	public void appendUserProperty(string property, int value) { log("appendUserProperty " + property + " " + value); }
	public void appendUserProperty<T>(string property, List<T> values) { log("appendUserProperty " + property + " " + MiniJSON.Json.Serialize(values)); }
}

public class GoogleAnalyticsV4 : MonoBehaviour {
	public string bundleVersion;

	/// <summary>
	/// Sessions and events are only written to the Unity log here; no hits are sent to Google
	/// Analytics as the real plug-in does.
	/// </summary>
	public void StartSession() { Debug.Log("GoogleAnalyticsV4::StartSession " + bundleVersion); }
	public void StopSession() { Debug.Log("GoogleAnalyticsV4::StopSession"); }
	public void LogEvent(string eventCategory, string eventAction, string eventLabel, long value) { Debug.Log("GoogleAnalyticsV4::LogEvent " + eventCategory + " " + eventAction + " " + eventLabel + " " + value); }
}

public interface IYandexAppMetrica {
	void ResumeSession();
	void PauseSession();
	void ReportEvent(string message, IDictionary<string, object> parameters);
}

public static class AppMetrica {
	private class LogMetrica : IYandexAppMetrica {
		public void ResumeSession() { Debug.Log("AppMetrica::ResumeSession"); }
		public void PauseSession() { Debug.Log("AppMetrica::PauseSession"); }
		public void ReportEvent(string message, IDictionary<string, object> parameters) { Debug.Log("AppMetrica::ReportEvent " + message + " " + MiniJSON.Json.Serialize(parameters)); }
	}

	public static readonly IYandexAppMetrica Instance = new LogMetrica();
}

namespace Firebase.Analytics {
	public class Parameter {
		internal readonly string name;
		internal readonly object value;

		public Parameter(string parameterName, long parameterValue) { name = parameterName; value = parameterValue; }
		public Parameter(string parameterName, string parameterValue) { name = parameterName; value = parameterValue; }
	}

	public static class FirebaseAnalytics {
		/// <summary>
		/// Null parameters are dropped and the event goes only to the Unity log, never to Firebase.
		/// </summary>
		public static void LogEvent(string name, params Parameter[] parameters) {
			Dictionary<string, object> p = new Dictionary<string, object>();
			foreach (Parameter par in parameters) if (par != null) p[par.name] = par.value;
			Debug.Log("FirebaseAnalytics::LogEvent " + name + " " + MiniJSON.Json.Serialize(p));
		}
	}
}
