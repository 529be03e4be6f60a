// Stand-in for Unity's engine: Debug, Time, Application, Screen, Input, PlayerPrefs, Resources, SystemInfo and QualitySettings.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message) { Console.WriteLine(message); }
        public static void Log(object message, Object context) { Console.WriteLine(message); }
        public static void LogWarning(object message) { Console.WriteLine("Warning: " + message); }
        public static void LogError(object message) { Console.Error.WriteLine("Error: " + message); }
        public static void LogException(Exception e) { Console.Error.WriteLine("Exception: " + e); }
    }

    // Time from the host's clock, stepped by Player.Frame.
    public static class Time
    {
        static float last;
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float timeScale = 1f;
        public static int frameCount { get; private set; }
        internal static void NextFrame(float clock)
        {
            // Nothing caps this step, unlike Unity, which limits deltaTime to
            // Time.maximumDeltaTime. Since last starts at 0, a first NextFrame(5f) gives a
            // deltaTime of 5 at timeScale 1.
            deltaTime = (clock - last) * timeScale;
            time += deltaTime;
            last = clock;
            frameCount++;
        }
    }

    public static class Application
    {
        public static bool runInBackground;
        public static bool isMobilePlatform;
        public static string persistentDataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ARDI");
        /// <summary>
        /// This only raises a flag for Player to read, whereas Unity ends the player.
        /// </summary>
        public static void Quit() { Player.quitting = true; }
        /// <summary>
        /// The URL is only logged and nothing is opened, unlike Unity, which hands it to the system
        /// browser.
        /// </summary>
        public static void OpenURL(string url) { Debug.Log("OpenURL: " + url); }
        // No scenes are built: loading a level destroys what was not kept with DontDestroyOnLoad.
        public static void LoadLevel(string name) { SceneManagement.SceneManager.LoadScene(name); }
    }

    public static class Screen
    {
        /// <summary>
        /// These are fixed defaults that change only by assignment, unlike Unity, where they report
        /// the real display and window.
        /// </summary>
        public static int width = 1280;
        public static int height = 720;
        public static float dpi = 96f;
        public static bool fullScreen;
    }

    public enum KeyCode
    {
        None = 0, Tab = 9, Escape = 27, Space = 32, Alpha0 = 48, LeftBracket = 91, RightBracket = 93,
        F = 102, G = 103, I = 105, N = 110, U = 117, W = 119, X = 120, F12 = 293, LeftShift = 304
    }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public int fingerId;
        public Vector2 position;
        public Vector2 deltaPosition;
        public TouchPhase phase;
    }

    // Input reads a state that nothing changes unless a test (or the host) sets it.
    public static class Input
    {
        public static Vector3 mousePosition;
        public static Touch[] touches = new Touch[0];
        public static int touchCount { get { return touches.Length; } }
        public static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>(), up = new HashSet<KeyCode>();
        public static readonly bool[] mouseHeld = new bool[3], mouseDown = new bool[3], mouseUp = new bool[3];
        public static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        public static readonly HashSet<string> buttonsDown = new HashSet<string>();
        public static bool GetKey(KeyCode key) { return held.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { return down.Contains(key); }
        public static bool GetKeyUp(KeyCode key) { return up.Contains(key); }
        public static bool GetMouseButton(int button) { return mouseHeld[button]; }
        public static bool GetMouseButtonDown(int button) { return mouseDown[button]; }
        public static bool GetMouseButtonUp(int button) { return mouseUp[button]; }
        public static bool GetButtonDown(string name) { return buttonsDown.Contains(name); }
        /// <summary>
        /// An axis that was never set reads as 0 here, unlike Unity, which throws an
        /// ArgumentException for an axis not set up in the Input Manager.
        /// </summary>
        public static float GetAxis(string name) { return axes.TryGetValue(name, out float v) ? v : 0f; }
    }

    // PlayerPrefs kept in a file (one key=value line each) under Application.persistentDataPath.
    public static class PlayerPrefs
    {
        static Dictionary<string, string> values;
        static string file;
        static Dictionary<string, string> Values
        {
            get
            {
                string path = Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt");
                if (values == null || file != path)
                {
                    file = path;
                    values = new Dictionary<string, string>();
                    if (File.Exists(path))
                        foreach (string line in File.ReadAllLines(path))
                        {
                            int eq = line.IndexOf('=');
                            if (eq > 0) values[Uri.UnescapeDataString(line.Substring(0, eq))] = Uri.UnescapeDataString(line.Substring(eq + 1));
                        }
                }
                return values;
            }
        }
        public static bool HasKey(string key) { return Values.ContainsKey(key); }
        public static string GetString(string key) { return GetString(key, ""); }
        public static string GetString(string key, string defaultValue) { return Values.TryGetValue(key, out string v) ? v : defaultValue; }
        public static float GetFloat(string key) { return GetFloat(key, 0f); }
        public static float GetFloat(string key, float defaultValue)
        {
            return Values.TryGetValue(key, out string v) && float.TryParse(v, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float f) ? f : defaultValue;
        }
        /// <summary>
        /// Every set rewrites the whole file, where Unity keeps changes in memory until Save is
        /// called or the player quits.
        /// </summary>
        public static void SetString(string key, string value) { Values[key] = value; Save(); }
        public static void SetFloat(string key, float value) { SetString(key, value.ToString(System.Globalization.CultureInfo.InvariantCulture)); }
        public static void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllLines(file, values.Select(p => Uri.EscapeDataString(p.Key) + "=" + Uri.EscapeDataString(p.Value)));
        }
    }

    // Resources.Load from a folder (Resources.Root): textures from .png/.jpg, audio from .wav/.ogg, text from .txt/.xml; null when absent.
    public static class Resources
    {
        public static string Root = Path.Combine(AppContext.BaseDirectory, "Resources");
        public static Object Load(string path) { return Load(path, typeof(Object)); }
        public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }
        public static Object Load(string path, Type type)
        {
            foreach (string ext in new[] { ".png", ".jpg", ".wav", ".ogg", ".txt", ".xml" })
            {
                string file = Path.Combine(Root, path + ext);
                if (!File.Exists(file)) continue;
                Object loaded = null;
                if (ext == ".png" || ext == ".jpg") { Texture2D t = new Texture2D(2, 2); t.LoadImage(File.ReadAllBytes(file)); loaded = t; }
                else if (ext == ".wav" || ext == ".ogg") loaded = AudioClip.Decode(File.ReadAllBytes(file), path);
                else loaded = new TextAsset(File.ReadAllText(file));
                if (!type.IsInstanceOfType(loaded)) continue;
                loaded.name = Path.GetFileName(path);
                return loaded;
            }
            return null;
        }
        public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation(); }
    }

    public class AsyncOperation : YieldInstruction
    {
        public bool isDone = true;
    }

    public class TextAsset : Object
    {
        public string text { get; private set; }
        public TextAsset(string text) { this.text = text; }
    }

    public static class SystemInfo
    {
        public static string deviceName { get { return Environment.MachineName; } }
    }

    public static class QualitySettings
    {
        public static int vSyncCount;
    }
}
