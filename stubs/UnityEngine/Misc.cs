// Stand-in for Unity's Time, Debug, Application, scenes, Resources, PlayerPrefs, camera, renderers, audio and ads.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
    public static class Time
    {
        internal static double s_Time, s_Fixed, s_Real;
        internal static float s_Delta;
        internal static bool s_InFixed;

        public static float time { get { return (float)(s_InFixed ? s_Fixed : s_Time); } }
        public static float deltaTime { get { return s_InFixed ? fixedDeltaTime : s_Delta; } }
        /// <summary>
        /// This is fixed at 0.02 and read-only here, while Unity lets scripts set the fixed
        /// timestep.
        /// </summary>
        public static float fixedDeltaTime { get; } = 0.02f;
        public static float timeScale { get; set; } = 1f;
        public static float realtimeSinceStartup { get { return (float)s_Real; } }
    }

    public static class Debug
    {
        public static void Log(object message) { Console.Error.WriteLine(message); }
        public static void LogError(object message) { Console.Error.WriteLine(message); }
        /// <summary>
        /// The color is ignored and only the two ends are written as text, where Unity draws the
        /// line in the scene view.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end, Color color) { Console.Error.WriteLine("DrawLine " + start + " " + end); }
    }

    public static class Application
    {
        public static string loadedLevelName { get { return Engine.s_SceneName; } }
        /// <summary>
        /// The address is only printed to standard output, where Unity opens it in the browser.
        /// </summary>
        public static void OpenURL(string url) { Console.WriteLine("OpenURL " + url); }
    }

    public static class Resources
    {
        static readonly Dictionary<(string, Type), Object> s_Loaded = new Dictionary<(string, Type), Object>();

        public static T Load<T>(string path) where T : Object
        {
            if (!s_Loaded.TryGetValue((path, typeof(T)), out var o)) s_Loaded[(path, typeof(T))] = o = Find(path, typeof(T));
            return o as T;
        }

        static Object Find(string path, Type type)
        {
            if (type.IsAssignableFrom(typeof(GameObject)) && Host.s_Prefabs.TryGetValue(path, out var build))
            {
                int mode = Engine.s_Mode;
                Engine.s_Mode = 2;
                try { return build(); } finally { Engine.s_Mode = mode; }
            }
            string file = Path.Combine(AppContext.BaseDirectory, "Resources", path);
            // A ScriptableObject is filled from a JSON file whose keys match its field names, and
            // keys with no matching field are skipped; Unity loads the serialized asset instead.
            if (typeof(ScriptableObject).IsAssignableFrom(type) && File.Exists(file + ".json"))
            {
                var so = (Object)Activator.CreateInstance(type, true);
                so.name = Path.GetFileName(path);
                foreach (var p in JsonDocument.Parse(File.ReadAllText(file + ".json")).RootElement.EnumerateObject())
                {
                    var f = type.GetField(p.Name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                    if (f != null) f.SetValue(so, p.Value.Deserialize(f.FieldType));
                }
                return so;
            }
            var dir = Path.GetDirectoryName(file);
            // Any file with this name and any extension gives an empty Material named after the
            // path, with none of the settings Unity would load.
            if (type.IsAssignableFrom(typeof(Material)) && Directory.Exists(dir) && Directory.GetFiles(dir, Path.GetFileName(file) + ".*").Length > 0)
                return new Material { name = Path.GetFileName(path) };
            return null;
        }
    }

    public static class PlayerPrefs
    {
        class Store
        {
            public Dictionary<string, int> Ints { get; set; } = new Dictionary<string, int>();
            public Dictionary<string, float> Floats { get; set; } = new Dictionary<string, float>();
            public Dictionary<string, string> Strings { get; set; } = new Dictionary<string, string>();
        }

        static Store s_Store;
        static string s_File;

        static Store Prefs
        {
            get
            {
                if (s_Store != null) return s_Store;
                s_File = Environment.GetEnvironmentVariable("PLAYERPREFS");
                if (string.IsNullOrEmpty(s_File)) s_File = Path.Combine(Directory.GetCurrentDirectory(), "PlayerPrefs.txt");
                s_Store = File.Exists(s_File) && new FileInfo(s_File).Length > 0 ? JsonSerializer.Deserialize<Store>(File.ReadAllText(s_File)) : new Store();
                // Unity also writes the prefs when the application quits.
                AppDomain.CurrentDomain.ProcessExit += (s, e) => Save();
                return s_Store;
            }
        }

        public static int GetInt(string key, int defaultValue = 0) { return Prefs.Ints.TryGetValue(key, out var v) ? v : defaultValue; }
        public static float GetFloat(string key, float defaultValue = 0f) { return Prefs.Floats.TryGetValue(key, out var v) ? v : defaultValue; }
        public static string GetString(string key, string defaultValue = "") { return Prefs.Strings.TryGetValue(key, out var v) ? v : defaultValue; }

        public static void SetInt(string key, int value)
        {
            Forget(key);
            Prefs.Ints[key] = value;
        }

        public static void SetFloat(string key, float value)
        {
            Forget(key);
            Prefs.Floats[key] = value;
        }

        public static void SetString(string key, string value)
        {
            Forget(key);
            Prefs.Strings[key] = value;
        }

        // A key holds one type: setting it drops a value of another type.
        static void Forget(string key)
        {
            Prefs.Ints.Remove(key);
            Prefs.Floats.Remove(key);
            Prefs.Strings.Remove(key);
        }

        public static void Save()
        {
            var p = Prefs;
            File.WriteAllText(s_File, JsonSerializer.Serialize(p));
        }
    }

    public class ScriptableObject : Object { }

    public class Material : Object { }

    public class AudioClip : Object { }

    public class Renderer : Component
    {
        public bool enabled = true;
        public Material sharedMaterial;

        // The world box of a unit cube under the transform.
        public Bounds bounds
        {
            get
            {
                var b = new Bounds(transform.TransformPoint(new Vector3(-0.5f, -0.5f, -0.5f)), Vector3.zero);
                for (int i = 1; i < 8; i++) b.Encapsulate(transform.TransformPoint(new Vector3((i & 1) - 0.5f, ((i >> 1) & 1) - 0.5f, ((i >> 2) & 1) - 0.5f)));
                return b;
            }
        }
    }

    public class TrailRenderer : Renderer { }

    public class ParticleSystemRenderer : Renderer { }

    // It plays on awake and loops, so it plays while its object is active.
    public class ParticleSystem : Component
    {
        public bool isPlaying { get { return gameObject.activeInHierarchy; } }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float pitch = 1f;

        // The phone's speaker: a sound is a line on standard error, as it is heard.
        public void Play()
        {
            if (!AudioListener.pause)
                Console.Error.WriteLine(string.Format(CultureInfo.InvariantCulture, "sound {0}: {1} pitch {2:0.00} volume {3:0.##}", name, clip.name, pitch, AudioListener.volume));
        }
    }

    public static class AudioListener
    {
        public static float volume { get; set; } = 1f;
        public static bool pause { get; set; }
    }

    public static class QualitySettings
    {
        static int s_Level = 5;
        /// <summary>
        /// The six level names and the starting level are fixed here; in Unity they come from the
        /// project's quality settings.
        /// </summary>
        public static string[] names { get { return new[] { "Very Low", "Low", "Medium", "High", "Very High", "Ultra" }; } }
        public static void SetQualityLevel(int index) { s_Level = Math.Clamp(index, 0, 5); }
        public static int GetQualityLevel() { return s_Level; }
    }

    public static class Input
    {
        /// <summary>
        /// This always gives 0, as if there were no input, whereas Unity reads the named axis and
        /// throws for an axis that is not set up.
        /// </summary>
        public static float GetAxis(string axisName) { return 0f; }
    }

    public class Canvas : Behaviour { }

    public class Camera : Behaviour
    {
        public static Camera main
        {
            get
            {
                foreach (var c in Object.FindObjectsOfType<Camera>()) if (c.enabled && c.CompareTag("MainCamera")) return c;
                return null;
            }
        }

        // A 60 degree vertical field of view at 16:9.
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            var p = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float h = MathF.Tan(30f * Mathf.Deg2Rad) * p.z, w = h * 16f / 9f;
            return new Vector3(0.5f + 0.5f * p.x / w, 0.5f + 0.5f * p.y / h, p.z);
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class RangeAttribute : Attribute
    {
        /// <summary>
        /// Both bounds are dropped, while Unity keeps them as the attribute's min and max fields.
        /// </summary>
        public RangeAttribute(float min, float max) { }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class CreateAssetMenuAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Method)]
    public class ContextMenuAttribute : Attribute
    {
        public ContextMenuAttribute(string itemName) { this.itemName = itemName; }

        public string itemName { get; }
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        public static void LoadScene(string sceneName) { Engine.s_PendingScene = sceneName; }
    }
}

namespace UnityEngine.Advertisements
{
    public static class Advertisement
    {
        /// <summary>
        /// This always reports an ad as ready, and Show only prints a line where the ads service
        /// would play an ad.
        /// </summary>
        public static bool IsReady() { return true; }
        public static void Show() { Console.WriteLine("Advertisement shown"); }
    }
}
