// Stand-in for Unity's player loop (Unity is not available here): the driver tests and the host use to run frames.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;

namespace UnityEngine.StandIn
{
    /// <summary>
    /// Runs the scene: each Step is one frame (Start for new components, fixed steps of Time.fixedDeltaTime with FixedUpdate,
    /// Update, coroutines, LateUpdate, deferred destroys, then the main-thread SynchronizationContext).
    /// </summary>
    public static class Engine
    {
        private static readonly object LogGate = new object();
        private static readonly List<KeyValuePair<LogType, string>> Logs = new List<KeyValuePair<LogType, string>>();

        private static readonly List<GameObject> Scene = new List<GameObject>();
        private static readonly List<Component> Live = new List<Component>();
        private static readonly List<Component> StartQueue = new List<Component>();
        private static readonly List<KeyValuePair<Object, double>> PendingDestroys = new List<KeyValuePair<Object, double>>();
        internal static readonly CoroutineScheduler Coroutines = new CoroutineScheduler();
        private static readonly LoopSynchronizationContext Context = new LoopSynchronizationContext();

        private static int operationGeneration;
        private static int pendingOperations;
        private static readonly AutoResetEvent OperationSignal = new AutoResetEvent(false);

        internal static double ScaledTime;
        internal static double FixedTime;
        internal static double UnscaledTime;
        internal static float DeltaTime;
        internal static float UnscaledDeltaTime;
        internal static int FrameCount;
        internal static long FixedStepCount;
        internal static bool InFixedStep;
        private static volatile bool quitRequested;
        private static bool inFrame;

        /// <summary>Raised at the start and the end of every frame (for other stand-in parts, e.g. per-frame input state).</summary>
        internal static event Action FrameStarted;
        internal static event Action FrameEnded;

        /// <summary>Raised when a UI text (UnityEngine.UI.Text, TMP text) gets a different text.</summary>
        public static event Action<Component, string> TextChanged;

        /// <summary>Raised for every Debug.Log* line (any thread).</summary>
        public static event Action<LogType, string> Logged;

        /// <summary>Whether log lines are written to the console (default true).</summary>
        public static bool EchoLogs { get; set; } = true;

        /// <summary>How many log lines LogMessages keeps (the oldest are dropped).</summary>
        public const int MaxLogMessages = 20000;

        /// <summary>A copy of the log lines since start or the last Reset / ClearLog.</summary>
        public static KeyValuePair<LogType, string>[] LogMessages
        {
            get
            {
                lock (LogGate)
                {
                    return Logs.ToArray();
                }
            }
        }

        public static void ClearLog()
        {
            lock (LogGate)
            {
                Logs.Clear();
            }
        }

        /// <summary>The thread running frames: awaits in async void handlers resume on it, during a frame.</summary>
        public static SynchronizationContext MainThreadContext
        {
            get { return Context; }
        }

        /// <summary>Number of AsyncOperations (web requests ...) started and not yet done.</summary>
        public static int PendingOperations
        {
            get { return Volatile.Read(ref pendingOperations); }
        }

        // ---------------------------------------------------------------- driving

        /// <summary>Runs one frame that advances time by deltaTime (scaled by Time.timeScale).</summary>
        public static void Step(float deltaTime = 0.02f)
        {
            if (inFrame)
            {
                throw new InvalidOperationException("Engine.Step called from inside a frame");
            }
            InstallContext();
            inFrame = true;
            try
            {
                RunFrame(deltaTime);
            }
            finally
            {
                inFrame = false;
                InFixedStep = false;
            }
        }

        public static void StepFrames(int frames, float deltaTime = 0.02f)
        {
            for (int i = 0; i < frames; i++)
            {
                Step(deltaTime);
            }
        }

