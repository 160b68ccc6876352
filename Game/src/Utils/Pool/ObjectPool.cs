/*
 * Recycles instances of one prefab. GetObject reuses the most recently returned instance or
 * instantiates a new one that records this pool, and AddObject deactivates an instance and parents
 * it back under the pool.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Pool
{
    /// <summary>
    /// Holds the unused instances of one prefab as inactive children. GameController destroys all
    /// pools when the board is cleared; prefabs then make new ones.
    /// </summary>
    public class ObjectPool : MonoBehaviour
    {
        private PooledObject prefab;
        /// <summary>
        /// Used as a stack, so the most recently returned instance is handed out first.
        /// </summary>
        private readonly List<PooledObject> availableObjects = new List<PooledObject>();

        public static ObjectPool GetPool(PooledObject prefab)
        {
            // The pool's GameObject is created without a parent and named after the prefab.
            var poolObject = new GameObject(prefab.name + " Pool");
            var pool = poolObject.AddComponent<ObjectPool>();
            pool.prefab = prefab;
            return pool;
        }

        public PooledObject GetObject(Transform parent)
        {
            PooledObject obj;
            int lastAvailableIndex = availableObjects.Count - 1;
            if (lastAvailableIndex >= 0)
            {
                obj = availableObjects[lastAvailableIndex];
                availableObjects.RemoveAt(lastAvailableIndex);
                // worldPositionStays false keeps the instance's local position, rotation and scale
                // under the new parent.
                obj.transform.SetParent(parent, false);
                obj.gameObject.SetActive(true);
            }
            else
            {
                obj = Instantiate(prefab, parent, false);
                obj.gameObject.SetActive(true);
                obj.pool = this;
            }
            return obj;
        }

        public void AddObject(PooledObject obj)
        {
            obj.gameObject.SetActive(false);
            obj.transform.SetParent(transform, false);
            availableObjects.Add(obj);
        }
    }
}
