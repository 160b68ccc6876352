/*
 * Lazily created singleton MonoBehaviour. The first access to Instance builds a new GameObject
 * carrying this component. Its Awake hides that object and keeps it across scene loads.
 */
using UnityEngine;

namespace UnityAsyncAwaitUtil
{
    public class AsyncCoroutineRunner : MonoBehaviour
    {
        private static AsyncCoroutineRunner _instance;

        public static AsyncCoroutineRunner Instance
        {
            get
            {
                // Unity's overloaded == also treats a destroyed component as null, so a destroyed
                // runner is replaced with a new one on the next access.
                if (_instance == null)
                {
                    _instance = new GameObject("AsyncCoroutineRunner").AddComponent<AsyncCoroutineRunner>();
                }

                return _instance;
            }
        }

        void Awake()
        {
            gameObject.hideFlags = HideFlags.HideAndDontSave;
            DontDestroyOnLoad(gameObject);
        }
    }
}
