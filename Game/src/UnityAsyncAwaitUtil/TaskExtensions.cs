using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;

/// <summary>
/// Lets a coroutine wait for a task: `yield return task.AsIEnumerator()` waits frame by frame until
/// the task has finished and then rethrows its exception, if any, in the coroutine.
/// </summary>
public static class TaskExtensions
{
    public static IEnumerator AsIEnumerator(this Task task)
    {
        while (!task.IsCompleted)
        {
            yield return null;
        }

        if (task.IsFaulted)
        {
            ExceptionDispatchInfo.Capture(task.Exception.InnerException ?? task.Exception).Throw();
        }
    }

    /// <summary>Like the above; the last element is the task's result.</summary>
    public static IEnumerator<T> AsIEnumerator<T>(this Task<T> task)
    {
        while (!task.IsCompleted)
        {
            yield return default;
        }

        if (task.IsFaulted)
        {
            ExceptionDispatchInfo.Capture(task.Exception.InnerException ?? task.Exception).Throw();
        }

        yield return task.Result;
    }
}
