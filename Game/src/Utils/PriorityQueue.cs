using System.Collections.Generic;

namespace Game
{
    /// <summary>
    /// Min-priority queue for the path searches: Dequeue returns an item with the lowest priority;
    /// items of equal priority come out in the order they were added, so searches are repeatable.
    /// </summary>
    public class PriorityQueue<T>
    {
        private readonly SortedDictionary<int, Queue<T>> buckets = new SortedDictionary<int, Queue<T>>();

        public int Count { get; private set; }

        public void Add(T item, int priority)
        {
            if (!buckets.TryGetValue(priority, out Queue<T> bucket))
            {
                bucket = new Queue<T>();
                buckets[priority] = bucket;
            }
            bucket.Enqueue(item);
            Count++;
        }

        public bool IsEmpty()
        {
            return Count == 0;
        }

        public int PeekPriority()
        {
            using var enumerator = buckets.GetEnumerator();
            enumerator.MoveNext();
            return enumerator.Current.Key;
        }

        public T Dequeue()
        {
            using var enumerator = buckets.GetEnumerator();
            enumerator.MoveNext();
            KeyValuePair<int, Queue<T>> lowest = enumerator.Current;
            T item = lowest.Value.Dequeue();
            if (lowest.Value.Count == 0)
            {
                buckets.Remove(lowest.Key);
            }
            Count--;
            return item;
        }
    }
}
