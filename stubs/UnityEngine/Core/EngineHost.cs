// Stand-in only (not an engine name): the engine's player loop. Init sets the data folder and clock, RunFrame
// runs FixedUpdate, Start, Update, coroutines, the audio thread's filters, Invoke, LateUpdate, end-of-frame coroutines and deferred Destroy.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;

namespace UnityEngine
{
    public static class EngineHost
    {
        internal sealed class Invocation
        {
            internal MonoBehaviour owner;
            internal string method;
            internal float at;
            internal float repeat;
            internal bool cancelled;
        }

        internal static readonly List<Component> tracked = new List<Component>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<Invocation> invokes = new List<Invocation>();
        static readonly List<(Object obj, float at)> pendingDestroy = new List<(Object, float)>();
        static double lastFrameClock;
        static UnitySynchronizationContext mainContext;
        static float fixedAccumulator;

        public static string DataFolder { get; private set; }
        public static float StepSeconds { get; set; } = -1f;
        public static bool QuitRequested { get; set; }
        public static Thread MainThread { get; private set; } = Thread.CurrentThread;

        // Other stand-in modules hook here to clear their static state on Reset.
        public static event Action Resetting;

        public static void Init(string dataFolder)
        {
            DataFolder = Path.GetFullPath(dataFolder);
            Application.streamingAssetsPath = DataFolder;
            Application.dataPath = Path.Combine(DataFolder, "Data");
            Application.persistentDataPath = Path.Combine(DataFolder, "Persistent");
            Application.temporaryCachePath = Path.Combine(DataFolder, "Temp");
            Directory.CreateDirectory(Application.dataPath);
            Directory.CreateDirectory(Application.persistentDataPath);
            Directory.CreateDirectory(Application.temporaryCachePath);
            MainThread = Thread.CurrentThread;
            mainContext = new UnitySynchronizationContext(MainThread);
            SynchronizationContext.SetSynchronizationContext(mainContext);
            PlayerPrefs.Unload();
            Time.ResetClock();
            lastFrameClock = 0;
            fixedAccumulator = 0f;
            QuitRequested = false;
            if (!threadExceptionsLogged)
            {
                // As in the engine's player: an exception no code catches on a thread the code started is logged, and
                // the player goes on (the .NET runtime would end the process).
                threadExceptionsLogged = true;
                System.Runtime.ExceptionServices.ExceptionHandling.SetUnhandledExceptionHandler(e => { Debug.LogException(e); return true; });
            }
            RunInitializeOnLoadMethods();
        }

        static bool initializersRan, threadExceptionsLogged;

        static void RunInitializeOnLoadMethods()
        {
            if (initializersRan)
            {
                return;
            }
            initializersRan = true;
            Type[] types;
            try
            {
                types = typeof(EngineHost).Assembly.GetTypes();
            }
            catch (System.Reflection.ReflectionTypeLoadException e)
            {
                types = e.Types.Where(t => t != null).ToArray();
            }
            foreach (Type t in types)
            {
                foreach (var m in t.GetMethods(System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly))
                {
                    if (m.IsDefined(typeof(RuntimeInitializeOnLoadMethodAttribute), false) && m.GetParameters().Length == 0 && !m.ContainsGenericParameters)
                    {
                        Safe(() => m.Invoke(null, null), null);
                    }
                }
            }
        }

        internal static void Track(Component c)
        {
            lock (tracked)
            {
                tracked.Add(c);
            }
        }

        internal static void QueueDestroy(Object obj, float delay)
        {
            lock (pendingDestroy)
            {
                pendingDestroy.Add((obj, Time.time + Math.Max(0f, delay)));
            }
        }

        // The engine raises completion events (AsyncOperation.completed) on the main thread in its player loop.
        internal static void OnMainThread(Action a)
        {
            if (Thread.CurrentThread == MainThread) a(); else mainContext?.Post(_ => a(), null);
        }

        static void Safe(Action a, Object context)
        {
            try
            {
                a();
            }
            catch (Exception e)
            {
                Debug.LogException(e, context);
            }
        }

        public static void RunFrame()
        {
            double now = Time.clock.Elapsed.TotalSeconds;
            float raw = StepSeconds >= 0f ? StepSeconds : (float)(Time.frameCount == 0 ? 0.0166667 : now - lastFrameClock);
            lastFrameClock = now;
            float delta = Math.Min(raw, Time.maximumDeltaTime);
            Time.stepped += raw;
            Time.frameCount++;
            Time.unscaledDeltaTime = delta;
            Time.unscaledTime += delta;
            Time.deltaTime = delta * Time.timeScale;
            Time.time += Time.deltaTime;
            Time.smoothDeltaTime = Time.smoothDeltaTime == 0f ? Time.deltaTime : Time.smoothDeltaTime * 0.8f + Time.deltaTime * 0.2f;

            SceneFill.WakeBlanks();
            Component[] list;
            lock (tracked)
            {
                tracked.RemoveAll(c => c.destroyed);
                list = tracked.ToArray();
            }

            fixedAccumulator += Time.deltaTime;
            for (int steps = 0; fixedAccumulator >= Time.fixedDeltaTime && steps < 5; steps++)
            {
                fixedAccumulator -= Time.fixedDeltaTime;
                Time.fixedTime += Time.fixedDeltaTime;
                Time.inFixed = true;
                foreach (Component c in list)
                {
                    if (c.started && c.enableCalled && !c.destroyed)
                    {
                        c.fixedUpdateFn ??= Messages.Bind(c, "FixedUpdate") ?? Nothing;
                        Safe(c.fixedUpdateFn, c);
                    }
                }
                Time.inFixed = false;
                RunCoroutines(Coroutine.Phase.Fixed);
            }
            if (fixedAccumulator >= Time.fixedDeltaTime)
            {
                fixedAccumulator = 0f;
            }

            RunStarts(list);
            if (Time.frameCount == 1)
            {
                foreach (Component c in list)
                {
                    if (c.enableCalled && !c.destroyed)
                    {
                        Messages.Call(c, "OnApplicationPause", false);
                        Messages.Call(c, "OnApplicationFocus", true);
                    }
                }
            }
            foreach (Component c in list)
            {
                if (c.started && c.enableCalled && !c.destroyed)
                {
                    c.updateFn ??= Messages.Bind(c, "Update") ?? Nothing;
                    Safe(c.updateFn, c);
                }
            }
            RunCoroutines(Coroutine.Phase.Update);
            AudioThread.Run(Time.unscaledDeltaTime, list);
            mainContext?.ExecuteTasks();
            RunInvokes();
            foreach (Component c in list)
            {
                if (c.started && c.enableCalled && !c.destroyed)
                {
                    c.lateUpdateFn ??= Messages.Bind(c, "LateUpdate") ?? Nothing;
                    Safe(c.lateUpdateFn, c);
                }
            }
            RunCoroutines(Coroutine.Phase.EndOfFrame);
            RunDestroys(false);
        }

