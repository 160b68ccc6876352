/*
 * Before the first scene loads, records the main thread's SynchronizationContext and managed
 * thread id. Other code can then compare thread ids against it or post work back to Unity's
 * thread.
 */
using System.Threading;
using UnityEngine;

namespace UnityAsyncAwaitUtil
{
    public static class SyncContextUtil
    {
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
        static void Install()
        {
            UnitySynchronizationContext = SynchronizationContext.Current;
            UnityThreadId = Thread.CurrentThread.ManagedThreadId;
        }

        public static int UnityThreadId
        {
            get;
            private set;
        }

        public static SynchronizationContext UnitySynchronizationContext
        {
            get;
            private set;
        }
    }
}
