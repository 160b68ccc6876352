/*
 * Detail panel for one selected train. DisplayTrain stores the train and hands it to the speed,
 * destinations and enter subpanels. Each UI update, or ForceUpdate, redraws name, trial, penalty
 * and ad-hoc markers when the train has changed, and redraws live state on every call. Live state
 * covers button visibility and interactability from research and train capabilities, the reverse
 * tooltip, a localized state line, the focus toggle and the train's board selection. The board
 * selection is set while the train is on board and cleared for the previous train on switch or
 * hide. Click handlers forward to the train, camera, menu and detail-panel controllers, and Reset
 * clears everything and hides the panel.
 */
using System;
using System.Linq;
using Game.Board;
using Game.Context;
using Game.Contract;
using Game.Controller;
using Game.Hud.Menu;
using Game.Hud.Schedule;
using Game.Level;
using Game.Railroad;
using Game.Time;
using Game.Train;
using JetBrains.Annotations;
using TMPro;
using UIElements;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;
using Utils;

namespace Game.Hud.Detail.TrainPanel
{
    [Obsolete("This class is slowly replaced in functionality by the new UI")]
    public class TrainDetail : AbstractUiView
    {
        public TrainController TrainController;
        /// <summary>
        /// Public, but Awake always overwrites it with the context's time controller.
        /// </summary>
        public ITimeController TimeController;
        public GameController GameController;
        public GameButtons GameButtons;

        [Header("Buttons")]
        public Toggle ReverseToggle;

        public Tooltip ReverseTooltip;

        public Toggle StopAndReverseToggle;
        public Tooltip StopAndReverseTooltip;
        public Button Detach;
        public Toggle Shunting;
        public Button ShowContract;
        public Toggle FocusToggle;

        [Header("About Train")]
        public TextMeshProUGUI TrainName;

        public TrainSpeed TrainSpeed;
        public GameObject TrialIcon;
        public GameObject BrakingPenaltyIcon;
        public TextMeshProUGUI State;
        public Destinations Destinations;
        public GameObject AdHocTrainInfo;
        public Train.Train Train { get; private set; }

        [Header("UI panels")]
        public TrainInstancesNavigator TrainInstancesNavigator;

        public TrainEnterPanel TrainEnterPanel;
        public GameObject TrainReuseHint;
        public GameObject TrainStableHint;
        public GameObject TrainAcceptableHint;

        [Header("Localisations")]
        public CachedLocalizedString LsReverseInProgress;
        public CachedLocalizedString LsReverseToBePerformed;
        public CachedLocalizedString LsReverseTrain;
        public CachedLocalizedString LsReverseTrainNotAvailable;
        public CachedLocalizedString LsTrainWaitingToArrive;
        public CachedLocalizedString LsTrainWaitingForReuse;
        public CachedLocalizedString LsTrainStateContract;
        public CachedLocalizedString LsTrainStateStopping;
        public CachedLocalizedString LsTrainStateStopped;
        public CachedLocalizedString LsTrainStateAtSemaphore;
        public CachedLocalizedString LsTrainStateAtStation;
        public CachedLocalizedString LsTrainStateJoinTrains;
        public CachedLocalizedString LsTrainStateIncompleteSchedule;
        public CachedLocalizedString LsTrainStateUnfinishedTrial;
        public CachedLocalizedString LsTrainStateDestinationCoachYard;
        public CachedLocalizedString LsTrainStateReversing;
        public CachedLocalizedString LsTrainControlUnitNotInFront;

        /// <summary>
        /// Train last handled by UpdateTrainDetail, used to detect a switch and to deselect the
        /// previous train. It only advances after the canvas check there, so while the canvas is
        /// disabled UpdateStaticTrainDetail repeats on every update.
        /// </summary>
        private Train.Train lastTrain;

        protected override void Awake()
        {
            base.Awake();
            TimeController = Ctx.Deps.GameControllers.TimeController;
        }

        public void ForceUpdate()
        {
            // Lets callers redraw right away instead of waiting for the next UI update cycle.
            OnUiUpdate();
        }

