/*
 * Builds a tunnel in two stages on the board grid. The first build at a cell only records it as
 * the origin, together with any track there. The next build, at another cell, turns the connector
 * path into a tunnel. While a second point is hovered, EvaluatePointTopology runs a grid search
 * from the origin to the current cell. It reduces the path to its end and bend points in
 * tunnelConnector, which is also the list handed to the preview placeable and the source of the
 * price. Start, finish and cancel actions wrap Reevaluate and Build, and cancelling only forgets
 * the origin.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using FMODUnity;
using Game.Board;
using Game.Board.Build;
using Game.Building.Connector;
using Game.Context;
using Game.Placeables;
using Game.Placeables.Items;
using static Game.Score.Wallet;
using UnityEngine;
using UnityEngine.InputSystem;
using Utils;
using Object = UnityEngine.Object;

namespace Game.Building.Tunnel
{
    public class TunnelBuilder : PointBuilder<Railroad.Tunnel, BoardTunnelPortal, TunnelItem>, IConnectorBuilder
    {
        /// <summary>
        /// Null while no origin is chosen. Once it is set, build calls finish a tunnel instead of
        /// starting one, and topology evaluation searches a connector from it.
        /// </summary>
        private Vector2? tunnelOrigin;
        private GridCell tunnelOriginGridCell;
        /// <summary>
        /// Price of the current connector, set by EvaluatePointTopology and reset to 0 in
        /// ClearState; FinishBuildingAction charges its negative.
        /// </summary>
        private int amountToPay;
        /// <summary>
        /// Track found on the hovered cell by the last point evaluation; EvaluateAllocationState
        /// checks whether it permits construction.
        /// </summary>
        private Railroad.Track currentCellTrack;
        /// <summary>
        /// Track on the origin cell when the tunnel was started; it must still be Free when the
        /// tunnel is finished.
        /// </summary>
        private Railroad.Track tunnelOriginTrack;
        private TunnelConnectorSearch tunnelConnectorSearch;
        private TunnelToBuildPlaceable tunnelToBuild;
        /// <summary>
        /// Endpoint and bend points of the searched path, ordered from the destination back to the
        /// origin. The same list instance is given to the preview in Select, and a copy is given to
        /// CreateTunnel.
        /// </summary>
        private readonly List<Vector2> tunnelConnector = new List<Vector2>();

        /// <summary>
        /// A cell may carry at most one track and at most one track end, or none of either.
        /// </summary>
        protected override int MinTracks => 0;
        protected override int MaxTracks => 1;
        protected override int MinTrackEnds => 0;
        protected override int MaxTrackEnds => 1;

        /// <summary>
        /// Each track on the cell must be a non-platform track whose end lies at this grid point.
        /// With no tracks the condition holds, since All is true on an empty list.
        /// </summary>
        protected override Predicate<IList<Railroad.Track>> NecessaryTrackLayoutCondition =>
            tracks => tracks.All(
                track => !track.IsAssignedAsPlatform
                         && track.EndPointGridPoints.Contains(GridPoint));

        protected override Predicate<Railroad.Node> AlternativeSufficientCondition => null;
        protected override CachedLocalizedString CantBuildByTopologyMessage => LsConnectionImpossible;

        private void Awake()
        {
            tunnelConnectorSearch = new TunnelConnectorSearch();
        }

        /// <summary>
        /// Single-point evaluation: refreshes state for the hovered cell and offers only the start
        /// action.
        /// </summary>
        public override IList<ConstructionAction> EvaluateConstructionActions(Vector2 gridPoint)
        {
            OnCellEnter(gridPoint);
            return new List<ConstructionAction>
            {
                new StartBuildingAction(this)
            };
        }

        public IList<Vector2> Connector => tunnelConnector;
        public bool Visualized { get; set; } = true;

        /// <summary>
        /// Second-stage evaluation: the finish action is offered only when the hovered cell differs
        /// from the origin, and cancel is always offered.
        /// </summary>
        public IList<ConstructionAction> EvaluateConstructionActions(Vector2 originGridPoint, Vector2 destinationGridPoint)
        {
            OnCellEnter(destinationGridPoint);

            var actions = new List<ConstructionAction>();
            if (originGridPoint != destinationGridPoint)
            {
                actions.Add(new FinishBuildingAction(this));
            }

            actions.Add(new CancelBuildingAction(this));
            return actions;
        }

        public override void Select()
        {
            base.Select();
            
            // The old preview is destroyed before a new one is created over tunnelConnector, so a
            // selection has at most one preview.
            tunnelToBuild?.Destroy();
            tunnelToBuild = new TunnelToBuildPlaceable(tunnelConnector);
            Deps.PlaceableController.PlaceCoroutine(tunnelToBuild);
        }

        public override void Deselect()
        {
            base.Deselect();

            // With no origin the preview is left in place; Select or OnBuildingFinished destroys
            // it later.
            if (tunnelOrigin == null)
                return;

            tunnelOrigin = null;
            tunnelToBuild.Destroy();
            tunnelToBuild = null;
            tunnelOriginTrack = null;
        }

        protected override Railroad.Node GetExpandedNode()
        {
            // SingleOrDefault yields null for a cell with no board node and throws if the cell
            // holds more than one.
            return GetBoardNodes().SingleOrDefault()?.Node;
        }

        protected override void EvaluateTopology(out bool canBuildByTopology, out CachedLocalizedString buildingMessageByTopology)
        {
            // Hides the preview before evaluating, so it is shown again only when
            // EvaluatePointTopology reaches its successful end.
            tunnelToBuild?.Hide();
            base.EvaluateTopology(out canBuildByTopology, out buildingMessageByTopology);
        }

        protected override void EvaluatePointTopology(out bool canBuild, out CachedLocalizedString buildingMessage)
        {
            // Starts from failure, so each early return keeps the connection-impossible message.
            canBuild = false;
            buildingMessage = LsConnectionImpossible;
            tunnelToBuild?.Hide();

            var objects = GetBoardNodes().ToList();
            currentCellTrack = objects.OfType<BoardTrack>().ToList().FirstOrDefault()?.Track;

            // don't build if there are other nodes than the track on the current cell
            if (objects.Any(boardNode => boardNode != currentCellTrack?.BoardNode))
            {
                return;
            }

            // First stage: any cell that passed the node check may become the origin, with no
            // search and no price.
            if (tunnelOrigin == null)
            {
                canBuild = true;
                buildingMessage = null;
                return;
            }

            // A tunnel needs two distinct cells, so hovering the origin fails.
            if (tunnelOrigin.Equals(CurrentGridPoint))
            {
                return;
            }

            // Endpoints are rebuilt on every evaluation, so their allowed directions reflect the
            // current board.
            var destination = tunnelConnectorSearch.SearchConnector(new ConnectorEndpoint(tunnelOriginGridCell), new ConnectorEndpoint(GridCell));
            // Cleared before the result is checked, so a failed search outside the editor leaves
            // the connector empty.
            tunnelConnector.Clear();

            if (destination == null)
            {
                // Outside the editor an unreachable cell fails. In the editor, a straight
                // two-point connector is used instead.
                if (!InEditor)
                {
                    return;
                }

                tunnelConnector.Add(tunnelOriginGridCell.GetPoint());
                tunnelConnector.Add(GridCell.GetPoint());
            }
            else
            {
                // Walks from the destination back along VisitedFrom. It keeps the destination, any
                // cell with no VisitDirection, and each cell whose entry direction differs from
                // that of the cell after it, which is each bend. Example: origin (0,0), a path
                // along x to (3,0), then along y to (3,2). (3,1) shares its direction with (3,2)
                // and is dropped; (3,0) is kept because the direction changes there; (2,0) and
                // (1,0) are dropped. The result is (3,2), (3,0), (0,0).
                GridDirection direction = null;
                var visited = destination;
                while (visited != null)
                {
                    var visitedGridCell = visited.GridCell;
                    if (Equals(visited, destination))
                    {
                        tunnelConnector.Add(visitedGridCell.GetPoint());
                    }
                    else
                    {
                        if (visited.VisitDirection == null)
                        {
                            tunnelConnector.Add(visitedGridCell.GetPoint());
                        }
                        else
                        {
                            if (!visited.VisitDirection.Equals(direction))
                            {
                                tunnelConnector.Add(visitedGridCell.GetPoint());
                            }
                        }
                    }

                    direction = visited.VisitDirection;
                    visited = (GameGrid.DirectionalVisitedCell) visited.VisitedFrom;
                }
            }

            tunnelToBuild.Show();
            // The price depends on the geometric length of the reduced connector, passed to the
            // building item's Price.
            amountToPay = GetBuildingItem().Price(BoardTunnel.GeometricLength(tunnelConnector));
            
            canBuild = true;
            buildingMessage = null;
        }

        protected override void EvaluateAllocationState(out bool canBuild, out CachedLocalizedString buildingMessage)
        {
            canBuild = false;
            buildingMessage = null;
            
            // && binds tighter than ||. The check fails if the hovered track exists and does not
            // permit construction, or if the origin track exists and is no longer Free.
            if (currentCellTrack != null && !currentCellTrack.StatePermitsConstruction
                || tunnelOriginTrack != null && tunnelOriginTrack.AllocationState != Railroad.Node.State.Free)
            {
                buildingMessage = UnsuitableAllocationStateMessage;
                canBuild = false;
                return;
            }

            canBuild = true;
        }

        /// <summary>
        /// No items are bought or refunded; the only cost is the money amount below.
        /// </summary>
        public override Tuple<IBuildingItem, int> ItemsToBuy => null;
        public override Tuple<IBuildingItem, int> ItemsToRefund => null;
        public override int? AmountToPay => amountToPay;

        protected override Railroad.Tunnel BuildInEmptySpace()
        {
            // Two-stage rule shared with BuildOnTrack: with no origin, the call records one and
            // returns null; otherwise it builds the tunnel.
            if (tunnelOrigin == null)
            {
                StartTunnel(null);
                return null;
            }

            return BuildTunnel();
        }

        protected override Railroad.Tunnel BuildOnTrack(Railroad.Track track)
        {
            if (tunnelOrigin == null)
            {
                StartTunnel(track);
                return null;
            }

            return BuildTunnel();
        }

        /// <summary>
        /// Stores the cell and the optional track as the origin; nothing is placed on the board
        /// yet.
        /// </summary>
        private void StartTunnel(Railroad.Track track)
        {
            Debug.LogFormat("Starting tunnel: {0}", GridPoint);
            tunnelOrigin = GridPoint;
            tunnelOriginGridCell = GridCell;
            tunnelOriginTrack = track;
        }

        private Railroad.Tunnel BuildTunnel()
        {
            Debug.LogFormat("Building tunnel: {0}", GridPoint);

            // Passes a copy of the connector, so later clearing during evaluation does not change
            // the list given here.
            var tunnel = GameBoard.CreateTunnel(tunnelConnector.ToList());
            
            // Endpoints are activated first, then each portal is joined to any track on its cell.
            // Only after those connections are the endpoint board nodes refreshed.
            tunnel.EndPoints.ForEach(point => point.Active = true);

            foreach (var tunnelPortal in tunnel.TunnelPortals)
            {
                UpdateEndpoint(tunnelPortal);
            }
        
            tunnel.EndPoints.ForEach(point =>
            {
                point.BoardNode.Refresh();
            });
            
            tunnel.BoardTunnel.PortalsConnectorVisible = true;

            // Returns to the first stage, so the next build starts a new tunnel.
            tunnelOrigin = null;
            tunnelOriginTrack = null;
            tunnelToBuild.Hide();

            tunnel.TunnelPortals.ForEach(portal => portal.BoardTunnelPortal.PlayBuildingAnimation());
            
            Ctx.Deps.EventManager.TriggerTunnelBuilt(tunnel);

            return tunnel;
        }

        /// <summary>
        /// Joins a portal to the track already on its cell. A track end at that point is first
        /// removed from the node model and from the board, and then the portal is connected to the
        /// track.
        /// </summary>
        private void UpdateEndpoint(Railroad.TunnelPortal tunnelPortal)
        {
            var gridCell = GameGrid.GetGridCell(tunnelPortal.GridPoint);
            
            // if the tunnel endpoint is on an empty cell, it has nothing to connect
            if (gridCell.TrackSegmentsCount() == 0)
            {
                return;
            }
                
            var refreshedBoardTrack = gridCell.GetBoardTrack();
            if (refreshedBoardTrack != null)
            {
                var refreshedTrackEnd = Railroad.Node.RemoveTrackEnd(refreshedBoardTrack.Track, gridCell.GetPoint());
                if (refreshedTrackEnd != null)
                {
                    GameGrid.GameBoard.RemoveTrackEnd(refreshedTrackEnd);
                }
            }
            
            var currentBoardTrack = refreshedBoardTrack;
            
            Railroad.Node.Connect(tunnelPortal, currentBoardTrack.Track);
        }

        protected override void ClearState()
        {
            base.ClearState();

            // Resets the price together with the base state.
            amountToPay = 0;
        }

        /// <summary>
        /// Destroys the preview when building ends; Select creates a fresh one.
        /// </summary>
        public override void OnBuildingFinished()
        {
            tunnelToBuild?.Destroy();
            tunnelToBuild = null;
        }

        /// <summary>
        /// Grid search used for the connector. It stops at the first accepted destination and is
        /// bounded by the player's search limit setting.
        /// </summary>
        private class TunnelConnectorSearch : AbstractConnectorSearch<GameGrid.DirectionalVisitedCell>
        {
            /// <summary>
            /// Returned for blocked cells. The same instance is shared across calls, so it must
            /// stay empty.
            /// </summary>
            private readonly HashSet<GridDirection> emptyHashSet = new HashSet<GridDirection>();
            
            protected override bool TerminateOnFirstDestination => true;
            protected override int SearchLimit => PlayerSettings.GetConnectorSearchLimit();

            /// <summary>
            /// A visited cell counts as the destination only when it is the destination cell and
            /// the reverse of its entry direction is one that endpoint allows. A track end allows
            /// one direction, an empty cell allows all, and a cell with another node allows none.
            /// </summary>
            public GameGrid.DirectionalVisitedCell SearchConnector(ISearchEndpoint origin, ISearchEndpoint destination)
            {
                return SearchConnector(origin, visitedCell =>
                    Equals(visitedCell.GridCell, destination.GridCell) &&
                    destination.SearchDirections.Contains(visitedCell.VisitDirection.Opposite()));
            }

            public override HashSet<GridDirection> PossibleOutConnectorDirections(GridCell gridCell)
            {
                var gridPoint = gridCell.GetPoint();
                var nodes = GetNodesAt(gridPoint);
                // Cells holding an auto block or platforms cannot be left in any direction.
                if (nodes.AutoBlock != null)
                {
                    return emptyHashSet;
                }

                if (nodes.Platforms != null)
                {
                    return emptyHashSet;
                }

                var directions = new HashSet<GridDirection>();
                foreach (var gridDirection in GridDirection.AllDirections)
                {
                    // Directions that cross a wall are excluded.
                    if (IsThroughWall(gridCell, gridDirection))
                    {
                        continue;
                    }

                    directions.Add(gridDirection);
                }

                return directions;
            }

            /// <summary>
            /// Every cell may be passed through; blocking comes only from the out-direction rules
            /// above.
            /// </summary>
            protected override bool IsTraversingPossible(GridCell gridCell)
            {
                return true;
            }

            protected override GameGrid.DirectionalVisitedCell ProcessDestinationReached(GameGrid.DirectionalVisitedCell result, GameGrid.DirectionalVisitedCell destination)
            {
                // The reached cell itself is returned, so SearchConnector yields the end of the
                // VisitedFrom chain walked in EvaluatePointTopology.
                return destination;
            }

            protected override HashSet<JumpDestination> PossibleJumpDestinations(GridCell gridCell)
            {
                throw new NotImplementedException("Never returns Beyond, should not be called");
            }
        }

        /// <summary>
        /// First-stage action: costs nothing and, when executable, runs Build while the builder has
        /// no origin.
        /// </summary>
        private class StartBuildingAction : ConstructionAction
        {
            private readonly TunnelBuilder tunnelBuilder;
            private ExecutionResult eventualResult;
            private readonly Railroad.Node expandedNode;

            public StartBuildingAction(TunnelBuilder tunnelBuilder)
            {
                this.tunnelBuilder = tunnelBuilder;
                // Reevaluated in the constructor so that expandedNodes matches the hovered cell
                // before its first node is taken.
                tunnelBuilder.Reevaluate();

                expandedNode = this.tunnelBuilder.expandedNodes?.FirstOrDefault();
            }

            public override Type ActionType => Type.Build;
            public override Mode OperationMode => Mode.MultiStageStart;
            public override FMODUnity.EventReference SuccessSound { get; } = RuntimeManager.PathToEventReference($"event:/Dispatcher board/construction/build");
            public override InputAction InputAction { get; set; }
            public override string FontIcon => "\uF061";
            public override CachedLocalizedString ActionDescription => Ctx.Deps.LocalizationController.LsBuild;
            public override ExecutionResult EventualResult => new ExecutionResult(tunnelBuilder.CanBuild, tunnelBuilder.buildingMessage, new BalanceChange(0), expandedNode, null);

            public override ExecutionResult ExecuteInternal()
            {
                // Reevaluated again because the board may have changed since the action was
                // created.
                tunnelBuilder.Reevaluate();
                var eventualResult = EventualResult;
                if (!eventualResult.Executable)
                {
                    return eventualResult;
                }

                tunnelBuilder.Build();
                return eventualResult;
            }
        }

        /// <summary>
        /// Second-stage action: charges amountToPay, builds the tunnel, plays the finish sound at
        /// the tunnel's position and returns the tunnel in the result.
        /// </summary>
        private class FinishBuildingAction : ConstructionAction
        {
            private readonly TunnelBuilder tunnelBuilder;
            private ExecutionResult eventualResult;
            private readonly IModelObject expandedNode;
            private readonly EventReference finishSound = RuntimeManager.PathToEventReference( "event:/Dispatcher board/construction/connector_finish");

            public FinishBuildingAction(TunnelBuilder tunnelBuilder)
            {
                this.tunnelBuilder = tunnelBuilder;
                tunnelBuilder.Reevaluate();

                // Takes the last expanded node, where the start action takes the first.
                expandedNode = this.tunnelBuilder.expandedNodes?.LastOrDefault();
            }

            public override Type ActionType => Type.Build;
            public override Mode OperationMode => Mode.MultiStageFinish;
            public override FMODUnity.EventReference SuccessSound { get; } = RuntimeManager.PathToEventReference($"event:/Dispatcher board/construction/build");
            public override InputAction InputAction { get; set; }
            public override string FontIcon => "\uF340";
            public override CachedLocalizedString ActionDescription => Ctx.Deps.LocalizationController.LsBuild;
            public override ExecutionResult EventualResult => new ExecutionResult(tunnelBuilder.canBuild, tunnelBuilder.buildingMessage, new BalanceChange(-tunnelBuilder.amountToPay), expandedNode, null);

            public override ExecutionResult ExecuteInternal()
            {
                tunnelBuilder.Reevaluate();
                var eventualResult = EventualResult;
                if (!eventualResult.Executable)
                {
                    return eventualResult;
                }

                var tunnel = tunnelBuilder.Build();
                
                RuntimeManager.PlayOneShot(finishSound, tunnel.BoardObject.GameObject.transform.position);

                return new ExecutionResult(true, eventualResult.Message, eventualResult.BalanceChange, expandedNode, tunnel);
            }
        }

        /// <summary>
        /// Always executable and free.
        /// </summary>
        private class CancelBuildingAction : ConstructionAction
        {
            private readonly TunnelBuilder tunnelBuilder;

            public CancelBuildingAction(TunnelBuilder tunnelBuilder)
            {
                this.tunnelBuilder = tunnelBuilder;
            }

            public override Type ActionType => Type.Cancel;
            public override Mode OperationMode => Mode.MultiStageFinish;
            public override FMODUnity.EventReference SuccessSound { get; } = RuntimeManager.PathToEventReference($"event:/Dispatcher board/construction/cancel");
            public override InputAction InputAction { get; set; }
            public override string FontIcon => "\uF00D";
            public override CachedLocalizedString ActionDescription { get; } = Ctx.Deps.LocalizationController.LsCancel;
            public override ExecutionResult EventualResult => new ExecutionResult(true, null, new BalanceChange(0), null, null);

            public override ExecutionResult ExecuteInternal()
            {
                // Only the origin and its track are cleared; the preview stays until Deselect or
                // OnBuildingFinished.
                tunnelBuilder.tunnelOrigin = null;
                tunnelBuilder.tunnelOriginTrack = null;
                return EventualResult;
            }
        }
    }
}
