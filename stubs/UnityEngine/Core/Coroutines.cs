// Stand-in for Unity (UnityEngine): coroutines, yield instructions , resumed by the player loop. Unity is not on these machines; see README.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Runs coroutines as a stack of enumerators per coroutine: starting one steps it at once until
    /// it yields something other than an enumerator, a yielded enumerator is pushed and run in
    /// place, and one that ends is popped so its caller goes on. What was yielded is kept as the
    /// wait, and each phase of the player loop resumes the coroutines whose wait that phase
    /// satisfies: a fixed step for WaitForFixedUpdate, the end of the frame for WaitForEndOfFrame,
    /// and otherwise the Update phase once the time, the awaited coroutine or operation, or the
    /// next frame has come. A thrown exception is logged and ends that coroutine, and coroutines of
    /// destroyed or inactive owners are skipped.
    /// </summary>
    public class YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour Owner;
        internal readonly IEnumerator Root;
        internal readonly Stack<IEnumerator> Stack = new Stack<IEnumerator>();
        internal object Waiting;
        internal float WaitUntilTime;
        internal int WaitFrame;
        internal bool Done;

        internal Coroutine(MonoBehaviour owner, IEnumerator root)
        {
            Owner = owner;
            Root = root;
            Stack.Push(root);
        }
    }

    public class WaitForSeconds : YieldInstruction
    {
        internal readonly float Seconds;

        public WaitForSeconds(float seconds)
        {
            Seconds = seconds;
        }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public sealed class WaitForFixedUpdate : YieldInstruction
    {
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }

        public object Current
        {
            get { return null; }
        }

        public bool MoveNext()
        {
            return keepWaiting;
        }

        public virtual void Reset()
        {
        }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        private readonly Func<bool> predicate;

        public WaitUntil(Func<bool> predicate)
        {
            this.predicate = predicate;
        }

        public override bool keepWaiting
        {
            get { return !predicate(); }
        }
    }

    public class AsyncOperation : YieldInstruction
    {
        private bool done;
        private Action<AsyncOperation> completedHandlers;

        public bool isDone
        {
            get { return done; }
        }

        public float progress { get; internal set; }

        public event Action<AsyncOperation> completed
        {
            add
            {
                if (done)
                {
                    value(this);
                }
                else
                {
                    completedHandlers += value;
                }
            }
            remove { completedHandlers -= value; }
        }

        internal void Finish()
        {
            if (done)
            {
                return;
            }
            done = true;
            progress = 1f;
            Action<AsyncOperation> handlers = completedHandlers;
            completedHandlers = null;
            handlers?.Invoke(this);
        }
    }

    internal enum CoroutinePhase
    {
        FixedUpdate,
        Update,
        EndOfFrame
    }

    internal static class CoroutineRunner
    {
        private static readonly List<Coroutine> running = new List<Coroutine>();

        public static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            Coroutine co = new Coroutine(owner, routine);
            running.Add(co);
            Step(co);
            return co;
        }

        private static void Finish(Coroutine co)
        {
            co.Done = true;
            co.Stack.Clear();
            running.Remove(co);
        }

        public static void Stop(MonoBehaviour owner, Coroutine co)
        {
            if (co != null && co.Owner == owner)
            {
                Finish(co);
            }
        }

        public static void Stop(MonoBehaviour owner, IEnumerator routine)
        {
            foreach (Coroutine co in running.Where(c => c.Owner == owner && ReferenceEquals(c.Root, routine)).ToList())
            {
                Finish(co);
            }
        }

        public static void StopAll(MonoBehaviour owner)
        {
            foreach (Coroutine co in running.Where(c => ReferenceEquals(c.Owner, owner)).ToList())
            {
                Finish(co);
            }
        }

        private static void Step(Coroutine co)
        {
            while (!co.Done)
            {
                IEnumerator top = co.Stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Finish(co);
                    return;
                }
                if (co.Done)
                {
                    return;
                }
                if (!moved)
                {
                    co.Stack.Pop();
                    if (co.Stack.Count == 0)
                    {
                        Finish(co);
                        return;
                    }
                    continue;
                }
                object current = top.Current;
                if (current is IEnumerator nested)
                {
                    co.Stack.Push(nested);
                    continue;
                }
                co.Waiting = current;
                co.WaitFrame = Time.frameCount;
                if (current is WaitForSeconds seconds)
                {
                    co.WaitUntilTime = Time.time + seconds.Seconds;
                }
                return;
            }
        }

        private static bool Ready(Coroutine co, CoroutinePhase phase)
        {
            object w = co.Waiting;
            switch (w)
            {
                case WaitForFixedUpdate _:
                    return phase == CoroutinePhase.FixedUpdate;
                case WaitForEndOfFrame _:
                    return phase == CoroutinePhase.EndOfFrame;
                case WaitForSeconds _:
                    return phase == CoroutinePhase.Update && Time.time >= co.WaitUntilTime;
                case Coroutine other:
                    return phase == CoroutinePhase.Update && other.Done;
                case AsyncOperation op:
                    return phase == CoroutinePhase.Update && op.isDone;
                default:
                    return phase == CoroutinePhase.Update && Time.frameCount > co.WaitFrame;
            }
        }

        public static void Resume(CoroutinePhase phase)
        {
            foreach (Coroutine co in running.ToList())
            {
                if (co.Done || co.Owner.destroyed || !co.Owner.gameObject.activeInHierarchy)
                {
                    continue;
                }
                if (Ready(co, phase))
                {
                    co.Waiting = null;
                    Step(co);
                }
            }
        }
    }
}
