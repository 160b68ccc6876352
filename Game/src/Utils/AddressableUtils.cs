/*
 * Disposes GameObjects that may or may not have come from Addressables: it tries ReleaseInstance
 * first and falls back to Destroy. The delayed variant waits on a coroutine run by
 * AsyncCoroutineRunner, because a static class has no MonoBehaviour of its own to run one.
 */
using System.Collections;
using UnityAsyncAwaitUtil;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace Utils
{
    public static class AddressableUtils
    {
        /// <summary>
        /// Releases an asset instantiated by addressables. If a gameobject was not instantiated via addressables, destroys it.
        /// </summary>
        /// <param name="gameObject">Gameobject to release / destroy</param>
        public static void ReleaseOrDestroy(GameObject gameObject)
        {
            if (gameObject == null)
            {
                return;
            }

            bool released = Addressables.ReleaseInstance(gameObject);
            if (!released)
            { //If oject was not instantiate via addressables we destroy it
                Object.Destroy(gameObject);
            }
        }

        /// <summary>
        /// Calls ReleaseOrDestroy with a specified delay
        /// </summary>
        public static void ReleaseOrDestroyDelayed(GameObject gameObject, float delay)
        {
            if (gameObject == null)
            {
                return;
            }
            // A zero or negative delay disposes immediately instead of starting a coroutine.
            if (delay <= 0)
            {
                ReleaseOrDestroy(gameObject);
            }
            else
            {
                AsyncCoroutineRunner.Instance.StartCoroutine(ReleaseOrDestroyAfter(gameObject, delay));
            }
        }

        private static IEnumerator ReleaseOrDestroyAfter(GameObject gameObject, float delay)
        {
            yield return new WaitForSeconds(delay);
            // If the object was destroyed during the wait, Unity's overloaded == makes it compare
            // equal to null, so ReleaseOrDestroy returns early.
            ReleaseOrDestroy(gameObject);
        }
    }
}
