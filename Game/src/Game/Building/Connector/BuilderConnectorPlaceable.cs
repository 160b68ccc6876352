/*
 * Feeds a connector construction worker's current bend points to its on-board dotted-line view,
 * scaled to board coordinates. It is never saved, and its properties read the worker live each
 * time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Board;
using Game.Placeables;
using Game.Placeables.Items;
using JetBrains.Annotations;
using UnityEngine;

namespace Game.Building.Connector
{
    public class BuilderConnectorPlaceable : AddressablePlaceable, IAutoPositionPlaceable
    {
        private readonly IConnectorConstructionWorker connectorConstructionWorker;
        public readonly ConnectorType Type;
        public override bool ShouldBeSaved => false;
        /// <summary>
        /// Placed at the first bend point when the connector has any points, otherwise at the
        /// origin.
        /// </summary>
        public Vector3 PlacingPosition => connectorConstructionWorker.Connector?.Count > 0 
            ? GameBoard.ScalePoint(connectorConstructionWorker.Connector.First()) 
            : Vector3.zero;
        public IEnumerable<Vector3> BendPointGridPoints => connectorConstructionWorker.Connector.Select(v => GameBoard.ScalePoint(v));
        /// <summary>
        /// True when the connector list is empty, in which case the view hides its line and skips
        /// redrawing.
        /// </summary>
        public bool HavingPoints => connectorConstructionWorker.Connector.Count == 0;
        /// <summary>
        /// A null connector marks the placeable as invalid, and its view then destroys it.
        /// </summary>
        public bool ConnectorInvalid => connectorConstructionWorker.Connector == null;
        public bool Visualized => connectorConstructionWorker.Visualized;

        public BuilderConnectorPlaceable(IConnectorConstructionWorker connectorConstructionWorker, ConnectorType type) :
            base("Assets/Prefabs/Placeables/Building/Builder Connector View.prefab")
        {
            this.connectorConstructionWorker = connectorConstructionWorker;
            Type = type;
        }
    }
}
