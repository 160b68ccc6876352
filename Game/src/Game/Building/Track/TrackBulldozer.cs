/*
 * Removes a railroad track from the board, either whole or as a section between two chosen grid
 * points, and works out the inventory that is refunded. Reevaluate decides whether bulldozing is
 * allowed by checking the platform, the allocation state and the endpoints. The single-point
 * EvaluateConstructionActions offers a start action, which marks the section as in progress,
 * anchors the section at a grid point and shows a connector. The two-point overload then offers
 * finish and cancel actions and redraws the ghosts. The finish action splits the track at both
 * points, caps the pieces that are kept, removes the middle piece and refunds its length and
 * accessories. trackToRemove is cached on first use and shared by the class and all of its nested
 * actions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Board;
using Game.Building.Connector;
using Game.Context;
using Game.Placeables;
using Game.Railroad;
using static Game.Score.Wallet;
using UnityEngine;
using Utils;

namespace Game.Building.Track
{
    public class TrackBulldozer : ConnectionBulldozer<BoardTrack, TrackItem>, IConnectorBulldozer
    {
        /// <summary>
        /// Preview helper shared by Reevaluate and the nested actions. NextEndpointForBulldozing
        /// checks whether an end cell may be modified, and RefreshTracksForBulldozing draws the
        /// section preview.
        /// </summary>
        private readonly Ghosts ghosts = new Ghosts(null);
        /// <summary>
        /// Filled lazily by GetBuildingItem or Reevaluate from the own board object. Later calls
        /// reuse it instead of reading the board again.
        /// </summary>
        private Railroad.Track trackToRemove;
        private List<TrackAccessory> sensorsToRemove;
        /// <summary>
        /// Set by the start action to the section's anchor point. While it is non-null, GridPoint
        /// returns it instead of the controller's cursor point, so base-class evaluation stays on
        /// the anchor while the cursor moves.
        /// </summary>
        private Vector2? bulldozingSectionTo;

        protected override Vector2 GridPoint => bulldozingSectionTo ?? Ctx.Deps.ConstructionController.GridPoint;
        public IList<Vector2> Connector { get; private set; }
        public bool Visualized { get; set; } = true;
        private bool BulldozingInProgress { get; set; }
        public IFocusable Focused => null;

        /// <summary>
        /// Flattens every accessory from every container on trackToRemove into one list. Reevaluate
        /// uses it to keep sensorsToRemove current.
        /// </summary>
        private List<TrackAccessory> GetSensorsToRemove()
        {
            return trackToRemove.TrackAccessoryContainers.SelectMany(pair => pair.Value.TrackAccessories).ToList();
        }

        /// <summary>
        /// Whole-track refund: one entry per accessory type, plus the track's own item for its full
        /// grid length.
        /// </summary>
        public override IList<Tuple<IBuildingItem, int>> ItemsToRefund => NodesToItemsToRefund(trackToRemove, sensorsToRemove);

        protected override BalanceChange SpeedUpgradeBalanceChange
        {
            get
            {
                // Starts from a balance change for the current speed's item over the track's grid
                // length, then subtracts that length of the item one speed index higher. For a
                // length-5 track at index 1, the index-2 item gets -5. Single throws if no item
                // has that index.
                var balanceChange = new BalanceChange(GetBuildingItem(), trackToRemove.GridLength);

                var currentSpeedIdx = trackToRemove.MaxSpeedIdx + 1;
                var tracksToReturn = Ctx.Deps.BuildingItemRepository.GetItems<TrackItem>()
                    .Single(item => item.TrackSpeedIdx == currentSpeedIdx);
                balanceChange.UpdateInventoryChanges(tracksToReturn, -trackToRemove.GridLength);

                return balanceChange;
            }
        }

        protected override BalanceChange SpeedDowngradeBalanceChange
        {
            get
            {
                // Mirrors the upgrade case, but uses the item one speed index lower. On a track at
                // index 1, the index-0 item gets minus the grid length.
                var balanceChange = new BalanceChange(GetBuildingItem(), trackToRemove.GridLength);

                var currentSpeedIdx = trackToRemove.MaxSpeedIdx - 1;
                var tracksToReturn = Ctx.Deps.BuildingItemRepository.GetItems<TrackItem>()
                    .Single(item => item.TrackSpeedIdx == currentSpeedIdx);
                balanceChange.UpdateInventoryChanges(tracksToReturn, -trackToRemove.GridLength);

                return balanceChange;
            }
        }

        /// <summary>
        /// Drops all section state and ghosts, and restores Visualized, so the next selection
        /// starts with a full-track preview.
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
        /// Returns the single TrackItem whose TrackSpeedIdx equals the track's MaxSpeedIdx. Single
        /// throws on zero or several matches.
        /// </summary>
        protected override TrackItem GetBuildingItem()
        {
            if (trackToRemove == null)
            {
                trackToRemove = GetOwnBoardObject().Track;
            }

            return Ctx.Deps.BuildingItemRepository.GetItems<TrackItem>()
                .Single(item => item.TrackSpeedIdx == trackToRemove.MaxSpeedIdx);
        }

#pragma warning disable 114
        public override void Reevaluate()
#pragma warning restore 114
        {
            base.Reevaluate();

            if (trackToRemove == null)
            {
                trackToRemove = GetOwnBoardObject().Track;
            }

            // Refreshed on every evaluation, so a later whole-track refund counts the accessories
            // present now.
            sensorsToRemove = GetSensorsToRemove();

            // A track assigned as a platform is locked outside the editor. The early return skips
            // every other check, so LsLocked is the message shown.
            if (trackToRemove.IsAssignedAsPlatform && !InEditor)
            {
                canBulldoze = false;
                cantBulldozeMessage = LsLocked;
                return;
            }

            if (trackToRemove.AllocationState == Node.State.Allocated && !trackToRemove.CanDeallocate())
            {
                canBulldoze = false;
                cantBulldozeMessage = UnsuitableAllocationStateMessage;
            }

            // While a section is in progress, the whole-track endpoint checks are skipped. The
            // finish action checks its own chosen cells instead.
            if (BulldozingInProgress)
            {
                return;
            }

            // An endpoint blocks bulldozing when any of its connections does not permit
            // construction. Semaphores, tunnel portals, coach yard entries, switches with more
            // than three connections and null endpoints are exempt.
            if (trackToRemove.EndPoints.Any(point => point switch
            {
                Semaphore => false,
                TunnelPortal => false,
                CoachYardEntry => false,
                Switch switchpoint when switchpoint.Connections.Count > 3 => false,
                null => false,
                _ => point.Connections.Any(connection => !connection.StatePermitsConstruction)
            }))
            {
                canBulldoze = false;
                cantBulldozeMessage = UnsuitableAllocationStateMessage;
                return;
            }

            // Each end cell of the track is checked through the ghosts. The &= keeps any earlier
            // refusal, and ??= keeps any earlier message, falling back to the first endpoint's
            // message and then the second's.
            var endpoint1 = ghosts.NextEndpointForBulldozing(Deps.GameGrid.GetGridCell(trackToRemove.EndPointGridPoints[0]));
            var endpoint2 = ghosts.NextEndpointForBulldozing(Deps.GameGrid.GetGridCell(trackToRemove.EndPointGridPoints[1]));
            canBulldoze &= endpoint1.IsModificationPossible && endpoint2.IsModificationPossible;
            cantBulldozeMessage ??= endpoint1.Message ?? endpoint2.Message;
        }

        /// <summary>
        /// First stage of section bulldozing. It marks the bulldozer as in progress, anchors the
        /// section at the clicked point and shows the connector. It always succeeds and costs
        /// nothing.
        /// </summary>
        private class StartBulldozingSectionAction : ConstructionAction
        {
            private readonly TrackBulldozer trackBulldozer;
            private readonly Vector2 gridPoint;

            public StartBulldozingSectionAction(TrackBulldozer trackBulldozer, Vector2 gridPoint)
            {
                this.trackBulldozer = trackBulldozer;
                this.gridPoint = gridPoint;
            }

            public override ConstructionAction.Type ActionType => ConstructionAction.Type.SectionBulldoze;
            public override ConstructionAction.Mode OperationMode => ConstructionAction.Mode.MultiStageStart;

            public override UnityEngine.InputSystem.InputAction InputAction { get; set; } =
                Ctx.Deps.InputActions.ConstructionControls.ConstructionBulldozeSection;

            public override string FontIcon => "\uF896";
            public override FMODUnity.EventReference SuccessSound { get; } =
                FMODUnity.RuntimeManager.PathToEventReference("event:/Dispatcher board/construction/build");
            public override CachedLocalizedString ActionDescription { get; } =
                Ctx.Deps.LocalizationController.LsBulldozeSection;

            public override ExecutionResult EventualResult => new ExecutionResult(true, null, new BalanceChange(0), trackBulldozer.trackToRemove, null);

            public override ExecutionResult ExecuteInternal()
            {
                trackBulldozer.BulldozingInProgress = true;
                trackBulldozer.bulldozingSectionTo = gridPoint;
                trackBulldozer.InitConnector();

                return new ExecutionResult(true, null, new BalanceChange(0), trackBulldozer.trackToRemove, null);
            }
        }

        /// <summary>
        /// Ghosts are always reset but only redrawn when Visualized is true, so switching
        /// Visualized off leaves no preview.
        /// </summary>
        private void RefreshGhosts(Vector2 bulldozingFrom, Vector2 bulldozingTo)
        {
            ghosts.Reset();
            if (Visualized)
                ghosts.RefreshTracksForBulldozing(trackToRemove, bulldozingFrom, bulldozingTo);
        }

        /// <summary>
        /// Second stage of section bulldozing. It is evaluated in the constructor so EventualResult
        /// is ready when the action is offered, and again at execution because the board may have
        /// changed since.
        /// </summary>
        private class FinishBulldozingSectionAction : ConstructionAction
        {
            private readonly TrackBulldozer trackBulldozer;
            private readonly Vector2 bulldozingFrom;
            private readonly Vector2 bulldozingTo;

            public FinishBulldozingSectionAction(TrackBulldozer trackBulldozer, Vector2 bulldozingFrom, Vector2 bulldozingTo)
            {
                this.trackBulldozer = trackBulldozer;
                this.bulldozingFrom = bulldozingFrom;
                this.bulldozingTo = bulldozingTo;
                eventualResult = Evaluate();
            }

            public override ConstructionAction.Type ActionType => ConstructionAction.Type.Bulldoze;
            public override ConstructionAction.Mode OperationMode => ConstructionAction.Mode.MultiStageFinish;

            public override UnityEngine.InputSystem.InputAction InputAction { get; set; } =
                Ctx.Deps.InputActions.GameControls.PrimaryAction;

            public override string FontIcon => "\uE2AF";
            public override CachedLocalizedString ActionDescription { get; } =
                Ctx.Deps.LocalizationController.LsBulldozeSection;
            public override FMODUnity.EventReference SuccessSound { get; } =
                FMODUnity.RuntimeManager.PathToEventReference("event:/Dispatcher board/construction/dismantle");

            private ExecutionResult eventualResult;
            public override ExecutionResult EventualResult => eventualResult;

            /// <summary>
            /// When BulldozingInProgress is set, Reevaluate skips the whole-track endpoint checks,
            /// so the cells at the section's own from and to points are checked here. The
            /// bulldozer's message takes priority over the endpoint messages.
            /// </summary>
            private ExecutionResult Evaluate()
            {
                trackBulldozer.Reevaluate();

                var endpoint1 = trackBulldozer.ghosts.NextEndpointForBulldozing(Ctx.Deps.GameGrid.GetGridCell(bulldozingFrom));
                var endpoint2 = trackBulldozer.ghosts.NextEndpointForBulldozing(Ctx.Deps.GameGrid.GetGridCell(bulldozingTo));
                var executable = trackBulldozer.CanBulldoze && endpoint1.IsModificationPossible && endpoint2.IsModificationPossible;
                var message = trackBulldozer.BulldozingMessage ?? endpoint1.Message ?? endpoint2.Message;
                var balanceChange = new BalanceChange(0);
                return new ExecutionResult(executable, message, balanceChange, trackBulldozer.trackToRemove, trackBulldozer.trackToRemove);
            }

            public override ExecutionResult ExecuteInternal()
            {
                eventualResult = Evaluate();
                var result = EventualResult;
                if (!result.Executable)
                {
                    return result;
                }

                // Cleared only once the result is executable. A refused attempt leaves the section
                // stage active so the player can pick another point.
                trackBulldozer.BulldozingInProgress = false;

                Railroad.Track fromFragment = null;
                Railroad.Track toFragment = null;
                var removedTrack = trackBulldozer.trackToRemove;

                // The whole track is deallocated before it is split, so the allocation state does
                // not have to be handled per fragment.
                if (removedTrack.AllocationState == Node.State.Allocated)
                {
                    removedTrack.Deallocate();
                }

                // cut off from the beginning
                if (!removedTrack.EndPointGridPoints.Contains(bulldozingFrom))
                {
                    // The piece that does not contain bulldozingTo (its position is -1) is kept as
                    // fromFragment, and the other piece is cut further. For a track A–D with from
                    // at B and to at C, A–B is kept and B–D goes on.
                    Ctx.Deps.GameBoard.SplitTrack(bulldozingFrom, trackBulldozer.trackToRemove, null,
                        out var beforeTrackFragment, out var fromTrackFragment);

                    if (beforeTrackFragment.GetPositionOnTrack(bulldozingTo) == -1f)
                    {
                        fromFragment = beforeTrackFragment;
                        removedTrack = fromTrackFragment;
                    }
                    else
                    {
                        fromFragment = fromTrackFragment;
                        removedTrack = beforeTrackFragment;
                    }
                }

                // cut off from the end
                if (!removedTrack.EndPointGridPoints.Contains(bulldozingTo))
                {
                    // The piece whose two endpoints are from and to is removed, and the other is
                    // kept. Continuing the example, B–D split at C removes B–C and keeps C–D. A
                    // split is skipped when its point is already an endpoint, which leaves that
                    // fragment null.
                    Ctx.Deps.GameBoard.SplitTrack(bulldozingTo, removedTrack, null,
                        out var toTrackFragment, out var afterTrackFragment);

                    if (toTrackFragment.EndPointGridPoints.Contains(bulldozingFrom) && toTrackFragment.EndPointGridPoints.Contains(bulldozingTo))
                    {
                        removedTrack = toTrackFragment;
                        toFragment = afterTrackFragment;
                    }
                    else
                    {
                        removedTrack = afterTrackFragment;
                        toFragment = toTrackFragment;
                    }

                }

                if (fromFragment != null)
                {
                    // Each kept fragment gets a new track end at its free end grid point.
                    Node.Connect(trackBulldozer.GameBoard.CreateTrackEnd(fromFragment.FreeEndGridPoint),fromFragment);
                }

                if (toFragment != null)
                {
                    Node.Connect(trackBulldozer.GameBoard.CreateTrackEnd(toFragment.FreeEndGridPoint), toFragment);
                }

                // Read after splitting, from the removed fragment rather than from the cached
                // trackToRemove.
                var sensorsToRemove = removedTrack.TrackAccessoryContainers.SelectMany(pair => pair.Value.TrackAccessories).ToList();

                // Sanitize the leftover pieces first, otherwise sanitizing the track being removed will screw
                // it up with sanitizing intents
                Ctx.Deps.GameBoard.SanitizeTrivialSwitches(fromFragment);
                Ctx.Deps.GameBoard.SanitizeTrivialSwitches(toFragment);
                Ctx.Deps.GameBoard.RemoveTrackAndUpdatePoints(removedTrack);

                var balanceChange = new BalanceChange(0);
                // The refund is built from the removed piece only, so a section refunds just its
                // own grid length and the accessories that lay on it.
                foreach (var tuple in trackBulldozer.NodesToItemsToRefund(removedTrack, sensorsToRemove))
                {
                    var (buildingItem, amount) = tuple;
                    balanceChange.UpdateInventoryChanges(buildingItem, amount);
                }

                return new ExecutionResult(true, null, balanceChange, trackBulldozer.trackToRemove, null);
            }
        }

        /// <summary>
        /// Leaves section mode but keeps the track selected and re-highlights it. Unlike Deselect,
        /// it does not reset Visualized.
        /// </summary>
        private class CancelBulldozingSectionAction : ConstructionAction
        {
            private readonly TrackBulldozer trackBulldozer;

            public override ConstructionAction.Type ActionType => ConstructionAction.Type.Cancel;
            public override ConstructionAction.Mode OperationMode => ConstructionAction.Mode.MultiStageFinish;

            public override UnityEngine.InputSystem.InputAction InputAction { get; set; } =
                Ctx.Deps.InputActions.GameControls.SecondaryAction;

            public override string FontIcon => "\uF00D";
            public override CachedLocalizedString ActionDescription { get; } = Ctx.Deps.LocalizationController.LsCancel;
            public override FMODUnity.EventReference SuccessSound { get; } =
                FMODUnity.RuntimeManager.PathToEventReference("event:/Dispatcher board/construction/cancel");

            public override ExecutionResult EventualResult => new ExecutionResult(true, null, new BalanceChange(0), null, null);

            public CancelBulldozingSectionAction(TrackBulldozer trackBulldozer)
            {
                this.trackBulldozer = trackBulldozer;
            }

            public override ExecutionResult ExecuteInternal()
            {
                trackBulldozer.ghosts.Reset();
                trackBulldozer.ghosts.Clear();
                trackBulldozer.BulldozingInProgress = false;
                trackBulldozer.bulldozingSectionTo = null;
                trackBulldozer.Connector = null;

                trackBulldozer.trackToRemove.BoardTrack.HighlightForSelection();

                return new ExecutionResult(true, null, new BalanceChange(0), null, null);
            }
        }

        /// <summary>
        /// Adds a start-section action at the cursor point to the base actions, and turns off the
        /// contracts toggle hotkey state.
        /// </summary>
        public override IList<ConstructionAction> EvaluateConstructionActions(Vector2 gridPoint)
        {
            var actions = base.EvaluateConstructionActions(gridPoint);
            actions.Add(new
            StartBulldozingSectionAction(this,
                gridPoint));
            Deps.UI.MenuButtonsController.UpdateContractsToggleHotkeyState(false);

            return actions;
        }

        /// <summary>
        /// A finish action is offered only when the two points differ and the destination lies on a
        /// segment of trackToRemove. Otherwise the ghosts show a zero-length section at the origin.
        /// A cancel action is always added last.
        /// </summary>
        public IList<ConstructionAction> EvaluateConstructionActions(Vector2 originGridPoint, Vector2 destinationGridPoint)
        {
            var actions = new List<ConstructionAction>();
            if (originGridPoint != destinationGridPoint &&
                trackToRemove.FindSegmentContaining(destinationGridPoint) != -1)
            {
                actions.Add(new FinishBulldozingSectionAction(this,
                    originGridPoint, destinationGridPoint));
                RefreshGhosts(originGridPoint, destinationGridPoint);
            }
            else
            {
                RefreshGhosts(originGridPoint, originGridPoint);
            }

            actions.Add(new CancelBulldozingSectionAction(this));

            return actions;
        }

        /// <summary>
        /// Connector exposes the track's bending points. The placeable reads them through this
        /// bulldozer as its IConnectorBulldozer.
        /// </summary>
        private void InitConnector()
        {
            Connector = trackToRemove.BendingGridPoints;
            var placeable = new BuilderConnectorPlaceable(this, ConnectorType.Error);
            Ctx.Deps.PlaceableController.PlaceCoroutine(placeable, null);
        }

        /// <summary>
        /// Whole-track path: a platform assigned to the track is removed first, then an allocated
        /// track is deallocated, and finally the track is removed and its points updated.
        /// </summary>
        protected override void PerformBulldozing()
        {
            var track = GetOwnBoardObject().Track;
            if (track.IsAssignedAsPlatform)
            {
                GameBoard.RemovePlatform(track.Platform);
            }

            if (trackToRemove.AllocationState == Node.State.Allocated)
            {
                trackToRemove.Deallocate();
            }

            GameBoard.RemoveTrackAndUpdatePoints(track);
        }

        /// <summary>
        /// Groups accessories by runtime type and looks up each group's item from its first member,
        /// then appends the track's own item with its grid length. Two sensors of one type and one
        /// of another on a length-4 track give (A,2), (B,1), (track,4). With no accessories, only
        /// the track entry is returned.
        /// </summary>
        private List<Tuple<IBuildingItem, int>> NodesToItemsToRefund(Railroad.Track removedTrack, IEnumerable<TrackAccessory> removedSensors)
        {
            return removedSensors.GroupBy(s => s.GetType()).Select(grouping =>
                        new Tuple<IBuildingItem, int>(Deps.BuildingItemRepository.GetItem(grouping.First()),
                            grouping.Count()))
                .Concat(Enumerable.Repeat(
                    new Tuple<IBuildingItem, int>(Ctx.Deps.BuildingItemRepository.GetItem(removedTrack),
                        removedTrack.GridLength), 1)).ToList();
        }
    }
}
