/*
 * Exposes one construction endpoint's state to its EndpointMark view as read-only properties, each
 * read live from the endpoint, and is never saved.
 */
using System.Collections.Generic;
using Game.Board.Build;
using Game.Placeables;
using Game.Placeables.Items;
using UnityEngine;
using Utils;

namespace Game.Building.Connector
{
    public class EndpointMarkPlaceable : AddressablePlaceable, IAutoPositionPlaceable
    {
        private readonly IConstructionEndpoint endpoint;
        public override bool ShouldBeSaved => false;

        public Vector3         PlacingPosition  => endpoint.WorldPosition;
        public bool            CanBuild         => endpoint.IsModificationPossible;
        public CachedLocalizedString ErrorMessage    => endpoint.Message;
        /// <summary>
        /// The view destroys the mark once the endpoint reports that it has been cleared.
        /// </summary>
        public bool            HasToBeDestroyed => endpoint.IsCleared;
        /// <summary>
        /// The mark is treated as hidden whenever the endpoint is hidden or has no connector,
        /// because PrimaryMarkDisplayed follows HasConnector.
        /// </summary>
        public bool            IsHidden         => endpoint.IsHidden || !PrimaryMarkDisplayed;

        public List<GridDirection> PossibleDirections => endpoint.PossibleDirections;
        public GridDirection       CurrentDirection   => endpoint.CurrentDirection;
        public bool                IsDirectionForced  => endpoint.IsDirectionForced;
        public bool PrimaryMarkDisplayed => endpoint.HasConnector;
        
        public EndpointMarkPlaceable(IConstructionEndpoint endpoint, string address) : base(address)
        {
            this.endpoint = endpoint;
        }
    }
}
