/*
 * Declares something whose configuration can be cleared and that has a world position.
 */
using UnityEngine;

namespace Game.Railroad
{
    public interface IConfigClearable
    {
        void ClearConfiguration();
        Vector3 Position { get; }
    }
}
