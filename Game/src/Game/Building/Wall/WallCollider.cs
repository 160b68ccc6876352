/*
 * Builds the 2D colliders of a board wall from its bend points. A wall with one bend point uses
 * only the serialized box collider. Longer walls disable that box and get line colliders through
 * the base class, passing 8f and the Default layer cached in Awake. CheckConflicts is empty, so
 * contacts with a wall cause no conflict handling here.
 */
using System.Linq;
using UnityEngine;

namespace Game.Building.Wall
{
    public class WallCollider : Board.LineCollider
    {
        [SerializeField] private BoxCollider2D singlePointCollider;
        private Board.BoardWall boardWall;
        private int layer;

        private void Awake()
        {
            boardWall = GetComponentInParent<Board.BoardWall>();
            layer = LayerMask.NameToLayer("Default");
        }

        public void CreateColliders()
        {
            var wall = boardWall.Wall;
            // Returns without changes while the parent board wall has no wall model assigned.
            if (wall == null)
            {
                return;
            }

            if (wall.BendingGridPoints.Count == 1)
            {
                singlePointCollider.enabled = true;
            }
            else
            {
                singlePointCollider.enabled = false;
                var points = wall.BendingGridPoints
                    .Select(gridPoint => Board.GameBoard.ScalePoint(gridPoint, 0))
                    .ToList();
                CreateColliders(boardWall, points, 8f, layer);
            }
        }

        protected override void CheckConflicts(Collider2D other)
        {
        }
    }
}