        protected override void OnUiUpdate()
        {
            // Reference inequality, so DisplayTrain with a new train triggers the static redraw on
            // the next update.
            if (Train != null && Train != lastTrain)
            {
                UpdateStaticTrainDetail();
            }

            if (Train != null)
            {
                UpdateTrainDetail();
            }
        }

        protected override void OnHide()
        {
            // Deselects the last train before announcing the visibility change.
            ClearTrainSelect();
            Deps.EventManager.TriggerUIPanelVisibilityChanged(this);
        }

        public void DisplayTrain(Train.Train train)
        {
            // lastTrain is left untouched here, so the next update treats this as a train switch.
            Train = train;
            TrainSpeed.AssignTrain(train);
            Destinations.DisplayTrain(train);
            TrainEnterPanel.SetItem(train);
        }

        private void UpdateStaticTrainDetail()
        {
            UpdateName(Train.ReportingNumber);

            TrialIcon.gameObject.SetActive(Train.IsPrototype);
            var levelModel = Ctx.Deps.LevelController.CurrentLevel.LevelDefinition.ScoringModel;
            // The braking-penalty icon shows only under the Score scoring model and only for
            // trains not exempt from braking penalization.
            BrakingPenaltyIcon.gameObject.SetActive(levelModel == ScoringModel.Score && !Train.NoBrakingPenalization);

            // Writes the ad-hoc marker only when its active state differs from the train's AdHoc
            // flag.
            if (Train.AdHoc != AdHocTrainInfo.activeSelf)
            {
                AdHocTrainInfo.SetActive(Train.AdHoc);
            }
        }

