// Stand-in for Unity ResourceManager (UnityEngine.ResourceManagement.AsyncOperations/.ResourceProviders): operation handles that complete, can be awaited and yielded in coroutines; SceneInstance. See README.
using System;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using UnityEngine.SceneManagement;

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public enum AsyncOperationStatus
    {
        None,
        Succeeded,
        Failed,
    }

    // The shared state behind every copy of a handle.
    internal sealed class Operation<TObject>
    {
        public TObject Result;
        public AsyncOperationStatus Status;
        public Exception Exception;
        public bool Done;
        public bool Released;
        public Action<AsyncOperationHandle<TObject>> Completed;
        public Action Continuations;
        public TaskCompletionSource<TObject> Source;

        public void Finish(TObject result, AsyncOperationStatus status, Exception exception)
        {
            Result = result;
            Status = status;
            Exception = exception;
            Done = true;
            Source?.TrySetResult(result);
            var completed = Completed;
            Completed = null;
            completed?.Invoke(new AsyncOperationHandle<TObject>(this));
            var continuations = Continuations;
            Continuations = null;
            continuations?.Invoke();
        }
    }

    public struct AsyncOperationHandle<TObject> : IEnumerator, IEquatable<AsyncOperationHandle<TObject>>
    {
        public struct Awaiter : INotifyCompletion
        {
            readonly Operation<TObject> operation;

            internal Awaiter(Operation<TObject> operation)
            {
                this.operation = operation;
            }

            public bool IsCompleted => operation == null || operation.Done;

            public TObject GetResult()
            {
                return operation == null ? default : operation.Result;
            }

            public void OnCompleted(Action continuation)
            {
                if (IsCompleted)
                {
                    continuation();
                }
                else
                {
                    operation.Continuations += continuation;
                }
            }
        }

        readonly Operation<TObject> operation;

        internal AsyncOperationHandle(Operation<TObject> operation)
        {
            this.operation = operation;
        }

        internal static AsyncOperationHandle<TObject> Pending()
        {
            return new AsyncOperationHandle<TObject>(new Operation<TObject>());
        }

        internal static AsyncOperationHandle<TObject> Succeeded(TObject result)
        {
            var handle = Pending();
            handle.operation.Finish(result, AsyncOperationStatus.Succeeded, null);
            return handle;
        }

        internal static AsyncOperationHandle<TObject> Failed(Exception exception)
        {
            var handle = Pending();
            handle.operation.Finish(default, AsyncOperationStatus.Failed, exception);
            return handle;
        }

        internal void MarkReleased()
        {
            if (operation != null)
            {
                operation.Released = true;
            }
        }

        /// <summary>
        /// A default handle answers default, None and done in this stub, while Addressables throws
        /// on an invalid handle.
        /// </summary>
        public TObject Result => operation == null ? default : operation.Result;

        public AsyncOperationStatus Status => operation?.Status ?? AsyncOperationStatus.None;

        public bool IsDone => operation == null || operation.Done;

        public Exception OperationException => operation?.Exception;

        public Task<TObject> Task
        {
            get
            {
                if (operation == null)
                {
                    return System.Threading.Tasks.Task.FromResult<TObject>(default);
                }
                if (operation.Source == null)
                {
                    operation.Source = new TaskCompletionSource<TObject>();
                    if (operation.Done)
                    {
                        operation.Source.TrySetResult(operation.Result);
                    }
                }
                return operation.Source.Task;
            }
        }

        // Handlers added after completion run at once.
        public event Action<AsyncOperationHandle<TObject>> Completed
        {
            add
            {
                // Adding a handler to a default handle is silently ignored in this stub, whereas
                // Addressables throws on an invalid handle.
                if (operation == null)
                {
                    return;
                }
                if (operation.Done)
                {
                    value(this);
                }
                else
                {
                    operation.Completed += value;
                }
            }
            remove
            {
                if (operation != null)
                {
                    operation.Completed -= value;
                }
            }
        }

        public bool IsValid()
        {
            return operation != null && !operation.Released;
        }

        public Awaiter GetAwaiter()
        {
            return new Awaiter(operation);
        }

        object IEnumerator.Current => Result;

        bool IEnumerator.MoveNext()
        {
            return !IsDone;
        }

        void IEnumerator.Reset()
        {
        }

        public static implicit operator AsyncOperationHandle(AsyncOperationHandle<TObject> handle)
        {
            return new AsyncOperationHandle(handle.operation, () => handle.Result, () => handle.Status, () => handle.IsDone, handle.MarkReleased, () => handle.IsValid());
        }

        public bool Equals(AsyncOperationHandle<TObject> other)
        {
            return operation == other.operation;
        }

        public override bool Equals(object obj)
        {
            return obj is AsyncOperationHandle<TObject> other && Equals(other);
        }

        public override int GetHashCode()
        {
            return operation?.GetHashCode() ?? 0;
        }
    }

    // The untyped view of a handle.
    public struct AsyncOperationHandle : IEnumerator
    {
        readonly object operation;
        readonly Func<object> result;
        readonly Func<AsyncOperationStatus> status;
        readonly Func<bool> isDone;
        readonly Action release;
        readonly Func<bool> isValid;

        internal AsyncOperationHandle(object operation, Func<object> result, Func<AsyncOperationStatus> status, Func<bool> isDone, Action release, Func<bool> isValid)
        {
            this.operation = operation;
            this.result = result;
            this.status = status;
            this.isDone = isDone;
            this.release = release;
            this.isValid = isValid;
        }

        public object Result => result?.Invoke();

        public bool IsDone => isDone?.Invoke() ?? true;

        object IEnumerator.Current => Result;

        bool IEnumerator.MoveNext()
        {
            return !IsDone;
        }

        void IEnumerator.Reset()
        {
        }
    }
}

namespace UnityEngine.ResourceManagement.ResourceProviders
{
    public struct SceneInstance
    {
        internal sealed class Loading
        {
            public string Address;
            public LoadSceneMode Mode;
            public Scene Scene;
            public bool Activated;
        }

        readonly Loading loading;

        internal SceneInstance(Loading loading)
        {
            this.loading = loading;
        }

        // Builds the scene through the SceneManager stand-in on the next frame; an active scene answers with a finished operation.
        public AsyncOperation ActivateAsync()
        {
            var state = loading;
            if (state == null || state.Activated)
            {
                var done = new AsyncOperation();
                done.Finish();
                return done;
            }
            state.Activated = true;
            var operation = SceneManager.LoadSceneAsync(state.Address, state.Mode);
            operation.completed += _ => state.Scene = SceneManager.GetSceneByName(state.Address);
            return operation;
        }
    }
}
