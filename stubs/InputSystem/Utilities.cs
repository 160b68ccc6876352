// Stand-in for the Unity Input System (UnityEngine.InputSystem.Utilities): ReadOnlyArray over a list. See README.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine.InputSystem.Utilities
{
    public struct ReadOnlyArray<TValue> : IReadOnlyList<TValue>
    {
        readonly IList<TValue> items;

        public ReadOnlyArray(IList<TValue> items)
        {
            this.items = items;
        }

        public int Count => items?.Count ?? 0;

        public TValue this[int index]
        {
            get
            {
                if (items == null)
                {
                    throw new IndexOutOfRangeException();
                }
                return items[index];
            }
        }

        public int IndexOf(Predicate<TValue> predicate)
        {
            for (var i = 0; i < Count; i++)
            {
                if (predicate(items[i]))
                {
                    return i;
                }
            }
            return -1;
        }

        public IEnumerator<TValue> GetEnumerator()
        {
            for (var i = 0; i < Count; i++)
            {
                yield return items[i];
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
