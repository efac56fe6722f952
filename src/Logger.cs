/*
 * When isLogBuild is true at Awake, the first Logger makes itself Unity's log handler. Every log
 * still goes to the previous handler and is also appended, timestamped, to a file in
 * persistentDataPath. Awake writes a header with platform and device details for each run, and
 * OnDestroy closes the file. A second instance only reports an error and leaves the handler as it
 * was.
 */
using UnityEngine;
using System.IO;

public class Logger : MonoBehaviour, ILogHandler {
    /// <summary>
    /// Read only in Awake, so it must be set before the component wakes.
    /// </summary>
    static public bool isLogBuild = false;
    static Logger Singleton = null;
    /// <summary>
    /// The previous handler is kept so normal console output continues.
    /// </summary>
    ILogHandler defaultLogHandler;
    public string LogFile = "log.txt";
    /// <summary>
    /// Null while file logging is inactive, in which case both handler methods only forward.
    /// </summary>
    private StreamWriter OutputStream = null;

    /// <summary>
    /// Only the args are written, never the format string itself. An arg that is null is written
    /// as an empty line.
    /// </summary>
    public void LogFormat(LogType logType, Object context, string format, params object[] args) {
        // Debug.Log passes its message as the single argument with the format "{0}", so the
        // message text still reaches the file through args.
        defaultLogHandler.LogFormat(logType, context, format, args);
        if (OutputStream == null) {
            return;
        }

        string res = "logType = " + logType.ToString();

        foreach(object o in args) {
            res += "\n " + o;
        }
        if (context != null) {
            res += "\n context = " + context.ToString();
        }
        OutputStream.WriteLine(System.DateTime.Now.ToString() + " -- " + res);
        // Flushing after each entry keeps the file current if the app ends abruptly, at the cost
        // of a write per log.
        OutputStream.Flush();
    }

    public void LogException(System.Exception exception, Object context) {
        defaultLogHandler.LogException(exception, context);
        if (OutputStream == null) {
            return;
        }
        string res = "exception = " + exception.ToString();
        if (context != null) {
            res += "\n context = " + context.ToString();
        }
        OutputStream.WriteLine(System.DateTime.Now.ToString() + " -- " + res);
        // Exceptions are flushed the same way so the last entry before a crash is on disk.
        OutputStream.Flush();
    }

    void Awake() {
        if (isLogBuild) {
            // The duplicate returns before replacing the handler, so only the first instance
            // writes the file.
            if (Singleton != null) {
                Debug.LogError("Multiple Dbg Singletons exist!");
                return;
            }

            Singleton = this;
            defaultLogHandler = Debug.unityLogger.logHandler;
            Debug.unityLogger.logHandler = this;

            string path = Application.persistentDataPath + "/" + LogFile;
            // Append mode keeps earlier runs in the same file; the header below separates them.
            OutputStream = new StreamWriter(path, true);
            Debug.Log("Log path " + path);

            OutputStream.WriteLine("/////////////////////////////////////////////////////////////////////");
            OutputStream.WriteLine("///////////////////////////  NEW START //////////////////////////////");
            OutputStream.WriteLine("/////////////////////////////////////////////////////////////////////");
            OutputStream.WriteLine("Paltform: " + Application.platform.ToString());
            OutputStream.WriteLine("Version: " + Application.version.ToString());
            OutputStream.WriteLine("OS: " + SystemInfo.operatingSystem);
            OutputStream.WriteLine("Device: " + SystemInfo.deviceModel);
            OutputStream.WriteLine("systemMemorySize: " + SystemInfo.systemMemorySize);
            OutputStream.WriteLine("deviceName: " + SystemInfo.deviceName);
            OutputStream.WriteLine("deviceType: " + SystemInfo.deviceType);
            OutputStream.WriteLine("graphicsDeviceName: " + SystemInfo.graphicsDeviceName );
            OutputStream.WriteLine("graphicsDeviceType: " + SystemInfo.graphicsDeviceType );
            OutputStream.WriteLine("graphicsDeviceVendor: " + SystemInfo.graphicsDeviceVendor );
            OutputStream.WriteLine("processorType: " + SystemInfo.processorType );
            OutputStream.WriteLine("Screen: x = " + Screen.width + ", y = " + Screen.height);
            OutputStream.WriteLine("/////////////////////////////////////////////////////////////////////");
        }
    }

    void OnDestroy() {
        if (OutputStream != null) {
            // The handler stays installed; with the stream set to null, later logs only go to the
            // previous handler.
            OutputStream.Close();
            OutputStream = null;
        }
    }
}
