using UnityEngine;

namespace Game.Board
{
    /// Marks the IBoardObject as suitable to be an intermediate result/step when moving a platform/coach rank
    public interface IMovable
    {
        /// <summary>
        /// Takes a grid point, not a world position.
        /// </summary>
        void MoveTo(Vector2 gridPoint);
    }
}
