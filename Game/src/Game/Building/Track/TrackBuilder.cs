/*
 * Lets the player lay track on the board in two stages: a first action fixes an origin endpoint,
 * then each cursor move searches a grid path from that origin to a destination endpoint.
 * EvaluateTopology runs the nested path search, fills the ghost tracks and the Connector point
 * list, and decides whether building is possible. FinishBuildingAction prices the ghost tracks,
 * builds them and matches track speeds, then either resets the endpoints or chains a new segment
 * from where the last one ended. ClearGhosts tears down both endpoints, their event handlers and
 * the connector, and the next evaluation lazily re-creates the origin.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Board;
using Game.Board.Build;
using Game.Building.Connector;
using Game.Context;
using Game.Placeables;
using Game.Railroad;
using static Game.Score.Wallet;
using UnityEngine;
using UnityEngine.InputSystem;
using Utils;

namespace Game.Building.Track
{
    using AutoBlock = Game.Railroad.AutoBlock;

    public class TrackBuilder : AbstractBuilder<Railroad.Track, BoardTrack, TrackItem>, IConnectorBuilder
    {
        /// <summary>
        /// Speed index used for new tracks, for picking the matching TrackItem and for re-speeding
        /// reused connections and splitting tracks at the endpoints.
        /// </summary>
        public int TrackSpeedIdx { get; set; }

        /// <summary>
        /// Path points from destination back to origin, refilled on each evaluation; null before
        /// the start action and after ClearGhosts.
        /// </summary>
        public IList<Vector2> Connector { get; private set; }
        public bool Visualized { get; set; } = true;
        
        private ConnectorEndpoint connectorOrigin;

        private ConnectorEndpoint connectorDestination;

        private bool selected;

        private Ghosts ghosts;
        private TrackConnectorSearch trackConnectorSearch;

        /// <summary>
        /// Before the start action (or after a clear) the builder's own board object serves as the
        /// ghost; while a connector is being dragged there is none.
        /// </summary>
        public override IBoardObject Ghost => Connector == null ? GetOwnBoardObject() : null;

        public override IList<ConstructionAction> EvaluateConstructionActions(Vector2 gridPoint)
        {
            // The action constructors read builder state (expandedNodes) when they are created, so
            // OnCellEnter runs first.
            OnCellEnter(gridPoint);
            return new List<ConstructionAction>
            {
                new StartBuildingAction(this)
            };
        }

        /// <summary>
        /// Second-stage actions once the origin is fixed.
        /// </summary>
        public IList<ConstructionAction> EvaluateConstructionActions(Vector2 originGridPoint, Vector2 destinationGridPoint)
        {
            OnCellEnter(destinationGridPoint);
            var constructionActions = new List<ConstructionAction>();
            // Finishing is offered only when the cursor has left the origin point; cancelling is
            // offered in every case.
            if (originGridPoint != destinationGridPoint)
            {
                constructionActions.Add(new FinishBuildingAction(this));
            }

            constructionActions.Add(new CancelBuildingAction(this));
            return constructionActions;
        }

        /// <summary>
        /// ghosts and the search exist once per component; ClearGhosts and EvaluateTopology use
        /// ghosts without a null check.
        /// </summary>
        private void Awake()
        {
            ghosts = new Ghosts(this);
            trackConnectorSearch = new TrackConnectorSearch();
        }

        /// <summary>
        /// Path search over grid cells that stops at the first destination reached, within a limit
        /// from the player settings.
        /// </summary>
        private class TrackConnectorSearch : AbstractConnectorSearch<GameGrid.DirectionalVisitedCell>
        {
            protected override bool TerminateOnFirstDestination => true;
            protected override int SearchLimit => PlayerSettings.GetConnectorSearchLimit();

            public GameGrid.DirectionalVisitedCell SearchConnector(ISearchEndpoint origin, ISearchEndpoint destination)
            {
                // A cell counts as the destination when it is the destination cell and the
                // direction back along the path is one the destination allows. Example: entering
                // the destination while moving east gives west, which must be in SearchDirections.
                return SearchConnector(origin, visitedCell => visitedCell.GridCell.Equals(destination.GridCell) && destination.SearchDirections.Contains(visitedCell.VisitDirection.Opposite()));
            }

            public override HashSet<GridDirection> PossibleOutConnectorDirections(GridCell gridCell)
            {
                // The internal enumeration can yield one direction twice (end-point directions
                // plus the line's azimuths); the set keeps one copy.
                var possibleDirections = new HashSet<GridDirection>();
                foreach (var gridDirection in PossibleOutConnectorDirectionsInternal(gridCell))
                {
                    if (!IsCrossingUncrossable(gridCell, gridDirection))
                    {
                        possibleDirections.Add(gridDirection);
                    }
                }
                return possibleDirections;
            }

            private IEnumerable<GridDirection> PossibleOutConnectorDirectionsInternal(GridCell gridCell)
            {
                var gridPoint = gridCell.GetPoint();
                var nodes = GetNodesAt(gridPoint);
                var point = nodes.Point;
                var autoBlock = nodes.AutoBlock;
                var track = nodes.Track;

                // Cells with prohibitive railroad nodes offer no way out at all.
                if (nodes.RailroadNodesProhibitive != null)
                {
                    yield break;
                }

                // An auto block takes precedence over a platform track when both are at the point.
                if (autoBlock != null || track?.IsAssignedAsPlatform == true)
                {
                    var connection = autoBlock != null ? (Connection) autoBlock : track;
                    var bendingLine = autoBlock != null ? autoBlock.BendingLine : track.BendingLine;
                    // At an end point of the line the end point's own track directions are offered
                    // as well as the line directions.
                    if (bendingLine.EndPointGridPoints.Contains(gridPoint))
                    {
                        foreach (var gridDirection in connection.EndPointAt(gridPoint).PossibleTrackDirections())
                        {
                            yield return gridDirection;
                        }
                    }

                    // The line's azimuth is read twice, with the default and with false as the
                    // second argument, and each is mapped to a grid direction.
                    yield return GridDirection.AzimuthToDirection(bendingLine.AzimuthAt(gridPoint));
                    yield return GridDirection.AzimuthToDirection(bendingLine.AzimuthAt(gridPoint, false));
                    yield break;
                }

                // A point node limits leaving to its own possible track directions.
                if (point != null)
                {
                    foreach (var gridDirection in point.PossibleTrackDirections())
                    {
                        yield return gridDirection;
                    }

                    yield break;
                }

                // An empty cell allows every direction.
                foreach (var gridDirection in GridDirection.AllDirections)
                {
                    yield return gridDirection;
                }
            }

            private bool IsCrossingUncrossable(GridCell gridCell, GridDirection gridDirection)
            {
                var col = gridCell.Column;
                var row = gridCell.Row;
                
                // cannot go through a wall
                if (IsThroughWall(gridCell, gridDirection))
                {
                    return true;
                }
                
                // Only diagonal moves can cross another connection between cells.
                if (!gridDirection.IsDiagonal())
                {
                    return false;
                }
                
                // Midpoint of the diagonal step. Example: cell (3,4) moving by (1,1) gives
                // (3.5,4.5).
                var crossingGridPoint = new Vector2(col + gridDirection.Column / 2f, row + gridDirection.Row / 2f);
                var crossingNodes = GetNodesAt(crossingGridPoint, 0.5f);
                // Only an auto block or the first platform connection at the midpoint can block
                // the step.
                var crossingConnection = crossingNodes.AutoBlock ?? crossingNodes.PlatformConnections?.FirstOrDefault() as Connection;
                if (crossingConnection == null)
                {
                    return false;
                }
                var connectionDirection = crossingConnection.GridDirectionAt(crossingGridPoint);
                // Running along the connection, in either direction, is allowed; any other
                // diagonal at that midpoint would cross it and is blocked.
                if (Equals(connectionDirection, gridDirection))
                {
                    return false;
                }
                
                if (Equals(connectionDirection.Opposite(), gridDirection))
                {
                    return false;
                }

                return true;
            }

            protected override HashSet<JumpDestination> PossibleJumpDestinations(GridCell gridCell)
            {
                throw new NotImplementedException("Never returns Beyond, should not be called");
            }

            protected override bool IsTraversingPossible(GridCell gridCell)
            {
                var point = GetNodesAt(gridCell.GetPoint()).Point;
                // A cell can be passed through unless it holds a point limited to one connection;
                // an empty cell has no point and passes (null differs from One).
                return point?.MaxConnectionsCount != Railroad.Point.EMaxConnectionsCount.One;
            }

            protected override GameGrid.DirectionalVisitedCell ProcessDestinationReached(GameGrid.DirectionalVisitedCell result, GameGrid.DirectionalVisitedCell destination)
            {
                // The reached destination cell is returned; EvaluateTopology walks its VisitedFrom
                // chain back to the origin.
                return destination;
            }
        }

        protected override void EvaluateTopology(out bool canBuild, out CachedLocalizedString buildingMessage)
        {
            // Defaults mean "cannot build, no message" for every early return.
            buildingMessage = null;
            canBuild = false;
            var gridCell = GridCell;

            if (connectorOrigin == null)
            {
                InitConnectorOrigin();
            }
            // The origin is shown only while the builder is selected.
            connectorOrigin.IsHidden = !selected;

            // Old path and ghosts are dropped so a failed search leaves nothing from the previous
            // cell.
            Connector?.Clear();
            ghosts.Reset();

            // First stage: the origin follows the cursor and building depends only on whether it
            // may be placed there.
            if (connectorDestination == null)
            {
                connectorOrigin.MoveTo(gridCell);
                canBuild = connectorOrigin.IsModificationPossible;
                ghosts.IterationFinished();
                connectorOrigin.PrioritizeOver(ghosts);
                return;
            }
            
            if (gridCell.Equals(connectorOrigin.GridCell)) // connectorEnd cannot be on the same gridPoint as connectorOrigin (connectorStart)
            {
                connectorDestination.IsHidden = true;
                canBuild = false;
                ghosts.IterationFinished();
                return;
            }

            connectorDestination.IsHidden = false;
            connectorDestination.MoveTo(gridCell);

            // The search is skipped when the destination allows no directions.
            var visitedCell = connectorDestination.PossibleDirections.Count > 0 ? trackConnectorSearch.SearchConnector(connectorOrigin, connectorDestination) : null;
            if (visitedCell == null)
            {
                connectorDestination.PrioritizeOver(ghosts);
                // The failure message is set only if the destination was still valid, so an
                // earlier, more specific message is kept.
                if (connectorDestination.IsModificationPossible)
                {
                    connectorDestination.IsModificationPossible = false;
                    connectorDestination.Message = LsConnectionImpossible;
                }
                ghosts.IterationFinished();
                return;
            }

            ghosts.RefreshTracksToBuild(visitedCell);

            // Building needs a valid topology for every ghost track; one failing endpoint makes
            // the whole result false.
            var validTopologyOfTracksToBuild = true;
            foreach (var trackToBuild in ghosts.TracksToBuild)
            {
                ((BuiltTrackEndpoint) trackToBuild.Origin).EvaluateLoop(trackToBuild.Destination);
                ((BuiltTrackEndpoint) trackToBuild.Destination).EvaluateLoop(trackToBuild.Origin);
                validTopologyOfTracksToBuild &= trackToBuild.Origin.IsModificationPossibleByTopology;
                validTopologyOfTracksToBuild &= trackToBuild.Destination.IsModificationPossibleByTopology;
            }
            
            connectorOrigin.DefaultDirection = null;
            connectorDestination.DefaultDirection = null;
            // Walking from destination to origin: the first cell sets the destination's default
            // direction (back along the path), and the origin's default is overwritten by every
            // cell with a visit direction, so it ends as the first step out of the origin.
            // Example: origin A, B, destination C entered moving east gives the destination west
            // and the origin the direction of the step A to B.
            var cell = visitedCell;
            while (cell != null)
            {
                if (connectorDestination.DefaultDirection == null)
                {
                    connectorDestination.DefaultDirection = cell.VisitDirection.Opposite();
                }

                if (cell.VisitDirection.NotNull())
                {
                    connectorOrigin.DefaultDirection = cell.VisitDirection;
                }
                // Connector therefore lists points in order from destination to origin.
                Connector.Add(cell.GridCell.GetPoint());
                cell = (GameGrid.DirectionalVisitedCell)cell.VisitedFrom;
            }
            connectorOrigin.PrioritizeOver(ghosts);
            connectorDestination.PrioritizeOver(ghosts);
            // Only topology is reflected here; FinishBuildingAction also requires the destination
            // to be valid.
            canBuild = validTopologyOfTracksToBuild;
        }

        protected override IModelObject Build()
        {
            throw new NotImplementedException("Access via ConstructionActions");
        }

        /// <summary>
        /// Builds every ghost track in order and returns the first one built, or null if there were
        /// none.
        /// </summary>
        private IModelObject BuildTracks()
        {
            Railroad.Track trackToReturn = null;
            foreach (var trackToBuild in ghosts.TracksToBuild)
            {
                var track = Ctx.Deps.GameBoard.CreateTrack(trackToBuild.BendingGridPoints.ToList(), true, TrackSpeedIdx);
                track.BoardTrack.PlayBuildDustEffect();
                
                Ctx.Deps.ConstructionController.SetBuiltFromInventory(track);
                  
                var origin = (BuiltTrackEndpoint) trackToBuild.Origin;
                var destination = (BuiltTrackEndpoint) trackToBuild.Destination;
                
                // ConnectTrack can return a different track, and the destination must connect to
                // that result, so origin goes first.
                track = origin.ConnectTrack(track);
                destination.ConnectTrack(track);

                // Other connections on switch endpoints are tidied after the new track joins them.
                track.EndPoints.OfType<Switch>().SelectMany(sw => sw.Connections).Where(t => t != track).ToList().ForEach(
                    connection => { Ctx.Deps.GameBoard.SanitizeTrivialSwitches(connection); });
                
                if (trackToReturn == null)
                {
                    trackToReturn = track;
                }
            }
            Deps.EventManager.TriggerEvent(Deps.EventManager.TrackBuilt, trackToReturn);

            // The search state is cleared after building so the next search starts fresh.
            trackConnectorSearch.Clear();
            base.Build();
            return trackToReturn;
        }

        /// <summary>
        /// Runs after BuildTracks; splits existing tracks at both endpoints and sets reused
        /// connections to the builder's speed.
        /// </summary>
        private void MatchTrackSpeed()
        {
            SplitTrackIfNeeded(connectorOrigin.GridCell.GetPoint());
            SplitTrackIfNeeded(connectorDestination.GridCell.GetPoint());

            // Splits a track running through the point with a switch, except platform tracks,
            // tracks already at this speed, and points that are already a track end.
            void SplitTrackIfNeeded(Vector2 splitPoint)
            {
                var track = GameBoard.GetObject<BoardTrack>(splitPoint)?.Track;
                if (track == null)
                {
                    return;
                }

				if (track.IsAssignedAsPlatform)
				{
					return;
				}
				
                if (track.MaxSpeedIdx == TrackSpeedIdx)
                {
                    return;
                }

                if (track.EndPointGridPoints.Contains(splitPoint))
                {
                    return;
                }

                Ctx.Deps.GameBoard.SplitTrackWithSwitch(splitPoint, track);
            }
            
            // Only active, uncleared reused connections with a different speed change; the event
            // reports old and new speeds from Connection.Speeds.
            foreach (var connection in ghosts.ReusedConnections)
            {
                if (!connection.BoardNode.IsCleared && connection.MaxSpeedIdx != TrackSpeedIdx  && connection.Active)
                {
                    var prevSpeedIdx = connection.MaxSpeedIdx;
                    connection.MaxSpeedIdx = TrackSpeedIdx;
                    connection.BoardNode.Refresh();
                    Ctx.Deps.EventManager.TriggerConnectionSpeedChanged(connection, Connection.Speeds[prevSpeedIdx], Connection.Speeds[TrackSpeedIdx]);
                    Ctx.Deps.GameBoard.SanitizeTrivialSwitches(connection);
                }
            }
        }
        
        /// <summary>
        /// Handler for endpoint direction changes; re-evaluates so the path follows the new
        /// direction.
        /// </summary>
        private void UpdateGhost()
        {
            Evaluate(true);
        }
        
        /// <summary>
        /// The two Deselect handlers keep at most one endpoint selected: selecting one deselects
        /// the other.
        /// </summary>
        private void DeselectConnectorOrigin()
        {
            connectorOrigin?.Deselect();
        }
        
        private void DeselectConnectorDestination()
        {
            connectorDestination?.Deselect();
        }
        
        /// <summary>
        /// Costs come from each action's EventualResult, so the builder exposes none of its own.
        /// </summary>
        public override int? AmountToPay => null;
        
        public override Tuple<IBuildingItem, int> ItemsToBuy => throw new InvalidOperationException("Use BuildAction.EventualResult");

        public override Tuple<IBuildingItem, int> ItemsToRefund => throw new InvalidOperationException("Use BuildAction.EventualResult");

        public override void OnBuildingFinished()
        {
            // Endpoints and ghosts are removed before the base finishes.
            ClearGhosts();
            base.OnBuildingFinished();
        }

        public override void Select()
        {
            selected = true;
            if (connectorOrigin == null)
            {
                // The origin is created lazily and shown on selection.
                InitConnectorOrigin();
            }
            connectorOrigin.IsHidden = false;
        }

        public override void Deselect()
        {
            selected = false;
            // Deselection removes the endpoints, ghosts and connector completely.
            ClearGhosts();
        }

        protected override ISet<Node> GetExpandedNodes()
        {
            var nodes = ghosts.ExpandedNodes();
            // Each TrackEnd adds its single connection; Single throws unless it has exactly one.
            nodes.OfType<TrackEnd>().Select(trackEnd => trackEnd.Connections.Single()).ToHashSet().ForEach((connection) => nodes.Add(connection));
            return nodes;
        }

        private void InitConnectorOrigin()
        {
            connectorOrigin = new ConnectorEndpoint(this, GridCell);
            // An origin created while unselected starts hidden.
            if (!selected)
            {
                connectorOrigin.IsHidden = true;
            }
            var connectorMark = new EndpointMarkPlaceable(connectorOrigin, "Assets/Prefabs/Building/Connector Endpoint Mark.prefab");
            Ctx.Deps.PlaceableController.PlaceCoroutine(connectorMark);
            // Both handlers are removed in ClearGhosts before the field is nulled, so a discarded
            // endpoint no longer triggers re-evaluation.
            connectorOrigin.DirectionChanged += UpdateGhost;
            connectorOrigin.Selected += DeselectConnectorDestination;
        }

        private void InitConnectorDestination()
        {
            // The destination is created at the current cell and always draws a connector.
            connectorDestination = new ConnectorEndpoint(this, GridCell) { HasConnector = true };
            var connectorMark = new EndpointMarkPlaceable(connectorDestination, "Assets/Prefabs/Building/Connector Endpoint Mark.prefab");
            Ctx.Deps.PlaceableController.PlaceCoroutine(connectorMark);
            connectorDestination.DirectionChanged += UpdateGhost;
            connectorDestination.Selected += DeselectConnectorOrigin;
        }

        private void InitConnector()
        {
            // The list is created empty; EvaluateTopology fills it on a successful search.
            Connector = new List<Vector2>();
            var connector = new BuilderConnectorPlaceable(this, ConnectorType.Highlight);
            Ctx.Deps.PlaceableController.PlaceCoroutine(connector);
        }

        /// <summary>
        /// Resets to the state before the start action; the next evaluation or Select re-creates
        /// the origin.
        /// </summary>
        public void ClearGhosts()
        {
            if (connectorOrigin != null)
            {
                connectorOrigin.Clear();
                connectorOrigin.DirectionChanged -= UpdateGhost;
                connectorOrigin.Selected -= DeselectConnectorDestination;
                connectorOrigin = null;
            }
            
            if (connectorDestination != null)
            {
                connectorDestination.Clear();
                connectorDestination.DirectionChanged -= UpdateGhost;
                connectorDestination.Selected -= DeselectConnectorOrigin;
                connectorDestination = null;
            }

            ghosts.Clear();
            Connector = null;
        }

        public IEnumerable<GridDirection> PossibleConnectorEndpointDirections(GridCell endPointGridCell)
        {
            var point = endPointGridCell.GetPoint();
            // A track end restricts directions to continuing its track: the track's own direction
            // at the point, plus the non-sharp turns of its opposite, intersected with what the
            // search allows.
            var trackEnd = trackConnectorSearch.GetNodesAt(point).Point as TrackEnd;
            if (trackEnd == null)
            {
                return trackConnectorSearch.PossibleOutConnectorDirections(endPointGridCell);
            }
            
            var direction = trackEnd.Connections.Single().GridDirectionAt(point);
            return trackConnectorSearch.PossibleOutConnectorDirections(endPointGridCell).Intersect(
                direction.Opposite().NonSharpTurns().Concat(new[] { direction }));
        }

        protected override TrackItem GetBuildingItem()
        {
            // Single throws unless exactly one TrackItem has this speed index.
            return Ctx.Deps.BuildingItemRepository.GetItems<TrackItem>().Single(trackItem => trackItem.TrackSpeedIdx == TrackSpeedIdx);
        }

        private class StartBuildingAction : ConstructionAction
        {
            public override Type ActionType => Type.Build;
            public override Mode OperationMode => Mode.MultiStageStart;
            
            public override InputAction InputAction { get; set; }
            public override string FontIcon => "\uF061";
            public override CachedLocalizedString ActionDescription => Ctx.Deps.LocalizationController.LsBuild;
            
            /// <summary>
            /// Starting costs nothing; it is executable only where the origin may be placed.
            /// </summary>
            public override ExecutionResult EventualResult => new(
                executable: trackBuilder.connectorOrigin.IsModificationPossible,
                message: trackBuilder.connectorOrigin.Message,
                balanceChange: new BalanceChange(moneyChange: 0),
                constructionPlace: expandedNode);
            
            public override FMODUnity.EventReference SuccessSound { get; } = FMODUnity.RuntimeManager.PathToEventReference("event:/Dispatcher board/construction/build");

            private readonly TrackBuilder trackBuilder;
            private ExecutionResult eventualResult;
            private readonly Node expandedNode;

            public StartBuildingAction(TrackBuilder trackBuilder)
            {
                this.trackBuilder = trackBuilder;

                // The first expanded node is taken when the action is created.
                expandedNode = this.trackBuilder.expandedNodes?.FirstOrDefault();
            }

            public override ExecutionResult ExecuteInternal()
            {
                // Re-evaluates so the result reflects the current cell, not the state at
                // construction.
                trackBuilder.Reevaluate();
                var executionResult = EventualResult;
                if (!executionResult.Executable)
                {
                    return executionResult;
                }

                // From here evaluations take the second-stage path because a destination exists.
                trackBuilder.connectorOrigin.HasConnector = true;
                trackBuilder.InitConnectorDestination();
                trackBuilder.InitConnector();
                
                return executionResult;
            }
        }
        private class FinishBuildingAction : ConstructionAction
        {
            public override Type ActionType => Type.Build;
            /// <summary>
            /// Fixed at construction: MultiStageFinish when the destination is on a node, otherwise
            /// MultiStageContinuation.
            /// </summary>
            public override Mode OperationMode { get; }
            public override InputAction InputAction { get; set; }
            public override string FontIcon => "\uF340";
            public override CachedLocalizedString ActionDescription => Ctx.Deps.LocalizationController.LsBuild;

            public override ExecutionResult EventualResult
            {
                get
                {
                    var builtItem = trackBuilder.GetBuildingItem();
                    // Charges the full ghost length of the selected item; each reused item is
                    // refunded and its amount charged in the new item. Example: length 5 and 2
                    // reused gives -7 of the new item and +2 of the old.
                    var balanceChange = new BalanceChange(builtItem, -trackBuilder.ghosts.TotalLength);
                    foreach (var (item, amount) in trackBuilder.ghosts.ReusedBuildingItems)
                    {
                        balanceChange += new BalanceChange(item, amount);
                        balanceChange -= new BalanceChange(builtItem, amount);
                    }
                    // Money change for re-speeding reused auto blocks to the new item's speed is
                    // added as well.
                    balanceChange += new BalanceChange(trackBuilder.ghosts.ReusedConnections.OfType<AutoBlock>().Sum(autoBlock => Ctx.Deps.GameControllers.Wallet.ConnectionSpeedChangeBalance(autoBlock, builtItem.TrackSpeedIdx)));

                    return new ConstructionAction.ExecutionResult(
                        executable: trackBuilder.connectorDestination.IsModificationPossible && trackBuilder.CanBuild,
                        message: trackBuilder.connectorOrigin.Message ?? trackBuilder.connectorDestination.Message ?? trackBuilder.buildingMessage,
                        balanceChange: balanceChange,
                        constructionPlace: expandedNode);
                }
            }
            
            public override FMODUnity.EventReference SuccessSound { get; } = FMODUnity.RuntimeManager.PathToEventReference("event:/Dispatcher board/construction/build");
            private readonly FMODUnity.EventReference finishSound = FMODUnity.RuntimeManager.PathToEventReference("event:/Dispatcher board/construction/connector_finish");
            
            private readonly TrackBuilder trackBuilder;
            private ExecutionResult eventualResult;
            private readonly IModelObject expandedNode;

            public FinishBuildingAction(TrackBuilder trackBuilder)
            {
                this.trackBuilder = trackBuilder;
                expandedNode = this.trackBuilder.expandedNodes?.LastOrDefault();
                OperationMode = this.trackBuilder.connectorDestination.IsOnNode ? Mode.MultiStageFinish : Mode.MultiStageContinuation;
            }

            public override ExecutionResult ExecuteInternal()
            {
                trackBuilder.Reevaluate();
                var executionResult = EventualResult;
                if (!executionResult.Executable)
                {
                    return executionResult;
                }

                var builtRailroadObject = trackBuilder.BuildTracks();
                // Speed matching runs after building so it sees the new tracks.
                trackBuilder.MatchTrackSpeed();
                // Ending on a node finishes the drag and starts a fresh origin at the current
                // cell.
                if (trackBuilder.connectorDestination.IsOnNode)
                {
                    trackBuilder.ClearGhosts();
                    trackBuilder.InitConnectorOrigin();
                    if (builtRailroadObject != null)
                    {
                        FMODUnity.RuntimeManager.PlayOneShot(finishSound, builtRailroadObject.BoardObject.GameObject.transform.position);
                    }
                }
                else
                {
                    // Otherwise both endpoints move to the current cell so the next segment
                    // continues from where this one ended.
                    trackBuilder.connectorOrigin.MoveTo(trackBuilder.GridCell);
                    trackBuilder.connectorDestination.MoveTo(trackBuilder.GridCell);
                }

                // The result is executable, keeping the evaluated message and balance and adding
                // the built object.
                return new ExecutionResult(true, executionResult.Message, executionResult.BalanceChange, expandedNode, builtRailroadObject);
            }
        }
        
        private class CancelBuildingAction : ConstructionAction
        {
            public override Type ActionType => Type.Cancel;
            public override Mode OperationMode => Mode.MultiStageFinish;
            public override InputAction InputAction { get; set; }
            public override string FontIcon => "\uF00D";

            /// <summary>
            /// Cancelling is always executable and free.
            /// </summary>
            public override ExecutionResult EventualResult => new(executable: true, message: null, balanceChange: new BalanceChange(moneyChange: 0));

            public override CachedLocalizedString ActionDescription { get; } = Ctx.Deps.LocalizationController.LsCancel;
            
            public override FMODUnity.EventReference SuccessSound { get; } = FMODUnity.RuntimeManager.PathToEventReference("event:/Dispatcher board/construction/cancel");
            
            private readonly TrackBuilder trackBuilder;

            public CancelBuildingAction(TrackBuilder trackBuilder)
            {
                this.trackBuilder = trackBuilder;
            }

            public override ExecutionResult ExecuteInternal()
            {
                // Drops all endpoints, ghosts and the connector without building anything.
                trackBuilder.ClearGhosts();
                return EventualResult;
            }
        }
    }
}
