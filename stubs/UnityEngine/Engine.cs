// Stand-in for Unity's engine: the frame driver (not Unity API) and SceneManager (plain state, headless).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
    /// <summary>
    /// Runs the world frame by frame in fixed virtual time. Each frame runs as a task on a one-thread
    /// scheduler that Frame drains on the caller's thread, so game code's ContinueWith comes back to the loop.
    /// </summary>
    public static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<Animator> animators = new List<Animator>();
        internal static readonly List<(Object obj, double due)> destroys = new List<(Object, double)>();
        internal static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        internal static string pendingScene, activeScene = "";
        internal static HashSet<KeyCode> keysDown = new HashSet<KeyCode>(), keysPressed = new HashSet<KeyCode>();
        internal static int errors;
        static readonly Loop loop = new Loop();
        static readonly LoopContext context = new LoopContext();
        static readonly Dictionary<(Type, string, Type), MethodInfo> methods = new Dictionary<(Type, string, Type), MethodInfo>();

        /// <summary>Empties the world: no objects, time 0, timeScale 1, a new persistent data path.</summary>
        public static void Reset(string persistentDataPath = null)
        {
            foreach (var go in objects)
            {
                go.destroyed = true;
                foreach (var c in go.components) c.destroyed = true;
            }
            objects.Clear(); behaviours.Clear(); animators.Clear(); destroys.Clear();
            foreach (var c in coroutines) c.done = true;
            coroutines.Clear();
            pendingScene = null; activeScene = "";
            keysDown.Clear(); keysPressed.Clear();
            loop.Clear();
            errors = 0;
            Time.Reset();
            Application.Reset(persistentDataPath);
            // The screen gets a fixed 1080 by 1920 size here, where a Unity player reports the
            // real display's size.
            Screen.width = 1080; Screen.height = 1920; Screen.sleepTimeout = SleepTimeout.SystemSetting;
            SystemInfo.deviceModel = SystemInfo.DefaultModel;
            AudioListener.volume = 1f;
            Resources.cache.Clear();
            Social.Active = null;
        }

        /// <summary>The builder is run when SceneManager.LoadScene(name) takes effect.</summary>
        public static void RegisterScene(string name, Action build) => scenes[name] = build;

        public static int ErrorCount => errors;
        public static IEnumerable<GameObject> Roots => objects.Where(o => !o.destroyed && o.transform.parent == null).ToArray();

        /// <summary>Input.GetKeyDown(key) is true during the next frame only.</summary>
        public static void PressKey(KeyCode key) => keysPressed.Add(key);

        /// <summary>Runs the action on the frame loop at the start of the next frame.</summary>
        public static void Post(Action action)
        {
            new Task(() => { try { action(); } catch (Exception e) { Debug.LogException(e); } }).Start(loop);
        }

        public static void Focus(bool focus) => SendToAll("OnApplicationFocus", focus);
        public static void Pause(bool pause) => SendToAll("OnApplicationPause", pause);

        static void SendToAll(string method, object arg)
        {
            foreach (var b in behaviours.ToArray())
                if (b.live) Call(b, method, arg, true);
        }

        /// <summary>
        /// Each frame advances time by a fixed step, unlike Unity, which measures real elapsed
        /// time; at a targetFrameRate of 30 a frame is 1/30, about 0.0333 s, and with no target set
        /// it is 1/60.
        /// </summary>
        static float FrameStep => 1f / (Application.targetFrameRate > 0 ? Application.targetFrameRate : 60);

        /// <summary>Runs game frames until that much unscaled time has passed.</summary>
        public static void Advance(float seconds)
        {
            double passed = 0;
            while (passed + 1e-6 < seconds)
            {
                passed += FrameStep;
                Frame();
            }
        }

        /// <summary>Runs exactly one frame.</summary>
        public static void Frame()
        {
            var previous = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(context);
            try
            {
                loop.thread = Thread.CurrentThread;
                var frame = loop.frame = new Task(Body);
                frame.Start(loop);
                loop.Run(frame);
                loop.frame = null;
                if (frame.IsFaulted) ExceptionDispatchInfo.Capture(frame.Exception.InnerException).Throw();
            }
            finally { SynchronizationContext.SetSynchronizationContext(previous); }
        }

        /// <summary>
        /// Each frame sends Start, Update and LateUpdate but never FixedUpdate, unlike Unity's
        /// player loop.
        /// </summary>
        static void Body()
        {
            Time.Tick(FrameStep);
            keysDown = keysPressed;
            keysPressed = new HashSet<KeyCode>();
            loop.RunQueued();
            if (pendingScene != null) LoadScene();

            for (bool any = true; any;)
            {
                any = false;
                foreach (var b in behaviours.ToArray())
                    if (!b.started && b.live) { b.started = any = true; Call(b, "Start"); }
            }
            // A behaviour switched on during the Update pass waits for the next frame's.
            foreach (var b in behaviours.Where(b => b.started && b.live).ToArray())
                if (b.live) Call(b, "Update");
            RunCoroutines(false);
            foreach (var a in animators.ToArray()) a.Tick();
            foreach (var b in behaviours.ToArray())
                if (b.started && b.live) Call(b, "LateUpdate");
            RunCoroutines(true);
            ProcessDestroys();

            keysDown.Clear();
            objects.RemoveAll(o => o.destroyed);
            behaviours.RemoveAll(b => b.destroyed);
            coroutines.RemoveAll(c => c.done);
        }

        static void LoadScene()
        {
            var name = pendingScene;
            pendingScene = null;
            foreach (var go in Roots)
                if (!go.keep) DestroyNow(go);
            activeScene = name;
            try { scenes[name](); } catch (Exception e) { Debug.LogException(e); }
        }

        static void ProcessDestroys()
        {
            for (int round = 0; round < 100; round++)
            {
                var due = destroys.Where(d => d.due <= Time.now).ToList();
                if (due.Count == 0) return;
                destroys.RemoveAll(d => d.due <= Time.now);
                foreach (var d in due) DestroyNow(d.obj);
            }
        }

        internal static void DestroyNow(Object o)
        {
            if (o.destroyed) return;
            switch (o)
            {
                case GameObject go:
                    if (go.activeInHierarchy) go.Deactivate();
                    go.transform.Detach();
                    DestroyTree(go);
                    break;
                case Transform t:
                    Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
                    break;
                case Component c:
                    if (c is Behaviour b && b.live) b.Disable();
                    c.OnDestroyed();
                    c.destroyed = true;
                    c.gameObject.components.Remove(c);
                    break;
                default:
                    o.destroyed = true;
                    break;
            }
        }

        static void DestroyTree(GameObject go)
        {
            foreach (var c in go.components.ToArray()) { c.OnDestroyed(); c.destroyed = true; }
            go.destroyed = true;
            foreach (var child in go.transform.childList.ToArray()) DestroyTree(child.gameObject);
        }

        // ---- messages ----------------------------------------------------------------------

        /// <summary>A method by name, public or not, declared on the script's class or a base class;
        /// with an argument, one taking it is preferred over one taking none.</summary>
        internal static MethodInfo FindMethod(Type type, string name, bool hasArg, object arg)
        {
            var argType = arg?.GetType();
            var key = (type, name + (hasArg ? "/1" : ""), argType);
            if (methods.TryGetValue(key, out var found)) return found;
            MethodInfo none = null;
            for (var t = type; found == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name != name || m.IsGenericMethodDefinition) continue;
                    var ps = m.GetParameters();
                    if (ps.Length == 0) none ??= m;
                    else if (ps.Length == 1 && hasArg && (arg == null ? !ps[0].ParameterType.IsValueType : ps[0].ParameterType.IsAssignableFrom(argType)))
                    {
                        if (arg == null) { none ??= m; continue; }
                        found = m;
                        break;
                    }
                }
            return methods[key] = found ?? none;
        }

        /// <summary>Calls the message if the script has it; an exception is logged and the frame goes on.
        /// A method returning IEnumerator is started as a coroutine, as Unity does.</summary>
        internal static bool Call(MonoBehaviour b, string name, object arg = null, bool hasArg = false)
        {
            var m = FindMethod(b.GetType(), name, hasArg, arg);
            if (m == null) return false;
            try
            {
                var result = m.Invoke(b, m.GetParameters().Length == 1 ? new[] { arg } : null);
                if (result is IEnumerator routine) StartCoroutine(b, routine, null);
            }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
            return true;
        }

        // ---- coroutines --------------------------------------------------------------------

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string method)
        {
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            if (routine == null) throw new NullReferenceException("routine is null");
            var co = new Coroutine { owner = owner, routine = routine, method = method };
            coroutines.Add(co);
            Step(co);
            return co;
        }

        static void Step(Coroutine co)
        {
            co.frame = Time.frameCount;
            bool more;
            try { more = co.routine.MoveNext(); }
            catch (Exception e) { co.done = true; Debug.LogException(e); return; }
            if (co.done) return;
            if (!more) { co.done = true; return; }
            co.wait = co.routine.Current;
            if (co.wait is WaitForSeconds w) co.until = Time.now + w.seconds;
            else if (co.wait is IEnumerator nested) co.wait = StartCoroutine(co.owner, nested, null);
        }

        static void RunCoroutines(bool endOfFrame)
        {
            foreach (var co in coroutines.ToArray())
                if (!co.done && Ready(co, endOfFrame)) Step(co);
        }

        static bool Ready(Coroutine co, bool endOfFrame)
        {
            if (co.wait is WaitForEndOfFrame) return endOfFrame;
            if (endOfFrame || co.frame >= Time.frameCount) return false;
            switch (co.wait)
            {
                case WaitForSeconds _: return Time.now >= co.until;
                case Coroutine c: return c.done;
                case AsyncOperation op: return op.isDone;
                default: return true;
            }
        }

        // ---- the loop ----------------------------------------------------------------------

        sealed class Loop : TaskScheduler
        {
            readonly Queue<Task> queue = new Queue<Task>();
            internal Task frame;
            internal Thread thread;

            protected override void QueueTask(Task task)
            {
                if (task != frame) lock (queue) queue.Enqueue(task);
            }

            protected override bool TryExecuteTaskInline(Task task, bool taskWasPreviouslyQueued)
                => Thread.CurrentThread == thread && TryExecuteTask(task);

            protected override IEnumerable<Task> GetScheduledTasks() { lock (queue) return queue.ToArray(); }
            public override int MaximumConcurrencyLevel => 1;

            internal void Run(Task task) => TryExecuteTask(task);

            // Runs what was queued before this frame; what those queue runs next frame.
            internal void RunQueued()
            {
                int n;
                lock (queue) n = queue.Count;
                for (; n > 0; n--)
                {
                    Task task;
                    lock (queue) task = queue.Dequeue();
                    TryExecuteTask(task);
                    if (task.IsFaulted) Debug.LogException(task.Exception.InnerException);
                }
            }

            internal void Clear() { lock (queue) queue.Clear(); }
        }

        sealed class LoopContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => Engine.Post(() => d(state));
        }
    }
}

namespace UnityEngine.SceneManagement
{
    /// <summary>
    /// Only the name is kept, unlike Unity's Scene, which also reports such things as buildIndex,
    /// path and isLoaded.
    /// </summary>
    public struct Scene
    {
        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        /// <summary>Takes effect on the next frame: roots not kept by DontDestroyOnLoad go, the scene is built.</summary>
        public static void LoadScene(string sceneName)
        {
            if (!Engine.scenes.ContainsKey(sceneName))
            {
                Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings.");
                return;
            }
            Engine.pendingScene = sceneName;
        }

        /// <summary>
        /// Until the first LoadScene takes effect the name is empty, whereas a Unity player always
        /// starts in a loaded scene.
        /// </summary>
        public static Scene GetActiveScene() => new Scene { name = Engine.activeScene };
    }
}
