/*
 * Calls each handler in a delegate's invocation list one at a time, logging any exception through
 * Unity so the remaining handlers still run.
 */
using System;
using UnityEngine;

namespace Extensions {

    public static class DelegateExtensions {
        public static void SafeInvoke(this Delegate action, params object[] args) {
            foreach (var handler in action.GetInvocationList()) {
                try {
                    handler.DynamicInvoke(args);
                } catch (Exception e) {
                    Debug.LogException(e);
                }
            }
        }
    }
}