        private void UpdateTrainDetail()
        {
            // With the canvas disabled, all live updates are skipped, including the selection
            // bookkeeping at the end.
            if (!Canvas.enabled)
            {
                return;
            }

            // Update buttons
            Shunting.gameObject.SetActiveWithCheck(Deps.ResearchController.HasResearched(ResearchController.Research.Shunting));
            // Shunting and Detach are both gated on the Shunting research; interactability comes
            // from the train's own checks.
            Shunting.interactable = Train.CanToggleShunting();
            Shunting.isOn = Train.OperationMode == OperationMode.Shunting;

            Detach.gameObject.SetActiveWithCheck(Deps.ResearchController.HasResearched(ResearchController.Research.Shunting));
            Detach.interactable = Train.CanDetachLocomotive();

            ReverseToggle.gameObject.SetActiveWithCheck(true);
            ReverseToggle.interactable = Train.CanReverse();

            // ShowContract visibility changes only while a level is loaded. It is interactable
            // only for a train with a contract leg whose contract is not rejected.
            if (Ctx.Deps.LevelController.CurrentLevel != null)
            {
                ShowContract.gameObject.SetActiveWithCheck(Ctx.Deps.LevelController.CurrentLevel.LevelDefinition.ContractsEnabled);
            }

            ShowContract.interactable = (Train.ContractLeg != null && Train.ContractLeg.Contract.Status != ContractStatus.REJECTED);

            // The toggle mirrors the train's pending reverse-once-stopped flag.
            if (ReverseToggle.isOn != Train.ReverseOnceStopped)
            {
                ReverseToggle.isOn = Train.ReverseOnceStopped;
            }

            // Tooltip choice: a non-interactable toggle gives "not available", and an interactable
            // toggle that is off gives "reverse train". A toggle that is on gives "in progress"
            // when Reversing is among the stop reasons, otherwise "to be performed".
            var reverseTooltip =
                ReverseToggle.interactable
                    ? ReverseToggle.isOn
                        ? Train.StopReasons.Contains(StopReason.Reversing)
                            ? LsReverseInProgress.GetLocalizedString()
                            : LsReverseToBePerformed.GetLocalizedString()
                        : LsReverseTrain.GetLocalizedString()
                    : LsReverseTrainNotAvailable.GetLocalizedString();

            ReverseTooltip.Text = reverseTooltip;

            StopAndReverseToggle.gameObject.SetActiveWithCheck(
                false); // We just don't support the Stop&Reverse until we can figure out its relevance to gameplay
            var trainInStation = false;
            var trainInStationWaitingForReuse = false;

            // Ad-hoc trains skip the station lookup and leave both flags false. Other trains check
            // the waiting lists of their first scheduled station.
            if (!Train.AdHoc)
            {
                var destinationStation = Train.FirstScheduled.Station;
                trainInStation = destinationStation.ArrivalWaitingTrains.Contains(Train);
                trainInStationWaitingForReuse = destinationStation.ReuseWaitingTrains.Contains(Train);
            }

            var trainEnterable = trainInStationWaitingForReuse || trainInStation;

            TrainEnterPanel.gameObject.SetActiveWithCheck(trainEnterable);
            // The acceptable hint shows only for a train that is not on board, not enterable and
            // has not finished its schedule.
            TrainAcceptableHint.gameObject.SetActiveWithCheck(!Train.OnBoard && !trainEnterable && !Train.FinishedSchedule);

            TrainReuseHint.SetActiveWithCheck(false);
            // The stable hint needs a train stable at the terminus, a departed last visit (no last
            // visit counts as false) and a finished schedule.
            TrainStableHint.SetActiveWithCheck(Train.StableAtTerminus && (Train.LastVisited?.Departed ?? false) && Train.FinishedSchedule);

            // State-line precedence: waiting to arrive, then waiting for reuse, then stop reasons,
            // then locomotive pushing, else empty.
            string stateText;
            if (trainInStation)
            {
                stateText = LsTrainWaitingToArrive.GetLocalizedString();
            }
            else if (trainInStationWaitingForReuse)
            {
                stateText = LsTrainWaitingForReuse.GetLocalizedString();
            }
            else if (Train.StopReasons.Count > 0)
            {
                // A train heading to the coach yard shows the contract text regardless of its stop
                // reasons.
                if (Train.GoingToCoachYard)
                {
                    stateText = LsTrainStateContract.GetLocalizedString();
                }
                else
                {
                    // The base text is "stopping" while speed is above zero and "stopped" at zero.
                    // The first stop reason then picks a suffix, and reasons outside the switch
                    // leave the base text alone.
                    stateText = Train.CurrentSpeed > 0
                        ? LsTrainStateStopping.GetLocalizedString()
                        : LsTrainStateStopped.GetLocalizedString();
                    string withRoot = null;
                    switch (Train.StopReasons.First())
                    {
                        case StopReason.AutoBlock:
                        case StopReason.Semaphore:
                            withRoot = LsTrainStateAtSemaphore.GetLocalizedString();
                            break;
                        case StopReason.Station:
                            withRoot = LsTrainStateAtStation.GetLocalizedString();
                            // Stopped with a last visit, the line becomes the at-station text plus
                            // the station name. Example: To is 10:05:00 and now is 10:03:30, so
                            // 1.5 minutes is above zero and "· " plus TimeMMSS of that span is
                            // appended. Once the dwell has run out, only the name (or empty)
                            // follows.
                            var lastVisited = Train.LastVisited;
                            if (lastVisited != null && Train.CurrentSpeed == 0)
                            {
                                stateText = withRoot;
                                var timeAtStation = lastVisited.To - TimeController.CurrentTime;
                                if (timeAtStation.TotalMinutes > 0)
                                {
                                    withRoot = lastVisited.Station.LocalizedName + " · " + StringUtils.TimeMMSS(timeAtStation);
                                }
                                else
                                {
                                    withRoot = (lastVisited.Station.LocalizedName ?? "");
                                }
                            }

                            break;
                        case StopReason.Train:
                            withRoot = LsTrainStateJoinTrains.GetLocalizedString();
                            break;
                        case StopReason.IncompleteSchedule:
                            withRoot = LsTrainStateIncompleteSchedule.GetLocalizedString();
                            break;
                        case StopReason.UnfinishedTrial:
                            withRoot = LsTrainStateUnfinishedTrial.GetLocalizedString();
                            break;
                        case StopReason.DestinationCoachYard:
                            withRoot = LsTrainStateDestinationCoachYard.GetLocalizedString();
                            break;
                        case StopReason.Reversing:
                            withRoot = LsTrainStateReversing.GetLocalizedString();
                            break;
                    }

                    if (withRoot != null)
                    {
                        stateText += " " + withRoot;
                    }
                }
            }
            else if (Train.LocoPushing)
            {
                stateText = LsTrainControlUnitNotInFront.GetLocalizedString();
            }
            else
            {
                stateText = "";
            }

            State.text = stateText;
            FocusToggle.isOn = Deps.CameraController.FollowedTrain == Train;
            // On a switch, the previous board train is deselected and the new train is remembered.
            // ShowContract is recomputed from the leg alone, overriding the rejected-contract
            // check above for this one update.
            if (!Train.Equals(lastTrain))
            {
                ClearTrainSelect();
                lastTrain = Train;
                ShowContract.interactable = Train.ContractLeg != null;
            }

            // Keeps an on-board train selected for as long as this panel shows it.
            if (Train.OnBoard && !Train.IsSelected)
            {
                Train.IsSelected = true;
            }
        }

