// Stand-in for Unity (UnityEngine): the deterministic player loop (lifecycle messages, fixed steps, coroutines, destroys) that a Launcher drives frame by frame. Unity is not on these machines; see README.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    /// <summary>
    /// Drives every live object one frame at a time from RunFrame: queued destroys, actions put off
    /// to this frame, Start for newly enabled scripts, as many fixed steps as scaled time allows,
    /// then Update, tweens, audio, coroutines, posted async continuations and LateUpdate, with
    /// destroys handled again at the end. Awake and OnEnable are sent as objects and components
    /// become active and live, which waits while an object is an asset or a DeferAwake scope is
    /// open. OnDisable, stopped coroutines and OnDestroy follow deactivation and destruction.
    /// Messages are found by name and argument count through reflection and cached per type.
    /// </summary>
    public static class PlayerLoop
    {
        private static readonly List<GameObject> gameObjects = new List<GameObject>();
        private static readonly List<ScriptableObject> scriptableObjects = new List<ScriptableObject>();
        private static readonly List<Component> behaviours = new List<Component>();
        private static readonly List<Object> destroyQueue = new List<Object>();
        private static readonly List<KeyValuePair<float, Object>> timedDestroys = new List<KeyValuePair<float, Object>>();
        private static readonly Dictionary<(Type, string, int), MethodInfo> messageCache = new Dictionary<(Type, string, int), MethodInfo>();
        private static readonly List<Action> nextFrame = new List<Action>();
        private static int deferDepth;
        private static MainThreadContext context;

        public static float FrameDeltaTime { get; set; } = 1f / 60f;

        public static bool CreatingAssets { get; private set; }

        public static bool QuitRequested { get; internal set; }

        public static bool InFrame { get; private set; }

        internal static IEnumerable<GameObject> LiveGameObjects
        {
            get { return gameObjects.Where(g => !g.destroyed); }
        }

        private sealed class Scope : IDisposable
        {
            private readonly Action end;

            public Scope(Action end)
            {
                this.end = end;
            }

            public void Dispose()
            {
                end();
            }
        }

        public static IDisposable AssetScope()
        {
            bool before = CreatingAssets;
            CreatingAssets = true;
            return new Scope(() => CreatingAssets = before);
        }

        public static IDisposable DeferAwake()
        {
            deferDepth++;
            return new Scope(() =>
            {
                deferDepth--;
                if (deferDepth == 0)
                {
                    foreach (GameObject go in gameObjects.ToList())
                    {
                        if (!go.destroyed && go.activeInHierarchy)
                        {
                            ActivateObject(go);
                        }
                    }
                }
            });
        }

        public static void InstallSynchronizationContext()
        {
            if (context == null)
            {
                context = new MainThreadContext();
            }
            SynchronizationContext.SetSynchronizationContext(context);
        }

        // Unity runs the [RuntimeInitializeOnLoadMethod] methods of the player's script assemblies at start: those of the
        // given load type, on the main thread.
        public static void RunInitializeOnLoadMethods(RuntimeInitializeLoadType loadType, params Assembly[] assemblies)
        {
            foreach (Type type in assemblies.SelectMany(a => a.GetTypes()))
            {
                foreach (MethodInfo m in type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>()?.loadType == loadType)
                    {
                        m.Invoke(null, null);
                    }
                }
            }
        }

        internal static void AtNextFrame(Action action)
        {
            nextFrame.Add(action);
        }

        internal static void Register(GameObject go)
        {
            gameObjects.Add(go);
        }

        internal static void ScriptableObjectCreated(ScriptableObject so)
        {
            scriptableObjects.Add(so);
            CallMessage(so, "Awake");
            CallMessage(so, "OnEnable");
        }

        internal static bool HasAwoken(Component c)
        {
            return c.awoken;
        }

        private static bool Live(GameObject go)
        {
            return !go.isAsset && deferDepth == 0;
        }

        internal static void ComponentAdded(Component c)
        {
            if (HasMessages(c))
            {
                behaviours.Add(c);
            }
            if (Live(c.gameObject) && c.gameObject.activeInHierarchy)
            {
                ActivateComponent(c);
            }
        }

        private static bool HasMessages(Component c)
        {
            return c is MonoBehaviour;
        }

        private static void ActivateObject(GameObject go)
        {
            foreach (Component c in go.components.ToList())
            {
                if (!c.destroyed && go.activeInHierarchy)
                {
                    ActivateComponent(c);
                }
            }
        }

        private static void ActivateComponent(Component c)
        {
            if (!c.awoken)
            {
                c.awoken = true;
                CallMessage(c, "Awake");
            }
            if (!c.destroyed && !c.enableCalled && c is Behaviour b && b.enabled && c.gameObject.activeInHierarchy)
            {
                c.enableCalled = true;
                CallMessage(c, "OnEnable");
            }
        }

        private static void DisableComponent(Component c)
        {
            if (c.enableCalled)
            {
                c.enableCalled = false;
                CallMessage(c, "OnDisable");
            }
        }

        internal static void HierarchyActiveChanged(GameObject go, bool nowActive)
        {
            if (!Live(go))
            {
                return;
            }
            List<GameObject> subtree = go.SelfAndDescendants(true).ToList();
            foreach (GameObject g in subtree)
            {
                if (nowActive)
                {
                    if (g.activeInHierarchy)
                    {
                        ActivateObject(g);
                    }
                }
                else
                {
                    foreach (Component c in g.components.ToList())
                    {
                        DisableComponent(c);
                        if (c is MonoBehaviour mb)
                        {
                            CoroutineRunner.StopAll(mb);
                        }
                    }
                }
            }
        }

        internal static void EnabledChanged(Behaviour b, bool value)
        {
            if (b.destroyed || b.gameObject == null || !Live(b.gameObject) || !b.gameObject.activeInHierarchy)
            {
                return;
            }
            if (value)
            {
                ActivateComponent(b);
            }
            else
            {
                DisableComponent(b);
            }
        }

        internal static IEnumerable<Object> FindObjects(Type type, bool includeInactive)
        {
            if (typeof(GameObject).IsAssignableFrom(type))
            {
                return LiveGameObjects.Where(g => includeInactive || g.activeInHierarchy).Cast<Object>().ToList();
            }
            List<Object> result = new List<Object>();
            if (type.IsAssignableFrom(typeof(GameObject)))
            {
                result.AddRange(LiveGameObjects.Where(g => includeInactive || g.activeInHierarchy));
            }
            // The type is checked before the (deeper) active state: most objects carry no such component.
            foreach (GameObject go in gameObjects.ToArray())
            {
                foreach (Component c in go.components)
                {
                    if (!c.destroyed && type.IsInstanceOfType(c) && !go.destroyed && (includeInactive || go.activeInHierarchy))
                    {
                        result.Add(c);
                    }
                }
            }
            result.AddRange(scriptableObjects.Where(s => !s.destroyed && type.IsInstanceOfType(s)));
            return result;
        }

        internal static void QueueDestroy(Object obj, float delay)
        {
            if (ReferenceEquals(obj, null) || obj.destroyed)
            {
                return;
            }
            if (delay > 0f)
            {
                timedDestroys.Add(new KeyValuePair<float, Object>(Time.time + delay, obj));
                return;
            }
            if (!obj.destroyQueued)
            {
                obj.destroyQueued = true;
                destroyQueue.Add(obj);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (ReferenceEquals(obj, null) || obj.destroyed)
            {
                return;
            }
            if (obj is GameObject go)
            {
                DestroyGameObject(go);
            }
            else if (obj is Transform t)
            {
                DestroyGameObject(t.gameObject);
            }
            else if (obj is Component c)
            {
                DestroyComponent(c);
                c.gameObject.RemoveComponent(c);
            }
            else
            {
                if (obj is ScriptableObject so)
                {
                    CallMessage(so, "OnDisable");
                    CallMessage(so, "OnDestroy");
                    scriptableObjects.Remove(so);
                }
                obj.destroyed = true;
            }
        }

        private static void DestroyComponent(Component c)
        {
            DisableComponent(c);
            if (c is MonoBehaviour mb)
            {
                CoroutineRunner.StopAll(mb);
            }
            if (c.awoken)
            {
                CallMessage(c, "OnDestroy");
            }
            c.destroyed = true;
        }

        private static void DestroyGameObject(GameObject go)
        {
            List<GameObject> subtree = go.SelfAndDescendants(true).ToList();
            foreach (GameObject g in subtree)
            {
                foreach (Component c in g.components.ToList())
                {
                    DisableComponent(c);
                    if (c is MonoBehaviour mb)
                    {
                        CoroutineRunner.StopAll(mb);
                    }
                }
            }
            foreach (GameObject g in subtree)
            {
                // An object that an OnDestroy above it has moved out of the hierarchy (a pool taking its items back)
                // is not destroyed with it.
                if (!Under(g.transform, go.transform))
                {
                    continue;
                }
                foreach (Component c in g.components.ToList())
                {
                    if (!c.destroyed)
                    {
                        DestroyComponent(c);
                    }
                }
                g.destroyed = true;
            }
            go.transform.DetachFromParentSilently();
            gameObjects.RemoveAll(g => g.destroyed);
        }

        private static bool Under(Transform t, Transform root)
        {
            for (; !ReferenceEquals(t, null); t = t.parent)
            {
                if (ReferenceEquals(t, root))
                {
                    return true;
                }
            }
            return false;
        }

        internal static void CallMessage(Object target, string message)
        {
            CallMessage(target, message, null);
        }

        internal static void CallMessage(Object target, string message, object[] args)
        {
            MethodInfo m = FindMessage(target.GetType(), message, args == null ? 0 : args.Length);
            if (m == null)
            {
                return;
            }
            try
            {
                object result = m.Invoke(target, args);
                if (result is System.Collections.IEnumerator routine && target is MonoBehaviour mb)
                {
                    mb.StartCoroutine(routine);
                }
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
            }
        }

        internal static MethodInfo FindMessage(Type type, string message, int argCount)
        {
            (Type, string, int) key = (type, message, argCount);
            if (messageCache.TryGetValue(key, out MethodInfo cached))
            {
                return cached;
            }
            MethodInfo found = null;
            for (Type t = type; t != null && t != typeof(Object); t = t.BaseType)
            {
                found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(mi => mi.Name == message && mi.GetParameters().Length == argCount && !mi.IsAbstract);
                if (found != null)
                {
                    break;
                }
            }
            messageCache[key] = found;
            return found;
        }

        private static IEnumerable<Component> RunnableBehaviours()
        {
            foreach (Component c in behaviours.ToList())
            {
                if (!c.destroyed && c.enableCalled && !c.gameObject.isAsset && c.gameObject.activeInHierarchy)
                {
                    yield return c;
                }
            }
        }

        private static void RunStarts()
        {
            foreach (Component c in RunnableBehaviours())
            {
                if (!c.started && c.enableCalled)
                {
                    c.started = true;
                    CallMessage(c, "Start");
                }
            }
        }

        private static void Broadcast(string message, bool needStarted)
        {
            foreach (Component c in RunnableBehaviours())
            {
                if (!needStarted || c.started)
                {
                    CallMessage(c, message);
                }
            }
        }

        public static void BroadcastToAll(string message, params object[] args)
        {
            foreach (Component c in RunnableBehaviours())
            {
                CallMessage(c, message, args.Length == 0 ? null : args);
            }
        }

        public static void RunFrame()
        {
            InstallSynchronizationContext();
            // A Destroy called between frames belongs to a loop that is already over: the object is gone before this
            // frame's scripts run (Unity destroys after the loop in which Destroy was called).
            ProcessDestroys();
            InFrame = true;
            Time.BeginFrame(FrameDeltaTime);
            List<Action> pending = nextFrame.ToList();
            nextFrame.Clear();
            foreach (Action action in pending)
            {
                action();
            }

            RunStarts();
            while (Time.fixedTime + Time.fixedDeltaTime <= Time.time)
            {
                Time.BeginFixedStep();
                Broadcast("FixedUpdate", true);
                Physics2D.Simulate();
                CoroutineRunner.Resume(CoroutinePhase.FixedUpdate);
                Time.EndFixedStep();
            }

            RunStarts();
            Broadcast("Update", true);
            DG.Tweening.DOTween.Update(Time.deltaTime, Time.unscaledDeltaTime);
            FMODUnity.RuntimeManager.Update();
            CoroutineRunner.Resume(CoroutinePhase.Update);
            context.RunPending();
            Broadcast("LateUpdate", true);
            CoroutineRunner.Resume(CoroutinePhase.EndOfFrame);

            ProcessDestroys();
            InFrame = false;

            if (QuitRequested)
            {
                BroadcastToAll("OnApplicationQuit");
                Application.RaiseQuitting();
            }
        }

        private static void ProcessDestroys()
        {
            for (int i = timedDestroys.Count - 1; i >= 0; i--)
            {
                if (timedDestroys[i].Key <= Time.time)
                {
                    Object o = timedDestroys[i].Value;
                    timedDestroys.RemoveAt(i);
                    QueueDestroy(o, 0f);
                }
            }
            while (destroyQueue.Count > 0)
            {
                List<Object> batch = destroyQueue.ToList();
                destroyQueue.Clear();
                foreach (Object o in batch)
                {
                    o.destroyQueued = false;
                    DestroyNow(o);
                }
            }
            behaviours.RemoveAll(c => c.destroyed);
        }

        private sealed class MainThreadContext : SynchronizationContext
        {
            private readonly Queue<KeyValuePair<SendOrPostCallback, object>> queue = new Queue<KeyValuePair<SendOrPostCallback, object>>();
            private readonly int mainThreadId = Thread.CurrentThread.ManagedThreadId;

            public override void Post(SendOrPostCallback d, object state)
            {
                lock (queue)
                {
                    queue.Enqueue(new KeyValuePair<SendOrPostCallback, object>(d, state));
                }
            }

            public override void Send(SendOrPostCallback d, object state)
            {
                if (Thread.CurrentThread.ManagedThreadId == mainThreadId)
                {
                    d(state);
                    return;
                }
                using (ManualResetEventSlim done = new ManualResetEventSlim())
                {
                    Post(s =>
                    {
                        d(s);
                        done.Set();
                    }, state);
                    done.Wait();
                }
            }

            public override SynchronizationContext CreateCopy()
            {
                return this;
            }

            public void RunPending()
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
        }
    }
}
