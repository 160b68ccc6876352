/*
 * Walks a received saved object and the local one in parallel by reflection and logs each
 * difference with a path such as root.items[2].name. Leaf values are compared with Equals,
 * sequences item by item, and other objects field by field up the base-class chain. The walk never
 * stops at a difference, so one call reports them all.
 */
using System;
using System.Collections;
using System.Linq;
using System.Reflection;

namespace Multiplayer.Commands.Game.Debug
{
    public partial class ValidateGameStateCommand
    {
        /// <summary>
        /// Compares a received saved object with the local one field by field (lists item by item,
        /// non-serialized fields skipped) and logs each difference; true when they match.
        /// </summary>
        private static bool CompareObjects(object received, object local, string path)
        {
            // Both null match, while one null or different runtime types, such as int against
            // long, fail without looking inside.
            if (received == null || local == null || received.GetType() != local.GetType())
            {
                if (received == null && local == null) return true;
                UnityEngine.Debug.LogWarning($"- FAIL: {path}; {received}; != {local}");
                return false;
            }
            Type type = received.GetType();
            // String is tested here before the IEnumerable branch, which would otherwise compare
            // it char by char.
            if (type.IsPrimitive || type.IsEnum || received is string || received is decimal || received is TimeSpan || received is DateTime || received is Guid)
            {
                if (Equals(received, local)) return true;
                UnityEngine.Debug.LogWarning($"- FAIL: {path}; {received}; != {local}");
                return false;
            }
            if (received is IEnumerable receivedItems)
            {
                var receivedList = receivedItems.Cast<object>().ToList();
                var localList = ((IEnumerable)local).Cast<object>().ToList();
                var valid = receivedList.Count == localList.Count;
                if (!valid) UnityEngine.Debug.LogWarning($"- FAIL: {path}[count]; {receivedList.Count}; != {localList.Count}");
                // A count mismatch still compares the common prefix, so for lists of 3 and 5 items
                // 0 to 2 are checked.
                for (var i = 0; i < Math.Min(receivedList.Count, localList.Count); i++)
                {
                    valid &= CompareObjects(receivedList[i], localList[i], $"{path}[{i}]");
                }
                return valid;
            }
            var same = true;
            // Each class in the chain is read with DeclaredOnly, because a derived type's
            // GetFields does not return private fields of its base classes.
            for (var t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                foreach (var field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (field.IsNotSerialized) continue;
                    same &= CompareObjects(field.GetValue(received), field.GetValue(local), $"{path}.{field.Name}");
                }
            }
            return same;
        }
    }
}
