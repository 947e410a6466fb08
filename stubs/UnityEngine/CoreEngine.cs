// Engine stand-in (CORE): the frame loop (Engine.Step/Reset), script messages by reflection, coroutines, Invoke, Time.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        internal static List<GameObject> objects = new List<GameObject>();
        internal static List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static List<Coroutine> routines = new List<Coroutine>();
        static List<KeyValuePair<Object, float>> doomed = new List<KeyValuePair<Object, float>>();
        class Invocation { public MonoBehaviour mb; public string method; public float at, repeat; }
        static List<Invocation> invokes = new List<Invocation>();
        static string pendingScene;
        internal static readonly Stopwatch clock = Stopwatch.StartNew();
        static double lastClock;
        static float fixedAcc;
        static bool quitSent;

        // Set by the player: builds the named scene (Application.LoadLevel / SceneManager.LoadScene end up here).
        public static Action<string> SceneLoader;
        public static bool QuitRequested;
        // When false (tests), every Step advances Time by FixedDelta; when true (player), by the clock.
        public static bool UseRealTime;
        public static float FixedDelta = 0.02f;
        // Raised by Reset, for the other parts of the stand-in that keep static state.
        public static event Action Resetting;

        // One frame: Start, FixedUpdate, Update, coroutines and Invoke, LateUpdate, OnGUI, end of frame, Destroy, scene load.
        public static void Step()
        {
            double now = clock.Elapsed.TotalSeconds;
            float dt = Time.captureFramerate > 0 ? 1f / Time.captureFramerate : UseRealTime ? Math.Min((float)(now - lastClock), Time.maximumDeltaTime) : FixedDelta;
            lastClock = now;
            Time.Advance(dt);
            Input.BeginFrame();
            foreach (var mb in behaviours.ToArray()) if (mb.live && !mb.started && !mb.destroyed) { mb.started = true; Call(mb, "Start", null, false); }
            for (fixedAcc += Time.deltaTime; Time.fixedDeltaTime > 0 && fixedAcc >= Time.fixedDeltaTime; fixedAcc -= Time.fixedDeltaTime)
            {
                Time.inFixed = true; Time.fixedTime += Time.fixedDeltaTime;
                Broadcast("FixedUpdate");
                Time.inFixed = false;
                RunRoutines(Phase.Fixed);
            }
            Physics.Step();
            Broadcast("Update");
            RunRoutines(Phase.Update);
            Animation.FireEvents();
            foreach (var inv in invokes.ToArray())
            {
                if (inv.at > Time.time || !invokes.Contains(inv)) continue;
                if (inv.repeat >= 0) inv.at += Math.Max(inv.repeat, 0.0001f); else invokes.Remove(inv);
                if (!inv.mb.destroyed) Call(inv.mb, inv.method, null, false);
            }
            Broadcast("LateUpdate");
            GUIFrame.Begin();
            foreach (var mb in behaviours.ToArray())
                if (mb.live && mb.started && !mb.destroyed && FindMethod(mb.GetType(), "OnGUI", false) != null) { GUIFrame.BeginOnGUI(); Call(mb, "OnGUI", null, false); }
            GUIFrame.End();
            RunRoutines(Phase.EndOfFrame);
            foreach (var d in doomed.ToArray()) if (d.Value <= Time.time) { doomed.Remove(d); d.Key.DestroyNow(); }
            if (pendingScene != null) { var s = pendingScene; pendingScene = null; LoadScene(s); }
            if (QuitRequested && !quitSent) { quitSent = true; foreach (var mb in behaviours.ToArray()) if (mb.awoken && !mb.destroyed) Call(mb, "OnApplicationQuit", null, false); DestroyAll(); }
            Input.EndFrame();
        }

        static void Broadcast(string message)
        {
            foreach (var mb in behaviours.ToArray()) if (mb.live && mb.started && !mb.destroyed) Call(mb, message, null, false);
        }

        // Clears every object and all engine state, so that one process can run many scenes.
        public static void Reset()
        {
            DestroyAll();
            foreach (var go in objects) { go.destroyed = true; foreach (var c in go.components) c.destroyed = true; }
            objects.Clear(); behaviours.Clear(); routines.Clear(); doomed.Clear(); invokes.Clear();
            pendingScene = null; QuitRequested = quitSent = false; fixedAcc = 0; lastClock = clock.Elapsed.TotalSeconds;
            Time.ResetAll(); Input.ResetAll(); Resources.ResetAll(); PlayerPrefs.ResetAll();
            Application.loadedLevelName = ""; Application.loadedLevel = 0;
            Resetting?.Invoke();
        }

        // As quitting or unloading does in Unity: every object goes, with OnDisable and OnDestroy (scripts stop their threads there).
        static void DestroyAll() { foreach (var go in objects.ToArray()) if (!go.destroyed && go.transform.parent == null) go.DestroyNow(); }

        // Unloads the current scene (objects not kept by DontDestroyOnLoad) and builds the named one at once.
        public static void LoadScene(string name)
        {
            foreach (var go in objects.ToArray()) if (!go.destroyed && go.transform.parent == null && !go.keepOnLoad) go.DestroyNow();
            Application.loadedLevelName = name;
            Application.loadedLevel = Math.Max(0, Array.IndexOf(Application.levelNames, name));
            Time.timeSinceLevelLoad = 0;
            if (SceneLoader == null) Debug.LogError("Scene '" + name + "' couldn't be loaded: no scene loader.");
            else SceneLoader(name);
        }
        // A prefab: the tree leaves the scene (no messages, not found, kept across loads) and can be instantiated; copies start active.
        public static GameObject MakeAsset(GameObject go)
        {
            foreach (var t in go.GetComponentsInChildren<Transform>(true)) { objects.Remove(t.gameObject); foreach (var c in t.gameObject.components) if (c is MonoBehaviour mb) behaviours.Remove(mb); }
            go.activeSelf0 = true;
            return go;
        }
        internal static void RequestScene(string name) { pendingScene = name; }
        internal static void ScheduleDestroy(Object o, float at) { doomed.Add(new KeyValuePair<Object, float>(o, at)); }

        // Script methods by name, any access level, declared on the script's class or its bases; cached per type.
        static readonly Dictionary<Type, Dictionary<string, MethodInfo>> methods = new Dictionary<Type, Dictionary<string, MethodInfo>>();
        internal static MethodInfo FindMethod(Type type, string name, bool oneArg)
        {
            lock (methods)
            {
                if (!methods.TryGetValue(type, out var d)) methods[type] = d = new Dictionary<string, MethodInfo>();
                string key = oneArg ? name + "/1" : name;
                if (d.TryGetValue(key, out var m)) return m;
                for (var t = type; m == null && t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
                    m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .Where(x => x.Name == name && !x.IsGenericMethodDefinition && x.GetParameters().Length <= (oneArg ? 1 : 0))
                        .OrderByDescending(x => x.GetParameters().Length).FirstOrDefault();
                return d[key] = m;
            }
        }
        // Calls a message; an IEnumerator result runs as a coroutine; exceptions are logged and the loop goes on.
        internal static bool Call(MonoBehaviour mb, string name, object arg, bool oneArg)
        {
            var m = FindMethod(mb.GetType(), name, oneArg);
            if (m == null) return false;
            try
            {
                var r = m.Invoke(mb, m.GetParameters().Length == 1 ? new[] { arg } : null);
                if (r is IEnumerator e && !mb.destroyed) StartCoroutine(mb, e, null);
            }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e, mb); }
            catch (ArgumentException e) { Debug.LogException(e, mb); }
            return true;
        }

        // Coroutines
        enum Phase { Fixed, Update, EndOfFrame }
        internal static Coroutine StartCoroutine(MonoBehaviour mb, IEnumerator e, string method)
        {
            if (e == null) throw new NullReferenceException("routine is null");
            if (mb.gameObject != null && !mb.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + mb.name + "' is inactive!");
                return null;
            }
            var co = new Coroutine { owner = mb, root = e, method = method };
            co.stack.Push(e);
            routines.Add(co);
            Run(co);
            return co;
        }
        static bool Ready(Coroutine co, Phase phase)
        {
            var w = co.wait;
            if (w is WaitForFixedUpdate) return phase == Phase.Fixed;
            if (w is WaitForEndOfFrame) return phase == Phase.EndOfFrame;
            if (phase != Phase.Update || co.frame >= Time.frameCount) return false;
            if (w is WaitForSeconds s) return Time.time >= co.frameTime + s.seconds;
            if (w is Coroutine c) return c.done;
            if (w is CustomYieldInstruction y) return !y.keepWaiting;
            if (w is AsyncOperation a) return a.isDone;
            return true;
        }
        static void RunRoutines(Phase phase)
        {
            foreach (var co in routines.ToArray()) if (!co.done && Ready(co, phase)) Run(co);
        }
        static void Run(Coroutine co)
        {
            while (!co.done)
            {
                var top = co.stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception ex) { Debug.LogException(ex, co.owner); Finish(co); return; }
                if (co.done) return;
                if (!more) { co.stack.Pop(); if (co.stack.Count == 0) Finish(co); continue; }
                var y = top.Current;
                if (y is IEnumerator ie && !(y is CustomYieldInstruction)) { co.stack.Push(ie); continue; }
                co.wait = y; co.frame = Time.frameCount; co.frameTime = Time.time;
                return;
            }
        }
        static void Finish(Coroutine co) { co.done = true; routines.Remove(co); }
        // Stops the owner's coroutines that match: all (null), a Coroutine, the IEnumerator it was started with, or a method name.
        internal static void StopCoroutines(MonoBehaviour mb, object which)
        {
            foreach (var co in routines.ToArray())
                if (co.owner == (object)mb && (which == null || which == co || which == co.root || (which is string && (string)which == co.method))) Finish(co);
        }

        internal static void AddInvoke(MonoBehaviour mb, string method, float delay, float repeat) { invokes.Add(new Invocation { mb = mb, method = method, at = Time.time + delay, repeat = repeat }); }
        internal static void CancelInvokes(MonoBehaviour mb, string method) { invokes.RemoveAll(i => i.mb == (object)mb && (method == null || i.method == method)); }
        internal static bool IsInvoking(MonoBehaviour mb, string method) { return invokes.Any(i => i.mb == (object)mb && (method == null || i.method == method)); }
    }

    public class YieldInstruction { }
    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner; internal IEnumerator root; internal string method;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object wait; internal int frame; internal float frameTime; internal bool done;
    }
    public sealed class WaitForSeconds : YieldInstruction { internal float seconds; public WaitForSeconds(float seconds) { this.seconds = seconds; } }
    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForFixedUpdate : YieldInstruction { }
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public void Reset() { }
    }
    public sealed class WaitUntil : CustomYieldInstruction { readonly Func<bool> p; public WaitUntil(Func<bool> predicate) { p = predicate; } public override bool keepWaiting { get { return !p(); } } }
    public sealed class WaitWhile : CustomYieldInstruction { readonly Func<bool> p; public WaitWhile(Func<bool> predicate) { p = predicate; } public override bool keepWaiting { get { return p(); } } }
    public class AsyncOperation : YieldInstruction
    {
        /// <summary>
        /// An operation counts as finished from the moment it is made, unless other code clears
        /// isDone, whereas Unity sets isDone only when the work completes.
        /// </summary>
        public bool isDone { get; internal set; } = true;
        /// <summary>
        /// Progress here is only 0 or 1, unlike Unity, which reports values in between while
        /// loading.
        /// </summary>
        public float progress { get { return isDone ? 1f : 0f; } }
        public bool allowSceneActivation = true;
        public int priority;
    }

    public static class Time
    {
        static float dt;
        internal static bool inFixed;
        /// <summary>
        /// Unlike Unity, where Time.time inside FixedUpdate returns fixedTime, here it keeps the
        /// frame's time, because only deltaTime checks inFixed.
        /// </summary>
        public static float time { get; private set; }
        public static float deltaTime { get { return inFixed ? fixedDeltaTime : dt; } }
        public static float unscaledTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float fixedTime { get; internal set; }
        public static float fixedDeltaTime = 0.02f;
        public static float maximumDeltaTime = 0.3333333f;
        /// <summary>
        /// No smoothing is done in this stub: it returns the frame's scaled delta, unlike Unity,
        /// which smooths deltaTime over recent frames.
        /// </summary>
        public static float smoothDeltaTime { get { return dt; } }
        public static float timeScale = 1f;
        public static float timeSinceLevelLoad { get; internal set; }
        static float simulated;
        /// <summary>
        /// Unlike Unity, which always reads the wall clock, this returns the sum of the unscaled
        /// steps when UseRealTime is false. With the default FixedDelta of 0.02, it reads 0.5 after
        /// 25 Steps, however long they took.
        /// </summary>
        public static float realtimeSinceStartup { get { return Engine.UseRealTime ? (float)Engine.clock.Elapsed.TotalSeconds : simulated; } }
        public static int frameCount { get; private set; }
        public static int renderedFrameCount { get { return frameCount; } }
        public static int captureFramerate;

        internal static void Advance(float unscaled)
        {
            frameCount++;
            unscaledDeltaTime = unscaled; unscaledTime += unscaled; simulated += unscaled;
            dt = unscaled * timeScale; time += dt; timeSinceLevelLoad += dt;
        }
        internal static void ResetAll()
        {
            dt = 0; inFixed = false; time = unscaledTime = unscaledDeltaTime = fixedTime = timeSinceLevelLoad = simulated = 0;
            frameCount = 0; timeScale = 1; fixedDeltaTime = 0.02f; captureFramerate = 0;
        }
    }
}
