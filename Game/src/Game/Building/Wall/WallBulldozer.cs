/*
 * Removes walls in two ways: the base bulldozer path takes out the whole wall under the pointer,
 * and a section drag removes only part of one. A section drag starts with
 * StartBulldozingSectionAction, which freezes GridPoint at the click point and shows the
 * highlight. The two-point EvaluateConstructionActions then previews the section and offers finish
 * or cancel. On finish, the wall's points are split, the old wall is removed and up to two new
 * walls are placed. The BulldozingInProgress flag, bulldozingSectionTo, wallToRemove, the ghosts
 * and Connector are shared by the tool and its nested actions, and Deselect or cancel put them all
 * back to whole-wall mode.
 */
using System.Collections.Generic;
using FMODUnity;
using Game.Building.Connector;
using Game.Context;
using Game.Placeables;
using static Game.Score.Wallet;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.InputSystem;
using Utils;

namespace Game.Building.Wall
{
    /// <summary>
    /// Removes a whole wall, or a dragged section of it, by splitting the wall into up to two
    /// remaining walls.
    /// </summary>
    public class WallBulldozer : AbstractBulldozer<Board.BoardWall, WallItem>, IConnectorBulldozer
    {
        /// <summary>
        /// Null outside a section drag. InitConnector sets it to the whole wall's bending points,
        /// and Deselect and the cancel action set it back to null.
        /// </summary>
        public IList<Vector2> Connector { get; private set; }
        public bool Visualized { get; set; } = true;

        /// <summary>
        /// Hides the base member with new and always returns null, so only callers using this type
        /// directly see no focused object; calls through the base type still reach the base member.
        /// </summary>
        [CanBeNull]
        public new Board.IFocusable Focused => null;

        /// <summary>
        /// Set to true by the start action and to false by finish, cancel and Deselect. While it is
        /// true, Reevaluate skips the whole-wall endpoint check.
        /// </summary>
        private bool BulldozingInProgress { get; set; } = false;
        /// <summary>
        /// Refreshed on each Reevaluate before the drag check, so it is set even while a section
        /// drag is running.
        /// </summary>
        private Wall wallToRemove;

        /// <summary>
        /// One ghost set serves both the preview and endpoint lookups through
        /// NextEndpointForBulldozing, both for the whole wall and for a section.
        /// </summary>
        private readonly Ghosts ghosts = new Ghosts();
        
        /// <summary>
        /// The click point of a running section drag, and null otherwise.
        /// </summary>
        private Vector2? bulldozingSectionTo;

        public override IList<System.Tuple<IBuildingItem, int>> ItemsToRefund => null;

        /// <summary>
        /// While a section drag is in progress, evaluation stays at the point where the drag
        /// started instead of following the pointer.
        /// </summary>
        protected override Vector2 GridPoint => this.bulldozingSectionTo ?? Ctx.Deps.ConstructionController.GridPoint;

        /// <summary>
        /// Calls base Deselect and then clears all drag state. Visualized goes back to true so that
        /// the next session shows previews again.
        /// </summary>
        public override void Deselect()
        {
            base.Deselect();
            ghosts.Reset();
            ghosts.Clear();

            BulldozingInProgress = false;
            bulldozingSectionTo = null;

            Connector = null;
            Visualized = true;
        }

        /// <summary>
        /// The base pass runs first, and its canBulldoze and cantBulldozeMessage are then narrowed
        /// below, never widened.
        /// </summary>
        public override void Reevaluate()
        {
            base.Reevaluate();
            wallToRemove = GetOwnBoardObject().Wall;

            // During a section drag the whole-wall endpoint check is skipped.
            // FinishBulldozingSectionAction checks the section's own ends.
            if (BulldozingInProgress) return;
            
            // Both ends of the whole wall must allow modification before the wall can be removed.
            WallEndpoint startPoint = ghosts.NextEndpointForBulldozing(Deps.GameGrid.GetGridCell(wallToRemove.EndPointGridPoints[0]));
            // Indexes 0 and 1 are taken as the wall's two ends, and each is looked up as a grid
            // cell.
            WallEndpoint endPoint = ghosts.NextEndpointForBulldozing(Deps.GameGrid.GetGridCell(wallToRemove.EndPointGridPoints[1]));
            
            // With &=, a refusal from the base pass stays a refusal even when both ends allow
            // modification.
            canBulldoze &= startPoint.IsModificationPossible && endPoint.IsModificationPossible;

            // An existing message from the base evaluation takes priority over the endpoint
            // messages.
            cantBulldozeMessage ??= startPoint.Message ?? endPoint.Message;
        }

        /// <summary>
        /// Adds a section start at the current point to the base actions, so the user can either
        /// bulldoze the whole wall or begin a drag.
        /// </summary>
        public override IList<ConstructionAction> EvaluateConstructionActions(Vector2 gridPoint)
        {
            IList<ConstructionAction> actionList = base.EvaluateConstructionActions(gridPoint);
            actionList.Add(new StartBulldozingSectionAction(this, gridPoint));
            return actionList;
        }

