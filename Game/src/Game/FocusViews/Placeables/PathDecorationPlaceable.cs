/*
 * Loads the path decoration prefab and, once its board object has loaded, hands the path and
 * colour to that object's PathDecoration component.
 */
using System.Collections.Generic;
using System.Linq;
using Game.Board;
using Game.Placeables.Items;
using UnityEngine;

namespace Game.FocusViews.Placeables
{
    public class PathDecorationPlaceable : AddressablePlaceable
    {
        private readonly List<Vector2> path;
        private readonly Color color;

        public PathDecorationPlaceable(List<Vector2> path, Color color)
            : base("Assets/Prefabs/Decorations/Path Decoration Prefab.prefab")
        {
            this.path = path;
            this.color = color;
        }

        protected override void OnBoardObjectLoaded(BoardPlaceable boardPlaceable)
        {
            base.OnBoardObjectLoaded(boardPlaceable);

            // Points are stored in grid scale, so each one is scaled to board space here. The
            // Select is lazy, so scaling happens as Decorate enumerates.
            boardPlaceable.GetComponent<PathDecoration>().Decorate(path.Select(point =>
                GameBoard.ScalePoint(point)), color);
        }
    }
}
