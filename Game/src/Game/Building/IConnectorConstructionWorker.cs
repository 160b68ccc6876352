using System.Collections.Generic;
using UnityEngine;

namespace Game.Building
{
    /// <summary>
    /// A worker that builds along a path between two grid points rather than at a single point.
    /// </summary>
    public interface IConnectorConstructionWorker : IConstructionWorker
    {
        /// The connector's positions i.e. the path in-between origin and destination.
        IList<Vector2> Connector { get; }

        /// Similar to EvaluateConstructionActions() but with gridpoints evaluated to connectors.
        IList<ConstructionAction> EvaluateConstructionActions(Vector2 originGridPoint, Vector2 destinationGridPoint);

        /// Whether the connector preview and ghosts are shown; off on peers that did not issue the
        /// construction command.
        bool Visualized { get; set; }
    }
}
