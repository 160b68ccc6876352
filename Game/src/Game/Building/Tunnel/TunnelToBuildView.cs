/*
 * Draws a planned tunnel as a dotted line. Each frame it follows the placeable's hidden flag and
 * redraws the line only when the bend points change.
 */
using System.Collections.Generic;
using System.Linq;
using Game.Board;
using Game.Placeables;
using Game.Placeables.Items;
using UnityEngine;

namespace Game.Building.Tunnel
{
    public class TunnelToBuildView : BoardPlaceable
    {
        private TunnelToBuildPlaceable placeable;
        [SerializeField] public DottedLineRenderer tunnelConnector;
        private readonly List<Vector3> displayedBendPointGridPoints = new List<Vector3>();

        public override void SetPlaceable(IPlaceable placeable) {
            base.SetPlaceable(placeable);
            this.placeable = (TunnelToBuildPlaceable) placeable;
        }

        private void Update() {
            // Nothing is drawn until SetPlaceable has supplied a placeable.
            if(placeable == null) return;

            if (placeable.Hidden) {
                tunnelConnector.SetVisibility(false);
            } else {
                tunnelConnector.SetVisibility(true);
                var bendPointGridPoints = placeable.BendPointGridPoints.ToList();
                // Comparing with the cached points avoids pushing unchanged positions to the
                // renderer every frame.
                if (displayedBendPointGridPoints.SequenceEqual(bendPointGridPoints)) return;

                tunnelConnector.UpdatePositions(bendPointGridPoints.ToArray());
                // The cache is refilled after each update so the next frame compares against what
                // is on screen.
                displayedBendPointGridPoints.Clear();
                displayedBendPointGridPoints.AddRange(bendPointGridPoints);
            }
        }
    }
}
