using System.Collections.Generic;
using Game.Board.Build;
using Utils;
using UnityEngine;

namespace Game.Building.Connector
{
    /// <summary>
    /// This interface is used by the connector construction tool and provides information about where the connector
    /// has to start or end. 
    /// </summary>
    public interface IConstructionEndpoint
    {
        /// <summary>
        /// The point where the connector has to logically start on or end on on the field.
        /// </summary>
        Vector3 WorldPosition { get; }

        /// <summary>
        /// False when the endpoint cannot be changed; Message then explains why.
        /// </summary>
        bool IsModificationPossible { get; }

        CachedLocalizedString Message { get; }

        bool IsHidden { get; }
        bool IsCleared { get; }

        /// <summary>
        /// If this endpoint allows to grow a connector on more than one position, then this method returns all
        /// the modification points like tunnel endpoints and the default point.
        /// </summary>
        List<GridDirection> PossibleDirections { get; }

        GridDirection CurrentDirection { get; }
        bool IsDirectionForced { get; }
        /// <summary>
        /// Whether a connector is already attached to this endpoint.
        /// </summary>
        bool HasConnector { get; }
    }
}
