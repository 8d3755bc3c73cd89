// Stand-in for the Unity engine (namespaces UnityEngine and UnityEngine.SceneManagement). Unity can't
// be had here, so this is a plain engine that runs the game's scripts in a console process: objects,
// components, messages, coroutines, a frame loop, time, PlayerPrefs, Resources, Application, and
// printing stand-ins for the screen, the audio device and the leaderboard. Nothing is rendered.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Json;

[assembly: InternalsVisibleTo("Host")]
[assembly: InternalsVisibleTo("Tests")]

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;

        public string name { get; set; }

        public static implicit operator bool(Object obj) => (object)obj != null && !obj.destroyed;

        /// <summary>
        /// Unlike Unity, which destroys at the end of the current frame, a GameObject goes at once
        /// here, and its components get OnDestroy during this call. Any other object, a component
        /// included, is only flagged: it stays in its GameObject's list and gets no OnDestroy.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (obj is GameObject gameObject) gameObject.DestroyNow();
            else if (obj != null) obj.destroyed = true;
        }

        public static void Destroy(Object obj, float t) => EngineLoop.At(Time.time + t, () => Destroy(obj));
    }

    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> all = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();
        // FairyGUI's stage objects are not scene objects: a scene load leaves them.
        internal bool persistent;

        public GameObject(string name)
        {
            this.name = name;
            all.Add(this);
        }

        public string tag { get; set; } = "Untagged";

        /// <summary>
        /// Only an exact name matches here; Unity also reads a name with slashes as a path through
        /// the hierarchy.
        /// </summary>
        public static GameObject Find(string name) => all.Find(g => g.name == name);

        /// <summary>
        /// A tag that was never defined gives an empty array here, where Unity throws; any string
        /// works as a tag, so "sound" and "Sound" are two separate tags.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag) => all.FindAll(g => g.tag == tag).ToArray();

        /// <summary>
        /// Unity sends Awake and OnEnable to a new MonoBehaviour during AddComponent; this stub
        /// sends neither, only Start on the next RunFrame.
        /// </summary>
        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T { gameObject = this };
            components.Add(component);
            if (component is MonoBehaviour behaviour) EngineLoop.starting.Add(behaviour);
            return component;
        }

        public T GetComponent<T>() where T : Component => (T)components.Find(c => c is T);

        internal void DestroyNow()
        {
            if (destroyed) return;
            destroyed = true;
            all.Remove(this);
            foreach (Component component in components)
            {
                component.destroyed = true;
                (component as MonoBehaviour)?.Send("OnDestroy");
            }
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public T GetComponent<T>() where T : Component => gameObject.GetComponent<T>();
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour
    {
        static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
        internal bool started;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            Coroutine coroutine = new Coroutine(this, routine);
            coroutine.Step();
            if (!coroutine.done) EngineLoop.coroutines.Add(coroutine);
            return coroutine;
        }

        // Calls a message method (Start, Update, OnApplicationFocus, OnDestroy), private ones too.
        internal void Send(string message, params object[] args)
        {
            if (!messages.TryGetValue((GetType(), message), out MethodInfo method))
            {
                method = GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                messages[(GetType(), message)] = method;
            }
            if (method == null) return;
            try
            {
                if (method.Invoke(this, args) is IEnumerator routine) StartCoroutine(routine);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
        }
    }

    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public sealed class Coroutine : YieldInstruction
    {
        readonly MonoBehaviour owner;
        readonly IEnumerator routine;
        internal bool done;
        Coroutine waitFor;
        float resumeAt;
        int steppedInFrame;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            this.routine = routine;
        }

        /// <summary>
        /// Only the owner's GameObject is checked, so a coroutine keeps running after its
        /// MonoBehaviour alone is destroyed, where Unity stops it.
        /// </summary>
        internal bool Alive => !done && owner.gameObject;

        // A plain yielded value waits a frame.
        internal bool Ready => steppedInFrame < EngineLoop.frame && (waitFor != null ? waitFor.done : Time.time >= resumeAt);

        internal void Step()
        {
            steppedInFrame = EngineLoop.frame;
            try
            {
                done = !routine.MoveNext();
            }
            catch (Exception e)
            {
                done = true;
                Debug.LogException(e);
            }
            if (done) return;
            waitFor = routine.Current as Coroutine;
            resumeAt = routine.Current is WaitForSeconds wait ? Time.time + wait.seconds : 0;
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeFieldAttribute : Attribute
    {
    }

    /// <summary>The frame loop that Unity runs: the start and the tests drive the engine through it.</summary>
    public static class EngineLoop
    {
        internal static readonly List<MonoBehaviour> starting = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<Action> nextFrame = new List<Action>();
        static readonly List<(float time, Action action)> timers = new List<(float, Action)>();
        static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        static string sceneToLoad;
        internal static int frame;

        public static void RegisterScene(string name, Action build) => scenes[name] = build;

        public static void RunFrame(float seconds)
        {
            frame++;
            Time.deltaTime = seconds;
            Time.time += seconds;
            if (sceneToLoad != null)
            {
                Action build = scenes[sceneToLoad];
                sceneToLoad = null;
                build();
            }
            Action[] actions = nextFrame.ToArray();
            nextFrame.Clear();
            foreach (Action action in actions) Invoke(action);

            MonoBehaviour[] toStart = starting.ToArray();
            starting.Clear();
            // Start goes to a behaviour even while it is disabled; Unity holds Start back until
            // the script is enabled.
            foreach (MonoBehaviour behaviour in toStart.Where(b => b.gameObject))
            {
                behaviour.started = true;
                behaviour.Send("Start");
            }
            foreach (MonoBehaviour behaviour in Behaviours().Where(b => b.started && b.enabled)) behaviour.Send("Update");

            coroutines.RemoveAll(c => !c.Alive);
            foreach (Coroutine coroutine in coroutines.ToArray())
            {
                if (coroutine.Alive && coroutine.Ready) coroutine.Step();
            }
            DG.Tweening.DOTween.Tick(seconds);
            foreach (var timer in timers.Where(t => t.time <= Time.time).ToArray())
            {
                timers.Remove(timer);
                Invoke(timer.action);
            }
        }

        /// <summary>The application losing or regaining focus.</summary>
        public static void SendFocus(bool focus)
        {
            foreach (MonoBehaviour behaviour in Behaviours()) behaviour.Send("OnApplicationFocus", focus);
        }

        /// <summary>A clean engine: no objects, time zero, PlayerPrefs read anew, a new stage and services.</summary>
        public static void Reset()
        {
            foreach (GameObject gameObject in GameObject.all.ToArray()) gameObject.DestroyNow();
            starting.Clear();
            coroutines.Clear();
            nextFrame.Clear();
            timers.Clear();
            sceneToLoad = null;
            Time.time = 0;
            PlayerPrefs.values = null;
            Social.Reset();
            DG.Tweening.DOTween.running.Clear();
            FairyGUI.Stage.Reset();
            admob.Admob.instance = null;
        }

        internal static void NextFrame(Action action) => nextFrame.Add(action);

        internal static void At(float time, Action action) => timers.Add((time, action));

        internal static void LoadScene(string name)
        {
            foreach (GameObject gameObject in GameObject.all.Where(g => !g.persistent).ToArray()) gameObject.DestroyNow();
            sceneToLoad = name;
        }

        static MonoBehaviour[] Behaviours() =>
            GameObject.all.ToArray().SelectMany(g => g.components.OfType<MonoBehaviour>()).ToArray();

        static void Invoke(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }

        // Game time: the frames that were run.
        public static float realtimeSinceStartup => time;

        internal static float time { get; set; }
    }

    public static class Random
    {
        static readonly System.Random random = new System.Random();

        public static int Range(int min, int max) => random.Next(min, max);
    }

    public static class Mathf
    {
        public static float Abs(float f) => Math.Abs(f);

        public static float Round(float f) => (float)Math.Round(f);

        public static float Clamp(float value, float min, float max) => Math.Clamp(value, min, max);

        public static float Clamp01(float value) => Math.Clamp(value, 0f, 1f);

        public static int Min(int a, int b) => Math.Min(a, b);

        public static float Min(float a, float b) => Math.Min(a, b);
    }

    public struct Vector2
    {
        public float x;
        public float y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public static Vector2 zero => new Vector2(0, 0);

        public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);

        public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.x - b.x, a.y - b.y);

        public static Vector2 operator *(Vector2 a, float d) => new Vector2(a.x * d, a.y * d);

        public static Vector2 operator /(Vector2 a, float d) => new Vector2(a.x / d, a.y / d);
    }

    public struct Rect
    {
        public Rect(float x, float y, float width, float height)
        {
            position = new Vector2(x, y);
            size = new Vector2(width, height);
        }

        public Vector2 position { get; set; }

        public Vector2 size { get; set; }
    }

    public struct Color
    {
        public float r;
        public float g;
        public float b;
        public float a;

        public Color(float r, float g, float b, float a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);

        internal static void LogException(Exception e) => Console.Error.WriteLine("exception: " + e);
    }

    /// <summary>Kept in a plain JSON file; its path is the setting UNITY_PLAYERPREFS.</summary>
    public static class PlayerPrefs
    {
        internal static Dictionary<string, string> values;

        static string Path => Environment.GetEnvironmentVariable("UNITY_PLAYERPREFS") ?? "playerprefs.json";

        static Dictionary<string, string> Values => values ??= File.Exists(Path)
            ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(Path))
            : new Dictionary<string, string>();

        public static bool HasKey(string key) => Values.ContainsKey(key);

        public static int GetInt(string key) =>
            Values.TryGetValue(key, out string value) && value.StartsWith("i:") ? int.Parse(value.Substring(2)) : 0;

        public static string GetString(string key) =>
            Values.TryGetValue(key, out string value) && value.StartsWith("s:") ? value.Substring(2) : string.Empty;

        public static void SetInt(string key, int value) => Set(key, "i:" + value);

        public static void SetString(string key, string value) => Set(key, "s:" + value);

        /// <summary>
        /// Every Set rewrites the whole file at once; Unity keeps changes in memory until
        /// PlayerPrefs.Save is called or the application quits.
        /// </summary>
        static void Set(string key, string value)
        {
            Values[key] = value;
            File.WriteAllText(Path, JsonSerializer.Serialize(values));
        }
    }

    public class TextAsset : Object
    {
        public string text { get; internal set; }
    }

    public class AudioClip : Object
    {
        public float length { get; internal set; }
    }

    /// <summary>Reads the Resources folder beside the program: text files and WAV sounds.</summary>
    public static class Resources
    {
        /// <summary>
        /// Only WAV files work as audio clips here. The length is the data chunk's size divided by
        /// the byte rate at offset 28 of the WAV header, so 88200 data bytes at 44100 bytes a
        /// second give 2 seconds.
        /// </summary>
        public static T Load<T>(string path) where T : Object
        {
            string folder = System.IO.Path.Combine(AppContext.BaseDirectory, "Resources", System.IO.Path.GetDirectoryName(path));
            string file = Directory.Exists(folder)
                ? Directory.GetFiles(folder, System.IO.Path.GetFileName(path) + ".*").FirstOrDefault()
                : null;
            if (file == null) return null;
            Object asset;
            if (typeof(T) == typeof(AudioClip))
            {
                byte[] wav = File.ReadAllBytes(file);
                int chunk = 12;
                while (Encoding.ASCII.GetString(wav, chunk, 4) != "data") chunk += 8 + BitConverter.ToInt32(wav, chunk + 4);
                asset = new AudioClip { length = (float)BitConverter.ToInt32(wav, chunk + 4) / BitConverter.ToInt32(wav, 28) };
            }
            else
            {
                asset = new TextAsset { text = File.ReadAllText(file) };
            }
            asset.name = System.IO.Path.GetFileName(path);
            return asset as T;
        }
    }

    /// <summary>The audio device: playing prints the clip's name.</summary>
    public class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }

        public bool loop { get; set; }

        public float volume { get; set; } = 1;

        /// <summary>
        /// With no clip this still prints, as "music"; Unity plays nothing from an AudioSource
        /// without a clip.
        /// </summary>
        public void Play()
        {
            if (enabled) Console.WriteLine("audio: " + (clip ? clip.name : "music"));
        }
    }

    public enum RuntimePlatform
    {
        Android,
        IPhonePlayer
    }

    public enum SystemLanguage
    {
        Chinese,
        ChineseSimplified,
        ChineseTraditional,
        English,
        Unknown
    }

    /// <summary>Settings UNITY_BUNDLE_IDENTIFIER and UNITY_PLATFORM; the language is the process's culture.</summary>
    public static class Application
    {
        public static string bundleIdentifier =>
            Environment.GetEnvironmentVariable("UNITY_BUNDLE_IDENTIFIER") ?? "com.example.saolei.official";

        public static RuntimePlatform platform =>
            Enum.Parse<RuntimePlatform>(Environment.GetEnvironmentVariable("UNITY_PLATFORM") ?? "Android");

        public static SystemLanguage systemLanguage
        {
            get
            {
                string culture = CultureInfo.CurrentUICulture.Name;
                if (culture == "zh") return SystemLanguage.Chinese;
                if (culture.StartsWith("zh-Hant") || culture == "zh-TW" || culture == "zh-HK") return SystemLanguage.ChineseTraditional;
                if (culture.StartsWith("zh")) return SystemLanguage.ChineseSimplified;
                return culture.StartsWith("en") ? SystemLanguage.English : SystemLanguage.Unknown;
            }
        }

        public static bool runInBackground { get; set; }

        public static void OpenURL(string url) => Console.WriteLine("url: " + url);
    }

    /// <summary>The screen: a setting prints one line.</summary>
    public static class Screen
    {
        public static int sleepTimeout
        {
            set => Console.WriteLine("screen: sleep timeout " + value);
        }
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
    }

    /// <summary>The leaderboard service: signing in succeeds, scores are kept per board and printed.</summary>
    public static class Social
    {
        internal static readonly Dictionary<string, long> boards = new Dictionary<string, long>();

        public static LocalUser Active => localUser;

        public static LocalUser localUser { get; private set; } = new LocalUser();

        // The game reports a board's score only when it beats the last one, so the last is the best.
        public static void ReportScore(long score, string board, Action<bool> callback)
        {
            boards[board] = score;
            Console.WriteLine("leaderboard: " + board + " " + score);
            callback?.Invoke(true);
        }

        public static void ShowLeaderboardUI() =>
            Console.WriteLine("leaderboard: shown " + string.Join(", ", boards.Select(b => b.Key + " " + b.Value)));

        internal static void Reset()
        {
            boards.Clear();
            localUser = new LocalUser();
        }
    }

    public class LocalUser
    {
        public bool authenticated { get; private set; }

        public void Authenticate(Action<bool> callback)
        {
            authenticated = true;
            Console.WriteLine("leaderboard: signed in");
            callback(true);
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        /// <summary>Destroys the scene's objects now and builds the named scene on the next frame.</summary>
        public static void LoadScene(string sceneName) => EngineLoop.LoadScene(sceneName);
    }
}
