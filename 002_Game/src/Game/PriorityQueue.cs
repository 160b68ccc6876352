using System.Collections.Generic;

namespace Game
{
    /// <summary>
    /// Min-priority queue for the searches: Dequeue returns the item with the lowest priority;
    /// items of equal priority come out in the order they were added.
    /// </summary>
    public class PriorityQueue<T>
    {
        private readonly List<(int Priority, long Order, T Item)> heap = new List<(int, long, T)>();
        private long nextOrder;

        public void Add(T item, int priority)
        {
            heap.Add((priority, nextOrder++, item));
            int child = heap.Count - 1;
            while (child > 0)
            {
                int parent = (child - 1) / 2;
                if (!Before(child, parent))
                {
                    break;
                }
                (heap[child], heap[parent]) = (heap[parent], heap[child]);
                child = parent;
            }
        }

        public bool IsEmpty()
        {
            return heap.Count == 0;
        }

        public int PeekPriority()
        {
            return heap[0].Priority;
        }

        public T Dequeue()
        {
            T item = heap[0].Item;
            int last = heap.Count - 1;
            heap[0] = heap[last];
            heap.RemoveAt(last);
            int parent = 0;
            while (true)
            {
                int left = parent * 2 + 1;
                int right = left + 1;
                int first = parent;
                if (left < heap.Count && Before(left, first))
                {
                    first = left;
                }
                if (right < heap.Count && Before(right, first))
                {
                    first = right;
                }
                if (first == parent)
                {
                    break;
                }
                (heap[first], heap[parent]) = (heap[parent], heap[first]);
                parent = first;
            }
            return item;
        }

        private bool Before(int a, int b)
        {
            return heap[a].Priority < heap[b].Priority
                   || heap[a].Priority == heap[b].Priority && heap[a].Order < heap[b].Order;
        }
    }
}
