/*
 * Rail point that terminates a line. It has no length, leads nowhere (no directions, no next node
 * in a path), ends every routing and breadth-first search that reaches it, and stops any train
 * with the TrackEnd reason. Track and AutoBlock read only its first connection and are null when
 * that connection is of another type.
 */
using System.Collections.Generic;
using System.Linq;
using Game.Train;
using UnityEngine;

namespace Game.Railroad
{
    public class TrackEnd : Point
    {
        public override EMaxConnectionsCount MaxConnectionsCount => EMaxConnectionsCount.Many;

        public override float Length => 0f;

        /// <summary>
        /// Null when there are no connections or the first one is not a Track.
        /// </summary>
        public Track Track => Connections.FirstOrDefault() as Track;

        /// <summary>
        /// Same lookup as Track, so at most one of the two is non-null for a given first
        /// connection.
        /// </summary>
        public AutoBlock AutoBlock => Connections.FirstOrDefault() as AutoBlock;

        public override IEnumerable<Connection> GetDirections(Connection from) => Enumerable.Empty<Connection>();

        [System.Serializable]
        public new class SavedRailNetworkData : Point.SavedRailNetworkData<TrackEnd>
        {
            private SavedRailNetworkData()
            {
            }

            public SavedRailNetworkData(TrackEnd trackEnd) : base(trackEnd)
            {
            }

            /// <summary>
            /// Restored from its grid point only; connections are linked after creation.
            /// </summary>
            public override Node Create() => new TrackEnd(gridPoint);
        }

        public TrackEnd(Vector2 gridPoint) : base(gridPoint)
        {
        }

        public override string GetNamePrefix() => "Track end";

        public override Connection GetNextInPath(Connection from)
        {
            return null;
        }

        public override void AddConnection(Connection connection)
        {
            base.AddConnection(connection);
        }

        /// <summary>
        /// Any incoming connection may end a route here.
        /// </summary>
        public override bool IsDestinationForRouting(Connection incomingConnection)
        {
            return true;
        }

        /// <summary>
        /// A search stops expanding at this node whatever the incoming connection.
        /// </summary>
        public override bool IsBfsTerminal(Connection incomingConnection)
        {
            return true;
        }

        public override ISavedRailNetworkData GetSavedRailNetworkData() => new SavedRailNetworkData(this);

        public override StopReason ShallTrainStopHere(Train.Train train, Node previousNode)
        {
            return StopReason.TrackEnd;
        }
    }
}