        /// <summary>
        /// Two-point evaluation while the drag is held. It also redraws the ghosts on every call.
        /// </summary>
        public IList<ConstructionAction> EvaluateConstructionActions(Vector2 originGridPoint, Vector2 destinationGridPoint)
        {
            List<ConstructionAction> actionList = new List<ConstructionAction>();
            // A section is offered only when the release point lies on the wall being removed and
            // differs from the start point. Otherwise the preview collapses to a single point.
            if (originGridPoint != destinationGridPoint && wallToRemove.FindSegmentContaining(destinationGridPoint) != -1)
            {
                // Example: a wall runs from (0,0) to (5,0). A click at (2,0) and a release at
                // (4,0) offer finish, with the ghost covering (2,0) to (4,0). A release at (2,0),
                // or at a point off the wall, offers only cancel and shows a one-point ghost.
                actionList.Add(new FinishBulldozingSectionAction(this, originGridPoint, destinationGridPoint));
                RefreshGhosts(originGridPoint, destinationGridPoint);
            }
            else
            {
                RefreshGhosts(originGridPoint, originGridPoint);
            }
            // Cancel is added in both branches.
            actionList.Add(new CancelBulldozingSectionAction(this));
            return actionList;
        }

        public void OnCellEnter(Vector2 gridPoint)
        {
        }

        private void RefreshGhosts(Vector2 bulldozingFrom, Vector2 bulldozingTo)
        {
            // The reset happens even when Visualized is false, so turning visuals off removes the
            // previous preview rather than leaving it behind.
            ghosts.Reset();

            if (Visualized)
                ghosts.RefreshWallsForBulldozing(wallToRemove, bulldozingFrom, bulldozingTo);
        }
        
        /// <summary>
        /// Only show connector on the whole wall
        /// </summary>
        private void InitConnector()
        {
            // The highlight covers the whole wall, not just the dragged section.
            Connector = wallToRemove.BendingGridPoints;
            
            // The Error type is used for the highlight. The placeable is given this bulldozer,
            // whose Connector was set just above.
            BuilderConnectorPlaceable connectorPlaceable = new BuilderConnectorPlaceable(this, ConnectorType.Error);
            Ctx.Deps.PlaceableController.PlaceCoroutine(connectorPlaceable, null);
        }

        /// <summary>
        /// The board object is cleared before the wall leaves the repository. The section finish
        /// also calls this after it has read the split points from the wall.
        /// </summary>
        protected override void PerformBulldozing()
        {
            wallToRemove.BoardObject.Clear();
            Deps.WallRepository.RemoveWall(wallToRemove);
        }

        // bulldozes range from click to release input
        private class StartBulldozingSectionAction : ConstructionAction
        {
            private readonly WallBulldozer wallBulldozer;
            private readonly Vector2 gridPoint;

            /// <summary>
            /// The start of a section drag is bound to its own input action, separate from the
            /// finish action's primary action.
            /// </summary>
            public override InputAction InputAction { get; set; } = Ctx.Deps.InputActions.ConstructionControls.ConstructionBulldozeSection;
            public override EventReference SuccessSound { get; } = FMODUnity.RuntimeManager.PathToEventReference("event:/Dispatcher board/construction/build");
            public override CachedLocalizedString ActionDescription { get; } = Ctx.Deps.LocalizationController.LsBulldozeSection;

            public StartBulldozingSectionAction(WallBulldozer wallBulldozer, Vector2 gridPoint)
            {
                this.wallBulldozer = wallBulldozer;
                this.gridPoint = gridPoint;
            }

            public override Type ActionType => Type.SectionBulldoze;
            public override Mode OperationMode => Mode.MultiStageStart;
            public override string FontIcon => "\xF896";
            /// <summary>
            /// Starting a section is always executable and free. The wall being removed is passed
            /// as the expanded node.
            /// </summary>
            public override ExecutionResult EventualResult => new ExecutionResult(true, null, new BalanceChange(0), wallBulldozer.wallToRemove, null);

            public override ExecutionResult ExecuteInternal()
            {
                // Freezes GridPoint at the click point for the rest of the drag.
                wallBulldozer.BulldozingInProgress = true;
                // From here on, GridPoint returns this point instead of the pointer position.
                wallBulldozer.bulldozingSectionTo = gridPoint;
                // Runs after the flag is set, so the highlight covers the whole wallToRemove.
                wallBulldozer.InitConnector();
                
                return new ExecutionResult(true, null, new BalanceChange(0), wallBulldozer.wallToRemove, null);
            }
        }

        private class FinishBulldozingSectionAction : ConstructionAction
        {
            private readonly WallBulldozer wallBulldozer;
            private readonly Vector2 bulldozingFrom;
            private readonly Vector2 bulldozingTo;
            public override InputAction InputAction { get; set; } = Ctx.Deps.InputActions.GameControls.PrimaryAction;
            public override CachedLocalizedString ActionDescription { get; } = Ctx.Deps.LocalizationController.LsBulldozeSection;
            public override EventReference SuccessSound { get; } = FMODUnity.RuntimeManager.PathToEventReference("event:/Dispatcher board/construction/dismantle");

