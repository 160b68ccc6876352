using System.Collections;
using System.Collections.Generic;

namespace Utils
{
    /// <summary>
    /// A dictionary keyed by an ordered pair (e.g. origin and destination). Enumerates its values
    /// in the order they were first added.
    /// </summary>
    public class TwoKeysDictionary<TKey, TValue> : IEnumerable<TValue>
    {
        private readonly Dictionary<(TKey, TKey), TValue> values = new Dictionary<(TKey, TKey), TValue>();

        /// <summary>Adds the value, or replaces the one stored for the same pair.</summary>
        public void Add(TKey key1, TKey key2, TValue value)
        {
            values[(key1, key2)] = value;
        }

        public bool Contains(TKey key1, TKey key2)
        {
            return values.ContainsKey((key1, key2));
        }

        public TValue Get(TKey key1, TKey key2)
        {
            return values[(key1, key2)];
        }

        public void Clear()
        {
            values.Clear();
        }

        public IEnumerator<TValue> GetEnumerator()
        {
            return values.Values.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
