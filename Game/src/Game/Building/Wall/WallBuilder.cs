/*
 * Drives placement of walls on the board grid in two stages. The first construction action fixes
 * an origin endpoint at the cursor, and the second moves a destination endpoint. On every
 * evaluation, EvaluateTopology runs WallConnectorSearch between the two endpoints, turns the path
 * found into walls to build through the ghosts, and fills the Connector point list for display.
 * FinishBuildingAction commits those walls through the wall repository, merging them with walls
 * already at the endpoints. ClearGhosts removes both endpoints, their event handlers and the
 * connector, and the Init methods recreate them, so StartBuildingAction must execute before
 * anything reads connectorDestination or Connector.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FMODUnity;
using Game.Board;
using Game.Board.Build;
using Game.Building.Connector;
using Game.Context;
using Game.Placeables;
using Game.Railroad;
using static Game.Score.Wallet;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.InputSystem;
using Utils;
using GridCell = Game.Board.Build.GridCell;
using BoardWall = Game.Board.BoardWall;
using GridDirection = Game.Board.Build.GridDirection;

namespace Game.Building.Wall
{
    /// <summary>
    /// Acts as both the builder that yields wall construction actions and the connector builder
    /// whose Connector, endpoints and search are shared by the nested action classes.
    /// </summary>
    public class WallBuilder : AbstractBuilder<Wall, BoardWall, WallItem>, IConnectorBuilder
    {
        /// <summary>
        /// Search algorithm for the wall trajectory
        /// </summary>
        private class WallConnectorSearch : AbstractConnectorSearch<GameGrid.DirectionalVisitedCell>
        {
            /// <summary>
            /// The search stops at the first cell that satisfies the destination predicate rather
            /// than looking for other candidates.
            /// </summary>
            protected override bool TerminateOnFirstDestination => true;

            /// <summary>
            /// The same instance is returned for every blocked cell, so a caller that modified it
            /// would change the result of later calls.
            /// </summary>
            private readonly HashSet<GridDirection> emptyHashSet = new HashSet<GridDirection>();
            private readonly HashSet<GridDirection> allDirectionsHashSet = new HashSet<GridDirection>(GridDirection.AllDirections);

            protected override int SearchLimit
            {
                // The limit is read from the player settings each time the search reads it, so a
                // changed setting applies to the next search.
                get => PlayerSettings.GetConnectorSearchLimit();
            }

            public GameGrid.DirectionalVisitedCell SearchConnector(ISearchEndpoint origin, ISearchEndpoint destination)
            {
                // A visited cell is the goal only when it is the destination's cell and the
                // reverse of the direction it was entered with is one of the destination's
                // SearchDirections; a path arriving from a direction the endpoint does not list
                // keeps searching.
                return base.SearchConnector(origin, visited => Equals(visited.GridCell, destination.GridCell) && destination.SearchDirections.Contains(visited.VisitDirection.Opposite()));
            }

            [NotNull]
            public override HashSet<GridDirection> PossibleOutConnectorDirections(GridCell gridCell)
            {
                Vector2 point = gridCell.GetPoint();

                // An occupied cell yields no out directions, so a wall can neither start at nor
                // leave a cell holding a switch, an auto-block or a track.
                GridCellContent content = GetNodesAt(point);

                if (content.Point != null)
                {
                    return emptyHashSet; // not possible to build a wall at the intersection (a switch is already there)
                }

                if (content.AutoBlock != null)
                {
                    return emptyHashSet; // not possible to build a wall at the intersection (an auto-block is already there)
                }

                if (content.Track != null)
                {
                    return emptyHashSet; // not possible to build a wall at the intersection (a track is already there)
                }

                // A free cell allows every grid direction, returned as one shared set.
                return allDirectionsHashSet;
            }

            protected override bool IsTraversingPossible(GridCell gridCell)
            {
                // Every cell can be crossed, so only the out-direction check above restricts where
                // the path goes.
                return true; // no obstacles
            }

            [CanBeNull]
            protected override GameGrid.DirectionalVisitedCell ProcessDestinationReached(GameGrid.DirectionalVisitedCell result, GameGrid.DirectionalVisitedCell destination)
            {
                // The destination cell is returned as is, and its VisitedFrom chain is the path
                // that EvaluateTopology walks back to the origin.
                return destination;
            }

            // Never returns Beyond, so this is never called anyway
            [NotNull]
            protected override HashSet<JumpDestination> PossibleJumpDestinations(GridCell gridCell)
            {
                throw new NotImplementedException("Never returns Beyond, should not be called");
            }
        }
        
        /// <summary>
        /// Grid points of the current path, ordered from the destination back to the origin; null
        /// before StartBuildingAction executes and again after ClearGhosts.
        /// </summary>
        public IList<Vector2> Connector { get; private set; }
        public bool Visualized { get; set; } = true;
        
        /// <summary>
        /// Created lazily on first evaluation or selection, and set to null by ClearGhosts.
        /// </summary>
        private ConnectorEndpoint connectorOrigin;
        /// <summary>
        /// Exists only between a successful StartBuildingAction and the next ClearGhosts, which is
        /// what selects the second branch of EvaluateTopology.
        /// </summary>
        private ConnectorEndpoint connectorDestination;

        /// <summary>
        /// Mirrors Select and Deselect and decides whether the origin mark is visible.
        /// </summary>
        private bool selected;
        
        /// <summary>
        /// Holds the walls to build that are derived from the last path found, and is read by
        /// BuildWalls.
        /// </summary>
        private Ghosts ghosts;
        private WallConnectorSearch wallConnectorSearch;

        /// <summary>
        /// Moves the builder to the cursor cell and offers only the start action, which evaluates
        /// the origin there.
        /// </summary>
        public override IList<ConstructionAction> EvaluateConstructionActions(Vector2 gridPoint)
        {
            OnCellEnter(gridPoint);
            return new List<ConstructionAction>
            {
                new StartBuildingAction(this)
            };
        }

        /// <summary>
        /// Offers the finish action only when the cursor left the origin point, so clicking the
        /// origin again yields just the cancel action.
        /// </summary>
        public IList<ConstructionAction> EvaluateConstructionActions(Vector2 originGridPoint, Vector2 destinationGridPoint)
        {
            OnCellEnter(destinationGridPoint);
            List<ConstructionAction> actions = new List<ConstructionAction>();
            if (originGridPoint != destinationGridPoint)
            {
                actions.Add(new FinishBuildingAction(this));
            }
            actions.Add(new CancelBuildingAction(this));
            return actions;
        }

        private void Awake()
        {
            ghosts = new Ghosts();
            wallConnectorSearch = new WallConnectorSearch();
        }

        /// <summary>
        /// Resets both outputs and the ghosts, then evaluates either the origin alone (first stage)
        /// or a path from origin to destination (second stage).
        /// </summary>
        protected override void EvaluateTopology(out bool canBuild, out CachedLocalizedString buildingMessage)
        {
            buildingMessage = null;
            canBuild = false;

            GridCell gridCell = GridCell;
            
            // build via Construction Controller API, it does not run Awake()
            if (connectorOrigin == null)
            {
                InitConnectorOrigin();
            }

            // The origin mark stays hidden until the builder is selected.
            connectorOrigin.IsHidden = !selected;

            // Connector is null during the first stage, so clearing it is skipped there.
            Connector?.Clear();

            ghosts.Reset();
            
            if (connectorDestination == null)
            {
                // In the first stage the origin follows the cursor, and its own check decides
                // whether a wall may start here.
                connectorOrigin.MoveTo(gridCell);
                
                canBuild = connectorOrigin.IsModificationPossible;
                
                ghosts.IterationFinished();
                
                connectorOrigin.PrioritizeOver(ghosts);
            }
            else
            {
                // Destination on the origin cell gives a zero-length wall, so the destination is
                // hidden and nothing can be built.
                if (gridCell.Equals(connectorOrigin.GridCell))
                {
                    connectorDestination.IsHidden = true;
                    canBuild = false;
                    ghosts.IterationFinished();
                    return;
                }
                
                connectorDestination.IsHidden = false;
                connectorDestination.MoveTo(gridCell);

                // The search runs only when the destination cell itself allows a wall; otherwise
                // the result stays null.
                GameGrid.DirectionalVisitedCell destinationReached = connectorDestination.IsModificationPossible ? wallConnectorSearch.SearchConnector(connectorOrigin, connectorDestination) : null;

                if (destinationReached == null)
                {
                    // no connection possible
                    connectorDestination.PrioritizeOver(ghosts);

                    // The destination passed its own check but no path was found within the search
                    // limit, so it is marked impossible with the connection message.
                    if (connectorDestination.IsModificationPossible)
                    {
                        // asymmetric search limit
                        connectorDestination.IsModificationPossible = false;
                        connectorDestination.Message = LsConnectionImpossible;
                    }
                    
                    ghosts.IterationFinished();
                    
                    return;
                }
                
                // Converts the path into the walls that BuildWalls will create.
                ghosts.RefreshWallsToBuild(destinationReached);
                
                // Hide if any obstacle is encountered on the way
                bool evaluateConnectorAvailability = true;
                // A single endpoint failing its topology check makes canBuild false for the whole
                // path.
                foreach (WallToBuild wallToBuild in ghosts.WallsToBuild)
                {
                    evaluateConnectorAvailability &= wallToBuild.Origin.IsModificationPossibleByTopology;
                    evaluateConnectorAvailability &= wallToBuild.Destination.IsModificationPossibleByTopology;
                }
                
                // Both default directions are recomputed from the path on every evaluation.
                connectorOrigin.DefaultDirection = null;
                connectorDestination.DefaultDirection = null;

                // Walks from the destination back to the origin: the destination takes the
                // reversed direction of the first cell only (??=), while the origin is overwritten
                // at every non-null visit direction and so ends with the step nearest the origin.
                // For a path A to B to C, Connector becomes C, B, A.
                for (GameGrid.DirectionalVisitedCell next = destinationReached; next != null; next = (GameGrid.DirectionalVisitedCell) next.VisitedFrom)
                {
                    connectorDestination.DefaultDirection ??= next.VisitDirection.Opposite();
                    if (next.VisitDirection.NotNull())
                    {
                        connectorOrigin.DefaultDirection = next.VisitDirection;
                    }
                    Connector.Add(next.GridCell.GetPoint());
                }

                connectorOrigin.PrioritizeOver(ghosts);
                connectorDestination.PrioritizeOver(ghosts);
                
                canBuild = evaluateConnectorAvailability;
            }
        }
        
        protected override IModelObject Build()
        {
            // Use ConstructionActions
            throw new NotImplementedException("Access via ConstructionActions");
        }

        /*
         * Build walls with ghost positions
         */
        [MustUseReturnValue]
        private IModelObject BuildWalls()
        {
            Wall built = null;
            foreach (WallToBuild wallToBuild in ghosts.WallsToBuild)
            {
                Wall newWall = new Wall(wallToBuild.BendingGridPoints.ToList());
                // The casts throw InvalidCastException if a ghost endpoint is not a
                // BuiltWallEndpoint.
                BuiltWallEndpoint oldWallOriginPoint = (BuiltWallEndpoint) wallToBuild.Origin;
                BuiltWallEndpoint oldWallDestinationPoint = (BuiltWallEndpoint) wallToBuild.Destination;
                
                Wall oldOrigin = oldWallOriginPoint.ConnectWall(newWall);
                Deps.WallRepository.WallUpdated(oldOrigin);
                // The destination connects the wall returned by the origin step, which may already
                // be a merged wall rather than newWall.
                Wall oldDestination = oldWallDestinationPoint.ConnectWall(oldOrigin);
                Deps.WallRepository.WallUpdated(oldDestination);

                if (oldDestination == newWall)
                {
                    Deps.WallRepository.AddWall(newWall, true);
                    Deps.PlaceableController.PlaceCoroutine(new WallPlaceable(newWall), null);
                    // Only the first wall of the batch is returned; null is returned when there
                    // are no walls to build.
                    built ??= newWall;
                }
                else
                {
                    // walls merged
                    if (oldOrigin != oldDestination && Ctx.Deps.WallRepository.ContainsWall(oldOrigin) && Ctx.Deps.WallRepository.ContainsWall(oldDestination))
                    {
                        oldOrigin.BoardObject.Clear();
                        Deps.WallRepository.RemoveWall(oldOrigin);
                    }
                    built ??= newWall;
                }
            }
            // Resets the search state so the next path starts fresh.
            wallConnectorSearch.Clear();
            
            base.Build();
            
            return built;
        }

        /// <summary>
        /// Subscribed to endpoint direction changes so that rotating an endpoint re-evaluates the
        /// path and ghosts.
        /// </summary>
        private void UpdateGhost()
        {
            Evaluate(true);
        }

        /// <summary>
        /// Wired to the destination's Selected event so that only one endpoint is selected at a
        /// time.
        /// </summary>
        private void DeselectConnectorOrigin()
        {
            connectorOrigin?.Deselect();
        }
        
        /// <summary>
        /// Wired to the origin's Selected event, the counterpart of DeselectConnectorOrigin.
        /// </summary>
        private void DeselectConnectorDestination()
        {
            connectorDestination?.Deselect();
        }

        public override int? AmountToPay => null; // paid by segments
        
        public override Tuple<IBuildingItem, int> ItemsToBuy => null; // paid by segments
        public override Tuple<IBuildingItem, int> ItemsToRefund => null; // paid by segments

        /// <summary>
        /// Endpoints, ghosts and the connector are removed before the base class finishes.
        /// </summary>
        public override void OnBuildingFinished()
        {
            ClearGhosts();
            base.OnBuildingFinished();
        }

        protected override ISet<Node> GetExpandedNodes()
        {
            // Walls expand no nodes; a new empty set is returned on each call.
            return new HashSet<Node>();
        }

        public override void Select()
        {
            selected = true;
            
            // Selection can happen before any evaluation, so the origin is created here if needed.
            if (connectorOrigin == null)
            {
                InitConnectorOrigin();
            }
            
            connectorOrigin.IsHidden = false;
        }

        public override void Deselect()
        {
            selected = false;
            
            // Deselecting drops both endpoints and any half-built path, not just the highlight.
            ClearGhosts();
        }

        private void InitConnectorOrigin()
        {
            // The origin starts at the builder's current cell and is hidden unless the builder is
            // selected.
            connectorOrigin = new ConnectorEndpoint(this, GridCell);
            if (!selected)
            {
                connectorOrigin.IsHidden = true;
            }

            const string gridMarkPrefab = "Connector Endpoint Mark";
            EndpointMarkPlaceable endpointMark = new EndpointMarkPlaceable(connectorOrigin, $"Assets/Prefabs/Building/{gridMarkPrefab}.prefab");
            Ctx.Deps.PlaceableController.PlaceCoroutine(endpointMark, null);

            // These handlers stay attached until ClearGhosts removes them before dropping the
            // reference.
            connectorOrigin.DirectionChanged += UpdateGhost;
            connectorOrigin.Selected += DeselectConnectorDestination;
        }

        private void InitConnectorDestination()
        {
            // Unlike the origin, the destination is always shown with a connector attached.
            connectorDestination = new ConnectorEndpoint(this, GridCell)
            {
                HasConnector = true
            };
            
            const string gridMarkPrefab = "Connector Endpoint Mark";
            EndpointMarkPlaceable endpointMark = new EndpointMarkPlaceable(connectorDestination, $"Assets/Prefabs/Building/{gridMarkPrefab}.prefab");
            Ctx.Deps.PlaceableController.PlaceCoroutine(endpointMark, null);
            
            connectorDestination.DirectionChanged += UpdateGhost;
            connectorDestination.Selected += DeselectConnectorOrigin;
        }

        private void InitConnector()
        {
            // A fresh empty list that EvaluateTopology fills on each second-stage evaluation, with
            // a placeable that draws it as a highlight.
            Connector = new List<Vector2>();
            
            BuilderConnectorPlaceable connectorPlaceable = new BuilderConnectorPlaceable(this, ConnectorType.Highlight);
            Ctx.Deps.PlaceableController.PlaceCoroutine(connectorPlaceable, null);
        }

        /// <summary>
        /// Unsubscribing before nulling keeps events from a cleared endpoint from re-evaluating the
        /// builder.
        /// </summary>
        private void ClearGhosts()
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

        /// <summary>
        /// Which directions are valid to build the wall to (used to show helper parts when wall tool is equipped) when the origin is given GridCell
        /// </summary>
        /// <param name="gridCell">The GridCell where the wall would start</param>
        /// <returns>The possible directions</returns>
        public IEnumerable<GridDirection> PossibleOutConnectorDirections(GridCell gridCell)
        {
            // Uses the search created in Awake, so Awake must have run before this is called.
            return wallConnectorSearch.PossibleOutConnectorDirections(gridCell);
        }

        /// <summary>
        /// Single throws unless exactly one WallItem is registered.
        /// </summary>
        protected override WallItem GetBuildingItem() => Ctx.Deps.BuildingItemRepository.GetItems<WallItem>().Single();

        /// <summary>
        /// First stage: fixes the origin and creates the destination and connector so later
        /// evaluations search for a path.
        /// </summary>
        private class StartBuildingAction : ConstructionAction
        {
            private readonly WallBuilder wallBuilder;
            public override Type ActionType => Type.Build;
            public override Mode OperationMode => Mode.MultiStageStart;
            public override InputAction InputAction { get; set; }
            public override string FontIcon => "\xF061";
            public override CachedLocalizedString ActionDescription => Ctx.Deps.LocalizationController.LsBuild;
            private ExecutionResult eventualResult;

            /// <summary>
            /// Executability and message come from the origin's state; the balance change is zero
            /// because walls are paid by segments.
            /// </summary>
            public override ExecutionResult EventualResult =>
                new ExecutionResult(
                    wallBuilder.connectorOrigin.IsModificationPossible,
                    wallBuilder.connectorOrigin.Message,
                    new BalanceChange(0),
                    expandedNode,
                    null
                );

            public override EventReference SuccessSound { get; } = FMODUnity.RuntimeManager.PathToEventReference("event:/Dispatcher board/construction/build");
            
            private readonly Node expandedNode;

            public StartBuildingAction(WallBuilder wallBuilder)
            {
                this.wallBuilder = wallBuilder;
                // Re-evaluating here makes expandedNode reflect the cursor position this action
                // was offered for.
                wallBuilder.Reevaluate();

                expandedNode = this.wallBuilder.expandedNodes?.FirstOrDefault();
            }

            public override ExecutionResult ExecuteInternal()
            {
                // Evaluates again at execution time, since the cursor or topology may have changed
                // since construction.
                wallBuilder.Reevaluate();

                ExecutionResult executionResult = EventualResult;
                if (!executionResult.Executable) return executionResult;

                // Marks the origin as connected before the destination exists, so the next
                // EvaluateTopology takes the second branch.
                wallBuilder.connectorOrigin.HasConnector = true;
                
                wallBuilder.InitConnectorDestination();
                wallBuilder.InitConnector();

                return executionResult;
            }
        }

        /// <summary>
        /// Second stage: commits the walls along the current path, then either ends the chain or
        /// continues it from the cell just reached.
        /// </summary>
        private class FinishBuildingAction : ConstructionAction
        {
            private readonly WallBuilder wallBuilder;
            public override Type ActionType => Type.Build;
            public override Mode OperationMode { get; }
            public override InputAction InputAction { get; set; }
            public override string FontIcon => "\xF340";
            public override CachedLocalizedString ActionDescription => Ctx.Deps.LocalizationController.LsBuild;
            private ExecutionResult eventualResult;
            /// <summary>
            /// Both the destination check and the builder's CanBuild must pass; the message is the
            /// first non-null of the origin, destination and builder messages.
            /// </summary>
            public override ExecutionResult EventualResult =>
                new ExecutionResult(
                    wallBuilder.connectorDestination.IsModificationPossible && wallBuilder.CanBuild,
                    wallBuilder.connectorOrigin.Message ?? wallBuilder.connectorDestination.Message ?? wallBuilder.buildingMessage,
                    new BalanceChange(0),
                    expandedNode,
                    null
                );
            
            public override EventReference SuccessSound { get; } = FMODUnity.RuntimeManager.PathToEventReference("event:/Dispatcher board/construction/build");

            private readonly EventReference finishSound = FMODUnity.RuntimeManager.PathToEventReference("event:/Dispatcher board/construction/connector_finish");
            
            private readonly IModelObject expandedNode;

            public FinishBuildingAction(WallBuilder wallBuilder)
            {
                this.wallBuilder = wallBuilder;
                // Requires connectorDestination to exist, which only a prior StartBuildingAction
                // provides.
                wallBuilder.Reevaluate();

                expandedNode = this.wallBuilder.expandedNodes?.LastOrDefault();

                OperationMode = wallBuilder.connectorDestination.IsOnNode ? Mode.MultiStageFinish : Mode.MultiStageFinish;
            }

            public override ExecutionResult ExecuteInternal()
            {
                wallBuilder.Reevaluate();

                ExecutionResult executionResult = EventualResult;
                if (!executionResult.Executable) return executionResult;

                IModelObject built = wallBuilder.BuildWalls();

                // Ending on a node closes the chain: everything is cleared, a new origin is
                // created at the cursor and the finish sound plays at the built wall.
                if (wallBuilder.connectorDestination.IsOnNode)
                {
                    wallBuilder.ClearGhosts();
                    wallBuilder.InitConnectorOrigin();
                    
                    FMODUnity.RuntimeManager.PlayOneShot(finishSound, built.BoardObject.GameObject.transform.position);
                }
                else
                {
                    // Otherwise both endpoints move to the cursor cell, so the next wall continues
                    // from where this one ended.
                    wallBuilder.connectorOrigin.MoveTo(wallBuilder.GridCell);
                    wallBuilder.connectorDestination.MoveTo(wallBuilder.GridCell);
                }

                // Reports success with the built wall attached, keeping the evaluated message and
                // balance change.
                return new ExecutionResult(
                    true,
                    executionResult.Message,
                    executionResult.BalanceChange,
                    expandedNode,
                    built
                );
            }
        }
        
        private class CancelBuildingAction : ConstructionAction
        {
            private readonly WallBuilder wallBuilder;
         
            public override Type ActionType => Type.Cancel;
            public override Mode OperationMode => Mode.MultiStageFinish;
            public override InputAction InputAction { get; set; }
            public override string FontIcon => "\xF00D";
            public override CachedLocalizedString ActionDescription { get; } = Ctx.Deps.LocalizationController.LsCancel;
            public override EventReference SuccessSound { get; } = FMODUnity.RuntimeManager.PathToEventReference("event:/Dispatcher board/construction/cancel");
            /// <summary>
            /// Cancelling is always possible and costs nothing.
            /// </summary>
            public override ExecutionResult EventualResult => new ExecutionResult(true, null, new BalanceChange(0), null, null);

            public CancelBuildingAction(WallBuilder wallBuilder)
            {
                this.wallBuilder = wallBuilder;
            }

            public override ExecutionResult ExecuteInternal()
            {
                // After cancelling no origin exists; EvaluateTopology or Select recreates it on
                // the next use.
                wallBuilder.ClearGhosts();

                return EventualResult;
            }
        }
    }
}
