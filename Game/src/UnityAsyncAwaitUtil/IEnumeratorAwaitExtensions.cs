using System;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Threading;
using UnityAsyncAwaitUtil;
using UnityEngine;

/// <summary>
/// Lets async code await Unity's yield instructions and coroutines: the awaited object is run as a
/// coroutine on the AsyncCoroutineRunner, and the rest of the async method goes on in the player
/// loop once it has finished.
/// </summary>
public static class IEnumeratorAwaitExtensions
{
    public static SimpleCoroutineAwaiter GetAwaiter(this YieldInstruction instruction)
    {
        return Run(instruction);
    }

    public static SimpleCoroutineAwaiter GetAwaiter(this IEnumerator coroutine)
    {
        return Run(coroutine);
    }

    private static SimpleCoroutineAwaiter Run(object awaited)
    {
        var awaiter = new SimpleCoroutineAwaiter();
        if (SyncContextUtil.UnitySynchronizationContext == null
            || Thread.CurrentThread.ManagedThreadId == SyncContextUtil.UnityThreadId)
        {
            AsyncCoroutineRunner.Instance.StartCoroutine(Wait(awaited, awaiter));
        }
        else
        {
            SyncContextUtil.UnitySynchronizationContext.Post(
                _ => AsyncCoroutineRunner.Instance.StartCoroutine(Wait(awaited, awaiter)), null);
        }
        return awaiter;
    }

    private static IEnumerator Wait(object awaited, SimpleCoroutineAwaiter awaiter)
    {
        yield return awaited;
        awaiter.Complete();
    }

    public class SimpleCoroutineAwaiter : INotifyCompletion
    {
        private bool isDone;
        private Action continuation;

        public bool IsCompleted => isDone;

        public void GetResult()
        {
        }

        public void OnCompleted(Action continuation)
        {
            if (isDone)
            {
                continuation();
                return;
            }
            this.continuation += continuation;
        }

        internal void Complete()
        {
            isDone = true;
            Action toRun = continuation;
            continuation = null;
            toRun?.Invoke();
        }
    }
}
