/*
 * Draws a connector between the board positions of two model objects, and either end can be pinned
 * to a manual position instead. ConnectorView reads Point1, Point2, Visible and ConnectorColor
 * from this object. It re-reads the two points every frame only when UpdatePositions was set at
 * construction.
 */
using Game.Building;
using UnityEngine;

namespace Game.FocusViews.Placeables
{
    public class ConnectorPlaceable : Game.Placeables.Items.AddressablePlaceable, Game.Placeables.IAutoPositionPlaceable
    {
        public Vector3 PlacingPosition => Vector3.zero;

        private Vector3? manualPosition1;
        private Vector3? manualPosition2;

        public bool Visible = true;

        public Color ConnectorColor;

        private readonly IModelObject node2;
        private readonly IModelObject node1;
        /// <summary>
        /// Falls back to node1's current board position only while no override exists; once an
        /// override is set, the node is never read again.
        /// </summary>
        public Vector3 Point1 => manualPosition1 ??  node1.BoardObject.Position;
        public Vector3 Point2 => manualPosition2 ?? node2.BoardObject.Position;

        public bool UpdatePositions { get; private set; }
        
        public ConnectorPlaceable(IModelObject node1, IModelObject node2, Vector3? manualPosition1 = null,
            Vector3? manualPosition2 = null, bool updatePositions = false)
            : base("Assets/Prefabs/Placeables/Focus Views/Connector Placeable.prefab")
        {
            this.node1 = node1;
            this.node2 = node2;
            this.manualPosition1 = manualPosition1;
            this.manualPosition2 = manualPosition2;
            // The colour is taken from the highlighted colour once, at construction; the field is
            // public, so callers may replace it before the view is set up.
            ConnectorColor = Context.Ctx.Deps.Colors.HighlightedColor;
            UpdatePositions = updatePositions;
        }

        /// <summary>
        /// The view picks up an override only when UpdatePositions is true, because only then does
        /// it redraw after its first setup.
        /// </summary>
        public void OverridePosition1(Vector3 position)
        {
            manualPosition1 = position;
        }
        
        public void OverridePosition2(Vector3 position)
        {
            manualPosition2 = position;
        }
    }
}
