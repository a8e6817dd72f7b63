// Stand-in for the Unity engine: the frame loop the host drives (not a Unity API). It keeps the
// scene's objects, calls their messages in Unity's order, runs coroutines, Invoke and Destroy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        /// <summary>
        /// Every frame here moves time by this fixed step; in Unity a frame's length follows the
        /// real frame rate.
        /// </summary>
        public const float FrameTime = 1f / 30f;

        static readonly List<GameObject> scene = new List<GameObject>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<InvokeEntry> invokes = new List<InvokeEntry>();
        static readonly List<KeyValuePair<Object, float>> destroyQueue = new List<KeyValuePair<Object, float>>();
        static readonly Dictionary<string, MethodInfo> methods = new Dictionary<string, MethodInfo>();
        static readonly object NextFrame = new object();
        static string pendingLevel;

        /// <summary>Plugins that update every frame hook in here: after the scripts' Update, and the physics step.</summary>
        public static event Action Updated;
        public static event Action PhysicsStep;

        /// <summary>Builds a scene's root objects by name; the host sets it. Called by Application.LoadLevel.</summary>
        public static Action<string> SceneBuilder;

        /// <summary>Every exception a script threw (Unity logs it and goes on); tests read it.</summary>
        public static readonly List<Exception> Exceptions = new List<Exception>();

        public static string LoadedLevel { get; internal set; } = "";

        class InvokeEntry
        {
            public MonoBehaviour owner;
            public string method;
            public float due;
            public float repeat;
        }

        internal static void Register(GameObject go) { scene.Add(go); }

        /// <summary>The scene's live objects, in creation order.</summary>
        public static List<GameObject> SceneObjects() { return scene.Where(g => !g.destroyed).ToList(); }

        /// <summary>Empties the scene and resets time, for a new run.</summary>
        public static void Reset()
        {
            foreach (GameObject go in scene.ToArray()) if (!go.destroyed && go.transform.parent == null) DestroyNow(go);
            scene.Clear();
            coroutines.Clear();
            invokes.Clear();
            destroyQueue.Clear();
            Exceptions.Clear();
            pendingLevel = null;
            Time.Reset();
            Input.Reset();
            Resources.ClearCache();
            // Every run here starts from the same seed; Unity seeds its generator differently at
            // each start.
            Random.InitState(0);
            Screen.orientation = ScreenOrientation.LandscapeLeft;
        }

        #region Messages

        static MethodInfo FindMethod(Type type, string name)
        {
            string key = type.FullName + "." + name;
            if (methods.TryGetValue(key, out MethodInfo found)) return found;
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Object); t = t.BaseType)
            {
                found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Where(m => m.Name == name && m.GetParameters().Length <= 1 && !m.IsGenericMethod)
                    .OrderBy(m => m.GetParameters().Length).FirstOrDefault();
                if (found != null) break;
            }
            methods[key] = found;
            return found;
        }

        internal static bool HasMethod(Component c, string name) { return FindMethod(c.GetType(), name) != null; }

        /// <summary>Calls a message on a component if its script has it; a script's exception is logged, as Unity does.</summary>
        public static object CallMessage(object target, string name, object arg = null)
        {
            MethodInfo m = FindMethod(target.GetType(), name);
            if (m == null) return null;
            try
            {
                return m.Invoke(target, m.GetParameters().Length == 0 ? null : new[] { arg });
            }
            catch (TargetInvocationException e)
            {
                ReportException(e.InnerException);
                return null;
            }
        }

        internal static void Call(Component target, string name)
        {
            object result = CallMessage(target, name);
            if (result is IEnumerator routine && target is MonoBehaviour mb && name == "Start") StartCoroutine(mb, routine, null);
        }

        public static void ReportException(Exception e)
        {
            Exceptions.Add(e);
            Debug.LogException(e);
        }

        /// <summary>Awake once, then OnEnable when enabled; used when a component joins an active object or its object turns active.</summary>
        internal static void Awaken(Component c)
        {
            if (c.destroyed || !c.gameObject.activeInHierarchy) return;
            if (!c.awakened)
            {
                c.awakened = true;
                Call(c, "Awake");
            }
            if (c.Live) Call(c, "OnEnable");
        }

        internal static void HierarchyActiveChanged(GameObject go, bool nowActive)
        {
            if (go.isAsset || go.destroyed) return;
            foreach (Component c in go.components.ToArray())
            {
                if (nowActive) Awaken(c);
                else if (c.awakened && !c.destroyed)
                {
                    if (!(c is Behaviour b) || b.enabled) Call(c, "OnDisable");
                    if (c is MonoBehaviour mb) StopCoroutines(mb, co => true);
                }
            }
            foreach (Transform child in go.transform)
                if (child.gameObject.activeSelf) HierarchyActiveChanged(child.gameObject, nowActive);
        }

        #endregion

        #region Coroutines

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            if (routine == null) return null;
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var co = new Coroutine { owner = owner, root = routine, methodName = methodName };
            co.stack.Push(routine);
            coroutines.Add(co);
            Advance(co);
            return co;
        }

        static void Advance(Coroutine co)
        {
            co.waitingOn = null;
            while (!co.finished)
            {
                IEnumerator top = co.stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e) { ReportException(e); Finish(co); return; }
                if (co.finished) return;
                if (!moved)
                {
                    co.stack.Pop();
                    if (co.stack.Count == 0) Finish(co);
                    continue;
                }
                object current = top.Current;
                co.frameYielded = Time.frameCount;
                co.stampYielded = stamp;
                switch (current)
                {
                    case IEnumerator nested:
                        co.stack.Push(nested);
                        continue;
                    case Coroutine other:
                        if (other.finished) continue;
                        co.waitingOn = other;
                        return;
                    case WaitForSeconds wait:
                        co.waitingOn = wait;
                        co.resumeTime = Time.time + wait.seconds;
                        return;
                    case WaitForEndOfFrame _:
                    case WaitForFixedUpdate _:
                        co.waitingOn = current;
                        return;
                    default:
                        co.waitingOn = NextFrame;
                        return;
                }
            }
        }

        static void Finish(Coroutine co)
        {
            co.finished = true;
            co.stack.Clear();
            coroutines.Remove(co);
        }

        internal static void StopCoroutines(MonoBehaviour owner, Func<Coroutine, bool> which)
        {
            foreach (Coroutine co in coroutines.Where(c => c.owner == (object)owner && which(c)).ToArray()) Finish(co);
        }

        static long stamp;

        static void ResumeCoroutines(Func<Coroutine, bool> ready)
        {
            stamp++;
            foreach (Coroutine co in coroutines.ToArray())
            {
                if (co.finished || co.owner.destroyed) { if (!co.finished) Finish(co); continue; }
                if (co.stampYielded < stamp && ready(co)) Advance(co);
            }
        }

        static bool ReadyAfterUpdate(Coroutine co)
        {
            if (co.frameYielded >= Time.frameCount) return false;
            switch (co.waitingOn)
            {
                case Coroutine other: return other.finished;
                case WaitForSeconds _: return Time.time >= co.resumeTime - 1e-4f;
                case WaitForEndOfFrame _:
                case WaitForFixedUpdate _: return false;
                default: return true;
            }
        }

        #endregion

        #region Invoke and Destroy

        internal static void AddInvoke(MonoBehaviour owner, string method, float time, float repeat)
        {
            invokes.Add(new InvokeEntry { owner = owner, method = method, due = Time.time + time, repeat = repeat });
        }

        internal static void CancelInvoke(MonoBehaviour owner, string method)
        {
            invokes.RemoveAll(i => i.owner == (object)owner && (method == null || i.method == method));
        }

        internal static bool IsInvoking(MonoBehaviour owner, string method)
        {
            return invokes.Any(i => i.owner == (object)owner && i.method == method);
        }

        static void RunInvokes()
        {
            foreach (InvokeEntry entry in invokes.ToArray())
            {
                if (!invokes.Contains(entry) || Time.time < entry.due - 1e-4f) continue;
                if (entry.repeat > 0) entry.due += entry.repeat; else invokes.Remove(entry);
                if (!entry.owner.destroyed && entry.owner.gameObject.activeInHierarchy) CallMessage(entry.owner, entry.method);
            }
        }

        internal static void ScheduleDestroy(Object obj, float delay)
        {
            destroyQueue.Add(new KeyValuePair<Object, float>(obj, Time.time + delay));
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            switch (obj)
            {
                case GameObject go:
                    if (go.transform.parent != null && !go.transform.parent.destroyed) go.transform.parent.children.Remove(go.transform);
                    DestroyTree(go, go.activeInHierarchy);
                    break;
                case Transform _:
                    Debug.LogError("Destroying the transform component is not permitted.");
                    break;
                case Component c:
                    DestroyComponent(c, c.gameObject.activeInHierarchy);
                    c.gameObject.RemoveComponent(c);
                    break;
                default:
                    obj.destroyed = true;
                    break;
            }
        }

        static void DestroyTree(GameObject go, bool wasActive)
        {
            bool active = wasActive && go.activeSelf;
            foreach (Component c in go.components.ToArray()) if (!(c is Transform)) DestroyComponent(c, active);
            foreach (Transform child in go.transform.children.ToArray()) DestroyTree(child.gameObject, active);
            go.transform.destroyed = true;
            go.destroyed = true;
        }

        static void DestroyComponent(Component c, bool active)
        {
            if (c.destroyed) return;
            if (c.awakened)
            {
                if (active && (!(c is Behaviour b) || b.enabled)) Call(c, "OnDisable");
                Call(c, "OnDestroy");
            }
            if (c is MonoBehaviour mb)
            {
                StopCoroutines(mb, co => true);
                CancelInvoke(mb, null);
            }
            c.destroyed = true;
        }

        static void RunDestroys()
        {
            foreach (var entry in destroyQueue.ToArray())
            {
                if (Time.time < entry.Value - 1e-4f) continue;
                destroyQueue.Remove(entry);
                DestroyNow(entry.Key);
            }
            scene.RemoveAll(g => g.destroyed);
        }

        #endregion

        #region Frame loop

        internal static void RequestLoad(string level) { pendingLevel = level; }

        /// <summary>Unloads the scene (all but DontDestroyOnLoad objects) and builds the named one.</summary>
        public static void LoadScene(string level)
        {
            pendingLevel = null;
            foreach (GameObject go in SceneObjects())
                if (go.transform.parent == null && !go.keptOnLoad) DestroyNow(go);
            scene.RemoveAll(g => g.destroyed);
            LoadedLevel = level;
            Time.LevelLoaded();
            SceneBuilder?.Invoke(level);
        }

        static List<Component> LiveComponents()
        {
            var live = new List<Component>();
            foreach (GameObject go in scene.ToArray())
            {
                if (go.destroyed || !go.activeInHierarchy) continue;
                foreach (Component c in go.components)
                    if (!(c is Transform) && c.awakened && c.Live) live.Add(c);
            }
            return live;
        }

        static void Pass(string message)
        {
            foreach (Component c in LiveComponents())
                if (c.started && c.Live && HasMethod(c, message)) Call(c, message);
        }

        static void StartPass()
        {
            List<Component> pending;
            while ((pending = LiveComponents().Where(c => !c.started).ToList()).Count > 0)
                foreach (Component c in pending)
                {
                    if (c.started || !c.Live) continue;
                    c.started = true;
                    Call(c, "Start");
                }
        }

        /// <summary>One frame of 1/30 s, scaled by Time.timeScale.</summary>
        public static void Step()
        {
            Time.Advance(FrameTime);
            StartPass();
            // FixedUpdate runs once per frame here; Unity runs it zero or more times a frame at
            // its own fixed timestep.
            Pass("FixedUpdate");
            // WaitForFixedUpdate coroutines resume here before PhysicsStep; in Unity they resume
            // after the physics update and its trigger and collision messages.
            ResumeCoroutines(co => co.waitingOn is WaitForFixedUpdate);
            PhysicsStep?.Invoke();
            Pass("Update");
            ResumeCoroutines(ReadyAfterUpdate);
            RunInvokes();
            Updated?.Invoke();
            // Unity starts what the Update loop made before LateUpdate, so its Start runs this frame.
            StartPass();
            Pass("LateUpdate");
            // Unity destroys objects after the update loop and before rendering, so before the
            // WaitForEndOfFrame coroutines; what those coroutines destroy goes at the end of the frame.
            RunDestroys();
            ResumeCoroutines(co => co.waitingOn is WaitForEndOfFrame);
            RunDestroys();
            Input.EndFrame();
            if (pendingLevel != null) LoadScene(pendingLevel);
        }

        /// <summary>Runs frames for the given seconds at 30 frames a second.</summary>
        public static void Run(float seconds)
        {
            int frames = Math.Max(1, (int)Math.Round(seconds / FrameTime));
            for (int i = 0; i < frames; i++) Step();
        }

        #endregion
    }
}
