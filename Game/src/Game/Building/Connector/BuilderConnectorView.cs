/*
 * Draws a builder connector as a dotted line, coloured by connector type when the placeable is
 * set. Each frame it destroys itself if the connector is invalid, updates visibility, and redraws
 * only when the bend points have changed.
 */
using System.Collections.Generic;
using System.Linq;
using Game.Board;
using Game.Context;
using Game.Placeables;
using Game.Placeables.Items;
using JetBrains.Annotations;
using UnityEngine;

namespace Game.Building.Connector
{
    public class BuilderConnectorView : BoardPlaceable
    {
        public DottedLineRenderer DottedLineRenderer;
        private BuilderConnectorPlaceable placeable;
        private readonly List<Vector3> displayedBendPointGridPoints = new List<Vector3>();

        public override void SetPlaceable(IPlaceable placeable)
        {
            base.SetPlaceable(placeable);
            this.placeable = (BuilderConnectorPlaceable)placeable;

            // Highlight and Error types get their own colours, and any other type uses the default
            // colour.
            var color = this.placeable.Type switch
            {
                ConnectorType.Highlight => Ctx.Deps.Colors.HighlightedColor,
                ConnectorType.Error => Ctx.Deps.Colors.UiRed,
                _ => Ctx.Deps.Colors.DefaultColor
            };

            // The chosen colour is scaled by 0.7 before it is applied to the line.
            DottedLineRenderer.SetColor(color * 0.7f);
        }

        private void Update()
        {
            // Once the worker's connector becomes null, the placeable is destroyed and nothing
            // else runs this frame.
            if (placeable.ConnectorInvalid)
            {
                placeable.Destroy();
                return;
            }

            DottedLineRenderer.SetVisibility(placeable.Visualized && !placeable.HavingPoints);

            if (placeable.HavingPoints)
                return;
            
            var newBendPointGridPoints = placeable.BendPointGridPoints.ToList();

            // The points shown last are compared in order, so the line renderer is only updated
            // when a point actually moves.
            if (displayedBendPointGridPoints.SequenceEqual(newBendPointGridPoints))
                return;
            
            DottedLineRenderer.UpdatePositions(newBendPointGridPoints.ToArray());

            displayedBendPointGridPoints.Clear();
            displayedBendPointGridPoints.AddRange(newBendPointGridPoints);
        }
    }
}
