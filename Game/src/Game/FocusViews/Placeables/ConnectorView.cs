/*
 * Renders a ConnectorPlaceable as a dotted line. SetPlaceable draws both ends and applies the
 * colour once. Update then keeps the line's visibility in step with Visible every frame. When
 * UpdatePositions is set, it also redraws the line whenever either end has moved.
 */
using Game.Board;
using Game.Placeables;
using Game.Placeables.Items;
using UnityEngine;

namespace Game.FocusViews.Placeables
{
    public class ConnectorView : BoardPlaceable
    {
        [SerializeField] private DottedLineRenderer dottedLineRenderer;

        /// <summary>
        /// Both cached ends start at the zero vector, so the first Update redraws the line unless
        /// both points are exactly at the origin.
        /// </summary>
        private Vector3 previousPosition1;
        private Vector3 previousPosition2;

        private ConnectorPlaceable connectorPlaceable;

        public override void SetPlaceable(IPlaceable placeable)
        {
            base.SetPlaceable(placeable);

            connectorPlaceable = (ConnectorPlaceable) placeable;

            dottedLineRenderer.UpdatePositions(new[]
                {connectorPlaceable.Point1, connectorPlaceable.Point2});

            dottedLineRenderer.SetColor(connectorPlaceable.ConnectorColor);
        }

        private void Update()
        {
            // Comparing against the renderer's enabled state means SetVisibility runs only when
            // Visible actually changes.
            if (connectorPlaceable.Visible != dottedLineRenderer.LineRenderer.enabled)
            {
                dottedLineRenderer.SetVisibility(connectorPlaceable.Visible);
            }

            if (!connectorPlaceable.UpdatePositions) return;

            var updated = false;

            if (previousPosition1 != connectorPlaceable.Point1)
            {
                previousPosition1 = connectorPlaceable.Point1;
                updated = true;
            }

            if (previousPosition2 != connectorPlaceable.Point2)
            {
                previousPosition2 = connectorPlaceable.Point2;
                updated = true;
            }

            // Redraws only when at least one end moved, so a still connector does not build a new
            // array every frame.
            if (!updated) return;

            dottedLineRenderer.UpdatePositions(new[]
                {connectorPlaceable.Point1, connectorPlaceable.Point2});
        }
    }
}
