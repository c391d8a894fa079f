// Stand-in for Unity's engine: Time, Application, Screen, SystemInfo, Input, Debug, Random, Resources, attributes (plain state, headless).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    /// <summary>
    /// Engine-wide state is held in statics that tests can set and Reset can restore. Time moves
    /// only when Tick is called, so Time.time and deltaTime stay at zero until then.
    /// Application.version is always "1.0.0" here, whereas Unity reports the project's version.
    /// Quit only sets QuitCalled. SystemInfo.deviceModel starts as "PC" and can be set here, unlike
    /// Unity's read-only device model.
    /// </summary>
    public static class Time
    {
        internal static double now, unscaledNow;
        static float scale = 1f;

        public static float time => (float)now;
        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        internal static int frameCount { get; private set; }
        public static float timeScale
        {
            get => scale;
            // Only negative values are refused here; a value above 100 is stored even though the
            // message names 100 as the limit.
            set { if (value < 0f) Debug.LogError("Time.timeScale is out of range. Needs to be between 0 and 100."); else scale = value; }
        }

        internal static void Tick(float step)
        {
            unscaledDeltaTime = step;
            deltaTime = step * scale;
            now += deltaTime;
            unscaledNow += step;
            frameCount++;
        }

        internal static void Reset()
        {
            now = unscaledNow = 0;
            deltaTime = unscaledDeltaTime = 0f;
            frameCount = 0;
            scale = 1f;
        }
    }

    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

    public enum SystemLanguage
    {
        Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian,
        Faroese, Finnish, French, German, Greek, Hebrew, Hungarian, Icelandic, Indonesian, Italian, Japanese, Korean,
        Latvian, Lithuanian, Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian,
        Spanish, Swedish, Thai, Turkish, Ukrainian, Vietnamese, ChineseSimplified, ChineseTraditional, Unknown
    }

    public static class Application
    {
        static string dataPath;

        /// <summary>Set by Engine.Reset(path); else UNITY_PERSISTENT_DATA_PATH; else ./PersistentData. Created on use.</summary>
        public static string persistentDataPath
        {
            get
            {
                var path = Path.GetFullPath(dataPath ?? Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH") ?? "PersistentData");
                Directory.CreateDirectory(path);
                return path;
            }
        }

        public static string version => "1.0.0";
        public static int targetFrameRate { get; set; } = -1;
        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;

        /// <summary>The machine's UI culture, by its language's English name.</summary>
        public static SystemLanguage systemLanguage
        {
            get
            {
                var c = CultureInfo.CurrentUICulture;
                while (!c.IsNeutralCulture && !Equals(c.Parent, CultureInfo.InvariantCulture)) c = c.Parent;
                return Enum.TryParse(c.EnglishName, out SystemLanguage l) ? l : SystemLanguage.Unknown;
            }
        }

        /// <summary>The URLs opened, in order (nothing is opened).</summary>
        public static readonly List<string> OpenedUrls = new List<string>();
        public static bool QuitCalled { get; private set; }

        public static void OpenURL(string url) => OpenedUrls.Add(url);
        public static void Quit() => QuitCalled = true;

        internal static void Reset(string path)
        {
            dataPath = path;
            targetFrameRate = -1;
            internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
            OpenedUrls.Clear();
            QuitCalled = false;
        }
    }

    /// <summary>Settable so a test can play another device.</summary>
    public static class Screen
    {
        public static int width { get; set; } = 1080;
        public static int height { get; set; } = 1920;
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public static class SystemInfo
    {
        internal const string DefaultModel = "PC";
        public static string deviceModel { get; set; } = DefaultModel;
    }

    public enum KeyCode { None = 0, Escape = 27 }

    public static class Input
    {
        public static bool GetKeyDown(KeyCode key) => Engine.keysDown.Contains(key);
    }

    public static class Debug
    {
        public static void Log(object message) => Console.Error.WriteLine(message ?? "Null");
        public static void LogWarning(object message) => Console.Error.WriteLine("Warning: " + (message ?? "Null"));
        public static void LogFormat(string format, params object[] args) => Log(string.Format(format, args));

        public static void LogError(object message)
        {
            Engine.errors++;
            Console.Error.WriteLine("Error: " + (message ?? "Null"));
        }

        public static void LogException(Exception exception)
        {
            Engine.errors++;
            Console.Error.WriteLine("Exception: " + exception);
        }
    }

    public static class Random
    {
        static System.Random rng = new System.Random();

        public static void InitState(int seed) => rng = new System.Random(seed);
        /// <summary>max is excluded.</summary>
        public static int Range(int min, int max) => max > min ? rng.Next(min, max) : min;
        /// <summary>max is included.</summary>
        public static float Range(float min, float max) => min + (float)(rng.Next(0, (1 << 24) + 1) / (double)(1 << 24)) * (max - min);
    }

    public static class Physics
    {
        public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);
    }

    public class TextAsset : Object
    {
        public TextAsset(string text) { this.text = text; }
        public string text { get; }

        internal static TextAsset FromFile(string file) => new TextAsset(File.ReadAllText(file));
    }

    public static class Resources
    {
        internal static readonly Dictionary<(Type, string), Object> cache = new Dictionary<(Type, string), Object>();

        /// <summary>
        /// A TextAsset from &lt;base dir&gt;/Resources/path(.json|.txt|.xml), null if none; any other asset is
        /// missing art here, so a blank one named after the path stands in.
        /// </summary>
        public static T Load<T>(string path) where T : Object
        {
            if (cache.TryGetValue((typeof(T), path), out var found) && found != null) return (T)found;
            Object asset;
            if (typeof(T) == typeof(TextAsset))
            {
                var file = new[] { ".json", ".txt", ".xml" }.Select(e => Path.Combine(AppContext.BaseDirectory, "Resources", path + e)).FirstOrDefault(File.Exists);
                if (file == null) return null;
                asset = TextAsset.FromFile(file);
            }
            else asset = (Object)Activator.CreateInstance(typeof(T), true);
            asset.name = Path.GetFileName(path);
            cache[(typeof(T), path)] = asset;
            return (T)asset;
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    public sealed class HideInInspector : Attribute { }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        /// <summary>
        /// Takes a single required type, unlike Unity's attribute, which also has m_Type1 and
        /// m_Type2 and constructors for two or three types.
        /// </summary>
        public Type m_Type0;
        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
    }

    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public sealed class ContextMenu : Attribute
    {
        /// <summary>
        /// The item name is dropped here, while Unity's attribute keeps it for the inspector menu.
        /// </summary>
        public ContextMenu(string itemName) { }
    }
}
