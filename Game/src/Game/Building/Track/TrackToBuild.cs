/*
 * Value type that pairs an origin and a destination endpoint with a BendingLine built from the
 * given grid points; GridLength and BendingGridPoints are read from that line.
 */
using Game.Railroad;
using System.Collections.Generic;
using Game.Board;
using Game.Placeables.Items;
using UnityEngine;

namespace Game.Building.Track
{
    /// <summary>
    /// Holds the data of a track that will be built.
    /// </summary>
    public struct TrackToBuild
    {
        private readonly TrackEndpoint origin;
        private readonly TrackEndpoint destination;
        private readonly BendingLine bendingLine;

        public readonly TrackEndpoint Origin => origin;
        public readonly TrackEndpoint Destination => destination;
        public IEnumerable<Vector2> BendingGridPoints => bendingLine.BendingGridPoints;

        public TrackToBuild(TrackEndpoint origin, TrackEndpoint destination, List<Vector2> bendingGridPoints)
        {
            this.origin = origin;
            this.destination = destination;
            bendingLine = new()
            {
                BendingGridPoints = bendingGridPoints
            };
        }

        public int GridLength => bendingLine.GridLength;
    }
}
