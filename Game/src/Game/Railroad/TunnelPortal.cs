/*
 * Point at a tunnel mouth, holding one connection and a GridDirection that faces away from the
 * attached track. Connecting a Track recomputes that direction as the opposite of the track's
 * direction at this point and refreshes the board portal; PossibleTrackDirections then allows only
 * the opposite of GridDirection for further tracks. Saved data keeps a name reference to the
 * owning Tunnel and the direction; the first link pass restores the tunnel and, if the direction
 * was missing, derives it from the single attached Track.
 */
using System.Collections.Generic;
using System.Linq;
using Game.Board.Build;
using UnityEngine;
using Utils;

namespace Game.Railroad
{
    public class TunnelPortal : Point
    {
        /// <summary>
        /// Set by the first link pass from the saved name reference; the constructors leave it
        /// null.
        /// </summary>
        public Tunnel Tunnel;
        public override EMaxConnectionsCount MaxConnectionsCount => EMaxConnectionsCount.One;
        public Game.Board.BoardTunnelPortal BoardTunnelPortal => (Game.Board.BoardTunnelPortal) BoardNode;
        public GridDirection GridDirection { get; private set; }

        public override float Length => 0f;

        public TunnelPortal(Vector2 gridPoint, GridDirection gridDirection) : base(gridPoint)
        {
            GridDirection = gridDirection;
        }

        public TunnelPortal(Vector2 gridPoint, GridDirection gridDirection, Game.Board.BoardTunnelPortal boardTunnelPortal) 
            : this(gridPoint, gridDirection)
        {
            BoardNode = boardTunnelPortal;
            // A portal built with a null board node gets no name from its position.
            if (!boardTunnelPortal.NotNull()) return;
            SetName(GridPoint.x, GridPoint.y);
        }

        public override string GetNamePrefix() => "Tunnel";

        [System.Serializable]
        public class SavedRailNetworkData : Point.SavedRailNetworkData<TunnelPortal>
        {
            protected readonly SavedNodeReference tunnelReference;
            protected readonly GridDirection gridDirection;

            private SavedRailNetworkData()
            {
            }
            public SavedRailNetworkData(TunnelPortal tunnelPortal) : base(tunnelPortal)
            {
                tunnelReference = new SavedNodeNameReference(tunnelPortal.Tunnel);
                gridDirection = tunnelPortal.GridDirection;
            }

            public override Node Create() => new TunnelPortal(gridPoint, gridDirection);

            public override void LinkPass1(TunnelPortal point)
            {
                base.LinkPass1(point);
                // The referenced node is cast, so the saved reference must resolve to a Tunnel.
                point.Tunnel = (Tunnel) tunnelReference.GetNode();
                // Saved states without a direction get it from the attached track, reversed.
                // SingleOrDefault yields null with no Track and throws if there is more than one.
                if (point.GridDirection == null)
                {
                    point.GridDirection = point.Connections.OfType<Track>().SingleOrDefault()
                        ?.GridDirectionAt(point.GridPoint, false).Opposite();
                }
            }
        }

        public override ISavedRailNetworkData GetSavedRailNetworkData() => new SavedRailNetworkData(this);

        public bool HasConnection(Connection connection)
        {
            // Null is answered with false before the lookup.
            return connection != null && Connections.Contains(connection);
        }

        public override void AddConnection(Connection connection)
        {
            base.AddConnection(connection);
            if (connection is Track track)
            {
                // Example: if the track's direction at this point is east, GridDirection becomes
                // west, and PossibleTrackDirections yields the opposite of west.
                GridDirection = track.GridDirectionAt(GridPoint, false).Opposite();
            }

            // The board portal is refreshed only when both a board node and a direction exist, so
            // portals without a board node update their direction alone.
            if (BoardTunnelPortal != null && GridDirection != null)
            {
                BoardTunnelPortal.UpdateDirection();
            }
        }

        public override void RemoveConnection(Connection connection)
        {
            base.RemoveConnection(connection);
        }

        public override void ReplaceConnection(Connection oldConnection, Connection newConnection)
        {
            base.ReplaceConnection(oldConnection, newConnection);
        }

        /// <summary>
        /// Exactly one direction, the one opposite GridDirection, is offered for new track at this
        /// portal.
        /// </summary>
        public override IEnumerable<GridDirection> PossibleTrackDirections()
        {
            yield return GridDirection.Opposite();
        }

    }
}
