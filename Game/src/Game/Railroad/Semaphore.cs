/*
 * A signal point on the rail network that guards one side of itself. It tracks whether it is
 * acting, its current route, and a queue of pending auto-route destinations, and it raises an
 * event when a train enters an occupied block. The guarded side is derived from GridDirection:
 * ActingFrom is the connection whose azimuth from the signal equals the opposite of the facing.
 * Routing, stopping and occupancy checks all key off that connection. The auto-route linked list
 * also stores the perpetual route: while perpetualAutoRoute is set, its first entry is the
 * perpetual destination. Layout data (type, facing, lock) and runtime state are saved separately.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Board;
using Game.Board.Build;
using Game.Building;
using Game.Building.PerpetualCircuit;
using Game.Building.ShuntingCircuit;
using Game.Context;
using Game.Train;
using Utils;
using UnityEngine;

namespace Game.Railroad
{
    public class Semaphore : Point, IGrabbableModelObject, IFocusViewModel
    {
        public enum SemaphoreType
        {
            Manual,
            Auto,
            Shunting,
            Standby,
        }
        
        [Serializable]
        public class SavedRailNetworkData : SavedRailNetworkData<Semaphore>
        {
            private readonly SemaphoreType type;
            private readonly GridDirection facing;
            private readonly bool locked;

            private SavedRailNetworkData() { }

            public SavedRailNetworkData(Semaphore semaphore) : base(semaphore)
            {
                type = semaphore.Type;
                facing = semaphore.GridDirection;
                locked = semaphore.Locked;
            }

            public override Node Create()
            {
                return new Semaphore(gridPoint, facing, type) { Locked = locked };
            }
        }
        
		/// <summary>
		/// At most two connections: the front one on the acting side and the rear one.
		/// </summary>
		public override EMaxConnectionsCount MaxConnectionsCount => EMaxConnectionsCount.Two;
		public SemaphoreType Type;
        private GridDirection gridDirection;
        public GridDirection GridDirection
        {
            get => gridDirection;
            set
            {
                // Assigning the current direction skips the board refresh.
                if (value == gridDirection)
                    return;
                gridDirection = value;

                if (BoardSemaphore != null)
                    BoardSemaphore.RefreshDirection();
            }
        }

        public BoardSemaphore BoardSemaphore => (BoardSemaphore)BoardNode;
        public override float Length => 0;
        public bool IsActing = true;
        public Connection CurrentRouteTo;
        /// <summary>
        /// Returns the connection that lines up with the side opposite the facing, or null when
        /// none does. Azimuths are compared with exact float equality.
        /// </summary>
        public Connection ActingFrom
        {
            get
            {
                foreach (var connection in Connections)
                {
                    float azimuth = connection.AzimuthFrom(this);
                    float? opposite = GridDirection.Opposite().GetAzimuth();
                    if (azimuth == opposite)
                    {
                        return connection;
                    }
                }

                return null;
            }
        }

        public override State AllocationState
        {
            set
            {
                // Freeing the signal resets it to acting, drops its current route and stops any
                // linked perpetual circuit. Every assignment, free or not, deselects the board
                // view before the base setter runs.
                if (value == State.Free)
                {
                    IsActing = true;
                    CurrentRouteTo = null;
                    if (this.PerpetualCircuit != null)
                    {
                        this.PerpetualCircuit.Executing = false;
                    }
                }
                
                BoardSemaphore?.Deselect();
                base.AllocationState = value;
            }
        }

        /// <summary>
        /// While true, the first node of autoRouteQueue is the perpetual destination.
        /// </summary>
        private bool perpetualAutoRoute;

        private Semaphore(Vector2 gridPoint, GridDirection direction, SemaphoreType type) : base(gridPoint)
		{
            Type = type;
            GridDirection = direction;
		}

        public Semaphore(Vector2 point, GridDirection direction, SemaphoreType type, BoardSemaphore boardSemaphore) : this(point, direction, type)
        {
            // Without a valid board view the signal keeps no BoardNode and skips board
            // initialisation.
            if (!boardSemaphore.NotNull())
                return;
            BoardNode = boardSemaphore;
            boardSemaphore.InitSemaphore(point);
        }

        /// <summary>
        /// Writes the backing field rather than the property, so no refresh fires, reads the
        /// rotation the board view would have, then restores the field. Requires a board view.
        /// </summary>
        public Quaternion GetQuaternionTowardsDirection(GridDirection gridDirection)
        {
            GridDirection opposite = this.gridDirection;
            this.gridDirection = gridDirection;
            Quaternion outRotation = BoardSemaphore.GetRotatingQuaternion();
            this.gridDirection = opposite;
            return outRotation;
        }

        public override string GetNamePrefix() => "Signal";

        public bool IsActingFrom(Connection connection) => connection == ActingFrom;

        public List<Node> PathToNextSemaphore()
        {
            Connection fromConnection = ActingFrom;
            return PathToNextSemaphore(fromConnection);
        }

        public override void AddConnection(Connection connection)
        {
            base.AddConnection(connection);
            // When a second connection arrives and neither lines up with the acting side, the
            // facing is set opposite to the new connection's azimuth. That makes the new
            // connection the one ActingFrom returns.
            if (ActingFrom == null && Connections.Count > 1)
                GridDirection = GridDirection.AzimuthToDirection(connection.AzimuthFrom(this)).Opposite();

            if (BoardSemaphore != null)
                BoardSemaphore.RefreshDirection();
        }

        public override void RemoveConnection(Connection connection)
        {
            // Removing an auto-block connection unlocks the signal; LockEventually locks it when
            // one is attached.
            if (connection is AutoBlock)
            {
                Locked = false;
            }

            base.RemoveConnection(connection);

            if (BoardSemaphore != null)
                BoardSemaphore.RefreshDirection();
        }

        /// <summary>
        /// Skips shunting trains, trains whose head is on the front connection, and signals that
        /// are not acting. Otherwise it walks the path to the next signal and raises
        /// OccupiedSegmentEntered at the first node holding a train with a different board train.
        /// Discontinuous connections other than tunnels are ignored. The event is raised at most
        /// once per entry.
        /// </summary>
        public override void AfterTrainEntered(Train.Train train)
        {
            base.AfterTrainEntered(train);

            if (train.OperationMode == OperationMode.Shunting || IsActingFrom(train.Head))
                return;
            if (!IsActing)
                return;

            foreach (var node in PathToNextSemaphore())
            {
                if (!(node is Tunnel) && node is Connection connection && connection.Discontinuity)
                    continue;
                foreach (var otherTrain in node.Trains)
                {
                    if (otherTrain != train && otherTrain.BoardTrain != train.BoardTrain)
                    {
                        Ctx.Deps.EventManager.TriggerEvent(Ctx.Deps.EventManager.OccupiedSegmentEntered, train, this);
                        return;
                    }
                }
            }
        }

        public bool PartOfAutoBlock() => Locked && ActingFrom is AutoBlock;

        public bool Locked { get; set; }
        public Connection Front => ActingFrom;
        /// <summary>
        /// The connection other than the front one; null when only the front is connected.
        /// </summary>
        public Connection Rear => Connections.SingleOrDefault(Connection => Connection != ActingFrom);

        public virtual void EnqueueAutoRoute(Connection destination)
        {
            EnqueueAutoRouteInternal(destination);
            if (BoardSemaphore != null)
                BoardSemaphore.UpdateQueueNumber();
        }

        private void EnqueueAutoRouteInternal(Connection destination)
        {
            // Queuing another destination ends perpetual mode, and the former perpetual
            // destination stays as an ordinary first entry.
            if (PerpetualAutoRouteTo != null)
                perpetualAutoRoute = false;
            autoRouteQueue.AddLast(destination);
        }

        public void OnConnectionBulldozed(Connection connection)
        {
            if (!AutoRouteQueue.Contains(connection))
                return;

            // Only the first occurrence of the connection is removed, located by position.
            int pos = AutoRouteQueue.ToList().IndexOf(connection);
            RemoveFromAutoRouteQueue(pos);
        }

        public Connection PerpetualAutoRouteTo
        {
            // Returns the first queue entry in perpetual mode and null otherwise. The setter
            // replaces the whole queue with the value, or empties it on null.
            get => perpetualAutoRoute ? autoRouteQueue.First.Value : null;
            set
            {
                autoRouteQueue.Clear();
                if (value != null)
                    autoRouteQueue.AddFirst(value);
                perpetualAutoRoute = value != null;
            }
        }

        public LinkedList<Connection> AutoRouteQueue => autoRouteQueue;

        /// <summary>
        /// The signal ending the route to the last destination queued here, or null with nothing
        /// queued.
        /// </summary>
        public Semaphore PendingRouteNextSemaphore => autoRouteQueue.Count == 0
            ? null
            : Ctx.Deps.Interlocking.GetPathFrom(this, autoRouteQueue.Last.Value, false, true)?.NextSemaphore;
        private readonly LinkedList<Connection> autoRouteQueue = new LinkedList<Connection>();

        /// <summary>
        /// In perpetual mode the destination stays queued so the route repeats; otherwise its first
        /// occurrence is removed.
        /// </summary>
        public void AutoRouteDone(Connection destination)
        {
            if (PerpetualAutoRouteTo == null)
                autoRouteQueue.Remove(destination);
            if (BoardSemaphore != null)
                BoardSemaphore.AutoRouteDone(destination);
        }

        public void ClearAutoRouteQueue()
        {
            // Both branches empty the queue; the setter branch also clears the perpetual flag.
            if (PerpetualAutoRouteTo != null)
                PerpetualAutoRouteTo = null;
            else
                autoRouteQueue.Clear();
        }

        public void RemoveFromAutoRouteQueue(int ordinal)
        {
            // Removing entry 0 in perpetual mode drops the perpetual route entirely.
            if (ordinal == 0 && perpetualAutoRoute)
            {
                PerpetualAutoRouteTo = null;
                return;
            }
            
            // The queue is rebuilt without the given index, which also ends perpetual mode.
            // Example: [A, B, C] with ordinal 1 gives [A, C]; an out-of-range ordinal keeps every
            // entry.
            List<Connection> toKeep = autoRouteQueue.Where((connection, i) => i != ordinal).ToList();
            ClearAutoRouteQueue();
            toKeep.ForEach(EnqueueAutoRouteInternal);

            if (BoardSemaphore != null)
                BoardSemaphore.UpdateQueueNumber();
        }

        /// <summary>
        /// Each access scans all placed shunting circuits; the result is null when none references
        /// this signal.
        /// </summary>
        public ShuntingCircuit ShuntingCircuit => Ctx.Deps.PlaceableController.GetPlaceablesOfType<ShuntingCircuitPlaceable>()
            .FirstOrDefault(p => p.ShuntingCircuit.Semaphore == this)?.ShuntingCircuit;

        public PerpetualCircuit PerpetualCircuit => Ctx.Deps.PlaceableController.GetPlaceablesOfType<PerpetualCircuitPlaceable>()
            .FirstOrDefault(p => p.PerpetualCircuit.Semaphore == this)?.PerpetualCircuit;

        public override ISavedNodeState GetSavedState() => new SavedSemaphoreState(this);

        public override ISavedRailNetworkData GetSavedRailNetworkData() => new SavedRailNetworkData(this);

        public override bool IsDestinationForRouting(Connection incomingConnection) => IsActingFrom(incomingConnection);

        /// <summary>
        /// Shunting signals end a route but do not stop a BFS, which searches on past them.
        /// </summary>
        public override bool IsBfsTerminal(Connection incomingConnection) => IsDestinationForRouting(incomingConnection) && Type != SemaphoreType.Shunting;
			
        public override StopReason ShallTrainStopHere(Train.Train train, Node previousNode)
        {
            // A train coming in from the front connection stops unless the signal is allocated.
            if (ActingFrom == previousNode && AllocationState != State.Allocated)
                return StopReason.Semaphore;
            return base.ShallTrainStopHere(train, previousNode);
        }

        public override IEnumerable<GridDirection> PossibleTrackDirections()
        {
            // A locked signal with a single connection only allows track continuing straight along
            // that connection's axis.
            if (Locked && Connections.Count == 1)
            {
                Connection onlyConnection = Connections.Single();
                GridDirection connectionDirection = onlyConnection.GridDirectionAt(GridPoint);
                yield return connectionDirection;
                yield return connectionDirection.Opposite();
            }
            else
            {
                foreach (var direction in base.PossibleTrackDirections())
                {
                    yield return direction;
                }
            }
        }

        /// <summary>
        /// Re-registers the signal under the new grid point with a name derived from it, and clears
        /// Destroyed.
        /// </summary>
        public void MoveTo(Vector2 gridPoint)
        {
            if (Ctx.Deps.NodeRepository.Contains(this))
                Ctx.Deps.NodeRepository.RemoveNode(this);
            GridPoint = gridPoint;
            SetName(gridPoint.x, gridPoint.y);
            Ctx.Deps.NodeRepository.AddNode(this);
            Destroyed = false;
        }

        /// <summary>
        /// Locks when an auto-block or a platform track is attached; nothing here unlocks it.
        /// </summary>
        public void LockEventually()
        {
            if (Connections.OfType<AutoBlock>().Any())
            {
                Locked = true;
            }

            if (Connections.OfType<Track>().Any(track => track.IsAssignedAsPlatform))
            {
                Locked = true;
            }
        }

        /// <summary>
        /// Returns the last connection on the path to the next signal only if this signal, and
        /// every node on that path, is allocated and the signal is acting.
        /// </summary>
        public Connection GuessRouteTo()
        {
            if (AllocationState != State.Allocated)
                return null;

            if (!IsActing)
                return null;

            List<Node> routeToNextSemaphore = PathToNextSemaphore();

            if (routeToNextSemaphore.Any(node => node.AllocationState != State.Allocated))
                return null;

            return routeToNextSemaphore.OfType<Connection>().Last();
        }

        public override void OnBulldozedIrreversibly()
        {
            base.OnBulldozedIrreversibly();
            
            if (ShuntingCircuit != null)
            {
                ShuntingCircuit.BoardShuntingCircuit.PlayBulldozingAnimation();
                ShuntingCircuit.BoardShuntingCircuit.ShuntingCircuitPlaceable.Destroy();
            }
            
            if (PerpetualCircuit != null)
            {
                PerpetualCircuit.BoardPerpetualCircuit.PlayBulldozingAnimation();
                PerpetualCircuit.BoardPerpetualCircuit.PerpetualCircuitPlaceable.Destroy();
            }
        }

        /// <summary>
        /// Returns true only when a non-acting signal gets released: an auto signal resets its
        /// allocation directly, and any other type releases through TryClearAllocatedPath. For an
        /// acting signal the branch depends on state. A manual signal is deallocated by the manual
        /// routing controller. Otherwise an allocated path is deleted, or the first queued
        /// destination is dropped, or the path is deleted. Each branch plays its sound.
        /// </summary>
        public bool Deallocate()
        {
            if (!IsActing)
            {
                if (Type == SemaphoreType.Auto)
                {
                    ResetAllocationState();
                    BoardSemaphore.Refresh();
                    return true;
                }

                if (TryClearAllocatedPath(null))
                    return true;
                return false;
            }
            else if (Type == SemaphoreType.Manual)
            {
                Ctx.Deps.RoutingController.ClearSelection(false);
                Ctx.Deps.GameControllers.ManualRoutingController.DeallocateSemaphore(BoardSemaphore.Semaphore);
                FMODUnity.RuntimeManager.PlayOneShot(BoardSemaphore.ManualRedSound, BoardSemaphore.transform.position);
            }
            else if (AllocationState == State.Allocated)
            {
                Ctx.Deps.RoutingController.DeletePathFromSemaphore(BoardSemaphore.Semaphore);
                FMODUnity.RuntimeManager.PlayOneShot(BoardSemaphore.AutoRedSound, BoardSemaphore.transform.position);
            }
            else if (AutoRouteQueue.Count > 0)
            {
                RemoveFromAutoRouteQueue(0);
                FMODUnity.RuntimeManager.PlayOneShot(BoardSemaphore.QueueDownSound, BoardSemaphore.transform.position);
            }
            else
            {
                Ctx.Deps.RoutingController.DeletePathFromSemaphore(BoardSemaphore.Semaphore);
                FMODUnity.RuntimeManager.PlayOneShot(BoardSemaphore.AutoRedSound, BoardSemaphore.transform.position);
            }

            // Only reached by acting signals, which then report false.
            Ctx.Deps.EventManager.TriggerEvent(Ctx.Deps.EventManager.NodeRightClicked, BoardSemaphore.Semaphore);
            return false;
        }
    }
}
