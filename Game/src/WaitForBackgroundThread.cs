/*
 * Lets an async method write 'await new WaitForBackgroundThread()' to continue on a thread-pool
 * thread. The awaiter reports completion only on a thread it has marked as one of its resumed
 * continuations, so a repeated await there continues synchronously. Otherwise OnCompleted queues
 * the continuation to the pool, and GetResult throws if the token was cancelled.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using UnityEngine;

public class WaitForBackgroundThread
{
    private readonly CancellationToken cancellationToken;

    public WaitForBackgroundThread(CancellationToken cancellationToken = default(CancellationToken)) {
        this.cancellationToken = cancellationToken;
    }

    public BackgroundThreadAwaiter GetAwaiter() {
        return new BackgroundThreadAwaiter(cancellationToken);
    }

    public class BackgroundThreadAwaiter : INotifyCompletion
    {
        /// <summary>
        /// Per-thread flag that is true only while a continuation started by this awaiter runs;
        /// every other thread reads false.
        /// </summary>
        private static readonly ThreadLocal<bool> isBackgroundThread = new(() => false);
        private readonly CancellationToken cancellationToken;

        public bool IsCompleted => isBackgroundThread.Value;

        public BackgroundThreadAwaiter(CancellationToken cancellationToken) {
            this.cancellationToken = cancellationToken;
        }

        public void OnCompleted(Action continuation) {
            ThreadPool.QueueUserWorkItem(_ => {
                // A cancelled token is reported by GetResult once the continuation runs.
                if (cancellationToken.IsCancellationRequested) {
                    continuation();
                    return;
                }
                // The flag is cleared after the continuation returns at its next pending await, so
                // that pool thread is not reported as background for unrelated work.
                isBackgroundThread.Value = true;
                continuation();
                isBackgroundThread.Value = false;
            });
        }

        public void GetResult() {
            cancellationToken.ThrowIfCancellationRequested();
        }
    }
}
