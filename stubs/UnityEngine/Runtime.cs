// Stand-in for the Unity engine's runtime services (the engine is not available here): time,
// logging, the application, saved preferences, the device id, the screen, input, attributes and
// gizmos. The host sets the pointer, keys and screen size.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text.Json;

namespace UnityEngine
{
    public static class Time
    {
        private static double _time;

        public static float timeScale { get; set; } = 1f;
        public static float deltaTime { get; private set; }
        public static float time => (float)_time;
        internal static double timeAsDouble => _time;

        internal static void Advance()
        {
            deltaTime = EngineHost.FrameSeconds * timeScale;
            _time += deltaTime;
        }

        internal static void Reset()
        {
            _time = 0;
            deltaTime = 0;
            timeScale = 1f;
        }
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogError(object message) => Console.WriteLine("Error: " + message);

        /// <summary>
        /// Prints only the first four lines of the stack trace, unlike Unity, which logs the whole
        /// trace.
        /// </summary>
        public static void LogException(Exception e)
        {
            var frames = (e.StackTrace ?? "").Split('\n').Take(4).Select(l => l.Trim());
            Console.WriteLine($"Exception: {e.GetType().Name}: {e.Message}\n  {string.Join("\n  ", frames)}");
        }
    }

    public static class Application
    {
        public static event Action quitting;

        /// <summary>True only while the loaded Game.dll still matches the SHA-256 its build
        /// recorded beside it (Game.dll.sha256), as a player build checks its own integrity.</summary>
        public static bool genuine
        {
            get
            {
                var game = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == "Game");
                if (game == null || string.IsNullOrEmpty(game.Location)) return false;
                var record = game.Location + ".sha256";
                if (!File.Exists(record)) return false;
                var expected = File.ReadAllText(record).Trim();
                using var stream = File.OpenRead(game.Location);
                var actual = Convert.ToHexString(SHA256.HashData(stream));
                return string.Equals(expected, actual, StringComparison.OrdinalIgnoreCase);
            }
        }

        public static void Quit() => EngineHost.QuitRequested = true;

        /// <summary>
        /// Only prints the address, unlike Unity, which opens it.
        /// </summary>
        public static void OpenURL(string url) => Console.WriteLine("OpenURL: " + url);

        internal static void RaiseQuitting()
        {
            foreach (var d in quitting?.GetInvocationList() ?? new Delegate[0])
            {
                try
                {
                    ((Action)d)();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        internal static void ResetQuitting() => quitting = null;
    }

    /// <summary>Keeps its keys in one JSON file (prefs.json) in the data folder and writes it on
    /// each change.</summary>
    public static class PlayerPrefs
    {
        private class Store
        {
            public Dictionary<string, int> Ints { get; set; } = new Dictionary<string, int>();
            public Dictionary<string, float> Floats { get; set; } = new Dictionary<string, float>();
            public Dictionary<string, string> Strings { get; set; } = new Dictionary<string, string>();
        }

        private static Store _store = new Store();
        private static string _file;

        internal static void Open(string folder)
        {
            Directory.CreateDirectory(folder);
            _file = Path.Combine(folder, "prefs.json");
            _store = File.Exists(_file) ? JsonSerializer.Deserialize<Store>(File.ReadAllText(_file)) : new Store();
        }

        public static bool HasKey(string key) =>
            _store.Ints.ContainsKey(key) || _store.Floats.ContainsKey(key) || _store.Strings.ContainsKey(key);

        public static int GetInt(string key, int defaultValue = 0) => _store.Ints.TryGetValue(key, out var v) ? v : defaultValue;
        public static float GetFloat(string key, float defaultValue = 0) => _store.Floats.TryGetValue(key, out var v) ? v : defaultValue;
        public static string GetString(string key, string defaultValue = "") => _store.Strings.TryGetValue(key, out var v) ? v : defaultValue;

        public static void SetInt(string key, int value) => Set(key, () => _store.Ints[key] = value);
        public static void SetFloat(string key, float value) => Set(key, () => _store.Floats[key] = value);
        public static void SetString(string key, string value) => Set(key, () => _store.Strings[key] = value);

        public static void DeleteKey(string key) => Set(key, () => { });

        public static void Save() => Write();

        private static void Set(string key, Action set)
        {
            _store.Ints.Remove(key);
            _store.Floats.Remove(key);
            _store.Strings.Remove(key);
            set();
            Write();
        }

        private static void Write()
        {
            if (_file != null) File.WriteAllText(_file, JsonSerializer.Serialize(_store));
        }
    }

    public static class SystemInfo
    {
        /// <summary>Made once and kept in the data folder (device-id).</summary>
        public static string deviceUniqueIdentifier { get; private set; } = "";

        internal static void Open(string folder)
        {
            var file = Path.Combine(folder, "device-id");
            if (!File.Exists(file)) File.WriteAllText(file, Guid.NewGuid().ToString("N"));
            deviceUniqueIdentifier = File.ReadAllText(file).Trim();
        }
    }

    public static class Screen
    {
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
    }

    public enum KeyCode
    {
        None = 0,
        Escape = 27
    }

    /// <summary>Set by the host: the pointer position in screen pixels, and keys released this
    /// frame.</summary>
    public static class Input
    {
        private static readonly HashSet<KeyCode> _keysUp = new HashSet<KeyCode>();

        public static Vector3 mousePosition { get; set; }

        public static bool GetKeyUp(KeyCode key) => _keysUp.Contains(key);

        public static void ReleaseKey(KeyCode key) => _keysUp.Add(key);

        internal static void EndFrame() => _keysUp.Clear();

        internal static void Reset()
        {
            _keysUp.Clear();
            mousePosition = Vector3.zero;
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HideInInspector : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class RangeAttribute : Attribute
    {
        /// <summary>
        /// Keeps neither bound, unlike Unity's RangeAttribute, which exposes them as min and max.
        /// </summary>
        public RangeAttribute(float min, float max)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public RequireComponent(Type type)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ExecuteInEditMode : Attribute
    {
    }

    /// <summary>Nothing is drawn.</summary>
    public static class Gizmos
    {
        public static void DrawWireCube(Vector3 center, Vector3 size)
        {
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public int buildIndex { get; internal set; }
        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        public static Scene GetActiveScene() =>
            new Scene { buildIndex = EngineHost.activeSceneIndex, name = EngineHost.activeSceneName };

        public static void LoadScene(int sceneBuildIndex) => EngineHost.LoadScene(sceneBuildIndex);
        public static void LoadScene(string sceneName) => EngineHost.LoadScene(EngineHost.SceneIndex(sceneName));

        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex)
        {
            var op = new AsyncOperation();
            EngineHost.RequestLoad(sceneBuildIndex, op);
            return op;
        }
    }
}
