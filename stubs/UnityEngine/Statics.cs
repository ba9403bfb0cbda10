// Stand-in for the Unity engine's static services (no Unity here): Input, Debug, Application, Screen, Mathf, Random, PlayerPrefs, Resources, SystemInfo, WWW.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;

namespace UnityEngine
{
    public enum KeyCode
    {
        Escape = 27,
        Delete = 127
    }

    public static class Input
    {
        private static readonly HashSet<KeyCode> pressed = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();

        public static bool GetKeyDown(KeyCode key) => down.Contains(key);

        /// <summary>Host API (not in Unity): the key reads as down during the next frame.</summary>
        public static void PressKey(KeyCode key) => pressed.Add(key);

        internal static void BeginFrame()
        {
            down.UnionWith(pressed);
            pressed.Clear();
        }

        internal static void EndFrame() => down.Clear();

        internal static void Clear()
        {
            pressed.Clear();
            down.Clear();
        }
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);

        public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);

        public static void LogError(object message) => Console.WriteLine("Error: " + message);
    }

    public enum RuntimePlatform
    {
        LinuxPlayer,
        IPhonePlayer,
        Android
    }

    public static class Application
    {
        private static string dataPath;

        public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;

        /// <summary>Settable by the host; defaults to "persistent" under the current directory. Created on use.</summary>
        public static string persistentDataPath
        {
            get
            {
                string path = dataPath ?? Path.Combine(Directory.GetCurrentDirectory(), "persistent");
                Directory.CreateDirectory(path);
                return path;
            }
            set { dataPath = value; }
        }

        /// <summary>Host API (not in Unity): the last URL passed to OpenURL.</summary>
        public static string lastOpenedURL { get; internal set; }

        public static void OpenURL(string url)
        {
            Debug.Log("Application.OpenURL: " + url);
            lastOpenedURL = url;
        }
    }

    public enum ScreenOrientation
    {
        Portrait
    }

    /// <summary>No device screen here: the orientation settings are taken and have no effect.</summary>
    public static class Screen
    {
        public static bool autorotateToPortrait { set { } }
        public static bool autorotateToPortraitUpsideDown { set { } }
        public static bool autorotateToLandscapeLeft { set { } }
        public static bool autorotateToLandscapeRight { set { } }
        public static ScreenOrientation orientation { set { } }
    }

    public static class SystemInfo
    {
        public static string operatingSystem => RuntimeInformation.OSDescription;
    }

    public static class Mathf
    {
        public const float PI = (float)Math.PI;

        public static float Sin(float f) => (float)Math.Sin(f);
    }

    public static class Random
    {
        /// <summary>An int in [min, max), or min when max &lt;= min.</summary>
        public static int Range(int min, int max) => max <= min ? min : System.Random.Shared.Next(min, max);

        public static float value => System.Random.Shared.NextSingle();
    }

    /// <summary>In-memory preferences.</summary>
    public static class PlayerPrefs
    {
        private static readonly Dictionary<string, int> ints = new Dictionary<string, int>();

        public static int GetInt(string key, int defaultValue) => ints.TryGetValue(key, out int value) ? value : defaultValue;

        public static void SetInt(string key, int value) => ints[key] = value;

        public static void DeleteKey(string key) => ints.Remove(key);

        public static void DeleteAll() => ints.Clear();
    }

    public static class Resources
    {
        private static readonly Dictionary<string, Sprite> sprites = new Dictionary<string, Sprite>();

        /// <summary>TextAsset from &lt;app dir&gt;/Resources/&lt;path&gt;.txt (null when absent); a blank Sprite named after the path.</summary>
        public static Object Load(string path, Type type)
        {
            if (type == typeof(TextAsset))
            {
                string file = Path.Combine(AppContext.BaseDirectory, "Resources", path + ".txt");
                return File.Exists(file) ? new TextAsset(File.ReadAllText(file)) { name = path } : null;
            }
            if (type == typeof(Sprite))
            {
                if (!sprites.TryGetValue(path, out Sprite sprite))
                {
                    sprite = new Sprite(path);
                    sprites[path] = sprite;
                }
                return sprite;
            }
            return null;
        }

        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;
    }

    public static class WWW
    {
        /// <summary>Form escaping: spaces become '+'.</summary>
        public static string EscapeURL(string s) => WebUtility.UrlEncode(s);
    }
}
