using System;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

// All callbacks are run on the main Unity thread only!

namespace Utils
{
    public class AsyncUtils
    {
        public static void LoadAssetAsync<T>(string address, Action<AsyncOperationHandle<T>> succeededAction)
        // Unity Addressables keeps a reference count for each loaded object, so we can use Addressables.Release() to decrement the reference count later, to destroy the object when it's no longer needed: https://docs.unity3d.com/Packages/com.unity.addressables@1.17/manual/MemoryManagement.html#release-an-object
        {
            Addressables.LoadAssetAsync<T>(address).Completed +=
                CompletedCallback<T>(succeededAction);
        }

        public static void InstantiateAsync(string address, Transform parent, 
            Action<AsyncOperationHandle<GameObject>> succeededAction)
        {
            // Instantiates in world space and tracks the instance, so it can later be released
            // through Addressables.
            Addressables.InstantiateAsync(address, parent, true, true).Completed +=
                CompletedCallback<GameObject>(succeededAction);
        }

        // Execute the callback only if the asset loading was successful
        public static Action<AsyncOperationHandle<T>> PassthroughCallback<T>(
            Action<AsyncOperationHandle<T>> succeededAction)
        {
            // Unlike CompletedCallback, a failure is silently ignored here.
            return operationHandle =>
            {
                if (operationHandle.Status == AsyncOperationStatus.Succeeded)
                {
                    succeededAction.Invoke(operationHandle);
                }
            };
        }

        // Execute the callback only if the asset loading was successful, and otherwise logs the error in the console
        public static Action<AsyncOperationHandle<T>> CompletedCallback<T>(
            Action<AsyncOperationHandle<T>> succeededAction)
        {
            return operationHandle =>
            {
                if (operationHandle.Status == AsyncOperationStatus.Succeeded)
                {
                    succeededAction.Invoke(operationHandle);
                }
                else
                {
                    Debug.LogWarning("Error during async loading: " + operationHandle.OperationException);
                }
            };
        }

        // Runs the specified Task to completion, and returns its result. If the Task throws an exception, AggregateException is thrown.
        // Allowed to be called from tasks that are not running on the Unity main thread. If the Task is not yet completed, blocks the current thread until this Task is completed.
        public static T GetTaskResult<T>(Task<T> task)
        {
            // Wait throws an AggregateException for a faulted or cancelled task, so the later
            // checks only run after success.
            task.Wait();

            // IsCompleted is also true for faulted tasks, but at this point Wait has already
            // returned normally.
            if (task.IsCompleted)
            {
                return task.Result;
            }

            if (task.Exception != null)
            {
                Debug.LogWarning("Error during async loading: " + task.Exception);
                throw task.Exception;
            }
            
            return default;
        }

        public static void RunOnBg()
        {
        }
    }
}
