using UnityEngine;

namespace Game.Board
{
    /// Marks the IBoardObject as suitable for the sticky hover helper
    public interface IStickable
    {
        /// <summary>
        /// Whether the sticky hover helper should snap to this object at all.
        /// </summary>
        bool ShouldStickTo();
        /// <summary>
        /// The world point the hover snaps to when ShouldStickTo returns true.
        /// </summary>
        Vector3 StickyPoint();
    }
}
