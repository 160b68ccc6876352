using System;
using UnityEngine;

namespace Pool
{
    /// <summary>
    /// A component whose objects are reused instead of destroyed: a prefab hands out instances
    /// with GetPooledInstance, and an instance goes back with ReturnToPool.
    /// </summary>
    public class PooledObject : MonoBehaviour
    {
        [NonSerialized] internal ObjectPool pool;

        // Set on the prefab: the pool that holds its instances.
        [NonSerialized] private ObjectPool poolInstanceForPrefab;

        public T GetPooledInstance<T>(Transform parent) where T : PooledObject
        {
            if (poolInstanceForPrefab == null)
            {
                poolInstanceForPrefab = ObjectPool.GetPool(this);
            }
            return (T)poolInstanceForPrefab.GetObject(parent);
        }

        /// <summary>Hands the object back; without a pool (it was destroyed) the object is destroyed.</summary>
        public void ReturnToPool()
        {
            if (pool != null)
            {
                pool.AddObject(this);
            }
            else
            {
                Destroy(gameObject);
            }
        }
    }
}
