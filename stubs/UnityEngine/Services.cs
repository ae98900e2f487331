// Stand-in for the Unity engine's services (UnityEngine): Time with a fixed frame step, Debug to standard output,
// Application.persistentDataPath from the PIXCRAFT_DATA setting, PlayerPrefs kept in a file there, Resources loaded
// from the Resources folder beside the game, Input fed by the host, Screen, QualitySettings, ScreenCapture writing
// a blank placeholder image, WWW doing a real HTTP POST. Written from the calls in src/.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;

namespace UnityEngine
{
    public static class Time
    {
        /// <summary>The fixed length of one frame in seconds.</summary>
        public static float FrameStep = 0.05f;
        public static float time { get; private set; }
        public static float deltaTime => FrameStep;
        public static float timeScale { get; set; } = 1;
        public static int frameCount => Engine.FrameCount;
        internal static void Advance() => time += FrameStep;
    }

    public static class Debug
    {
        /// <summary>Where log lines go; the host sends them to standard output.</summary>
        public static Action<string> Output = Console.WriteLine;
        public static void Log(object m) => Output?.Invoke(m?.ToString());
        public static void LogFormat(string f, params object[] a) => Log(string.Format(f, a));
        public static void LogWarning(object m) => Log("Warning: " + m);
        public static void LogError(object m) => Log("Error: " + m);
        public static void LogErrorFormat(string f, params object[] a) => LogError(string.Format(f, a));
        public static void LogException(Exception e) => Log("Exception: " + e);
        public static void DrawLine(Vector3 a, Vector3 b, Color c) { }
        public static void DrawRay(Vector3 a, Vector3 d, Color c) { }
    }

    public enum RuntimePlatform { LinuxPlayer, WindowsPlayer, Android, IPhonePlayer }
    public enum SystemLanguage { English, ChineseSimplified, ChineseTraditional, Chinese, German, French, Spanish, Japanese, Unknown }

    public static class Application
    {
        /// <summary>The folder for saved data: the PIXCRAFT_DATA setting, else ./.data.</summary>
        public static string persistentDataPath
        {
            get
            {
                var path = Environment.GetEnvironmentVariable("PIXCRAFT_DATA");
                if (string.IsNullOrEmpty(path)) path = Path.Combine(Directory.GetCurrentDirectory(), ".data");
                Directory.CreateDirectory(path);
                return path;
            }
        }
        public static string version { get; set; } = "1.0.0";
        public static int targetFrameRate { get; set; } = 30;
        public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;
        public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;
        public static bool isEditor => false;
        public static void Quit() { }
        public static void OpenURL(string url) => Debug.Log("OpenURL " + url);
    }