        /// <summary>
        /// Steps frames of simulated time until the condition holds (true) or maxSeconds of simulated time have passed (false).
        /// Background work gets real time too: each frame sleeps ~1 ms, and while web requests (AsyncOperations) are pending
        /// a frame waits up to 25 ms for one of them to finish, so I/O does not eat the simulated time.
        /// </summary>
        public static bool RunUntil(Func<bool> condition, float maxSeconds = 10f, float deltaTime = 0.02f)
        {
            InstallContext();
            if (condition())
            {
                return true;
            }
            double elapsed = 0;
            while (elapsed < maxSeconds - 1e-6)
            {
                if (PendingOperations > 0)
                {
                    OperationSignal.WaitOne(25);
                }
                else
                {
                    Thread.Sleep(1);
                }
                Step(deltaTime);
                elapsed += deltaTime;
                if (condition())
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>Runs real-time frames (~60 per second) until keepRunning returns false or Application.Quit was called; then raises OnApplicationQuit.</summary>
        public static void RunRealtime(Func<bool> keepRunning)
        {
            InstallContext();
            var clock = Stopwatch.StartNew();
            double last = clock.Elapsed.TotalSeconds;
            const double frame = 1.0 / 60.0;
            while (!quitRequested && (keepRunning == null || keepRunning()))
            {
                double now = clock.Elapsed.TotalSeconds;
                float dt = (float)Math.Max(now - last, 0.0001);
                last = now;
                Step(dt);
                double spent = clock.Elapsed.TotalSeconds - now;
                int sleep = (int)((frame - spent) * 1000);
                if (sleep > 0)
                {
                    Thread.Sleep(sleep);
                }
            }
            Quit();
        }

        /// <summary>Calls OnApplicationQuit on every live component that has it, then writes PlayerPrefs as Unity does on quit.</summary>
        public static void Quit()
        {
            InstallContext();
            foreach (var c in Live.ToArray())
            {
                if (!c.isDestroyed && c.Awoken)
                {
                    Messages.Send(c, "OnApplicationQuit");
                }
            }
            PlayerPrefs.Save();
        }

        internal static void RequestQuit()
        {
            quitRequested = true;
        }

        /// <summary>Destroys every object (OnDisable/OnDestroy run), clears the scene, coroutines, queued work, logs and clocks.</summary>
        public static void Reset()
        {
            InstallContext();
            foreach (var go in Scene.ToArray())
            {
                if (!go.isDestroyed && go.transform.parent == null)
                {
                    DestroyNow(go);
                }
            }
            foreach (var go in Scene.ToArray())
            {
                if (!go.isDestroyed)
                {
                    DestroyNow(go);
                }
            }
            Scene.Clear();
            Live.Clear();
            StartQueue.Clear();
            PendingDestroys.Clear();
            Coroutines.Clear();
            Context.Clear();
            Interlocked.Increment(ref operationGeneration);
            Interlocked.Exchange(ref pendingOperations, 0);
            ScaledTime = 0;
            FixedTime = 0;
            UnscaledTime = 0;
            DeltaTime = 0;
            UnscaledDeltaTime = 0;
            FrameCount = 0;
            FixedStepCount = 0;
            InFixedStep = false;
            Time.timeScale = 1f;
            Time.fixedDeltaTime = 0.02f;
            quitRequested = false;
            ClearLog();
        }

        /// <summary>Makes the calling thread the loop thread (awaits resume through the engine's context).</summary>
        public static void InstallContext()
        {
            Context.LoopThreadId = Thread.CurrentThread.ManagedThreadId;
            if (SynchronizationContext.Current != Context)
            {
                SynchronizationContext.SetSynchronizationContext(Context);
            }
        }

        /// <summary>Runs the action on the loop thread: now when called there, else during the next frame.</summary>
        internal static void RunOnLoop(Action action)
        {
            if (Thread.CurrentThread.ManagedThreadId == Context.LoopThreadId)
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
            else
            {
                Context.Post(_ => action(), null);
            }
        }

        /// <summary>
        /// A template object for Instantiate, like a prefab asset: it is active itself but sits under an inactive holder, so
        /// its scripts do not run and Find* does not see it, while Instantiate(prefab) gives an active clone (with no parent).
        /// </summary>
        public static GameObject NewPrefab(string name, params Type[] components)
        {
            if (prefabHolder == null)
            {
                prefabHolder = new GameObject("[Prefabs]");
                prefabHolder.SetActive(false);
            }
            var go = new GameObject(name);
            go.transform.SetParent(prefabHolder.transform, false);
            foreach (var type in components)
            {
                go.AddComponent(type);
            }
            return go;
        }

        private static GameObject prefabHolder;

        internal static bool IsPrefabHolder(GameObject go)
        {
            return ReferenceEquals(go, prefabHolder);
        }

        // ---------------------------------------------------------------- the frame

        private static void RunFrame(float dt)
        {
            FrameCount++;
            UnscaledDeltaTime = dt;
            DeltaTime = dt * Time.timeScale;
            UnscaledTime += dt;
            ScaledTime += DeltaTime;
            Raise(FrameStarted);

            RunStarts();
            float fixedDt = Time.fixedDeltaTime;
            if (fixedDt > 0f)
            {
                // Fixed steps run until they catch up with scaled time, with no upper limit on how
                // many run in one frame. Unity caps the fixed steps of a frame through
                // Time.maximumDeltaTime, so a long deltaTime runs more FixedUpdate calls here than
                // it would in Unity.
                while (FixedTime + fixedDt <= ScaledTime + 1e-7)
                {
                    FixedTime += fixedDt;
                    FixedStepCount++;
                    InFixedStep = true;
                    try
                    {
                        CallAll("FixedUpdate");
                        Coroutines.RunPhase(CoroutinePhase.Fixed);
                    }
                    finally
                    {
                        InFixedStep = false;
                    }
                    RunStarts();
                }
            }
            CallAll("Update");
            Coroutines.RunPhase(CoroutinePhase.Update);
            RunStarts();
            CallAll("LateUpdate");
            ProcessDestroys();
            Context.Pump();
            ProcessDestroys();
            Raise(FrameEnded);
        }

        private static void Raise(Action handlers)
        {
            if (handlers == null)
            {
                return;
            }
            try
            {
                handlers();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        private static void CallAll(string message)
        {
            foreach (var c in Live.ToArray())
            {
                if (c.Started && !c.isDestroyed && IsActiveAndEnabled(c))
                {
                    var method = Messages.Find(c.GetType(), message);
                    if (method != null)
                    {
                        Messages.Invoke(c, method);
                    }
                }
            }
        }

        private static void RunStarts()
        {
            while (StartQueue.Count > 0)
            {
                var batch = StartQueue.ToArray();
                StartQueue.Clear();
                foreach (var c in batch)
                {
                    c.StartQueued = false;
                    if (c.Started || c.isDestroyed || !IsActiveAndEnabled(c))
                    {
                        continue;
                    }
                    c.Started = true;
                    Messages.SendStart(c);
                }
            }
        }

        internal static bool IsActiveAndEnabled(Component c)
        {
            var b = c as Behaviour;
            return (b == null || b.enabled) && c.gameObject != null && c.gameObject.activeInHierarchy;
        }

        // ---------------------------------------------------------------- objects and lifecycle

        internal static IEnumerable<GameObject> SceneObjects()
        {
            return Scene.Where(go => !go.isDestroyed).ToArray();
        }

        internal static void Register(GameObject go)
        {
            Scene.Add(go);
        }

        internal static Component CreateComponentInstance(Type type)
        {
            try
            {
                return (Component)Activator.CreateInstance(type, true);
            }
            catch (MissingMethodException)
            {
                return (Component)System.Runtime.Serialization.FormatterServices.GetUninitializedObject(type);
            }
        }

        /// <summary>A component was added (AddComponent): Awake and OnEnable run now when the object is active.</summary>
        internal static void ComponentAdded(Component c)
        {
            InstallContextIfNone();
            Live.Add(c);
            if (c.gameObject.activeInHierarchy)
            {
                Activate(c);
            }
        }

        /// <summary>Registers a cloned hierarchy (objects in pre-order) and runs Awake/OnEnable on its active parts.</summary>
        internal static void ClonedHierarchyAdded(List<GameObject> objects)
        {
            InstallContextIfNone();
            foreach (var go in objects)
            {
                Scene.Add(go);
                Live.AddRange(go.ComponentList);
            }
            foreach (var go in objects)
            {
                if (!go.activeInHierarchy)
                {
                    continue;
                }
                foreach (var c in go.ComponentList.ToArray())
                {
                    if (!c.isDestroyed && go.activeInHierarchy)
                    {
                        Activate(c);
                    }
                }
            }
        }

        private static void InstallContextIfNone()
        {
            if (SynchronizationContext.Current == null)
            {
                InstallContext();
            }
        }

        private static void Activate(Component c)
        {
            if (!c.Awoken)
            {
                c.Awoken = true;
                Messages.Send(c, "Awake");
            }
            if (!c.isDestroyed && !c.EnableCalled && IsActiveAndEnabled(c))
            {
                c.EnableCalled = true;
                Messages.Send(c, "OnEnable");
                QueueStart(c);
            }
        }

        private static void QueueStart(Component c)
        {
            if (!c.Started && !c.StartQueued)
            {
                c.StartQueued = true;
                StartQueue.Add(c);
            }
        }

        private static void Deactivate(Component c, bool stopCoroutines)
        {
            if (stopCoroutines && c is MonoBehaviour)
            {
                Coroutines.StopAll((MonoBehaviour)c);
            }
            if (c.EnableCalled)
            {
                c.EnableCalled = false;
                Messages.Send(c, "OnDisable");
            }
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (b.gameObject == null || !b.gameObject.activeInHierarchy)
            {
                return;
            }
            if (b.enabled)
            {
                Activate(b);
            }
            else
            {
                Deactivate(b, false);
            }
        }

        /// <summary>The object's activeInHierarchy changed: OnEnable/Awake or OnDisable on the affected subtree.</summary>
        internal static void HierarchyActivationChanged(GameObject root, bool active)
        {
            var affected = new List<GameObject>();
            CollectActiveSelf(root, affected);
            foreach (var go in affected)
            {
                foreach (var c in go.ComponentList.ToArray())
                {
                    if (c.isDestroyed)
                    {
                        continue;
                    }
                    if (active)
                    {
                        if (go.activeInHierarchy)
                        {
                            Activate(c);
                        }
                    }
                    else
                    {
                        Deactivate(c, true);
                    }
                }
            }
        }

        private static void CollectActiveSelf(GameObject go, List<GameObject> result)
        {
            result.Add(go);
            foreach (var child in go.transform.Children.ToArray())
            {
                if (child.gameObject.activeSelf)
                {
                    CollectActiveSelf(child.gameObject, result);
                }
            }
        }

        internal static void ScheduleDestroy(Object obj, float delay)
        {
            double due = delay > 0f ? ScaledTime + delay : double.NegativeInfinity;
            PendingDestroys.Add(new KeyValuePair<Object, double>(obj, due));
        }

        private static void ProcessDestroys()
        {
            if (PendingDestroys.Count == 0)
            {
                return;
            }
            var due = PendingDestroys.Where(p => p.Value <= ScaledTime + 1e-7).ToList();
            PendingDestroys.RemoveAll(p => p.Value <= ScaledTime + 1e-7);
            foreach (var p in due)
            {
                if (!p.Key.isDestroyed)
                {
                    DestroyNow(p.Key);
                }
            }
        }

        /// <summary>Destroys now: OnDisable then OnDestroy for a component or a whole GameObject subtree.</summary>
        internal static void DestroyNow(Object obj)
        {
            var go = obj as GameObject;
            if (go != null)
            {
                var all = new List<GameObject>();
                CollectAll(go, all);
                foreach (var o in all)
                {
                    foreach (var c in o.ComponentList.ToArray())
                    {
                        Deactivate(c, true);
                    }
                }
                foreach (var o in all)
                {
                    foreach (var c in o.ComponentList.ToArray())
                    {
                        if (c.Awoken && !c.isDestroyed)
                        {
                            Messages.Send(c, "OnDestroy");
                        }
                        c.isDestroyed = true;
                        Live.Remove(c);
                    }
                    o.isDestroyed = true;
                    Scene.Remove(o);
                }
                go.transform.SetParentRaw(null);
                return;
            }
            var component = obj as Component;
            if (component != null)
            {
                if (component is Transform)
                {
                    Debug.LogError("Can't destroy Transform component of '" + component.name + "'. If you want to destroy the game object, please call 'Destroy' on the game object instead.");
                    return;
                }
                Deactivate(component, true);
                if (component.Awoken)
                {
                    Messages.Send(component, "OnDestroy");
                }
                component.isDestroyed = true;
                Live.Remove(component);
                if (component.gameObject != null)
                {
                    component.gameObject.ComponentList.Remove(component);
                }
                return;
            }
            if (obj is ScriptableObject)
            {
                Messages.Send(obj, "OnDisable");
                Messages.Send(obj, "OnDestroy");
            }
            obj.isDestroyed = true;
        }

        private static void CollectAll(GameObject go, List<GameObject> result)
        {
            result.Add(go);
            foreach (var child in go.transform.Children.ToArray())
            {
                CollectAll(child.gameObject, result);
            }
        }

        // ---------------------------------------------------------------- async operations

        internal static int OperationStarted()
        {
            Interlocked.Increment(ref pendingOperations);
            return Volatile.Read(ref operationGeneration);
        }

        internal static void OperationFinished(int generation)
        {
            if (generation == Volatile.Read(ref operationGeneration))
            {
                Interlocked.Decrement(ref pendingOperations);
            }
            OperationSignal.Set();
        }

        // ---------------------------------------------------------------- logs and UI text

        internal static void WriteLog(LogType type, object message)
        {
            string text = message == null ? "Null" : message.ToString();
            lock (LogGate)
            {
                Logs.Add(new KeyValuePair<LogType, string>(type, text));
                if (Logs.Count > MaxLogMessages)
                {
                    Logs.RemoveRange(0, Logs.Count - MaxLogMessages);
                }
                if (EchoLogs)
                {
                    Console.WriteLine("[" + type + "] " + text);
                }
            }
            var handlers = Logged;
            if (handlers != null)
            {
                try
                {
                    handlers(type, text);
                }
                catch (Exception e)
                {
                    Console.WriteLine("[Exception] in a log handler: " + e);
                }
            }
        }

        /// <summary>For text components: raises TextChanged.</summary>
        internal static void RaiseTextChanged(Component text, string value)
        {
            var handlers = TextChanged;
            if (handlers != null)
            {
                try
                {
                    handlers(text, value);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }
    }

    /// <summary>The loop thread's SynchronizationContext: posted work runs during the next frame, on the loop thread.</summary>
    internal sealed class LoopSynchronizationContext : SynchronizationContext
    {
        private readonly Queue<KeyValuePair<SendOrPostCallback, object>> queue = new Queue<KeyValuePair<SendOrPostCallback, object>>();
        internal volatile int LoopThreadId = -1;

        public override void Post(SendOrPostCallback d, object state)
        {
            lock (queue)
            {
                queue.Enqueue(new KeyValuePair<SendOrPostCallback, object>(d, state));
            }
        }

        public override void Send(SendOrPostCallback d, object state)
        {
            if (Thread.CurrentThread.ManagedThreadId == LoopThreadId)
            {
                d(state);
                return;
            }
            using (var done = new ManualResetEventSlim(false))
            {
                Exception error = null;
                Post(_ =>
                {
                    try
                    {
                        d(state);
                    }
                    catch (Exception e)
                    {
                        error = e;
                    }
                    finally
                    {
                        done.Set();
                    }
                }, null);
                done.Wait();
                if (error != null)
                {
                    throw new System.Reflection.TargetInvocationException(error);
                }
            }
        }

        public override SynchronizationContext CreateCopy()
        {
            return this;
        }

        /// <summary>Runs the work queued before this call; exceptions are logged.</summary>
        internal void Pump()
        {
            int count;
            lock (queue)
            {
                count = queue.Count;
            }
            for (int i = 0; i < count; i++)
            {
                KeyValuePair<SendOrPostCallback, object> item;
                lock (queue)
                {
                    if (queue.Count == 0)
                    {
                        return;
                    }
                    item = queue.Dequeue();
                }
                try
                {
                    item.Key(item.Value);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        internal void Clear()
        {
            lock (queue)
            {
                queue.Clear();
            }
        }
    }
}
