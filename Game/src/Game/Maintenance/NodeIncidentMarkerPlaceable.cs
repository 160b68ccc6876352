using System;
using Game.Board;
using Game.Placeables;
using Game.Placeables.Items;
using Game.Railroad;
using Game.Railroad.Sensor;
using UnityEngine;

namespace Game.Maintenance
{
    /// <summary>
    /// An <see cref="IncidentMarkerPlaceable"/> attached to a malfunctioned <see cref="Node"/>,
    /// pinned on top of the broken element.
    ///
    /// The placeable is transient — it only exists while its node is malfunctioned
    /// (see <see cref="HasToBeDestroyed"/>).
    ///
    /// Each kind of node supplies its own tooltip text
    /// (<see cref="GetTooltipText"/>), falling back to a generic malfunction label for
    /// node types without a dedicated one.
    /// </summary>
    public class NodeIncidentMarkerPlaceable : IncidentMarkerPlaceable
    {
        private readonly Node node;

        /// <summary>
        /// The marker is dropped once its node is destroyed or repaired. The node reference is set
        /// in the constructor and must not be null.
        /// </summary>
        public override bool HasToBeDestroyed => node.Destroyed || !node.IsMalfunctioned;

        /// <summary>
        /// The marker is lifted 6 units above the element so it sits on top of it.
        /// </summary>
        public override Vector3 PlacingPosition => GetNodePosition() + Vector3.up * 6f;

        public override string Tooltip => GetTooltipText();

        /// <summary>
        /// Markers on semaphores and other track accessories shift their border off the element.
        /// </summary>
        public override bool ShiftBorderOffElement => node is Semaphore || node is TrackAccessory;

        public Node Node => node;

        public NodeIncidentMarkerPlaceable(string uuid, Node node) : base(uuid)
        {
            this.node = node;
        }

        // ------------------------------------------------------------------
        // Position + tooltip
        // ------------------------------------------------------------------

        private Vector3 GetNodePosition()
        {
            // The board element's position is used when there is one. A point without one falls
            // back to its scaled grid point, and anything else falls back to the origin.
            if (node.BoardNode != null)
            {
                return node.BoardNode.Position;
            }

            if (node is Point point)
            {
                return GameBoard.ScalePoint2D(point.GridPoint);
            }

            return Vector3.zero;
        }

        /// <summary>
        /// Fixed malfunction label for each node type, with a generic label for
        /// all other node types.
        /// </summary>
        private string GetTooltipText()
        {
            // The checks run in order and the first match wins, so a type that matches more than
            // one check gets the label of the earliest one.
            if (node is Track)
            {
                return "Track defect";
            }

            if (node is Switch)
            {
                return "Switch malfunction";
            }

            if (node is Semaphore)
            {
                return "Signal malfunction";
            }

            if (node is AutoSignalSensor)
            {
                return "Sensor malfunction";
            }

            return "Malfunction";
        }

        // ------------------------------------------------------------------
        // Saved state
        // ------------------------------------------------------------------

        public override SavedPlaceableState GetSavedState()
        {
            return new SavedNodeIncidentMarkerPlaceable(this);
        }

        [Serializable]
        public class SavedNodeIncidentMarkerPlaceable : AddressablePlaceable.SavedAddressablePlaceable
        {
            /// <summary>
            /// The node is saved as a name reference and looked up again when the game is loaded.
            /// </summary>
            private SavedNodeNameReference node;

            /// <summary>
            /// This parameterless constructor is for deserialisation.
            /// </summary>
            private SavedNodeIncidentMarkerPlaceable()
            {
            }

            public SavedNodeIncidentMarkerPlaceable(NodeIncidentMarkerPlaceable nodeIncidentMarkerPlaceable) : base(
                nodeIncidentMarkerPlaceable)
            {
                node = new SavedNodeNameReference(nodeIncidentMarkerPlaceable.Node);
            }

            public override IPlaceable Load()
            {
                Node nodeToLoad = node.GetNode();
                // A marker whose node is gone or no longer malfunctioned is not restored. Load
                // returns null in that case, so callers must handle null.
                if (nodeToLoad != null && nodeToLoad.IsMalfunctioned)
                {
                    return new NodeIncidentMarkerPlaceable(uuid, nodeToLoad);
                }

                return null;
            }
        }
    }
}
