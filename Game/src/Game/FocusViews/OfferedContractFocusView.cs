/*
 * Shows a contract being offered so the player can inspect and adjust its route. PrepareView
 * rebuilds each leg's schedule from its waypoints, recalculates rewards, draws one placeable per
 * leg and opens the contract info panel. The bottom bar passes AddWaypoint and RemoveWaypoint back
 * into this view. Both record the affected leg in waypointModificationLeg, recompute that leg's
 * schedule, keep the gap to the following leg and refresh rewards. AddWaypoint starts a station
 * selection, and SelectionStarted and SelectionFinished hide and restore the contract visuals
 * around it. Those two handlers read waypointModificationLeg, so it must be set before a selection
 * begins.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Building;
using Game.Context;
using Game.Contract;
using Game.FocusViews.Placeables;
using Game.FocusViews.Placeables.OfferedContract;
using Game.Hud.InGame.BottomBar;
using Game.Hud.InGame.BottomBar.Variants;
using Game.Hud.InGame.InfoPanel;
using Game.Hud.InGame.InfoPanel.Variants;
using Game.Placeables;
using Game.Placeables.Items;
using Game.Railroad;
using Game.Schedule;
using UnityEngine;

namespace Game.FocusViews {
    public class OfferedContractFocusView : AbstractContractFocusView {
        private bool animatePaths = true;
        private ContractLeg waypointModificationLeg;

        public override BottomBarPlaceable DefaultBottomBarModel => new ContractFocusBottomBarPlaceable(
            DisplayedLeg.Contract, TimeSpan.Zero, AddWaypoint, RemoveWaypoint);

        public override bool ZoomToPlaceables => PlayerSettings.GetFocusToRouteInOfferedContractFocusViewEnabled();

        protected override StationVisit VisitToShow(int idx) {
            return DisplayedLeg.Schedule[idx];
        }

        public override void PrepareView(PlaceableGroup placeableGroup) {
            base.PrepareView(placeableGroup);
            Ctx.Deps.EventManager.SelectionStarted += SelectionStarted;
            Ctx.Deps.EventManager.SelectionFinished += SelectionFinished;
            Offset = TimeSpan.Zero;

            // Build schedules
            foreach (ContractLeg leg in Model.Legs) {
                // Custom contracts exit on the first iteration, so none of their legs are
                // rescheduled, though rewards are still recalculated below.
                if (Model.IsCustom) break;
                
                // A leg whose schedule holds no visit with the Waypoint role takes the
                // controller's preset waypoints; otherwise its own Waypoints list is reused.
                List<StationVisit> waypoints = leg.Schedule.Count(visit => visit.RoutingRole == StationVisit.ERoutingRole.Waypoint) == 0
                    ? Ctx.Deps.ContractController.GetWaypointsPreset(leg) 
                    : leg.Waypoints;
                Ctx.Deps.ContractController.RecalculateSchedule(leg, waypoints);
            }
            RecalculateReward();

            PrepareContractLegView();

            // Show InfoPanel
            var panelModel = new ContractDetailModel(Model, 
                InfoPanelModel.PanelLocation.Right, InfoPanelModel.PanelOwnership.FocusView) {
                FullDisplay = true
            };
            Ctx.Deps.UI.InfoPanelsController.ShowInfoPanel(panelModel);
        }

        public override void Destroy() {
            base.Destroy();
            Ctx.Deps.EventManager.SelectionStarted -= SelectionStarted;
            Ctx.Deps.EventManager.SelectionFinished -= SelectionFinished;
        }

        protected override void PrepareContractLegView() {
            foreach (ContractLeg leg in Model.Legs) {
                var placeable = new ContractLegPlaceable(leg, leg == DisplayedLeg, PlaceableGroup, animatePaths);
                PlaceableGroup.Add(placeable);
            }

            // Only the first build animates paths; any later call builds the leg placeables
            // without animation.
            animatePaths = false;

            PreparePlatformIndicators();
            PrepareStationVisitEditingViews();
        }

        public override void RedrawPaths() {
            PlaceableGroup.OfType<ContractLegPlaceable>()
                .ForEach(placeable => {
                    // Only the displayed leg searches its path again; the other legs keep their
                    // current drawing.
                    if (placeable.ContractLeg == DisplayedLeg) placeable.SearchPath(PlaceableGroup);
                });
        }

        #region Waypoint modifications

        private void AddWaypoint(StationVisit after) {
            // Single throws unless exactly one leg's schedule contains the visit. The leg it finds
            // stays stored for the selection handlers and for RecalculateSchedule.
            waypointModificationLeg = Model.Legs.Single(l => l.Schedule.Contains(after));
            Ctx.Deps.SelectionController.SetSelectingStation((station, b) => {
                if (station == null) return; // selection aborted, no station selected

                AddWaypoint(after, station);
            });
        }

        private void AddWaypoint(StationVisit after, Station waypoint) {
            List<StationVisit> currentWaypoints = waypointModificationLeg.Waypoints;
            // If 'after' is not in the Waypoints list, IndexOf returns -1 and the new waypoint is
            // inserted at index 0.
            int idx = currentWaypoints.IndexOf(after) + 1; // Waypoint directly after 'after'

            // Waypoints get the default stop duration only when the contract stops at every
            // station; otherwise their stop time is zero.
            TimeSpan stopDuration = Model.StopsAtEveryStation ? TrainController.DefaultStopDuration : TimeSpan.Zero;
            currentWaypoints.Insert(idx, new StationVisit(TimeSpan.Zero, stopDuration, waypoint, null, false) {
                RoutingRole = StationVisit.ERoutingRole.Waypoint
            });

            RecalculateSchedule(currentWaypoints);
            RecalculateReward();
        }

        private void RemoveWaypoint(StationVisit wayPoint) {
            waypointModificationLeg = Model.Legs.Single(l => l.Schedule.Contains(wayPoint));
            List<StationVisit> currentWaypoints = waypointModificationLeg.Waypoints;
            currentWaypoints.Remove(wayPoint);
            
            RecalculateSchedule(currentWaypoints);
            RecalculateReward();
        }

        /// <summary>
        /// Recalculates schedule and shifts the following legs when the interval to the next leg changed
        /// </summary>
        private void RecalculateSchedule(List<StationVisit> currentWaypoints) {
            ContractLeg next = waypointModificationLeg.Next;
            // The gap is measured before recalculation. Because ?? binds looser than subtraction,
            // a missing next leg or an empty schedule on either side falls back to the leg's
            // Intermission.
            TimeSpan interval = next?.Schedule.FirstOrDefault()?.From - waypointModificationLeg.Schedule.LastOrDefault()?.To
                                ?? waypointModificationLeg.Intermission;
            // The waypoint list is saved as the leg's preset only when the controller's
            // recalculation returns true.
            if (Ctx.Deps.ContractController.RecalculateSchedule(waypointModificationLeg, currentWaypoints)) {
                Ctx.Deps.ContractController.SetWaypointsPreset(waypointModificationLeg, currentWaypoints);
            }

            TimeSpan? newInterval = waypointModificationLeg.Next?.Schedule.FirstOrDefault()?.From
                                    - waypointModificationLeg.Schedule.LastOrDefault()?.To;
            // With no next leg, newInterval is null and nothing shifts. Example: a 30-minute gap
            // that drops to 20 minutes after adding a waypoint gives a timeDiff of 10 minutes,
            // which is applied to everything after this leg's last visit.
            if (newInterval != null && newInterval != interval) {
                TimeSpan timeDiff = interval - newInterval.Value;
                waypointModificationLeg.Contract.ShiftScheduleAfter(waypointModificationLeg.Schedule.Last(), timeDiff);
            }
            
            ShowLeg(waypointModificationLeg);
        }

        private void RecalculateReward() {
            // Every leg is recalculated, not only the one that was modified.
            foreach (ContractLeg leg in Model.Legs) {
                leg.RecalculateReward();
            }
        }

        #endregion

        #region Selection events

        private void SelectionStarted() {
            // Only active stations that are not already on the contract keep an enabled sign while
            // the player picks a waypoint.
            var stationsOfContract = waypointModificationLeg.Contracted.ToHashSet();

            foreach (Station station in Ctx.Deps.StationRepository.GetStations()) {
                if (station.StationSign == null) continue;

                station.StationSign.SignEnabled = station.Active && !stationsOfContract.Contains(station);
            }

            // Route indicators, path decorations and the legs' nested placeables are deactivated
            // while picking; SelectionFinished turns the same three sets back on.
            foreach (StationVisitIndicatorPlaceable stationVisitIndicatorPlaceable in PlaceableGroup.OfType<StationVisitIndicatorPlaceable>()) {
                stationVisitIndicatorPlaceable.Active = false;
            }

            foreach (var repeatedPathDecorationPlaceable in PlaceableGroup.OfType<RepeatedPathDecorationPlaceable>()) {
                repeatedPathDecorationPlaceable.Enabled = false;
            }
            
            foreach (var contractLegPlaceable in PlaceableGroup.OfType<ContractLegPlaceable>()) {
                foreach (var abstractPlaceable in contractLegPlaceable.NestedPlaceables.OfType<AbstractPlaceable>()) {
                    abstractPlaceable.Active = false;
                }
            }
        }

        private void SelectionFinished(IModelObject modelObject) {
            // Station signs are reset through DisableNonContractStationSigns rather than being
            // re-enabled one by one here.
            DisableNonContractStationSigns();

            foreach (StationVisitIndicatorPlaceable stationVisitIndicatorPlaceable in PlaceableGroup.OfType<StationVisitIndicatorPlaceable>()) {
                stationVisitIndicatorPlaceable.Active = true;
            }

            foreach (var repeatedPathDecorationPlaceable in PlaceableGroup.OfType<RepeatedPathDecorationPlaceable>()) {
                repeatedPathDecorationPlaceable.Enabled = true;
            }
            
            foreach (var contractLegPlaceable in PlaceableGroup.OfType<ContractLegPlaceable>()) {
                foreach (var abstractPlaceable in contractLegPlaceable.NestedPlaceables.OfType<AbstractPlaceable>()) {
                    abstractPlaceable.Active = true;
                }
            }
        }

        #endregion

    }
}
