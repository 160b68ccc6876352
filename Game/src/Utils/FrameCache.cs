/*
 * Per-frame memo cache. Every Get and Set first empties the dictionary whenever Time.frameCount
 * has moved past the stored frame. Entries therefore live only in the frame they were written.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Utils
{
    public class FrameCache<K, V>
    {
        private readonly Dictionary<K, V> cache = new();
        private int cacheFrame;

        public V Get(K key)
        {
            ClearCacheIfNewFrame();
            if (cache.TryGetValue(key, out var result))
            {
                return result;
            }

            // A miss returns default(V), so a stored default value cannot be told apart from a
            // missing key.
            return default;
        }

        public void Set(K key, V value)
        {
            ClearCacheIfNewFrame();
            cache[key] = value;
        }

        private void ClearCacheIfNewFrame()
        {
            if (Time.frameCount == cacheFrame) return;
            cache.Clear();
            cacheFrame = Time.frameCount;
        }

        /// <summary>
        /// Leaves cacheFrame unchanged, so Set may still be called in the same frame afterward.
        /// </summary>
        public void Clear()
        {
            cache.Clear();
        }
    }
}
