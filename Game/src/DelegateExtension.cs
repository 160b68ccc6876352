using System;
using UnityEngine;

public static class DelegateExtension
{
    /// <summary>
    /// Safely invoke the action, so that exceptions have no effect and all observers are called
    /// </summary>
    public static void SafeInvoke(this Delegate action, params object[] args)
    {
        // Each subscriber is invoked on its own, so one throwing subscriber does not stop the
        // rest; the exception is only logged.
        if (action == null)
            return;
        foreach (var d in action.GetInvocationList())
            try
            {
                d.DynamicInvoke(args);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
    }
}