            public FinishBulldozingSectionAction(WallBulldozer wallBulldozer, Vector2 bulldozingFrom, Vector2 bulldozingTo)
            {
                this.wallBulldozer = wallBulldozer;
                this.bulldozingFrom = bulldozingFrom;
                this.bulldozingTo = bulldozingTo;
                // Evaluated once in the constructor so that EventualResult is ready before the
                // action runs, then evaluated again in ExecuteInternal.
                eventualResult = Evaluate();
            }

            public override Type ActionType => Type.Bulldoze;

            public override Mode OperationMode => Mode.MultiStageFinish;

            public override string FontIcon => "\xE2AF";

            private ExecutionResult eventualResult;
            public override ExecutionResult EventualResult => eventualResult;

            private ExecutionResult Evaluate()
            {
                wallBulldozer.Reevaluate();

                // Each end of the section must allow modification, not the ends of the whole wall.
                WallEndpoint startPoint = wallBulldozer.ghosts.NextEndpointForBulldozing(Ctx.Deps.GameGrid.GetGridCell(bulldozingFrom));
                WallEndpoint endPoint = wallBulldozer.ghosts.NextEndpointForBulldozing(Ctx.Deps.GameGrid.GetGridCell(bulldozingTo));
                // CanBulldoze comes from the base pass alone, because Reevaluate returned before
                // the whole-wall end check while the drag was running.
                bool executable = wallBulldozer.CanBulldoze && startPoint.IsModificationPossible && endPoint.IsModificationPossible;
                // The bulldozer's own message wins, then the section start's, then the section
                // end's.
                CachedLocalizedString message = wallBulldozer.BulldozingMessage ?? startPoint.Message ?? endPoint.Message;
                BalanceChange balanceChange = new BalanceChange(0);

                // The wall to remove is reported as both the expanded node and the result.
                return new ExecutionResult(executable, message, balanceChange, wallBulldozer.wallToRemove, wallBulldozer.wallToRemove);
            }

            public override ExecutionResult ExecuteInternal()
            {
                // Evaluation is rerun at execution time because the board may have changed since
                // the action was created.
                eventualResult = Evaluate();
                ExecutionResult executionResult = EventualResult;
                if (!executionResult.Executable) return executionResult;

                // Only the flag is cleared here, and bulldozingSectionTo keeps its value.
                wallBulldozer.BulldozingInProgress = false;
                
                // Bulldoze
                Wall origin = wallBulldozer.wallToRemove;
                
                // Split the wall
                origin.SplitBendingGridPoints(bulldozingFrom, bulldozingTo, out List<Vector2> leftPoints, out List<Vector2> rightPoints);
                
                // Removal comes after the split, because the split reads the points of the
                // original wall.
                wallBulldozer.PerformBulldozing();
                
                // Create left wall
                if (leftPoints != null)
                {
                    // Each side becomes a new wall only when the split produced a list for it, so
                    // removing a section can leave zero, one or two walls.
                    Wall left = new Wall(leftPoints);
                    Ctx.Deps.WallRepository.AddWall(left, true);
                    Ctx.Deps.PlaceableController.PlaceCoroutine(new WallPlaceable(left), null);
                }
                    
                // Create right wall
                if (rightPoints != null)
                {
                    Wall right = new Wall(rightPoints);
                    Ctx.Deps.WallRepository.AddWall(right, true);
                    Ctx.Deps.PlaceableController.PlaceCoroutine(new WallPlaceable(right), null);
                }

                // Reports the original wall as the result, even though it has already been removed
                // from the repository.
                return new ExecutionResult(true, null, new BalanceChange(0), origin, origin);
            }
        }
        
        private class CancelBulldozingSectionAction : ConstructionAction
        {
            private readonly WallBulldozer wallBulldozer;
            public override Type ActionType => Type.Cancel;
            public override Mode OperationMode => Mode.MultiStageFinish;
            public override string FontIcon => "\xF00D";
            public override ExecutionResult EventualResult => new ExecutionResult(true, null, new BalanceChange(0), null, null);
            public override InputAction InputAction { get; set; } = Ctx.Deps.InputActions.GameControls.SecondaryAction;
            public override CachedLocalizedString ActionDescription { get; } = Ctx.Deps.LocalizationController.LsCancel;
            public override EventReference SuccessSound { get; } = FMODUnity.RuntimeManager.PathToEventReference("event:/Dispatcher board/construction/cancel");

            public CancelBulldozingSectionAction(WallBulldozer wallBulldozer)
            {
                this.wallBulldozer = wallBulldozer;
            }

            /// <summary>
            /// Undoes what StartBulldozingSectionAction set, so nothing is built or removed.
            /// </summary>
            public override ExecutionResult ExecuteInternal()
            {
                // Returns the bulldozer to whole-wall mode so that GridPoint follows the pointer
                // again.
                wallBulldozer.ghosts.Reset();
                wallBulldozer.ghosts.Clear();

                wallBulldozer.BulldozingInProgress = false;
                wallBulldozer.bulldozingSectionTo = null;

                wallBulldozer.Connector = null;
                
                return new ExecutionResult(true, null, new BalanceChange(0), null, null);
            }
        }
    }
}
