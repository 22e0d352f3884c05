// Stand-in for Unity (UnityEngine): Application, Debug and the logger, UnityException.
using System;
using System.Globalization;
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11,
        LinuxPlayer = 13, LinuxEditor = 16, PS4 = 25, XboxOne = 27, Switch = 32,
    }

    public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

    public static partial class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;

        /// <summary>
        /// The platform is settable and starts at LinuxPlayer here, while Unity's is read-only and
        /// reports the platform the player actually runs on.
        /// </summary>
        public static RuntimePlatform platform { get; set; } = RuntimePlatform.LinuxPlayer;
        /// <summary>
        /// Starts at 60 in this stub; Unity's default is -1, which means the platform's default
        /// frame rate.
        /// </summary>
        public static int targetFrameRate { get; set; } = 60;
        /// <summary>
        /// These three give fixed strings here, where Unity reads them from the player settings.
        /// </summary>
        public static string version => "1.0";
        public static string productName => "Cat Quest";
        public static string identifier => "com.gentlebros.catquest";
        /// <summary>
        /// Always true here; in Unity it is false in the editor outside play mode.
        /// </summary>
        public static bool isPlaying => true;
        public static bool quitRequested { get; private set; }

        /// <summary>
        /// Taken from an environment variable or a folder under the user profile, and created on
        /// each read; Unity derives it from the platform and the player settings.
        /// </summary>
        public static string persistentDataPath
        {
            get
            {
                var p = Environment.GetEnvironmentVariable("CATQUEST_DATA_PATH");
                if (string.IsNullOrEmpty(p)) p = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".catquest");
                Directory.CreateDirectory(p);
                return p;
            }
        }

        // Sets quitRequested and sends OnApplicationQuit; the host stops its loop.
        public static void Quit()
        {
            if (quitRequested) return;
            quitRequested = true;
            CoreLifecycle.SendApplicationQuit();
            PlayerPrefs.Save();
        }

        static bool s_InCallback;

        internal static void CallLogCallbacks(string condition, string stackTrace, LogType type)
        {
            var handlers = logMessageReceived;
            if (handlers == null || s_InCallback) return;
            s_InCallback = true;
            try
            {
                foreach (LogCallback h in handlers.GetInvocationList())
                {
                    try { h(condition, stackTrace, type); }
                    catch (Exception e) { Console.Out.WriteLine("Exception in log handler: " + e.Message); }
                }
            }
            finally { s_InCallback = false; }
        }
    }

    public interface ILogHandler
    {
        void LogFormat(LogType logType, Object context, string format, params object[] args);
        void LogException(Exception exception, Object context);
    }

    public interface ILogger : ILogHandler
    {
        ILogHandler logHandler { get; set; }
        bool logEnabled { get; set; }
        void Log(LogType logType, object message);
        void Log(LogType logType, object message, Object context);
    }

    internal sealed class CoreLogger : ILogger
    {
        public ILogHandler logHandler { get; set; } = new CoreConsoleLogHandler();
        public bool logEnabled { get; set; } = true;
        public void Log(LogType logType, object message) => Log(logType, message, null);
        public void Log(LogType logType, object message, Object context) => LogFormat(logType, context, "{0}", message);
        public void LogFormat(LogType logType, Object context, string format, params object[] args) { if (logEnabled) logHandler.LogFormat(logType, context, format, args); }
        public void LogException(Exception exception, Object context) { if (logEnabled) logHandler.LogException(exception, context); }
    }

    // Writes to the console and raises Application.logMessageReceived.
    internal sealed class CoreConsoleLogHandler : ILogHandler
    {
        public void LogFormat(LogType logType, Object context, string format, params object[] args)
        {
            string msg = format ?? "Null";
            if (args != null && args.Length > 0)
            {
                var a = (object[])args.Clone();
                for (int i = 0; i < a.Length; i++) if (a[i] == null) a[i] = "Null";
                try { msg = string.Format(CultureInfo.InvariantCulture, format, a); } catch (FormatException) { }
            }
            Console.Out.WriteLine(logType == LogType.Log ? msg : logType + ": " + msg);
            Application.CallLogCallbacks(msg, "", logType);
        }

        public void LogException(Exception exception, Object context)
        {
            string msg = exception.GetType().Name + ": " + exception.Message;
            Console.Out.WriteLine("Exception: " + exception);
            Application.CallLogCallbacks(msg, exception.StackTrace ?? "", LogType.Exception);
        }
    }

    public static partial class Debug
    {
        static readonly ILogger s_Logger = new CoreLogger();

        public static ILogger unityLogger => s_Logger;
        // Host: a development build (the --development option) sets this.
        public static bool isDebugBuild { get; set; }

        public static void Log(object message) => s_Logger.Log(LogType.Log, message);
        public static void Log(object message, Object context) => s_Logger.Log(LogType.Log, message, context);
        public static void LogWarning(object message) => s_Logger.Log(LogType.Warning, message);
        public static void LogWarning(object message, Object context) => s_Logger.Log(LogType.Warning, message, context);
        public static void LogError(object message) => s_Logger.Log(LogType.Error, message);
        public static void LogError(object message, Object context) => s_Logger.Log(LogType.Error, message, context);
        public static void LogFormat(string format, params object[] args) => s_Logger.LogFormat(LogType.Log, null, format, args);
        public static void LogFormat(Object context, string format, params object[] args) => s_Logger.LogFormat(LogType.Log, context, format, args);
        public static void LogWarningFormat(string format, params object[] args) => s_Logger.LogFormat(LogType.Warning, null, format, args);
        public static void LogWarningFormat(Object context, string format, params object[] args) => s_Logger.LogFormat(LogType.Warning, context, format, args);
        public static void LogErrorFormat(string format, params object[] args) => s_Logger.LogFormat(LogType.Error, null, format, args);
        public static void LogErrorFormat(Object context, string format, params object[] args) => s_Logger.LogFormat(LogType.Error, context, format, args);
        public static void LogException(Exception exception) => s_Logger.LogException(exception, null);
        public static void LogException(Exception exception, Object context) => s_Logger.LogException(exception, context);

        /// <summary>
        /// Both overloads do nothing here; Unity draws the line in the Scene view.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration = 0f, bool depthTest = true) { }
    }

    public partial class UnityException : SystemException
    {
        public UnityException() : base("A Unity Runtime error occurred!") { }
        public UnityException(string message) : base(message) { }
        public UnityException(string message, Exception innerException) : base(message, innerException) { }
    }
}
