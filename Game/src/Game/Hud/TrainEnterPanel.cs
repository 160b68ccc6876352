/*
 * Drives the panel for a train waiting to enter the board. Each frame, it reads the train's next
 * station visit and closes itself once the train is on board or has no visit. It points the
 * TrackSelector at that station and switches between the arrival and reuse layouts. For reuse
 * trains, it enables the coach-yard buttons and tooltips. SetItem must be called first, because
 * Update does nothing while Train is null. SetItem also wires the selector's callbacks, so a track
 * click spawns the train on that track and closes the panel. The remaining handlers react to
 * coach-yard buttons and to the reversed toggle.
 */
using System.Linq;
using DG.Tweening;
using Game.Train;
using Game.Contract;
using Game.Context;
using Game.Schedule;
using JetBrains.Annotations;
using TMPro;
using Utils;
using UnityEngine;
using UnityEngine.UI;

namespace Game.Hud {
    public class TrainEnterPanel : MonoBehaviour {
        public GameObject ArrivalGroup;
        public GameObject ReuseGroup;
        public Button DispatchFromCoachYardButton;
        public Toggle DispatchFromCoachYardReversedToggle;
        public Tooltip DispatchFromCoachYardTooltip;
        public Tooltip ShowCoachYardDetailTooltip;
        public Button ShowCoachYardButton;

        public Train.Train Train { get; private set; }
        private StationVisit currentStation;

        public TrackSelector TrackSelector;

        public CachedLocalizedString LsCoachYardMissingTooltip;
        public CachedLocalizedString LsCanDispatchTooltip;
        public CachedLocalizedString LsCannotDispatchTooltip;
        public CachedLocalizedString LsShowCoachYardDetailTooltip;

        /// <summary>
        /// Reuse trains get the coach-yard group, and all others get the arrival group.
        /// </summary>
        bool displayForReuse => Train.IsReuseType;

        /// <summary>
        /// Write-only switch that enables or disables the track buttons and the coach-yard dispatch
        /// button together.
        /// </summary>
        public bool Interactable {
            set {
                TrackSelector.Interactable = value;
                DispatchFromCoachYardButton.interactable = value;
            }
        }

        void Update() {
            if (Train == null) {
                return;
            }

            // Recomputed every frame, so the panel closes itself as soon as the train is on the
            // board or has no upcoming visit.
            currentStation = Train.NextStationVisit();
            if (Train.OnBoard || currentStation == null) {
                gameObject.SetActive(false);
                return;
            }

            if (currentStation != null) {
                TrackSelector.Station = currentStation.Station;
            }

            ReuseGroup.SetActive(displayForReuse);
            ArrivalGroup.SetActive(!displayForReuse);
            // The reversed toggle is hidden when both ends of the consist are locomotives.
            // Example: Locomotive, Coach, Locomotive hides it. First and Last need at least one
            // vehicle.
            bool isBLBL = Train.Vehicles.First() is Locomotive && Train.Vehicles.Last() is Locomotive;
            DispatchFromCoachYardReversedToggle.gameObject.SetActive(!isBLBL);
            // Mirrors the contract leg's flag every frame; a train without a contract leg shows
            // the toggle off.
            DispatchFromCoachYardReversedToggle.isOn = Train.ContractLeg?.DispatchReversed == true;

            // The coach-yard buttons below only matter for reuse trains.
            if (!displayForReuse) return;

            // Without a coach yard, both buttons are disabled and both tooltips show the
            // missing-yard text. With one, dispatch also needs a stabled train of this train's
            // type.
            if (CurrentStationHasCoachYard()) {
                ShowCoachYardButton.interactable = true;
                ShowCoachYardDetailTooltip.Text = LsShowCoachYardDetailTooltip.GetLocalizedString();
                if (CurrentCoachYardHasTrains()) {
                    DispatchFromCoachYardButton.interactable = true;
                    DispatchFromCoachYardTooltip.Text = LsCanDispatchTooltip.GetLocalizedString();
                } else {
                    DispatchFromCoachYardButton.interactable = false;
                    DispatchFromCoachYardTooltip.Text = LsCannotDispatchTooltip.GetLocalizedString();
                }
            } else {
                DispatchFromCoachYardButton.interactable = false;
                ShowCoachYardButton.interactable = false;
                DispatchFromCoachYardTooltip.Text = LsCoachYardMissingTooltip.GetLocalizedString();
                ShowCoachYardDetailTooltip.Text = LsCoachYardMissingTooltip.GetLocalizedString();
            }

        }

        private bool CurrentCoachYardHasTrains() {
            // Assumes CoachYard is non-null, so callers check CurrentStationHasCoachYard first.
            // The stabled list is looked up by the train's type.
            return currentStation.Station.CoachYard.StabledTrains[Train.TrainType].Count > 0;
        }

        private bool CurrentStationHasCoachYard() {
            return currentStation.Station.CoachYard != null;
        }

        public void SetItem(Train.Train item) {
            Train = item;
            // Runs Update once so TrackSelector.Station is set; Init follows in the same call,
            // before the selector's own Update invokes the callbacks.
            Update();

            // A track is clickable when it can accept a train. The highlighted track is the one
            // whose number equals the platform of the train's first scheduled visit. A click
            // spawns the train on that track, clears the routing selection and closes the panel.
            TrackSelector.Init(
                (stationTrack, trackNumber) => stationTrack.CanAcceptTrain(),
                trackNr => {
                    var nextVisit = Train.FirstScheduled;
                    return nextVisit.Platform != null && nextVisit.Platform.Platform.StationNumber == trackNr;
                },
                (trackNr) => {
                    Ctx.Deps.GameControllers.TrainSpawnController.SpawnManuallyAcceptedTrainInStation(Train, trackNr);
                    Ctx.Deps.RoutingController.ClearSelection(false);
                    gameObject.SetActive(false);
                }
            );
        }

        [UsedImplicitly]
        public void DispatchTrainFromCoachYardClicked() {
            // Repeats the conditions Update uses to enable the button, so the handler does nothing
            // when they are not met.
            if (!Train.IsReuseType) return;
            if (!CurrentStationHasCoachYard()) return;
            if (!CurrentCoachYardHasTrains()) return;

            // The third argument is whether the secondary modifier key is held at click time.
            Ctx.Deps.GameControllers.TrainSpawnController.SpawnTrainInCoachYard(Train, currentStation.Station.CoachYard, Ctx.Deps.InputController.SecondaryModifKeyPressed());
        }

        [UsedImplicitly]
        public void DispatchFromCoachYardReversedToggled() {
            if (Train.ContractLeg == null) return;

            // Flips the stored flag rather than reading the toggle; Update copies the flag back
            // onto the toggle every frame.
            Train.ContractLeg.DispatchReversed = !Train.ContractLeg.DispatchReversed;
        }

        [UsedImplicitly]
        public void ShowOriginCoachYardDetailClicked() {
            // A train without a contract leg, or whose leg is not reuse type, does nothing.
            if (Train.ContractLeg?.IsReuseType != true) return;
            if (!CurrentStationHasCoachYard()) return;
            Ctx.Deps.DetailPanelController.ShowDetailPanel(currentStation.Station.CoachYard);
        }

        public void EnsureNotBlinking() {
            TrackSelector.EnsureNotBlinking();
        }
    }
}
