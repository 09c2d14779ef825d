// Stand-in for the Unity player's frame loop (UnityEngine, UnityEngine.SceneManagement), headless:
// Unity's messages called by reflection, coroutines, Invoke, a simulated clock, scenes registered by
// name by the start, PlayerPrefs kept in a file, Debug to the console, Screen and Input set by the start.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    /// <summary>
    /// The player's loop. Not a Unity class: the start and the stand-ins drive the app through it.
    /// </summary>
    public static class Engine
    {
        const float FixedDeltaTime = 0.02f;

        static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly ConcurrentQueue<Action> posted = new ConcurrentQueue<Action>();
        static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        static readonly List<string> loaded = new List<string>();
        static readonly List<AsyncOperation> additiveLoads = new List<AsyncOperation>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        internal static readonly List<Object> destroyQueue = new List<Object>();
        internal static readonly List<Invocation> invokes = new List<Invocation>();
        static string pendingScene, buildingScene;

        /// <summary>
        /// Raised once a frame, after Update and the coroutines; Time.deltaTime is that frame's.
        /// </summary>
        public static event Action Tick;

        public static IReadOnlyList<string> LoadedScenes => loaded;

        /// <summary>
        /// The live objects of the loaded scenes, in creation order.
        /// </summary>
        public static IEnumerable<GameObject> Objects => Live();

        public static void RegisterScene(string name, Action build) => scenes[name] = build;

        /// <summary>
        /// An object outside every scene, such as a prefab: never updated or found, only cloned.
        /// </summary>
        public static GameObject CreatePrefab(string name, params Type[] components) => new GameObject(name, true, components);

        /// <summary>
        /// Thread-safe: the action runs on the main thread at the start of the next frame.
        /// </summary>
        public static void Post(Action action) => posted.Enqueue(action);

        static readonly object workGate = new object();
        static int working;

        /// <summary>
        /// A worker thread's job counts as done within the frame it started in: the next frame
        /// waits for it, so the simulated clock never runs ahead of the work.
        /// </summary>
        public static void WorkStarted()
        {
            lock (workGate)
                working++;
        }

        public static void WorkEnded()
        {
            lock (workGate)
            {
                working--;
                Monitor.PulseAll(workGate);
            }
        }

        static void WaitForWork()
        {
            lock (workGate)
                while (working > 0)
                    Monitor.Wait(workGate);
        }

        /// <summary>
        /// Forgets every object, scene, coroutine and clock reading (between tests).
        /// </summary>
        public static void Reset()
        {
            WaitForWork();
            foreach (var go in objects)
            {
                go.destroyed = true;
                go.components.ForEach(c => c.destroyed = true);
            }
            objects.Clear();
            coroutines.Clear();
            posted.Clear();
            scenes.Clear();
            loaded.Clear();
            additiveLoads.Clear();
            destroyQueue.Clear();
            invokes.Clear();
            pendingScene = buildingScene = null;
            Tick = null;
            Time.Reset();
            Input.touches = new Touch[0];
            WebCamTexture.playing.Clear();
            PlayerPrefs.Reload();
        }

        public static void RunSeconds(float seconds)
        {
            float end = Time.time + seconds - 1e-4f;
            while (Time.time < end)
                RunFrame();
        }

        public static void RunFrame()
        {
            WaitForWork();
            // Each frame advances the clock by exactly 1 / targetFrameRate, or 1/30 s when the
            // rate is 0 or less. Unity instead measures the previous frame's real length, so here
            // 30 fps gives 0.0333 s every frame however long the work takes.
            float dt = 1f / (Application.targetFrameRate > 0 ? Application.targetFrameRate : 30);
            Time.frameCount++;
            Time.deltaTime = dt;
            Time.time += dt;
            WebCamTexture.NextFrame();

            while (posted.TryDequeue(out var action))
                Guard(action);

            foreach (var mb in LiveBehaviours().Where(mb => !mb.started))
            {
                mb.started = true;
                Send(mb, "Start");
            }

            while (Time.fixedTime + FixedDeltaTime <= Time.time + 1e-5f)
            {
                Time.fixedTime += FixedDeltaTime;
                foreach (var mb in LiveBehaviours())
                    Send(mb, "FixedUpdate");
            }

            foreach (var mb in LiveBehaviours())
                Send(mb, "Update");

            ResumeCoroutines(false);

            foreach (var due in invokes.Where(i => i.time <= Time.time + 1e-5f).ToList())
            {
                invokes.Remove(due);
                if (due.owner != null)
                    Guard(() => Call(due.owner, due.method));
            }

            // This loop sends no LateUpdate, unlike Unity, which calls it on each enabled
            // behaviour after Update and the coroutines.
            Guard(() => Tick?.Invoke());
            ResumeCoroutines(true);
            Input.touches = new Touch[0];

            DestroyQueued();
            LoadScenes();
        }

        static void Guard(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                Debug.LogException(e is TargetInvocationException && e.InnerException != null ? e.InnerException : e);
            }
        }

        internal static List<GameObject> Live() => objects.Where(o => !o.destroyed).ToList();

        static List<MonoBehaviour> LiveBehaviours() =>
            Live().SelectMany(o => o.components.OfType<MonoBehaviour>()).Where(mb => mb.live).ToList();

        internal static void Register(GameObject go)
        {
            go.scene = buildingScene ?? loaded.FirstOrDefault();
            objects.Add(go);
        }

        /// <summary>
        /// Brings each behaviour of the tree in line with its object's state: Awake once when first
        /// active, OnEnable and OnDisable as it goes live or stops; an inactive object's coroutines stop.
        /// Nothing runs while a scene is being built: that scene is brought in line when it is complete.
        /// </summary>
        internal static void Activate(GameObject go)
        {
            if (buildingScene != null || go.isAsset)
                return;
            foreach (var mb in go.components.OfType<MonoBehaviour>().ToList())
            {
                bool active = go.activeInHierarchy && !mb.destroyed;
                if (active && !mb.awoken)
                {
                    mb.awoken = true;
                    Send(mb, "Awake");
                }
                bool live = active && mb.enabled;
                if (live != mb.live)
                {
                    mb.live = live;
                    Send(mb, live ? "OnEnable" : "OnDisable");
                }
                if (!active)
                    StopCoroutines(mb, null);
            }
            foreach (var child in go.transform.children.ToList())
                Activate(child.gameObject);
        }

        static void DestroyQueued()
        {
            var queue = destroyQueue.ToList();
            destroyQueue.Clear();
            foreach (var obj in queue)
            {
                if (obj is GameObject go)
                {
                    Discard(go);
                    go.transform.SetParent(null);
                }
                else if (obj is Component c && !c.destroyed)
                {
                    c.destroyed = true;
                    Activate(c.gameObject);
                    c.gameObject.components.Remove(c);
                }
            }
        }

        static void Discard(GameObject go)
        {
            if (go.destroyed)
                return;
            go.destroyed = true;
            Activate(go);
            foreach (var c in go.components)
                c.destroyed = true;
            invokes.RemoveAll(i => i.owner.gameObject == go);
            foreach (var child in go.transform.children.ToList())
                Discard(child.gameObject);
            objects.Remove(go);
        }

        static void LoadScenes()
        {
            if (pendingScene != null)
            {
                var name = pendingScene;
                pendingScene = null;
                Unload();
                Build(name);
            }

            foreach (var load in additiveLoads.ToList())
            {
                additiveLoads.Remove(load);
                if (load.single)
                    Unload();
                Build(load.sceneName);
                load.isDone = true;
            }
        }

        static void Unload()
        {
            foreach (var go in Live().Where(o => o.transform.parent == null && !o.keepOnLoad))
                Discard(go);
            loaded.Clear();
        }

        static void Build(string name)
        {
            if (!scenes.TryGetValue(name, out var build))
            {
                Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings");
                return;
            }
            loaded.Add(name);
            buildingScene = name;
            try
            {
                build();
            }
            finally
            {
                buildingScene = null;
            }
            foreach (var go in Live().Where(o => o.scene == name && o.transform.parent == null))
                Activate(go);
        }

        internal static void LoadScene(string name) => pendingScene = name;

        internal static AsyncOperation LoadSceneAsync(string name, SceneManagement.LoadSceneMode mode)
        {
            var load = new AsyncOperation { sceneName = name, single = mode == SceneManagement.LoadSceneMode.Single };
            additiveLoads.Add(load);
            return load;
        }

        static MethodInfo Method(Type type, string name)
        {
            lock (methods)
            {
                if (!methods.TryGetValue((type, name), out var method))
                {
                    for (var t = type; t != null && method == null; t = t.BaseType)
                        method = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                    methods[(type, name)] = method;
                }
                return method;
            }
        }

        /// <summary>
        /// Sends one of Unity's messages; an exception in it is logged and the loop goes on.
        /// </summary>
        internal static void Send(MonoBehaviour mb, string message)
        {
            var method = Method(mb.GetType(), message);
            if (method != null)
                Guard(() => method.Invoke(mb, null));
        }

        internal static object Call(MonoBehaviour mb, string name)
        {
            var method = Method(mb.GetType(), name);
            if (method == null)
                throw new MissingMethodException(mb.GetType().Name, name);
            try
            {
                return method.Invoke(mb, null);
            }
            catch (TargetInvocationException e)
            {
                throw e.InnerException;
            }
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string name)
        {
            var coroutine = new Coroutine { owner = owner, routine = routine, name = name };
            coroutines.Add(coroutine);
            Step(coroutine);
            return coroutine;
        }

        internal static void StopCoroutines(MonoBehaviour owner, string name)
        {
            foreach (var c in coroutines.Where(c => c.owner == (object)owner && (name == null || c.name == name)))
                c.done = true;
        }

        static void Step(Coroutine c)
        {
            try
            {
                if (!c.routine.MoveNext())
                {
                    c.done = true;
                    return;
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                c.done = true;
                return;
            }

            c.waitingFor = c.routine.Current;
            c.endOfFrame = c.waitingFor is WaitForEndOfFrame;
            c.resumeAt = c.waitingFor is WaitForSeconds w ? Time.time + w.seconds - 1e-4f : 0;
            // Any other yielded value resumes on the next frame, because ResumeCoroutines waits on
            // the clock only for WaitForSeconds. That includes null, a Coroutine and an
            // AsyncOperation. Unity, by contrast, waits until a yielded coroutine finishes or a
            // yielded load is done.
            c.resumeFrame = Time.frameCount + 1;
        }

        static void ResumeCoroutines(bool endOfFrame)
        {
            foreach (var c in coroutines.ToList())
            {
                if (c.done || c.owner.destroyed || !c.owner.gameObject.activeInHierarchy)
                {
                    c.done = true;
                    continue;
                }
                bool ready = endOfFrame ? c.endOfFrame
                    : !c.endOfFrame && (c.waitingFor is WaitForSeconds ? Time.time >= c.resumeAt : Time.frameCount >= c.resumeFrame);
                if (ready)
                    Step(c);
            }
            coroutines.RemoveAll(c => c.done);
        }

        internal sealed class Invocation
        {
            public readonly MonoBehaviour owner;
            public readonly string method;
            public readonly float time;

            public Invocation(MonoBehaviour owner, string method, float time)
            {
                this.owner = owner;
                this.method = method;
                this.time = time;
            }
        }
    }

    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal string name;
        internal bool done, endOfFrame;
        internal object waitingFor;
        internal float resumeAt;
        internal int resumeFrame;
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public class AsyncOperation : YieldInstruction
    {
        internal string sceneName;
        internal bool single;
        public bool isDone { get; internal set; }
    }

    /// <summary>
    /// The simulated clock: every frame lasts 1 / Application.targetFrameRate seconds.
    /// </summary>
    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static float fixedTime { get; internal set; }
        public static int frameCount { get; internal set; }
        /// <summary>
        /// This equals the simulated clock. In Unity it is wall-clock time since the player
        /// started, so it keeps running between frames.
        /// </summary>
        public static float realtimeSinceStartup => time;

        internal static void Reset()
        {
            time = deltaTime = fixedTime = 0;
            frameCount = 0;
        }
    }

    public static class Application
    {
        /// <summary>
        /// This starts at 30, where Unity's default is -1 (the platform's rate). Here it also sets
        /// the fixed length of every simulated frame.
        /// </summary>
        public static int targetFrameRate = 30;
    }

    public enum ScreenOrientation
    {
        Unknown,
        Portrait,
        PortraitUpsideDown,
        LandscapeLeft,
        LandscapeRight
    }

    /// <summary>
    /// The phone's screen; the start sets it.
    /// </summary>
    public static class Screen
    {
        public static int width, height;
        public static float dpi;
        public static ScreenOrientation orientation;
    }

    public struct Touch
    {
        public int tapCount;
        public Vector2 position;
    }

    /// <summary>
    /// The start sets the touches of one frame; they are gone after it.
    /// </summary>
    public static class Input
    {
        public static Touch[] touches = new Touch[0];
    }

    public static class Debug
    {
        static readonly object gate = new object();

        /// <summary>
        /// Each message goes to standard output behind its kind's prefix. Unity also records a log
        /// type and a stack trace with each entry.
        /// </summary>
        static void Write(string kind, object message)
        {
            lock (gate)
                Console.WriteLine(kind + message);
        }

        public static void Log(object message) => Write(string.Empty, message);
        public static void LogFormat(string format, params object[] args) => Log(string.Format(format, args));
        public static void LogWarning(object message) => Write("Warning: ", message);
        public static void LogWarningFormat(string format, params object[] args) => LogWarning(string.Format(format, args));
        public static void LogError(object message) => Write("Error: ", message);
        public static void LogException(Exception exception) => Write("Exception: ", exception);
    }

    /// <summary>
    /// Kept in a file, one "key=value" line each; FilePath can point elsewhere (tests).
    /// </summary>
    public static class PlayerPrefs
    {
        public static string FilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "MelneNia", "PlayerPrefs.txt");
        static Dictionary<string, string> values;

        static Dictionary<string, string> Values
        {
            get
            {
                if (values == null)
                {
                    values = new Dictionary<string, string>();
                    if (File.Exists(FilePath))
                        foreach (var line in File.ReadAllLines(FilePath).Where(l => l.Contains('=')))
                            values[line.Substring(0, line.IndexOf('='))] = line.Substring(line.IndexOf('=') + 1);
                }
                return values;
            }
        }

        internal static void Reload() => values = null;

        public static int GetInt(string key) => Values.TryGetValue(key, out var v) && int.TryParse(v, out var i) ? i : 0;

        public static void SetInt(string key, int value) => Values[key] = value.ToString();

        /// <summary>
        /// Prefs reach the file only through Save, unlike Unity, which also writes them when the
        /// application quits. A value set without Save is lost when Reset calls Reload or the
        /// process ends.
        /// </summary>
        public static void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(FilePath)));
            File.WriteAllLines(FilePath, Values.Select(p => p.Key + "=" + p.Value));
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single,
        Additive
    }

    /// <summary>
    /// Loads happen at the end of the frame, as in Unity.
    /// </summary>
    public static class SceneManager
    {
        public static void LoadScene(string sceneName) => Engine.LoadScene(sceneName);

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode) => Engine.LoadSceneAsync(sceneName, mode);
    }
}
