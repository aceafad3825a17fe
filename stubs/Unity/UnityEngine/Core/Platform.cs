// Stand-in for UnityEngine.Time, Input, KeyCode, Screen, Application, SystemInfo and Debug: driven by EngineLoop, logs to standard output.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class Time
    {
        static float s_TimeScale = 1f;
        static double s_Time, s_UnscaledTime;

        public static float time => (float)s_Time;
        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static int frameCount { get; private set; }
        /// <summary>
        /// fixedTime is plain time here, while in Unity it is the time the latest fixed-update step
        /// began, advancing in fixedDeltaTime steps.
        /// </summary>
        public static float fixedTime => time;
        public static float timeScale { get => s_TimeScale; set => s_TimeScale = Math.Max(0f, value); }

        internal static void Advance(float dt)
        {
            if (dt < 0f) dt = 0f;
            frameCount++;
            unscaledDeltaTime = dt;
            s_UnscaledTime += dt;
            deltaTime = dt * s_TimeScale;
            s_Time += (double)dt * s_TimeScale;
        }

        internal static void ResetClock()
        {
            s_Time = s_UnscaledTime = 0;
            deltaTime = unscaledDeltaTime = 0f;
            frameCount = 0;
            s_TimeScale = 1f;
        }
    }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Clear = 12, Return = 13, Pause = 19, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127,
        Keypad0 = 256, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9, KeypadEnter = 271,
        UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276, Insert = 277, Home = 278, End = 279, PageUp = 280, PageDown = 281,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        RightShift = 303, LeftShift = 304, RightControl = 305, LeftControl = 306, RightAlt = 307, LeftAlt = 308, Menu = 319,
        Mouse0 = 323, Mouse1, Mouse2
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> s_Queued = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> s_Down = new HashSet<KeyCode>();

        internal static void QueueKey(KeyCode key) { lock (s_Queued) s_Queued.Add(key); }

        internal static void BeginFrame()
        {
            lock (s_Queued)
            {
                foreach (var k in s_Queued) s_Down.Add(k);
                s_Queued.Clear();
            }
        }

        internal static void EndFrame() => s_Down.Clear();

        internal static void ResetKeys() { lock (s_Queued) s_Queued.Clear(); s_Down.Clear(); }

        // A pressed key is down, held and released within its one frame.
        public static bool GetKeyDown(KeyCode key) => s_Down.Contains(key);
        public static Vector3 mousePosition { get; internal set; }
    }

    public enum ScreenOrientation
    {
        Unknown = 0, Portrait = 1, PortraitUpsideDown = 2, LandscapeLeft = 3, Landscape = 3, LandscapeRight = 4, AutoRotation = 5
    }

    public static class Screen
    {
        /// <summary>
        /// The size stays 1080 by 1920 until SetResolution is called, while Unity reports the real
        /// display size.
        /// </summary>
        public static int width { get; private set; } = 1080;
        public static int height { get; private set; } = 1920;
        public static bool fullScreen { get; set; } = true;
        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.Portrait;
        public static bool autorotateToPortrait { get; set; } = true;
        public static bool autorotateToPortraitUpsideDown { get; set; }
        public static bool autorotateToLandscapeLeft { get; set; }
        public static bool autorotateToLandscapeRight { get; set; }

        public static void SetResolution(int w, int h, bool full)
        {
            width = w; height = h; fullScreen = full;
        }
    }

    public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        static string s_PersistentDataPath = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_PATH");

        /// <summary>Raised for every Debug log line (any thread).</summary>
        public static event LogCallback logMessageReceived;

        internal static void RaiseLog(string condition, string stackTrace, LogType type) => logMessageReceived?.Invoke(condition, stackTrace, type);

        // The folder the player or the tests choose; by default one under the system temp folder.
        public static string persistentDataPath
        {
            get
            {
                if (string.IsNullOrEmpty(s_PersistentDataPath))
                    s_PersistentDataPath = Path.Combine(Path.GetTempPath(), "unity-standin", "persistent");
                Directory.CreateDirectory(s_PersistentDataPath);
                return s_PersistentDataPath;
            }
        }

        public static void SetPersistentDataPath(string path)
        {
            s_PersistentDataPath = path;
            PlayerPrefs.ClearCache();
        }
        public static string streamingAssetsPath => Path.Combine(AppContext.BaseDirectory, "StreamingAssets");

        public static string version { get; set; } = Environment.GetEnvironmentVariable("UNITY_APP_VERSION") ?? "1.0.0";
        public static string identifier { get; set; } = Environment.GetEnvironmentVariable("UNITY_APP_IDENTIFIER") ?? "com.example.storygame";

        public static void Quit() => Quit(0);

        /// <summary>
        /// This only logs and sets EngineLoop.QuitRequested, ignoring exitCode, while Unity's
        /// player shuts down.
        /// </summary>
        public static void Quit(int exitCode)
        {
            Debug.Log("Application.Quit");
            EngineLoop.QuitRequested = true;
        }

        /// <summary>
        /// This only logs the link, while Unity asks the system to open it.
        /// </summary>
        public static void OpenURL(string url) => Debug.Log("OpenURL: " + url);
    }

    public static class SystemInfo
    {
        public static string deviceModel => "Stand-in Phone";
        public static string operatingSystem => "Android OS (stand-in on " + Environment.OSVersion + ")";
    }

    public static class Debug
    {
        static readonly object s_Lock = new object();

        static string Text(object message)
        {
            var s = message == null ? "Null" : message.ToString();
            // Line breaks become the two characters \n, both in the printed line and in the text
            // given to logMessageReceived, so each message is one output line; Unity keeps them as
            // they are.
            return s.Replace("\r\n", "\\n").Replace("\n", "\\n").Replace("\r", "\\n");
        }

        /// <summary>
        /// Logs and warnings pass an empty stack trace here, while Unity gives logMessageReceived
        /// the call stack for them.
        /// </summary>
        static void Write(LogType type, string prefix, string text, string stack = "")
        {
            lock (s_Lock) Console.Out.WriteLine(prefix + text);
            try { Application.RaiseLog(text, stack, type); } catch { }
        }

        public static void Log(object message) => Write(LogType.Log, "", Text(message));
        public static void Log(object message, Object context) => Log(message);
        public static void LogWarning(object message) => Write(LogType.Warning, "Warning: ", Text(message));
        public static void LogError(object message) => Write(LogType.Error, "Error: ", Text(message));

        // One line: the exception and where it was thrown.
        public static void LogException(Exception exception)
        {
            if (exception == null) { LogError("Null exception"); return; }
            var where = (exception.StackTrace ?? "").Split('\n').Select(l => l.Trim()).FirstOrDefault(l => l.Length > 0) ?? "";
            Write(LogType.Exception, "Exception: ", Text(exception.GetType().Name + ": " + exception.Message + (where.Length > 0 ? " " + where : "")), exception.StackTrace ?? "");
        }
    }
}