        static readonly Action Nothing = () => { };

        static void RunStarts(Component[] list)
        {
            foreach (Component c in list)
            {
                if (!c.started && c.enableCalled && !c.destroyed)
                {
                    c.started = true;
                    Messages.Call(c, "Start");
                }
            }
        }

        static void RunCoroutines(Coroutine.Phase phase)
        {
            Coroutine[] running = coroutines.ToArray();
            foreach (Coroutine co in running)
            {
                if (!co.done && co.Ready(phase))
                {
                    co.Advance();
                }
            }
            coroutines.RemoveAll(co => co.done);
        }

        static void RunInvokes()
        {
            foreach (Invocation inv in invokes.ToArray())
            {
                if (inv.cancelled || inv.at > Time.time)
                {
                    continue;
                }
                if (inv.owner is null || inv.owner.destroyed)
                {
                    inv.cancelled = true;
                    continue;
                }
                if (inv.repeat > 0f)
                {
                    inv.at += inv.repeat;
                    if (inv.at < Time.time)
                    {
                        inv.at = Time.time;
                    }
                }
                else
                {
                    inv.cancelled = true;
                }
                if (!Messages.Call(inv.owner, inv.method))
                {
                    Debug.LogError("Trying to Invoke method: " + inv.owner.GetType().Name + "." + inv.method + " couldn't be called.");
                }
            }
            invokes.RemoveAll(i => i.cancelled);
        }

        static void RunDestroys(bool all)
        {
            List<Object> due;
            lock (pendingDestroy)
            {
                due = pendingDestroy.Where(p => all || p.at <= Time.time).Select(p => p.obj).ToList();
                pendingDestroy.RemoveAll(p => all || p.at <= Time.time);
            }
            foreach (Object o in due)
            {
                if (!o.destroyed)
                {
                    o.DestroyNow();
                }
            }
        }

        public static void RunFrames(int n)
        {
            for (int i = 0; i < n && !QuitRequested; i++)
            {
                RunFrame();
            }
        }

        // Runs frames at Application.targetFrameRate (else about 60) per second until Application.Quit (or maxFrames); returns the frames run.
        public static int RunUntilQuit(int maxFrames = -1)
        {
            int ran = 0;
            var pace = Stopwatch.StartNew();
            double next = 0;
            while (!QuitRequested && (maxFrames < 0 || ran < maxFrames))
            {
                RunFrame();
                ran++;
                next += 1.0 / (Application.targetFrameRate > 0 ? Application.targetFrameRate : 60);
                double wait = next - pace.Elapsed.TotalSeconds;
                if (wait < -0.25)
                {
                    next = pace.Elapsed.TotalSeconds;
                }
                else if (wait > 0 && StepSeconds < 0f)
                {
                    Thread.Sleep(TimeSpan.FromSeconds(wait));
                }
            }
            return ran;
        }

        // Ends the run as the engine does at exit.
        public static void Quit()
        {
            Safe(Application.RaiseQuitting, null);
            foreach (Component c in LiveComponents())
            {
                if (!c.destroyed)
                {
                    Messages.Call(c, "OnApplicationQuit");
                }
            }
            PlayerPrefs.Save();
            DestroyAll();
            QuitRequested = true;
        }

        static List<Component> LiveComponents()
        {
            lock (tracked)
            {
                return tracked.Where(c => !c.destroyed).ToList();
            }
        }

        static void DestroyAll()
        {
            lock (pendingDestroy)
            {
                pendingDestroy.Clear();
            }
            foreach (Transform root in Transform.roots.ToArray())
            {
                if (!root.destroyed)
                {
                    Safe(root.gameObject.DestroyNow, null);
                }
            }
            Object[] rest;
            lock (Object.liveLock)
            {
                rest = Object.live.Values.ToArray();
            }
            foreach (Object o in rest)
            {
                Safe(o.DestroyNow, null);
            }
        }

        // Destroys all live objects and clears the engine's static state (tests call it between tests).
        public static void Reset()
        {
            DestroyAll();
            lock (tracked)
            {
                tracked.Clear();
            }
            coroutines.Clear();
            invokes.Clear();
            mainContext = null;
            GameObject.all.Clear();
            Transform.roots.Clear();
            Application.ClearEvents();
            PlayerPrefs.Unload();
            Resources.Clear();
            SceneFill.ClearBlanks();
            Time.ResetClock();
            StepSeconds = -1f;
            QuitRequested = false;
            Application.isEditor = false;
            Resetting?.Invoke();
        }
    }
}
