// Stand-in for the Unity engine's player loop, Time and coroutines: the host (the example program
// or a test) drives it one frame at a time through EngineHost. Lifecycle methods (Awake, OnEnable,
// Start, Update, LateUpdate, OnDisable, OnDestroy, OnApplicationQuit) are found by name, public or
// not, as the engine does; an exception in one is logged and the loop goes on.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class EngineHost
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> routines = new List<Coroutine>();
        internal static readonly List<Object> pendingDestroy = new List<Object>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        static bool quitting, cancelled;

        // Set by Application.Quit when no OnApplicationQuit cancelled it: the host's loop stops.
        public static bool HasQuit { get; private set; }
        // Live objects without a parent, in creation order.
        public static GameObject[] Roots => objects.Where(o => o.transform.parent is null).ToArray();

        /// <summary>
        /// Frame runs no FixedUpdate or physics step. Unity's player loop calls FixedUpdate at
        /// fixed intervals before Update.
        /// </summary>
        public static void Frame(float deltaTime)
        {
            Time.Advance(deltaTime);
            Input.BeginFrame();
            foreach (var b in behaviours.ToArray())
                if (b.live && !b.started)
                {
                    b.started = true;
                    if (Call(b, "Start") is IEnumerator e) b.StartCoroutine(e);
                }
            foreach (var b in behaviours.ToArray()) if (b.live && b.started) Call(b, "Update");
            Resume(false);
            foreach (var b in behaviours.ToArray()) if (b.live && b.started) Call(b, "LateUpdate");
            Resume(true);
            while (pendingDestroy.Count > 0)
            {
                var o = pendingDestroy[0];
                pendingDestroy.RemoveAt(0);
                DestroyNow(o);
            }
            behaviours.RemoveAll(b => b.destroyed);
            routines.RemoveAll(c => c.done);
            Input.EndFrame();
        }

        // Destroys every object (OnDisable, OnDestroy) and resets Time, Input and the quit flag.
        public static void Reset()
        {
            foreach (var g in Roots) DestroyNow(g);
            objects.Clear(); behaviours.Clear(); routines.Clear(); pendingDestroy.Clear();
            HasQuit = false;
            Time.Reset();
            Input.Reset();
        }

        // Input fed by the host between frames; mouse buttons are KeyCode.Mouse0 + n.
        public static void HoldKey(KeyCode k) { if (Input.held.Add(k)) Input.nextDown.Add(k); }
        public static void ReleaseKey(KeyCode k) => Input.held.Remove(k);
        public static void PressKey(KeyCode k) { HoldKey(k); Input.taps.Add(k); }
        public static void SetAxis(string name, float value) => Input.axes[name] = value;
        public static void SetMousePosition(Vector3 position) => Input.mousePosition = position;

        internal static void Quit()
        {
            if (quitting) return;
            quitting = true; cancelled = false;
            foreach (var b in behaviours.ToArray()) if (!b.destroyed && b.enabled) Call(b, "OnApplicationQuit");
            quitting = false;
            if (!cancelled) HasQuit = true;
        }
        internal static void CancelQuit() { if (quitting) cancelled = true; }

        // Brings a behaviour's Awake/OnEnable/OnDisable in line with its object's state.
        internal static void Sync(MonoBehaviour b)
        {
            if (b.destroyed || !b.gameObject.activeInHierarchy) { Off(b); return; }
            if (!b.awoken) { b.awoken = true; Call(b, "Awake"); }
            if (!b.destroyed && b.enabled && b.gameObject.activeInHierarchy)
            {
                if (!b.live) { b.live = true; Call(b, "OnEnable"); }
            }
            else Off(b);
        }
        static void Off(MonoBehaviour b) { if (b.live) { b.live = false; Call(b, "OnDisable"); } }

        internal static void Propagate(GameObject g)
        {
            foreach (var c in g.components.ToArray())
                if (c is MonoBehaviour b) { Sync(b); if (!g.activeInHierarchy) b.StopAllCoroutines(); }
            foreach (Transform t in g.transform) Propagate(t.gameObject);
        }

        internal static void DestroyNow(Object o)
        {
            if (!o) return;
            switch (o)
            {
                case GameObject g: Kill(g); g.transform.Detach(); break;
                case Transform _: Debug.LogError("Destroying the transform component is not allowed."); break;
                case Component c:
                    if (c is MonoBehaviour b) End(b);
                    c.destroyed = true;
                    c.gameObject.components.Remove(c);
                    break;
                default: o.destroyed = true; break;
            }
        }
        static void End(MonoBehaviour b)
        {
            Off(b);
            if (b.awoken) Call(b, "OnDestroy");
            b.StopAllCoroutines();
        }
        static void Kill(GameObject g)
        {
            foreach (var c in g.components.ToArray()) if (c is MonoBehaviour b) End(b);
            foreach (Transform t in g.transform) Kill(t.gameObject);
            foreach (var c in g.components) c.destroyed = true;
            g.destroyed = true;
            objects.Remove(g);
        }

        static object Call(MonoBehaviour b, string name)
        {
            var key = (b.GetType(), name);
            if (!methods.TryGetValue(key, out var m))
            {
                const BindingFlags f = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
                for (var t = key.Item1; m == null && t != typeof(MonoBehaviour); t = t.BaseType)
                    m = t.GetMethod(name, f, null, Type.EmptyTypes, null);
                methods[key] = m;
            }
            try { return m?.Invoke(b, null); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); return null; }
        }

        // Coroutine wait modes: 0 next frame, 1 scaled seconds, 2 real seconds, 3 end of frame, 4 inner routine.
        static void Resume(bool endOfFrame)
        {
            foreach (var c in routines.ToArray())
                if (!c.done && (endOfFrame ? c.mode == 3 : c.mode == 0 && c.until < Time.frameCount
                    || c.mode == 1 && Time.time >= c.until || c.mode == 2 && Time.realtime >= c.until))
                    Step(c);
        }
        internal static void Step(Coroutine c)
        {
            object y;
            try
            {
                if (!c.routine.MoveNext()) { Finish(c); return; }
                y = c.routine.Current;
            }
            catch (Exception e) { Debug.LogException(e); Finish(c); return; }
            c.mode = 0; c.until = Time.frameCount;
            switch (y)
            {
                case WaitForSeconds w: c.mode = 1; c.until = Time.time + w.seconds; break;
                case WaitForSecondsRealtime w: c.mode = 2; c.until = Time.realtime + w.seconds; break;
                case WaitForEndOfFrame _: c.mode = 3; break;
                case Coroutine inner: WaitFor(c, inner); break;
                case IEnumerator e: WaitFor(c, c.owner.StartCoroutine(e)); break;
            }
        }
        static void WaitFor(Coroutine c, Coroutine inner)
        {
            if (inner != null && !inner.done) { c.mode = 4; inner.waiter = c; }
        }
        static void Finish(Coroutine c)
        {
            c.done = true;
            if (c.waiter != null && !c.waiter.done) Step(c.waiter);
        }
    }

    public sealed class Coroutine
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal bool done;
        internal int mode;
        internal float until;
        internal Coroutine waiter;
        internal Coroutine() { }
    }

    public sealed class WaitForSeconds
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame { }

    public class WaitForSecondsRealtime
    {
        internal readonly float seconds;
        public WaitForSecondsRealtime(float time) { seconds = time; }
    }

    public static class Time
    {
        public static float deltaTime { get; private set; }
        public static float time { get; private set; }
        public static float smoothDeltaTime { get; private set; }
        public static float timeScale { get; set; } = 1;
        internal static float realtime;
        public static int frameCount { get; private set; }

        internal static void Advance(float dt)
        {
            frameCount++;
            // Real time advances only by the dt the host passes in. Unity's realtime follows the
            // wall clock, so WaitForSecondsRealtime here depends on the dt values fed to Frame.
            realtime += dt;
            // deltaTime is dt times timeScale with no upper limit. Unity caps it by
            // Time.maximumDeltaTime.
            deltaTime = dt * timeScale;
            time += deltaTime;
            smoothDeltaTime = frameCount == 1 ? deltaTime : smoothDeltaTime + (deltaTime - smoothDeltaTime) * 0.2f;
        }
        internal static void Reset()
        {
            deltaTime = time = smoothDeltaTime = realtime = 0;
            timeScale = 1;
            frameCount = 0;
        }
    }
}
