// Stand-in for Unity's engine services: Debug and logging, Time, Application, SystemInfo, Screen, attributes, enums.
using System;

namespace UnityEngine {
	public enum LogType { Error, Assert, Warning, Log, Exception }

	public interface ILogHandler {
		void LogFormat(LogType logType, Object context, string format, params object[] args);
		void LogException(Exception exception, Object context);
	}

	public interface ILogger : ILogHandler {
		ILogHandler logHandler { get; set; }
		bool logEnabled { get; set; }
		void Log(LogType logType, object message);
		void Log(object message);
	}

	internal sealed class ConsoleLogHandler : ILogHandler {
		public void LogFormat(LogType logType, Object context, string format, params object[] args) {
			string text = args == null || args.Length == 0 ? format : string.Format(format, args);
			Console.Error.WriteLine(logType == LogType.Log ? text : logType + ": " + text);
		}
		public void LogException(Exception exception, Object context) { Console.Error.WriteLine("Exception: " + exception); }
	}

	internal sealed class UnityLogger : ILogger {
		public ILogHandler logHandler { get; set; }
		public bool logEnabled { get; set; } = true;
		public UnityLogger(ILogHandler handler) { logHandler = handler; }
		public void Log(LogType logType, object message) { if (logEnabled) logHandler.LogFormat(logType, null, "{0}", message == null ? "Null" : message.ToString()); }
		public void Log(object message) { Log(LogType.Log, message); }
		public void LogFormat(LogType logType, Object context, string format, params object[] args) { if (logEnabled) logHandler.LogFormat(logType, context, format, args); }
		public void LogException(Exception exception, Object context) { if (logEnabled) logHandler.LogException(exception, context); }
	}

	public static class Debug {
		internal static readonly ILogHandler defaultHandler = new ConsoleLogHandler();
		static readonly ILogger s_Logger = new UnityLogger(defaultHandler);
		public static ILogger unityLogger => s_Logger;
		public static void Log(object message) { s_Logger.Log(LogType.Log, message); }
		public static void LogError(object message) { s_Logger.Log(LogType.Error, message); }
		public static void LogException(Exception exception) { s_Logger.LogException(exception, null); }
		public static void LogException(Exception exception, Object context) { s_Logger.LogException(exception, context); }
	}

	public static class Time {
		/// <summary>
		/// Reads Host's virtual clock, which moves only by Host.frameTime on each Host.Frame call,
		/// unlike Unity's, which follows the running game.
		/// </summary>
		public static float time => (float)Host.time;
		public static float deltaTime { get; internal set; }
		public static int frameCount { get; internal set; }
	}

	public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16 }

	public enum SystemLanguage {
		Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian, Faroese, Finnish,
		French, German, Greek, Hebrew, Icelandic = 19, Indonesian, Italian, Japanese, Korean, Latvian, Lithuanian, Norwegian, Polish,
		Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian, Spanish, Swedish, Thai, Turkish, Ukrainian, Vietnamese,
		ChineseSimplified, ChineseTraditional, Unknown, Hungarian = 18
	}

	public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

	public static class Application {
		/// <summary>
		/// These are writable fields with fixed defaults, and ResetState restores all but the two
		/// paths; in Unity they are read-only properties reported by the device and build.
		/// </summary>
		public static string persistentDataPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "unity-persistent");
		public static string streamingAssetsPath = "Assets/StreamingAssets";
		public static string version = "1.0.0";
		public static string identifier = "com.ixsavik.belbetra";
		public static RuntimePlatform platform = RuntimePlatform.Android;
		public static SystemLanguage systemLanguage = SystemLanguage.Russian;
		public static NetworkReachability internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;

		/// <summary>
		/// Logs the URL and records it in Host.openedUrls instead of opening it as Unity does.
		/// </summary>
		public static void OpenURL(string url) {
			Debug.Log("Application::OpenURL " + url);
			Host.openedUrls.Add(url);
		}
		/// <summary>
		/// Sets Host.quitRequested rather than closing the application as Unity does.
		/// </summary>
		public static void Quit() {
			Debug.Log("Application::Quit");
			Host.quitRequested = true;
		}
		internal static void ResetState() {
			version = "1.0.0";
			identifier = "com.ixsavik.belbetra";
			platform = RuntimePlatform.Android;
			systemLanguage = SystemLanguage.Russian;
			internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
		}
	}

	public enum DeviceType { Unknown, Handheld, Console, Desktop }

	public static class SystemInfo {
		public static string deviceModel => "Headless Phone";
		public static string deviceName => "headless";
		public static DeviceType deviceType => DeviceType.Handheld;
		public static string operatingSystem => "Android OS 10 / API-29";
		public static int systemMemorySize => 4096;
		public static string graphicsDeviceName => "None";
		public static Rendering.GraphicsDeviceType graphicsDeviceType => Rendering.GraphicsDeviceType.Null;
		public static string graphicsDeviceVendor => "None";
		public static string processorType => "ARM64";
	}

	public static class Screen {
		/// <summary>
		/// Fixed portrait size, unlike Unity, which reports the actual display.
		/// </summary>
		public static int width => 1080;
		public static int height => 1920;
	}

	public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }

	[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
	public class SpaceAttribute : Attribute {
		public readonly float height;
		public SpaceAttribute() { height = 8; }
		public SpaceAttribute(float height) { this.height = height; }
	}

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class SerializeField : Attribute { }

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class HideInInspector : Attribute { }

	public class TouchScreenKeyboard {
		public string text = "";
		public bool done;
		public bool wasCanceled;
		public static bool visible => false;
		public static Rect area => new Rect(0, 0, 0, 0);
	}
}

namespace UnityEngine.Rendering {
	public enum GraphicsDeviceType { OpenGLES2 = 8, OpenGLES3 = 11, Metal = 16, Null = 4, Vulkan = 21 }
}
