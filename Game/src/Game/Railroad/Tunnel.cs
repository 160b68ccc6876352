/*
 * Connection between two tunnel portals that follows a bent line on the grid but reports its
 * length from BuildLength, a value that can differ from the drawn geometry. When BuildLength is
 * set to a value unequal to the geometric length, the bend is replaced by the straight endpoint
 * pair and the board tunnel is reinitialized. The name is built from the endpoints sorted by x and
 * then y, so both orientations give the same name. Saved data stores the bend points and build
 * length; after linking it replaces the bend with the portals' grid points if they disagree with
 * the stored endpoints.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Utils;

namespace Game.Railroad
{
    public class Tunnel : Connection, IBendingConnection, IFocusViewModel
    {
        private int buildLength;
        public List<Vector2> BendingGridPoints => BendingLine.BendingGridPoints;
        public BendingLine BendingLine { get; }

        /// <summary>
        /// Every endpoint is cast, so all endpoints are expected to be TunnelPortal nodes.
        /// </summary>
        public IEnumerable<TunnelPortal> TunnelPortals => EndPoints.Select(endpoint => (TunnelPortal) endpoint);
        public Game.Board.BoardTunnel BoardTunnel => (Game.Board.BoardTunnel) BoardNode;
        public override Game.Board.BoardConnection BoardConnection => BoardTunnel;

        /// <summary>
        /// Trains and routing see the build length, not the drawn line length.
        /// </summary>
        public override float Length => BuildLength;

        public override bool Discontinuity => true;

        public int BuildLength
        {
            get => buildLength;
            // Reads BoardTunnel, so a board node must be attached before an overriding value is
            // set.
            set
            {
                buildLength = value;
                if (LengthOverriden)
                {
                    // An overridden length cannot match a bent drawing, so the tunnel is drawn as
                    // a straight line between its endpoints.
                    BendingLine.BendingGridPoints = EndPointGridPoints.ToList();
                    BoardTunnel.InitTunnel();
                }
            }
        }

        /// <summary>
        /// Compares against the geometric length recomputed from the current bending line on each
        /// read.
        /// </summary>
        public bool LengthOverriden => GeometricLength() != BuildLength;

        /// <summary>
        /// The first and last bend points become the two endpoint grid points passed to the base
        /// class.
        /// </summary>
        public Tunnel(List<Vector2> bendingGridPoints) : base(new[] { bendingGridPoints.First(), bendingGridPoints.Last() })
        {
            BendingLine = new BendingLine
            {
                BendingGridPoints = bendingGridPoints,
            };
        }

        /// <summary>
        /// The board node is set before BuildLength because the setter may call
        /// BoardTunnel.InitTunnel. Without an explicit length the build length equals the geometric
        /// length, so nothing is straightened.
        /// </summary>
        public Tunnel(List<Vector2> bendingGridPoints, Game.Board.BoardTunnel boardTunnel, int? length = null) : this(bendingGridPoints)
        {
            BoardNode = boardTunnel;
            BuildLength = length ?? GeometricLength();
            CreateName();
        }

        private int GeometricLength()
        {
            return MathUtils.Ceiling(BendingLine.Length, 10);
        }

        /// <summary>
        /// Sorts endpoints by x, then by y when x is equal. Example: (5,2) and (3,7) give
        /// (3,7),(5,2); (4,9) and (4,1) give (4,1),(4,9).
        /// </summary>
        private void CreateName()
        {
            var gridPoint1 = EndPointGridPoints[0];
            var gridPoint2 = EndPointGridPoints[1];

            Vector2 gridPoint1InOrder;
            Vector2 gridPoint2InOrder;
            if (gridPoint1.x < gridPoint2.x)
            {
                gridPoint1InOrder = gridPoint1;
                gridPoint2InOrder = gridPoint2;
            }
            else if (gridPoint1.x > gridPoint2.x)
            {
                gridPoint1InOrder = gridPoint2;
                gridPoint2InOrder = gridPoint1;
            }
            else if (gridPoint1.y < gridPoint2.y)
            {
                gridPoint1InOrder = gridPoint1;
                gridPoint2InOrder = gridPoint2;
            }
            else
            {
                gridPoint1InOrder = gridPoint2;
                gridPoint2InOrder = gridPoint1;
            }

            SetName(gridPoint1InOrder.x, gridPoint1InOrder.y, gridPoint2InOrder.x, gridPoint2InOrder.y, 0);
        }

        public override string GetNamePrefix() => "Tunnel";

        [System.Serializable]
        public new class SavedRailNetworkData : Connection.SavedRailNetworkData<Tunnel>
        {
            private List<Vector2> bendingGridPoints;
            private readonly int? buildLenght;

            private SavedRailNetworkData()
            {
            }

            public SavedRailNetworkData(Tunnel tunnel) : base(tunnel)
            {
                // The saved list is the tunnel's current bend point list.
                this.bendingGridPoints = tunnel.BendingGridPoints;
                this.buildLenght = tunnel.buildLength;
            }

            public override Node Create()
            {
                if (bendingGridPoints.Count == 0)
                {
                    bendingGridPoints = endPointGridPoints.ToList(); // old saves are referring 2 surrounding Connectors instead of BendingGridPoints. this is to fix it
                }

                // Writes the field directly, bypassing the BuildLength setter, because no board
                // node exists yet to reinitialize.
                return new Tunnel(bendingGridPoints)
                {
                    buildLength = buildLenght.Value
                };
            }

            public override void AfterLinked(Tunnel tunnel)
            {
                base.AfterLinked(tunnel);
                // Grid points of the portals actually linked, in endpoint order; the comparison is
                // order-sensitive.
                var tunnelEndpointGridPoints = tunnel.EndPoints.Select(p => p.GridPoint).ToList();
                if (tunnelEndpointGridPoints.SequenceEqual(tunnel.EndPointGridPoints))
                {
                    return;
                }

                Debug.LogWarning($"Tunnel {tunnel} refers wrong connector. Fixing to direct connector");
                // The bend is dropped and the tunnel becomes the straight line between its linked
                // portals.
                tunnel.BendingLine.BendingGridPoints = tunnelEndpointGridPoints;
            }
        }

        public override ISavedRailNetworkData GetSavedRailNetworkData() => new SavedRailNetworkData(this);

        public override float AzimuthAt(Vector2 gridPoint, bool startFromEnd = false)
        {
            return BendingLine.AzimuthAt(gridPoint, startFromEnd);
        }
    }
}
