/*
 * Defines the abstract rail segment that joins two endpoint Points, with its save and load
 * support. Each connection stores the grid positions of its two ends and the Point objects
 * attached there, and AddNeighbour, RemoveNeighbour and ReplaceNeighbour keep EndPoints aligned
 * with EndPointGridPoints by index. Speed is held as an index into the shared Speeds table,
 * further capped while the connection is in shunting state, and speed changes refresh the board
 * view. The allocation helpers ask the routing controller for an allocating signal before
 * releasing a connection claimed by shunting. SavedRailNetworkData records endpoints by node name
 * and reattaches them through Link, while SavedConnectionState restores the speed index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Board;
using Game.Board.Build;
using Game.Context;
using Game.Shunting;
using Game.Train;
using UnityEngine;
using Utils;
using Object = UnityEngine.Object;

namespace Game.Railroad
{
    /**
     * Connections are paths between points.
     */
    public abstract class Connection : Node
    {
        /// <summary>
        /// Serializable record of a connection's endpoints; TConnection lets subclasses handle
        /// their concrete type, while the Node overloads check the type and forward to the typed
        /// ones.
        /// </summary>
        [Serializable]
        public abstract class SavedRailNetworkData<TConnection> : ISavedRailNetworkData where TConnection : Connection
        {
            /// <summary>
            /// Positions in the same index order as endPoints.
            /// </summary>
            protected readonly Vector2[] endPointGridPoints;
            
            /// <summary>
            /// An entry is null where the connection had no Point attached at that end, so indexes
            /// 0 and 1 stay aligned.
            /// </summary>
            protected readonly SavedNodeNameReference[] endPoints;

            protected SavedRailNetworkData()
            {
            }

            protected SavedRailNetworkData(TConnection connection)
            {
                // Stores the same array instance as the connection, not a copy.
                endPointGridPoints = connection.EndPointGridPoints;
                endPoints = connection.EndPoints.Select(p => p != null
                    ? new SavedNodeNameReference(p)
                    : null).ToArray();
            }

            public void Link(Node node)
            {
                // A null node also fails this cast, so it throws the same ArgumentException.
                TConnection connection = node as TConnection;
                if (connection == null)
                {
                    throw new ArgumentException($"Non-matching type {node} vs {typeof(TConnection)}");
                }
                Link(connection);
            }

            public virtual void Link(TConnection connection)
            {
                // Resolves each saved name back to a node; a null entry, or a name that resolves
                // to something other than a Point, leaves that end unattached.
                Point[] linkedPoints = endPoints.Select(n => n?.GetNode() as Point).ToArray();
                connection.EndPoints[0] = linkedPoints[0];
                connection.EndPoints[1] = linkedPoints[1];
            }

            public void AfterLinked(Node node)
            {
                // Same type check as Link, throwing on a mismatched or null node.
                TConnection connection = node as TConnection;
                if (connection == null)
                {
                    throw new ArgumentException($"Non-matching type {node} vs {typeof(TConnection)}");
                }
                AfterLinked(connection);
            }

            /// <summary>
            /// Hook for subclasses; does nothing by default.
            /// </summary>
            public virtual void AfterLinked(TConnection connection)
            {
            }

            public abstract Node Create();
        }

        /// <summary>
        /// Numerically, Both equals StartToEnd | EndToStart (1 | 2 = 3).
        /// </summary>
        public enum Direction
        {
            None = 0,
            StartToEnd = 1,
            EndToStart = 2,
            Both = 3
        }

        /// <summary>
        /// Speed steps in km/h; MaxSpeedIdx picks one, so valid indexes are 0 to 3.
        /// </summary>
        public static readonly List<int> Speeds = new List<int> { 40, 80, 120, 200 };

        public readonly Vector2[] EndPointGridPoints;
        
        /// <summary>
        /// Slots start null and are filled by AddNeighbour at the index whose grid position
        /// matches.
        /// </summary>
        public readonly Point[] EndPoints = new Point[2];

        public abstract BoardConnection BoardConnection { get; }

        /// <summary>
        /// The setter does no range check; UpgradeSpeed and DowngradeSpeed stay within
        /// 0..Speeds.Count-1, while SavedConnectionState.Load assigns the saved value directly.
        /// </summary>
        public virtual int MaxSpeedIdx { get; set; }
        
        /// <summary>
        /// Divides km/h by 3.6 to get m/s, e.g. 120 km/h gives about 33.3 m/s.
        /// </summary>
        public override float MaxSpeed => ((float) MaxSpeedKmph) / 3.6f; // m/s
        
        /// <summary>
        /// Only a Track also refreshes its shunting state; other connections just change
        /// AllocationState.
        /// </summary>
        public void EnterBreakdownShunting()
        {
            AllocationState = State.Shunting;
            (this as Track)?.UpdateShunting();
        }

        /// <summary>
        /// Outside shunting this is the table value; in shunting it is the lower of that value and
        /// the shunting limit, e.g. index 3 gives 200 unless the shunting cap is lower.
        /// </summary>
        public int MaxSpeedKmph => AllocationState != State.Shunting
            ? Speeds[MaxSpeedIdx]
            : Math.Min(Speeds[MaxSpeedIdx], Shunting.Shunting.MaxSpeedKmph); // km/h

        /// <summary>
        /// False only at the top index, where UpgradeSpeed would return false.
        /// </summary>
        public bool Upgradable => MaxSpeedIdx < Speeds.Count - 1;
        
        /// <summary>
        /// An endpoint counts as a dead end when every connection attached to it is this one.
        /// </summary>
        public IEnumerable<Point> DeadEnds
            => EndPoints.Where(point => point.Connections.All(c => c == this));

        public virtual bool Discontinuity => false;

        /// <summary>
        /// Straight-line distance in grid units, ignoring the track shape; e.g. ends at (0,0) and
        /// (3,4) give 5.
        /// </summary>
        public float GridDirectLength
        {
            get
            {
                Vector2[] gridPoints = EndPointGridPoints;
                return (gridPoints[0] - gridPoints[1]).magnitude;
            }
        }
        
        protected Connection(Vector2[] endPointGridPoints)
        {
            EndPointGridPoints = endPointGridPoints;
        }

        public Point GetNextInPath(Point from)
        {
            // Returns the other end when from is an endpoint; for any point that is neither end it
            // returns EndPoints[0].
            return EndPoints[0] != from ? EndPoints[0] : EndPoints[1];
        }

        public void AddNeighbour(Point point)
        {
            // Fills the first empty slot whose stored grid position equals the point's; if no slot
            // matches or it is already filled, the point is not attached.
            for (int i = 0; i < EndPoints.Length; i++)
            {
                if (point.GridPoint == EndPointGridPoints[i] && EndPoints[i] == null)
                {
                    EndPoints[i] = point;
                    return;
                }
            }
        }
        
        public void RemoveNeighbour(Point point)
        {
            ReplaceNeighbour(point, null);
        }
        
        public void ReplaceNeighbour(Point oldPoint, Point newPoint)
        {
            // oldPoint must be one of the endpoints, otherwise IndexOf yields -1 and the array
            // index throws.
            int index = Array.IndexOf(EndPoints, oldPoint);
            EndPoints[index] = newPoint;
        }

        public virtual float AzimuthFrom(Point point)
        {
            var heading = HeadingFrom(point);
            // Azimuth in degrees: East maps to 90 and West to 270.
            return heading == RailroadDirection.East ? 90f : 270f;
        }

        /**
         * <returns>The direction for a connection endpoint.</returns>
         */
        public virtual RailroadDirection HeadingFrom(Point point)
        {
            // With an unattached end there is nothing to compare, so East is returned.
            if (EndPoints[0] == null || EndPoints[1] == null)
            {
                return RailroadDirection.East;
            }
            if (point == EndPoints[0])
            {
                // From the start point, East when the end lies further right; equal x gives West.
                return EndPoints[1].GridPoint.x > point.GridPoint.x
                    ? RailroadDirection.East
                    : RailroadDirection.West;
            }
            // Any other point is treated as the end, and the result is inverted: West when it lies
            // right of the start, East on a tie.
            return point.GridPoint.x > EndPoints[0].GridPoint.x
                ? RailroadDirection.West
                : RailroadDirection.East;
        }
        
        public static bool EndpointSequenceMatch(Connection c1, Connection c2)
        {
            // Intersect keeps the first shared endpoint; with none, match is null and the test
            // compares against unattached ends.
            Point match = c1.EndPoints.Intersect(c2.EndPoints).FirstOrDefault();
            // True when the shared point ends one connection and starts the other, i.e. both run
            // the same way through it.
            return ReferenceEquals(c1.EndPoints[1], match) && ReferenceEquals(c2.EndPoints[0], match)
                || ReferenceEquals(c1.EndPoints[0], match) && ReferenceEquals(c2.EndPoints[1], match);
        }

        public Point OppositePoint(Point point)
        {
            return EndPoints[0] != point ? EndPoints[0] : EndPoints[1];
        }

        public Point EndPointAt(Vector2 gridPoint)
        {
            // Maps a grid position to the Point attached at that end, which may still be null; a
            // position matching neither end throws.
            if (gridPoint == EndPointGridPoints[0])
            {
                return EndPoints[0];
            }
            if (gridPoint == EndPointGridPoints[1])
            {
                return EndPoints[1];
            }
            throw new ArgumentOutOfRangeException(nameof(gridPoint));
        }

        public bool UpgradeSpeed()
        {
            // Already at the fastest step, so nothing changes and false is returned.
            if (MaxSpeedIdx == Speeds.Count - 1)
            {
                return false;
            }
            MaxSpeedIdx++;
            // The board view exists only for connections shown on the board; it is redrawn to show
            // the new speed.
            if (BoardConnection != null)
            {
                BoardConnection.Refresh();
            }
            return true;
        }
        
        public bool DowngradeSpeed()
        {
            // Already at the slowest step; mirrors UpgradeSpeed.
            if (MaxSpeedIdx == 0)
            {
                return false;
            }
            MaxSpeedIdx--;
            if (BoardConnection != null)
            {
                BoardConnection.Refresh();
            }
            return true;
        }

        public override ISavedNodeState GetSavedState()
        {
            return new SavedConnectionState(this);
        }

        public virtual Vector3 TrainLabelPosition(Train.Train train)
        {
            // Default for connections without a label position; subclasses override.
            return Vector3.zero;
        }

        /**
         * <returns>Desired speed for a train being spawned on this connection,
         * given its current braking distance and <paramref name="brakingDistance"/>.</returns>
         */
        public virtual float TrainSpawnSpeed(Train.Train train, float brakingDistance)
        {
            // Base connections spawn trains at rest; subclasses can override.
            return 0f;
        }

        public virtual bool CanAcceptTrain()
        {
            // A connection takes a new train only if it is active, free and has a SinkEntry at one
            // of its ends.
            return Active && AllocationState == State.Free && EndPoints.OfType<SinkEntry>().Any();
        }

        public virtual float AzimuthAt(Vector2 gridPoint, bool startFromEnd = false)
        {
            // startFromEnd is ignored here; only overrides can use it.
            return AzimuthFrom(EndPointAt(gridPoint));
        }

        public GridDirection GridDirectionAt(Vector2 gridPoint, bool startFromEnd = false)
        {
            // Converts the azimuth in degrees to a grid direction.
            return GridDirection.AzimuthToDirection(AzimuthAt(gridPoint, startFromEnd));
        }

        /**
         * Shunting trains may allocate this connection. This method checks if
         * this connection should be deallocated because of it.
         */
        public bool CanDeallocate()
        {
            // When a signal's route allocated this connection, it can always be released, through
            // that signal.
            Semaphore allocatingSignal = Ctx.Deps.RoutingController.FindAllocatingSignal(this);
            if (allocatingSignal != null)
            {
                return true;
            }
            // Otherwise only a connection left Allocated with both endpoints Free can be released.
            if (AllocationState == State.Allocated
                && EndPoints.All(point => point.AllocationState == State.Free))
            {
                return true;
            }
            return false;
        }

        /**
         * Shunting trains may allocate this connection. This method deallocates it if necessary
         * (only in case of the above specified <see cref="CanDeallocate"/> condition).
         */
        public void Deallocate()
        {
            // Applies the same two conditions as CanDeallocate: release the signal's route first,
            // else reset this connection alone.
            Semaphore allocatingSignal = Ctx.Deps.RoutingController.FindAllocatingSignal(this);
            if (allocatingSignal != null)
            {
                allocatingSignal.Deallocate();
                return;
            }
            if (AllocationState == State.Allocated
                && EndPoints.All(point => point.AllocationState == State.Free))
            {
                ResetAllocationState();
            }
        }
        
        /**
         * Finds the endpoint of the <paramref name="targetConnection"/> that belongs to the same position
         * as <paramref name="referenceEndpoint"/> belongs to in this <see cref="Connection"/>.
         * E.g. if this connection is vertical, referenceEndpoint is the bottom one, and targetConnection is diagonal,
         * then the bottom endpoint of the diagonal connection will (potentially) be returned.
         */
        public Point MatchingEndpoint(Point referenceEndpoint, Connection targetConnection)
        {
            // Both end pairs are sorted by x then y, so index 0 is the lower-left end; e.g. a
            // vertical reference with ends (2,0),(2,1) and a diagonal target (1,0),(3,1): the
            // bottom (2,0) has index 0 and maps to (1,0).
            var referencePointsOrdered = EndpointsOrdered(this);
            var targetPointsOrdered = EndpointsOrdered(targetConnection);
            
            // If referenceEndpoint is not an end of this connection, IndexOf yields -1 and the
            // list index throws.
            int index = referencePointsOrdered.IndexOf(referenceEndpoint);
            return targetPointsOrdered[index];
            
            List<Point> EndpointsOrdered(Connection connection)
            {
                // Sorting reads GridPoint of each end, so both ends must be attached.
                return connection.EndPoints.OrderBy(p => p.GridPoint.x).ThenBy(p => p.GridPoint.y).ToList();
            }
        }
        
        /// <summary>
        /// Hook called after a train moves along this connection; empty by default.
        /// </summary>
        public virtual void AfterTrainMoved(Train.Train train, float stepLength)
        {
        }
    }

    /// <summary>
    /// Adds the speed index to the base node state.
    /// </summary>
    [Serializable]
    public class SavedConnectionState : SavedNodeState
    {
        public int MaxSpeedIdx;

        protected SavedConnectionState()
        {
        }

        public SavedConnectionState(Connection connection) : base(connection)
        {
            MaxSpeedIdx = connection.MaxSpeedIdx;
        }

        public override void Load(Node toNode, INodeRepository nodeRepository)
        {
            base.Load(toNode, nodeRepository);
            // Nodes that are not connections keep only the base state.
            if (toNode is Connection connection)
            {
                connection.MaxSpeedIdx = MaxSpeedIdx;
            }
        }
    }
}