    /// <summary>Small saved settings, kept as lines in prefs.txt in the data folder.</summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, string> _values;
        static string FilePath => Path.Combine(Application.persistentDataPath, "prefs.txt");
        static Dictionary<string, string> Values
        {
            get
            {
                if (_values == null)
                {
                    _values = new Dictionary<string, string>();
                    if (File.Exists(FilePath))
                        foreach (var line in File.ReadAllLines(FilePath))
                        {
                            int i = line.IndexOf('\t');
                            if (i > 0) _values[line.Substring(0, i)] = line.Substring(i + 1).Replace("\\n", "\n");
                        }
                }
                return _values;
            }
        }
        /// <summary>Forgets the values read, so that they are read again from the (possibly new) data folder.</summary>
        public static void Reload() => _values = null;
        public static bool HasKey(string key) => Values.ContainsKey(key);
        public static int GetInt(string key, int def = 0) => Values.TryGetValue(key, out var v) && int.TryParse(v, out var i) ? i : def;
        public static float GetFloat(string key, float def = 0) => Values.TryGetValue(key, out var v) && float.TryParse(v, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var f) ? f : def;
        public static string GetString(string key, string def = "") => Values.TryGetValue(key, out var v) ? v : def;
        public static void SetInt(string key, int v) { Values[key] = v.ToString(); Save(); }
        public static void SetFloat(string key, float v) { Values[key] = v.ToString(System.Globalization.CultureInfo.InvariantCulture); Save(); }
        public static void SetString(string key, string v) { Values[key] = v ?? ""; Save(); }
        public static void DeleteKey(string key) { Values.Remove(key); Save(); }
        public static void Save() => File.WriteAllLines(FilePath, Values.Select(p => p.Key + "\t" + p.Value.Replace("\n", "\\n")));
    }

    public class TextAsset : Object
    {
        public TextAsset(string text) { this.text = text; }
        public string text { get; }
    }

    /// <summary>Assets by path: those the host registers, and text files in the Resources folder beside the game.</summary>
    public static class Resources
    {
        public static readonly Dictionary<string, Object> Assets = new Dictionary<string, Object>();
        public static Object Load(string path)
        {
            if (Assets.TryGetValue(path, out var o)) return o;
            var file = Path.Combine(AppContext.BaseDirectory, "Resources", path + ".txt");
            return File.Exists(file) ? new TextAsset(File.ReadAllText(file)) : null;
        }
        public static T Load<T>(string path) where T : Object => Load(path) as T;
        public static T[] FindObjectsOfTypeAll<T>() where T : Object => Assets.Values.OfType<T>().ToArray();
        public static void UnloadUnusedAssets() { }
    }

    public enum KeyCode { None, Escape, Space, Return, P, O, M, T, W, A, S, D, Alpha1, Alpha2, Alpha3 }

    /// <summary>Keyboard, mouse, axes and buttons, as the host sets them for the frames to come.</summary>
    public static class Input
    {
        static readonly HashSet<KeyCode> _keysDown = new HashSet<KeyCode>();
        static readonly HashSet<string> _buttonsDown = new HashSet<string>();
        public static readonly Dictionary<string, float> Axes = new Dictionary<string, float>();
        public static readonly HashSet<string> Buttons = new HashSet<string>();
        public static Vector3 mousePosition { get; set; }
        public static bool touchSupported => false;
        public static int touchCount => 0;

        /// <summary>A key pressed: down in the next frame only.</summary>
        public static void PressKey(KeyCode k) => _keysDown.Add(k);
        /// <summary>A button pressed (down in the next frame) and held until released.</summary>
        public static void PressButton(string name) { _buttonsDown.Add(name); Buttons.Add(name); }
        public static void ReleaseButton(string name) => Buttons.Remove(name);
        internal static void EndFrame() { _keysDown.Clear(); _buttonsDown.Clear(); }

        public static bool GetKeyDown(KeyCode k) => _keysDown.Contains(k);
        public static bool GetKey(KeyCode k) => _keysDown.Contains(k);
        public static float GetAxis(string name) => Axes.TryGetValue(name, out var v) ? v : 0;
        public static float GetAxisRaw(string name) => GetAxis(name);
        public static bool GetButton(string name) => Buttons.Contains(name);
        public static bool GetButtonDown(string name) => _buttonsDown.Contains(name);
        public static bool GetMouseButton(int b) => false;
        public static bool GetMouseButtonDown(int b) => false;
    }

    public struct Resolution { public int width, height; }

    public static class Screen
    {
        public static int width { get; private set; } = 1280;
        public static int height { get; private set; } = 720;
        public static bool fullScreen { get; set; }
        public static void SetResolution(int w, int h, bool full) { width = w; height = h; fullScreen = full; }
    }

    public static class QualitySettings
    {
        public static string[] names { get; set; } = { "Fastest", "Fast", "Simple", "Good", "Beautiful", "Fantastic" };
        public static int Level { get; private set; } = 3;
        public static int GetQualityLevel() => Level;
        public static void SetQualityLevel(int level) => Level = level;
        public static void SetQualityLevel(int level, bool applyExpensiveChanges) => Level = level;
    }

    public static class RenderSettings
    {
        public static Material skybox { get; set; }
        public static Color ambientLight { get; set; }
        public static bool fog { get; set; }
        public static Color fogColor { get; set; }
    }

    /// <summary>Screenshots: no renderer here, so the file written is a blank placeholder image.</summary>
    public static class ScreenCapture
    {
        static readonly byte[] BlankPng = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNk+M9QDwADhgGAWjR9awAAAABJRU5ErkJggg==");
        public static void CaptureScreenshot(string path)
        {
            var dir = Path.GetDirectoryName(Path.GetFullPath(path));
            Directory.CreateDirectory(dir);
            File.WriteAllBytes(path, BlankPng);
        }
    }

    public class WWWForm
    {
        internal readonly List<KeyValuePair<string, string>> Fields = new List<KeyValuePair<string, string>>();
        public void AddField(string name, string value) => Fields.Add(new KeyValuePair<string, string>(name, value));
    }

    /// <summary>A web request: a real HTTP POST of the form (or GET), done in the background.</summary>
    public class WWW : CustomYieldInstruction, IDisposable
    {
        static readonly HttpClient Client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
        readonly System.Threading.Tasks.Task _task;
        public string text { get; private set; } = "";
        public string error { get; private set; }
        public bool isDone => _task.IsCompleted;
        public override bool keepWaiting => !isDone;

        public WWW(string url) : this(url, null) { }
        public WWW(string url, WWWForm form)
        {
            _task = System.Threading.Tasks.Task.Run(async () =>
            {
                try
                {
                    var response = form == null ? await Client.GetAsync(url) : await Client.PostAsync(url, new FormUrlEncodedContent(form.Fields));
                    text = await response.Content.ReadAsStringAsync();
                    if (!response.IsSuccessStatusCode) error = ((int)response.StatusCode).ToString();
                }
                catch (Exception ex) { error = ex.Message; }
            });
        }
        public void Dispose() { }
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }
    public struct Scene { public string name; }

    public static class SceneManager
    {
        /// <summary>Loads the named scene (registered by the host) at the end of this frame.</summary>
        public static void LoadScene(string name) => Engine.RequestScene(name);
        public static void LoadScene(string name, LoadSceneMode mode) => Engine.RequestScene(name);
        public static Scene GetActiveScene() => new Scene { name = Engine.ActiveScene };
    }
}
