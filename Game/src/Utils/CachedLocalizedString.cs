using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Localization;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace Utils
{
    /// <summary>
    /// LocalizedString that keeps the last resolved text and re-sends it to registered callbacks
    /// whenever the string changes.
    /// </summary>
    [Serializable]
    public class CachedLocalizedString : LocalizedString
    {
        private string text;

        private string Cached
        {
            get => text;
            set => text = value;
        }

        private bool init;

        private Dictionary<Action<string>, object[]> callbacks = new();
        private ISet<Action<string>> callbacksToClearAfterUse = new HashSet<Action<string>>();

        public CachedLocalizedString() { }

        // Can be exposed as public in the future
        private CachedLocalizedString(string staticText)
        {
            Cached = staticText;
            init = true;
        }

        public CachedLocalizedString(string table, string key) : this()
        {
            TableReference = table;
            TableEntryReference = key;
        }

        public static implicit operator CachedLocalizedString(string s)
        {
            return new CachedLocalizedString(s);
        }

        # region Getter methods

        // args parameter is needed to make the method signature differ from its overload and thus escape the ambiguity
        public string GetLocalizedString(params object[] arguments)
        {
            // Subscribing to StringChanged triggers loading, which in turn runs
            // StringChangeHandler.
            if (!init)
            {
                init = true;
                StringChanged += StringChangeHandler;
            }

            // The async result fills the cache for later calls; this call returns the previous
            // cached value, or null the first time.
            GetLocalizedStringAsync(arguments).Completed += result =>
            {
                if (result.Status != AsyncOperationStatus.Succeeded)
                {
                    // On failure, the entry key is cached in place of the translation.
                    Cached = TableEntryReference.Key;
                    return;
                }

                Cached = result.Result;
            };

            return Cached;
        }

        public string GetLocalizedString()
        {
            if (!init)
            {
                init = true;
                StringChanged += StringChangeHandler;
            }

            // Until the cache is filled, the table entry key is returned as a placeholder.
            if (string.IsNullOrEmpty(Cached))
            {
                GetLocalizedStringAsync().Completed += result => { Cached = result.Result; };
                return TableEntryReference.Key;
            }

            return Cached;
        }

        // Calls the callback immediately with the cached string, if one is available. Asynchronously completes otherwise.
        public void FillLocalizedStringOnce(Action<string> callback, params object[] arguments)
        {
            EnsureInitialized();
            // Marked for removal after the next StringChangeHandler run.
            callbacksToClearAfterUse.Add(callback);
            FillLocalizedString(callback, arguments);
        }

        // Calls the callback immediately with the cached string, if one is available. Asynchronously completes otherwise.
        // The callback is invoked when the string becomes available. This can happen multiple times as the string cache gets filled.
        // Use FillLocalizedStringOnce if you just want to get the value once.
        public void FillLocalizedString(Action<string> callback, params object[] arguments)
        {
            EnsureInitialized();
            if (arguments == null || arguments.Length == 0)
            {
                // With no arguments and no local variables, a filled cache can be used right away;
                // otherwise the callback is registered and a refresh is requested.
                if (!string.IsNullOrEmpty(Cached) && Keys.Count == 0)
                {
                    callback(Cached);
                    return;
                }
            }

            // Registering the same callback again replaces its arguments.
            callbacks[callback] = arguments;
            RefreshString();
        }

        // Only activate the validation steps if we actually use this class
        private void EnsureInitialized()
        {
            if (init) return;
            init = true;
            StringChanged += StringChangeHandler;
        }

        // Gets called after the underlying latest value has been fetched
        private void StringChangeHandler(string newString)
        {
            Cached = newString;
            foreach (var pair in callbacks)
            {
                // Callbacks with no arguments fall back to the instance's Arguments, if any are
                // set.
                if (pair.Value.Length == 0 && Arguments == null)
                {
                    // Every callback causes its own async lookup, and each one overwrites Cached
                    // with its own result.
                    GetLocalizedStringAsync().Completed += result =>
                    {
                        Cached = result.Result;
                        pair.Key.Invoke(Cached);
                    };
                }
                else
                {
                    GetLocalizedStringAsync(pair.Value.Length == 0 ? Arguments : pair.Value).Completed +=
                        result =>
                        {
                            pair.Key.Invoke(result.Result);
                        };
                }
            }

            // One-shot callbacks are removed now, even though their async lookups are still
            // pending; those lookups still call them once.
            foreach (var callback in callbacksToClearAfterUse)
            {
                callbacks.Remove(callback);
            }

            callbacksToClearAfterUse.Clear();
        }

        public IEnumerator WaitForString()
        {
            while (string.IsNullOrEmpty(Cached))
            {
                yield return null;
            }

            // The last value yielded is the string, so the caller can read it from Current.
            yield return Cached;
        }

        public void ClearCache()
        {
            Cached = null;
            callbacks.Clear();
        }

        #endregion

    }
}