        private void ClearTrainSelect()
        {
            // Deselects only when the last train has a board train.
            if (lastTrain?.BoardTrain is not null)
            {
                lastTrain.IsSelected = false;
            }
        }

        private void UpdateName(string name)
        {
            TrainName.text = name;
        }

        [UsedImplicitly]
        [Obsolete("Replaced by train bottom bar")]
        public void ShuntingClicked()
        {
            if (Train == null)
            {
                return;
            }

            // Reads the mode back after toggling so the control shows the train's actual state.
            Train.ToggleShunting();
            Shunting.isOn = Train.OperationMode == OperationMode.Shunting;
        }

        [UsedImplicitly]
        [Obsolete("Replaced by train bottom bar")]
        public void ReverseClicked()
        {
            // Closes the tooltip before anything else, even when no train is shown.
            ReverseTooltip.OnPointerExit(null);

            if (Train == null)
            {
                return;
            }

            // Passes the toggle's new value, which the UI has already applied by the time the
            // click handler runs.
            Train.ToggleReverse(ReverseToggle.isOn);
        }

        [Obsolete("Replaced by train bottom bar")]
        public void StopAndReverseClicked()
        {
        }

        public void AdjustTimetableClicked()
        {
            if (Train == null)
            {
                return;
            }

            // Switches the active detail panel to its overview and closes the configuration panel.
            Deps.ActiveDetailPanel.Overview();
            Deps.UI.ConfigurationPanelController.HideConfigurationPanel();
        }

        public void ShowContractClicked()
        {
            Deps.MenuController.ShowContracts(Train.ContractLeg.Contract, false);
        }

        [Obsolete("Replaced by train bottom bar")]
        public void FocusClicked()
        {
            if (FocusToggle.isOn)
            {
                Deps.CameraController.FollowTrain(Train);
            }
            else
            {
                Deps.CameraController.StopFollowing();
            }
        }

        [UsedImplicitly]
        public void ShowOriginCoachYardClicked()
        {
            // Null-conditional chain: with no train, station or coach yard, nothing opens.
            var coachYard = Train?.FirstScheduled.Station?.CoachYard;
            if (coachYard == null)
            {
                return;
            }
            Ctx.Deps.DetailPanelController.ShowDetailPanel(coachYard);
        }

        [UsedImplicitly]
        public void ShowStablingCoachYardClicked()
        {
            if (Train?.LastScheduled?.Station?.CoachYard == null)
            {
                return;
            }

            // The check and the panel opened both use the last scheduled station's coach yard.
            Ctx.Deps.DetailPanelController.ShowDetailPanel(Train!.LastScheduled.Station.CoachYard);
        }

        [Obsolete("Replaced by train bottom bar")]
        public void TrainNameClicked()
        {
            Deps.CameraController.FocusCameraToTrain(Train);
        }

        public void Reset()
        {
            // Clears the highlight only for a train that is on the board and currently
            // highlighted.
            if (Train != null && Train.BoardTrain != null && Train.IsHighlighted)
            {
                Train.IsHighlighted = false;
            }

            Train = null;
            if (Destinations != null)
            {
                Destinations.Clear();
            }

            TrainSpeed.AssignTrain(null);
            var rectTransform = GetComponent<RectTransform>();
            // Moves the panel back to x = 0 while keeping its y and z.
            rectTransform.localPosition = new Vector3(0, rectTransform.localPosition.y,
                rectTransform.localPosition.z);
            Hide();
            // After hiding, stops any blinking on the enter panel.
            TrainEnterPanel.EnsureNotBlinking();
        }
    }
}
