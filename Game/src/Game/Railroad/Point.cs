/*
 * Base for rail nodes that sit on one grid point and join Connection objects, forming the point
 * side of the rail graph. It answers the pathing questions trains and routing ask of a point:
 * which connection continues a path, which directions a new track may take, and where a track end
 * stops a train. PathToNextSemaphore walks alternating points and connections until it reaches a
 * dead end, a signal acting from the arrival side, or a repeat. Saved data stores the grid point
 * and connection names; linking pass 1 rebuilds the connection list from the node repository, and
 * pass 2 lets subclasses finish.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Board.Build;
using Game.Train;
using JetBrains.Annotations;
using UnityEngine;
using Utils;

namespace Game.Railroad
{
    public abstract class Point : Node
    {
        public abstract EMaxConnectionsCount MaxConnectionsCount { get; }
        public enum EMaxConnectionsCount
        {
            One,
            Two,
            Many
        }
        
        
        public Vector2 GridPoint {get; set;}
        /// <summary>
        /// Never null here; it always returns the point's own grid position.
        /// </summary>
        public Vector2? GrabbedFrom => GridPoint;
        /// <summary>
        /// A point with a single connection stops a train arriving along it, since there is no way
        /// on. Other cases defer to the base check for inactive nodes.
        /// </summary>
        public override StopReason ShallTrainStopHere(Train.Train train, Node previousNode)
        {
            if ( Connections.Count == 1 && previousNode == Connections.First())
            {
                return StopReason.TrackEnd;
            }
            return base.ShallTrainStopHere(train, previousNode);

        }
        public readonly List<Connection> Connections = new List<Connection>();

        protected Point(Vector2 gridPoint)
        {
            GridPoint = gridPoint;
        }

        /// <summary>
        /// Lazily yields every connection except the one arrived on. With a null from, all
        /// connections are yielded.
        /// </summary>
        public virtual IEnumerable<Connection> GetDirections(Connection from)
        {
            foreach (var c in Connections)
                if (c != from)
                    yield return c;
        }
        /// <summary>
        /// Treats the point as two-way and returns the other of the first two connections. With one
        /// connection, or when from is neither of the first two, the result is null, and the latter
        /// case also logs a warning.
        /// </summary>
        public virtual Connection GetNextInPath(Connection from)
        {
            if (Connections.Count == 1)
                return null;
            if (Connections[0] == from)
                return Connections[1];
            if (Connections[1] == from)
                return Connections[0];
            
            Debug.LogWarning($"{from} connected to {this} but this not connected back but to [{string.Join(",", Connections.Select(c => c?.ToString()))}]");
            return null;
        }
        
        public virtual void AddConnection(Connection connection)
        {
            Connections.Add(connection);
        }

        public virtual void RemoveConnection(Connection connection)
        {
            Connections.Remove(connection);
        }

        /// <summary>
        /// The new connection is appended at the end, so its index can differ from the old one's,
        /// and GetNextInPath only looks at indexes 0 and 1.
        /// </summary>
        public virtual void ReplaceConnection(Connection oldConnection, Connection newConnection)
        {
            Connections.Remove(oldConnection);
            Connections.Add(newConnection);
        }

        /// <summary>
        /// Each round adds the current point and its outgoing connection, then crosses that
        /// connection to the next point. It stops when a connection leads nowhere, at a semaphore
        /// acting from the connection just used (the semaphore is not added), or when a listed
        /// point comes up again. For A–T1–B–T2–S with S facing T2, the result is [A, T1, B, T2].
        /// </summary>
        public List<Node> PathToNextSemaphore(Connection previous)
        {
            Connection initial = null;
            
            // A dead-end point asked with no previous connection starts on its only connection.
            // initial is consumed after the first round.
            if (Connections.Count == 1 && previous == null)
                initial = Connections.First((connection) => connection != null);

            Point point = this;
            var nodes = new List<Node>();
            do
            {
                Connection next;
                if (previous == null && initial != null)
                    next = initial;
                else
                    next = point.GetNextInPath(previous);
                nodes.Add(point);
                if(next != null)
                    nodes.Add(next);
                point = next?.GetNextInPath(point);
                previous = next;
                initial = null;
                
                if(point == null)
                    break;
                if (point is Semaphore semaphore && semaphore.IsActingFrom(previous))
                    break;
            }
            while(!nodes.Contains(point));

            return nodes;
        }

        public virtual bool IsDestinationForRouting(Connection incomingConnection)
        {
            return false;
        }
        
        public virtual bool IsBfsTerminal(Connection incomingConnection)
        {
            return false;
        }

        public virtual void OnBulldozedIrreversibly()
        {
        }

        /// <summary>
        /// Limits which directions a new track may take at this point. One: any direction while no
        /// track is attached, else only that track's direction. Two: any direction with no
        /// connection; with one, its direction plus the non-sharp turns continuing from its
        /// opposite; with two, just their directions. Many: any direction.
        /// </summary>
        public virtual IEnumerable<GridDirection> PossibleTrackDirections()
        {
            switch (MaxConnectionsCount)
            {
                case EMaxConnectionsCount.One:
                    var connectedTrack = Connections.OfType<Track>().FirstOrDefault();
                    if (connectedTrack == null)
                        foreach (var dir in GridDirection.AllDirections)
                            yield return dir;
                    else
                        yield return connectedTrack.GridDirectionAt(GridPoint);
                    break;
                
                case EMaxConnectionsCount.Two:
                    switch (Connections.Count)
                    {
                        case 0:
                            foreach (var dir in GridDirection.AllDirections)
                                yield return dir;
                            break;
                        
                        case 1:
                            var con = Connections.Single();
                            var connectionDirection = con.GridDirectionAt(GridPoint);
                            yield return connectionDirection;
                            
                            foreach (var dir in connectionDirection.Opposite().NonSharpTurns())
                                yield return dir;

                            break;
                        
                        case 2:
                            yield return Connections[0].GridDirectionAt(GridPoint);
                            yield return Connections[1].GridDirectionAt(GridPoint);

                            break;
                    }
                    break;
                case EMaxConnectionsCount.Many:
                    foreach (var dir in GridDirection.AllDirections)
                        yield return dir;
                    break;
            }
        }

        public bool TryClearAllocatedPath(Connection[] connections = null )
        {
            // True means the allocation was released, either through the allocating signal or by a
            // direct reset. Only an Allocated point is considered.
            if (AllocationState != State.Allocated)
                return false;
                    
            // Try find a signal that allocated the path on the connections we provided
            var allocatingSignal = Context.Ctx.Deps.RoutingController.FindAllocatingSignal(
                this, 
                connections ?? Connections.ToArray());

            if (allocatingSignal != null)
            {
                allocatingSignal.Deallocate();
                return true;
            }

            // Seems like there is no allocating signal, but maybe a train has blocked the deallocation?
            // Let's deallocate this state anyways if none of the connections is allocated
            if (Connections.All(c => c.AllocationState == State.Free))
            {
                ResetAllocationState();
                return true;
            }
            else
            {
                // Some connection is still allocated but we can't resolve the reason. Mark this as unclearable
                if (BoardNode is BoardPoint bp)
                {
                    bp.Locked();
                }

                return false;
            }
        }

        [Serializable]
        public abstract class SavedRailNetworkData<TPoint> : ISavedRailNetworkData where TPoint: Point
        {
            protected readonly Vector2 gridPoint;
            protected readonly List<SavedNodeNameReference> connections;

            public abstract Node Create();

            protected SavedRailNetworkData()
            {
            }
            
            /// <summary>
            /// Connections are saved by name so they can be resolved once every node exists again.
            /// </summary>
            protected SavedRailNetworkData(TPoint point)
            {
                gridPoint = point.GridPoint;
                connections = point.Connections.Select(c => new SavedNodeNameReference(c)).ToList();
            }

            /// <summary>
            /// Link and AfterLinked check the node type and then run pass 1 or pass 2. A node's
            /// pass 2 may read links made by other nodes' pass 1, as Platform's does.
            /// </summary>
            public void Link(Node node)
            {
                var point = node as TPoint;
                if (point == null)
                    throw new ArgumentException($"Non-matching type {node} vs {typeof(TPoint)}");

                LinkPass1(point);
            }

            /// <summary>
            /// Clears the list first so linking replaces it. Names that resolve to nothing, or to a
            /// node that is not a Connection, are dropped.
            /// </summary>
            public virtual void LinkPass1(TPoint point)
            {
                point.Connections.Clear();
                connections
                    .Select(c => c.GetNode())
                    .OfType<Connection>()
                    .ForEach(node => point.Connections.Add(node));
            }

            public void AfterLinked(Node node)
            {
                var point = node as TPoint;
                if (point == null)
                    throw new ArgumentException($"Non-matching type {node} vs {typeof(TPoint)}");
                
                LinkPass2(point);
            }

            public virtual void LinkPass2(TPoint point)
            {
            }
        }
    }
}
