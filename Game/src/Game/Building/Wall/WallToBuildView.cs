/*
 * Draws the wall preview line each frame from its WallToBuildPlaceable. A hidden placeable hides
 * the line. Otherwise the line is shown in the highlighted or occupied color, depending on whether
 * modification is possible.
 */
using System.Collections.Generic;
using System.Linq;
using Game.Board;
using Game.Context;
using Game.Placeables;
using Game.Placeables.Items;
using UnityEngine;

namespace Game.Building.Wall
{
    public class WallToBuildView : BoardPlaceable
    {
        [SerializeField] private BoardTrackLine boardWallLine;
        private WallToBuildPlaceable placeable;
        private readonly List<Vector3> displayedBendPointGridPoints = new List<Vector3>();

        public override void SetPlaceable(IPlaceable placeable)
        {
            base.SetPlaceable(placeable);
            // The explicit cast throws if the view is given another placeable type.
            this.placeable = (WallToBuildPlaceable) placeable;
        }

        private void Update()
        {
            if (placeable == null)
                return;

            if (placeable.Hidden)
            {
                boardWallLine.SetVisibility(false);
            }
            else
            {
                boardWallLine.SetVisibility(true);
                boardWallLine.SetColor(placeable.ModificationPossible ? Ctx.Deps.Colors.HighlightedColor : Ctx.Deps.Colors.OccupiedColor);

                var points = placeable.BendPointGridPoints.ToList(); 
                // Line positions are reset only when the points differ from the cached ones, so an
                // unchanged wall is not reassigned every frame.
                if (!displayedBendPointGridPoints.SequenceEqual(points))
                {
                    boardWallLine.SetPositions(points.ToArray());
                    displayedBendPointGridPoints.Clear();
                    displayedBendPointGridPoints.AddRange(points);
                }
            }
        }
    }
}
