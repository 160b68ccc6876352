/*
 * Draws the track to be built as a board line each frame: hidden or shown, colored by whether the
 * change is possible, with positions reset only when the bend points change.
 */
using System.Collections.Generic;
using System.Linq;
using Game.Context;
using Game.Placeables;
using Game.Placeables.Items;
using UnityEngine;
using Utils;

namespace Game.Building.Track
{
    public class TrackToBuildView : BoardPlaceable
    {
        private TrackToBuildPlaceable placeable;
        private readonly List<Vector3> displayedBendPointGridPoints = new();

        [SerializeField]
        private Board.BoardTrackLine boardTrackLine;

        public override void SetPlaceable(IPlaceable placeable)
        {
            base.SetPlaceable(placeable);
            // Direct cast, so any other placeable type throws here.
            this.placeable = (TrackToBuildPlaceable)placeable;
        }

        private void Update()
        {
            if (placeable == null)
            {
                return;
            }
            if (placeable.Hidden)
            {
                boardTrackLine.SetVisibility(false);
                return;
            }
            
            boardTrackLine.SetVisibility(true);
            boardTrackLine.SetColor(placeable.ModificationPossible ? Ctx.Deps.Colors.HighlightedColor : Ctx.Deps.Colors.OccupiedColor);

            List<Vector3> bendPointGridPoints = placeable.BendPointGridPoints.ToList();

            // Element-wise comparison with the last drawn points avoids resetting the line every
            // frame.
            if (displayedBendPointGridPoints.SequenceEqual(bendPointGridPoints))
            {
                return;
            }
            
            boardTrackLine.SetPositions(bendPointGridPoints.ToArray());
            // Keeps its own copy of the drawn points for the next comparison.
            displayedBendPointGridPoints.Clear();
            displayedBendPointGridPoints.AddRange(bendPointGridPoints);
        }
    }
}
