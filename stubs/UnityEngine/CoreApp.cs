// Engine stand-in (CORE): Application, Screen, Debug (standard output), PlayerPrefs (a file), Resources (a folder), scenes, SystemInfo.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, OSXWebPlayer = 3, WindowsWebPlayer = 5, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, WebGLPlayer = 17 }
    public enum LogType { Error, Assert, Warning, Log, Exception }
    public enum ScreenOrientation { Unknown, Portrait, PortraitUpsideDown, LandscapeLeft, LandscapeRight, AutoRotation, Landscape = 3 }
    public enum DeviceType { Unknown, Handheld, Console, Desktop }

    public static class Application
    {
        // Scene names by build index; the player fills it (index 0 is the main viewer).
        public static string[] levelNames = new string[0];
        public static int loadedLevel { get; internal set; }
        public static string loadedLevelName { get; internal set; } = "";
        public static int levelCount { get { return levelNames.Length; } }
        public static void LoadLevel(string name) { Engine.RequestScene(name); }
        public static void LoadLevel(int index) { LoadLevel(index >= 0 && index < levelNames.Length ? levelNames[index] : index.ToString()); }
        public static void Quit() { Engine.QuitRequested = true; }
        /// <summary>
        /// OpenURL only prints the address to standard output, whereas Unity opens it in the system
        /// browser.
        /// </summary>
        public static void OpenURL(string url) { Console.Out.WriteLine("OpenURL: " + url); }
        /// <summary>
        /// ExternalCall only logs the function name and arguments, and ExternalEval below only
        /// prints the script; in Unity both reach JavaScript in the page that hosts a web build.
        /// </summary>
        public static void ExternalCall(string functionName, params object[] args) { Log("ExternalCall: " + functionName + "(" + string.Join(", ", args.Select(a => Convert.ToString(a, CultureInfo.InvariantCulture))) + ")", LogType.Log); }
        public static void ExternalEval(string script) { Console.Out.WriteLine("ExternalEval: " + script); }
        /// <summary>
        /// These flags and platform are fixed here, whereas Unity reports the editor state and the
        /// platform actually running.
        /// </summary>
        public static bool isEditor { get { return false; } }
        public static bool isWebPlayer { get { return false; } }
        public static bool isMobilePlatform { get { return false; } }
        public static bool isPlaying { get { return true; } }
        public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }
        /// <summary>
        /// These paths hang off the working directory here; in Unity, dataPath is the player's data
        /// folder and persistentDataPath is a per-user folder chosen by platform.
        /// </summary>
        public static string dataPath { get { return Path.Combine(Directory.GetCurrentDirectory(), "Data"); } }
        public static string persistentDataPath { get { return Path.Combine(Directory.GetCurrentDirectory(), "PersistentData"); } }
        public static string streamingAssetsPath { get { return Path.Combine(dataPath, "StreamingAssets"); } }
        public static string temporaryCachePath { get { return Path.GetTempPath(); } }
        public static bool runInBackground = true;
        public static int targetFrameRate = -1;
        public static string absoluteURL = "", srcValue = "", version = "1.0", unityVersion = "5.6.0f3", productName = "", companyName = "";
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;
        /// <summary>
        /// Every message reaches logMessageReceived with an empty stack trace, and the Debug
        /// methods below put "Warning: ", "Error: " or "Exception: " ahead of its text, which Unity
        /// does not.
        /// </summary>
        internal static void Log(string text, LogType type) { Console.Out.WriteLine(text); logMessageReceived?.Invoke(text, "", type); }
    }

    public static class Debug
    {
        static string Str(object o) { return o == null ? "Null" : Convert.ToString(o, CultureInfo.InvariantCulture); }
        /// <summary>
        /// Fixed at false; Unity returns true in the Editor and in development builds.
        /// </summary>
        public static bool isDebugBuild { get { return false; } }
        public static void Log(object message) { Application.Log(Str(message), LogType.Log); }
        /// <summary>
        /// The context is ignored here; Unity uses it to highlight the object in the Editor.
        /// </summary>
        public static void Log(object message, Object context) { Log(message); }
        public static void LogFormat(string format, params object[] args) { Log(string.Format(format, args)); }
        public static void LogWarning(object message) { Application.Log("Warning: " + Str(message), LogType.Warning); }
        public static void LogWarning(object message, Object context) { LogWarning(message); }
        public static void LogWarningFormat(string format, params object[] args) { LogWarning(string.Format(format, args)); }
        public static void LogError(object message) { Application.Log("Error: " + Str(message), LogType.Error); }
        public static void LogError(object message, Object context) { LogError(message); }
        public static void LogErrorFormat(string format, params object[] args) { LogError(string.Format(format, args)); }
        public static void LogException(Exception exception) { Application.Log("Exception: " + exception.ToString().Replace("\r", "").Replace("\n", " | "), LogType.Exception); }
        public static void LogException(Exception exception, Object context) { LogException(exception); }
        public static void Assert(bool condition) { if (!condition) Application.Log("Assertion failed", LogType.Assert); }
        public static void Assert(bool condition, object message) { if (!condition) Application.Log("Assertion failed: " + Str(message), LogType.Assert); }
        /// <summary>
        /// DrawLine, DrawRay and Break do nothing here; Unity draws the lines in the Scene view,
        /// and Break pauses the Editor.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration = 0f, bool depthTest = true) { }
        public static void DrawRay(Vector3 start, Vector3 dir) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration = 0f, bool depthTest = true) { }
        public static void Break() { }
    }

    public struct Resolution { public int width, height, refreshRate; }
    public static class Screen
    {
        public static int width { get; private set; } = 1280;
        public static int height { get; private set; } = 720;
        /// <summary>
        /// dpi is fixed at 96 and the refresh rate at 60, and resolutions lists only the current
        /// one, unlike Unity, which reports the display's values.
        /// </summary>
        public static float dpi { get { return 96f; } }
        public static bool fullScreen;
        public static ScreenOrientation orientation = ScreenOrientation.LandscapeLeft;
        public static int sleepTimeout;
        public static Resolution currentResolution { get { return new Resolution { width = width, height = height, refreshRate = 60 }; } }
        public static Resolution[] resolutions { get { return new[] { currentResolution }; } }
        /// <summary>
        /// SetResolution changes width and height at once here, whereas Unity applies the change
        /// when the current frame ends.
        /// </summary>
        public static void SetResolution(int width, int height, bool fullscreen) { Screen.width = width; Screen.height = height; fullScreen = fullscreen; }
        public static void SetResolution(int width, int height, bool fullscreen, int preferredRefreshRate) { SetResolution(width, height, fullscreen); }
    }

    public static class SystemInfo
    {
        /// <summary>
        /// Here the identifier is the hex SHA-1 of the machine name, so machines with the same name
        /// share it.
        /// </summary>
        public static string deviceUniqueIdentifier { get { return string.Concat(System.Security.Cryptography.SHA1.Create().ComputeHash(Encoding.UTF8.GetBytes(Environment.MachineName)).Select(b => b.ToString("x2"))); } }
        public static string deviceName { get { return Environment.MachineName; } }
        public static string deviceModel { get { return "PC"; } }
        public static string operatingSystem { get { return Environment.OSVersion.ToString(); } }
        public static DeviceType deviceType { get { return DeviceType.Desktop; } }
        public static int processorCount { get { return Environment.ProcessorCount; } }
        public static bool supportsGyroscope { get { return false; } }
    }

    // Preferences persist in a file (env PLAYERPREFS_FILE, default ./PlayerPrefs.txt): one "key<TAB>type<TAB>value" line each, escaped.
    public static class PlayerPrefs
    {
        static Dictionary<string, object> prefs;
        static string FilePath { get { return Environment.GetEnvironmentVariable("PLAYERPREFS_FILE") ?? "PlayerPrefs.txt"; } }
        static string Esc(string s) { return s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r"); }
        static string Unesc(string s)
        {
            var b = new StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] != '\\' || i + 1 == s.Length) { b.Append(s[i]); continue; }
                char c = s[++i]; b.Append(c == 't' ? '\t' : c == 'n' ? '\n' : c == 'r' ? '\r' : c);
            }
            return b.ToString();
        }
        static Dictionary<string, object> All
        {
            get
            {
                if (prefs != null) return prefs;
                prefs = new Dictionary<string, object>();
                if (File.Exists(FilePath))
                    foreach (var line in File.ReadAllLines(FilePath))
                    {
                        var p = line.Split('\t'); if (p.Length != 3) continue;
                        string k = Unesc(p[0]), v = Unesc(p[2]); var ci = CultureInfo.InvariantCulture;
                        prefs[k] = p[1] == "int" ? int.Parse(v, ci) : p[1] == "float" ? (object)float.Parse(v, ci) : v;
                    }
                return prefs;
            }
        }
        public static void Save()
        {
            var lines = All.Select(kv => Esc(kv.Key) + "\t" + (kv.Value is int ? "int" : kv.Value is float ? "float" : "string") + "\t" + Esc(Convert.ToString(kv.Value, CultureInfo.InvariantCulture)));
            File.WriteAllLines(FilePath, lines.ToArray());
        }
        /// <summary>
        /// Each Set, DeleteKey and DeleteAll rewrites the whole file at once, whereas Unity keeps
        /// changes in memory until Save or quit.
        /// </summary>
        static void Set(string key, object v) { All[key] = v; Save(); }
        static T Get<T>(string key, T def) { return All.TryGetValue(key, out var v) && v is T t ? t : def; }
        public static void SetString(string key, string value) { Set(key, value ?? ""); }
        public static void SetInt(string key, int value) { Set(key, value); }
        public static void SetFloat(string key, float value) { Set(key, value); }
        public static string GetString(string key) { return Get(key, ""); }
        public static string GetString(string key, string defaultValue) { return Get(key, defaultValue); }
        public static int GetInt(string key) { return Get(key, 0); }
        public static int GetInt(string key, int defaultValue) { return Get(key, defaultValue); }
        public static float GetFloat(string key) { return Get(key, 0f); }
        public static float GetFloat(string key, float defaultValue) { return Get(key, defaultValue); }
        public static bool HasKey(string key) { return All.ContainsKey(key); }
        public static void DeleteKey(string key) { if (All.Remove(key)) Save(); }
        public static void DeleteAll() { All.Clear(); Save(); }
        internal static void ResetAll() { prefs = null; }
    }

    public class TextAsset : Object
    {
        byte[] data;
        public TextAsset() : this("") { }
        public TextAsset(string text) { data = Encoding.UTF8.GetBytes(text); }
        internal TextAsset(byte[] bytes) { data = bytes; }
        public string text { get { return WWW.Decode(data); } }
        public byte[] bytes { get { return data; } }
        public override string ToString() { return text; }
    }

    // Assets by path under a "Resources" folder (env RESOURCES_DIR, else the nearest one above the working or assembly directory).
    public static class Resources
    {
        // Tried first by Load: the player may build materials and prefabs in code. Returns null when it has nothing.
        public static Func<string, Type, Object> Provider;
        static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();
        static string root;
        static readonly string[] textExt = { ".txt", ".xml", ".json", ".bytes", ".csv", ".html", ".htm", ".yaml", ".md" }, imageExt = { ".png", ".jpg", ".jpeg" };

        static string Root
        {
            get
            {
                if (root != null) return root;
                root = Environment.GetEnvironmentVariable("RESOURCES_DIR");
                foreach (var start in new[] { Directory.GetCurrentDirectory(), Path.GetDirectoryName(typeof(Resources).Assembly.Location) })
                    for (var d = start; root == null && d != null; d = Path.GetDirectoryName(d))
                        if (Directory.Exists(Path.Combine(d, "Resources"))) root = Path.Combine(d, "Resources");
                return root = root ?? "";
            }
        }
        static Object FromFile(string file, Type type)
        {
            var ext = Path.GetExtension(file).ToLowerInvariant();
            Object o = null;
            if (textExt.Contains(ext) && type.IsAssignableFrom(typeof(TextAsset))) o = new TextAsset(File.ReadAllBytes(file));
            else if (imageExt.Contains(ext) && type.IsAssignableFrom(typeof(Texture2D))) { var t = new Texture2D(2, 2); t.LoadImage(File.ReadAllBytes(file)); o = t; }
            else if (ext == ".mat" && type.IsAssignableFrom(typeof(Material))) o = MaterialFile(File.ReadAllLines(file));
            if (o != null) o.name = Path.GetFileNameWithoutExtension(file);
            return o;
        }
        // A material file: "shader NAME", then one property a line: "_Name r g b a" (a colour) or "_Name f" (a float).
        static Material MaterialFile(string[] lines)
        {
            var m = new Material(Shader.Find("Standard"));
            foreach (var l in lines)
            {
                var w = l.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (w.Length < 2) continue;
                if (w[0] == "shader") { m.shader = Shader.Find(string.Join(" ", w.Skip(1))); continue; }
                var f = w.Skip(1).Select(x => float.Parse(x, CultureInfo.InvariantCulture)).ToArray();
                if (f.Length == 4) m.SetColor(w[0], new Color(f[0], f[1], f[2], f[3]));
                else m.SetFloat(w[0], f[0]);
            }
            return m;
        }
        /// <summary>
        /// Only objects held by Engine.objects and their components are returned; Unity's
        /// FindObjectsOfTypeAll also returns loaded assets such as textures and materials.
        /// </summary>
        public static T[] FindObjectsOfTypeAll<T>() where T : Object
        {
            var r = new List<T>();
            foreach (var go in Engine.objects.ToArray())
                if (!go.destroyed) { if (go is T) r.Add(go as T); foreach (var c in go.components) if (!c.destroyed && c is T) r.Add(c as T); }
            return r.ToArray();
        }
        public static Object Load(string path) { return Load(path, typeof(Object)); }
        public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }
        public static Object Load(string path, Type systemTypeInstance)
        {
            var key = path + "|" + systemTypeInstance.FullName;
            if (cache.TryGetValue(key, out var hit) && hit) return hit;
            var o = Provider?.Invoke(path, systemTypeInstance);
            if (o == null && Root != "")
            {
                var dir = Path.GetDirectoryName(Path.Combine(Root, path));
                var stem = Path.GetFileName(path);
                if (Directory.Exists(dir))
                    o = Directory.GetFiles(dir, stem + ".*").OrderBy(f => f).Select(f => FromFile(f, systemTypeInstance)).FirstOrDefault(x => x != null);
            }
            if (o != null) cache[key] = o;
            return o;
        }
        public static Object[] LoadAll(string path) { return LoadAll(path, typeof(Object)); }
        public static T[] LoadAll<T>(string path) where T : Object { return LoadAll(path, typeof(T)).Cast<T>().ToArray(); }
        public static Object[] LoadAll(string path, Type systemTypeInstance)
        {
            var dir = Path.Combine(Root, path);
            if (Root == "" || !Directory.Exists(dir)) return new Object[0];
            return Directory.GetFiles(dir).Select(f => Path.GetFileNameWithoutExtension(f)).Distinct().OrderBy(n => n)
                .Select(n => Load(path.Length == 0 ? n : path.TrimEnd('/') + "/" + n, systemTypeInstance)).Where(o => o != null).ToArray();
        }
        /// <summary>
        /// UnloadAsset does nothing here, and UnloadUnusedAssets frees nothing, whereas Unity
        /// releases the assets from memory.
        /// </summary>
        public static void UnloadAsset(Object assetToUnload) { }
        public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation(); }
        internal static void ResetAll() { cache.Clear(); root = null; }
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }
    public struct Scene
    {
        public string name { get; internal set; }
        public int buildIndex { get; internal set; }
        /// <summary>
        /// isLoaded is always true and sceneCount is always 1, whereas Unity reports each loaded
        /// scene.
        /// </summary>
        public bool isLoaded { get { return true; } }
        public bool IsValid() { return name != null; }
    }
    public static class SceneManager
    {
        public static int sceneCount { get { return 1; } }
        public static int sceneCountInBuildSettings { get { return Application.levelCount; } }
        public static Scene GetActiveScene() { return new Scene { name = Application.loadedLevelName, buildIndex = Application.loadedLevel }; }
        public static void LoadScene(string sceneName) { Application.LoadLevel(sceneName); }
        public static void LoadScene(int sceneBuildIndex) { Application.LoadLevel(sceneBuildIndex); }
        /// <summary>
        /// The mode is ignored, so Additive loads as Single would; Unity keeps the open scenes when
        /// loading additively.
        /// </summary>
        public static void LoadScene(string sceneName, LoadSceneMode mode) { LoadScene(sceneName); }
        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode) { LoadScene(sceneBuildIndex); }
    }
}
