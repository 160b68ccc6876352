/*
 * Drives the bottom-bar HUD panel for one selected train, reading state from a
 * TrainBottomBarPlaceable model and writing it into serialized UI widgets. SetPlaceable must run
 * first: it stores the model, builds the schedule area, refreshes the status text and buttons,
 * then selects the train and raises the details-shown event. After that, Update repaints the
 * status line, control buttons and reward placeholder every frame. Handlers subscribed in Awake
 * rebuild the schedule or the side leg sections only when an event concerns the shown train or its
 * contract leg. Button callbacks forward user actions to the model, which carries out the train
 * operations.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Context;
using Game.Controller;
using Game.Hud.Detail;
using Game.Hud.Schedule;
using Game.Level;
using Game.Placeables;
using Game.Schedule;
using Game.Train;
using UIElements;
using UnityEngine;
using UnityEngine.UI;
using Utils;

namespace Game.Hud.InGame.BottomBar.Variants
{
    /// <summary>
    /// Nearly every member dereferences trainBottomBarPlaceable, so Update and the handlers expect
    /// SetPlaceable to have bound a TrainBottomBarPlaceable first; any other IPlaceable leaves the
    /// field null through the as cast.
    /// </summary>
    public class TrainBottomBarView : BottomBarView
    {
        [Header("Current train info")]
        [SerializeField] private TMPro.TextMeshProUGUI scheduleTrainName;
        [SerializeField] private TMPro.TextMeshProUGUI trainCallNumber;
        
        /// <summary>
        /// Shown only when the current level scores by ScoringModel.Score and the train is not
        /// exempt from braking penalisation; the check is in SetupVisualsTrainSchedule.
        /// </summary>
        [SerializeField] private GameObject brakingPenaltyIcon;

        [Space]
        [SerializeField] private GameObject trainStateSection;
        [SerializeField] private TrainSpeed trainSpeed;
        [SerializeField] private TMPro.TextMeshProUGUI trainStatusMessage;
        /// <summary>
        /// Enabled only when the status text is truncated, so the full label is still available on
        /// hover.
        /// </summary>
        [SerializeField] private Tooltip trainStatusMessageTooltip;
        [Header("Train buttons")]
        [SerializeField] private ToggleButton followTrainToggle;
        [SerializeField] private ToggleButton shuntingToggle;
        [SerializeField] private ToggleButton showActiveContractToggle;
        [SerializeField] private ToggleButton disableAutomationToggle;
        [SerializeField] private ToggleButton reverseToggle;
        [SerializeField] private HoldButton stopButton;
        [SerializeField] private HoldButton startButton;

        [Space]
        [SerializeField] private Tooltip followTrainUnavailableTooltip;
        [SerializeField] private Tooltip shuntingUnavailableTooltip;
        [SerializeField] private Tooltip shuntingOnTooltip;
        [SerializeField] private Tooltip shuntingOffTooltip;
        [SerializeField] private Tooltip activeContractUnavailableTooltip;
        [SerializeField] private Tooltip disableAutomationUnavailableTooltip;
        [SerializeField] private Tooltip reverseTooltip;
        [SerializeField] private Tooltip startStopUnavailableTooltip;
        
        [Header("Train Schedule")]
        [SerializeField] private TrainStops trainStops;
        [SerializeField] private GameObject scheduleContent;
        [SerializeField] private GameObject detachedVehicleContent;
        [SerializeField] private GameObject detachedVehicleHighlight;
        [SerializeField] private TMPro.TextMeshProUGUI detachedVehicleName;
        [Header("Side buttons - Multi leg")]
        [SerializeField] private GameObject scheduleButtonSectionLeft;
        [SerializeField] private GameObject multiLegInfoSectionLeft;
        [SerializeField] private TMPro.TextMeshProUGUI previousLegName;
        [SerializeField] private TMPro.TextMeshProUGUI previousLegArrival;
        [SerializeField] private StationSignUi previousLegFirstStation;
        [SerializeField] private NormalButton previousLegButton;
        [SerializeField] private TMPro.TextMeshProUGUI noPreviousLegText;
        
        [Space]
        [SerializeField] private GameObject scheduleButtonSectionRight;
        [SerializeField] private GameObject multiLegInfoSectionRight;
        [SerializeField] private TMPro.TextMeshProUGUI nextLegName;
        [SerializeField] private TMPro.TextMeshProUGUI nextLegArrival;
        [SerializeField] private StationSignUi nextLegFirstStation;
        [SerializeField] private NormalButton nextLegButton;
        [SerializeField] private TMPro.TextMeshProUGUI noNextLegText;
        
        [Header("Train Rewards")]
        [SerializeField] private GameObject pointsHolder;
        [SerializeField] private GameObject greenPointsHolder;
        [SerializeField] private TMPro.TextMeshProUGUI greenPointsAmount;
        [SerializeField] private TMPro.TextMeshProUGUI greenPointIcon;
        [SerializeField] private GameObject redPointsHolder;
        [SerializeField] private TMPro.TextMeshProUGUI redPointsAmount;
        [SerializeField] private GameObject bluePointsHolder;
        [SerializeField] private TMPro.TextMeshProUGUI bluePointsAmount;
        
        
        [Header("Tooltips")]
        [SerializeField] private Tooltip rewardsTooltip;
        
        [Header("Localisations")]
        [SerializeField] private CachedLocalizedString lsReverseInProgress;
        [SerializeField] private CachedLocalizedString lsReverseToBePerformed;
        [SerializeField] private CachedLocalizedString lsReverseTrain;
        [SerializeField] private CachedLocalizedString lsReverseTrainNotAvailable;
        [SerializeField] private CachedLocalizedString lsTrainWaitingToArrive;
        [SerializeField] private CachedLocalizedString lsTrainWaitingForReuse;
        [SerializeField] private CachedLocalizedString lsTrainWaitingInCoachYard;
        
        [Space]
        [SerializeField] private CachedLocalizedString lsTrainStateContract;
        [SerializeField] private CachedLocalizedString lsTrainStateStopping;
        [SerializeField] private CachedLocalizedString lsTrainStateStopped;
        [SerializeField] private CachedLocalizedString lsTrainStateAtSemaphore;
        [SerializeField] private CachedLocalizedString lsTrainStateAtStation;
        [SerializeField] private CachedLocalizedString lsTrainStateJoinTrains;
        [SerializeField] private CachedLocalizedString lsTrainStateIncompleteSchedule;
        [SerializeField] private CachedLocalizedString lsTrainStateUnfinishedTrial;
        [SerializeField] private CachedLocalizedString lsTrainStateDestinationCoachYard;
        [SerializeField] private CachedLocalizedString lsTrainStateReversing;
        [SerializeField] private CachedLocalizedString lsTrainControlUnitNotInFront;
        [SerializeField] private CachedLocalizedString lsTrainNoLocomotive;
        [SerializeField] private CachedLocalizedString lsTrainOperatingNormally;
        [SerializeField] private CachedLocalizedString lsTrainScheduledForLater;
        [SerializeField] private CachedLocalizedString lsWaitingForNextLeg;
        [SerializeField] private CachedLocalizedString lsContractRejected;
        
        /// <summary>
        /// Fallback texts for the leg side sections: the no-leg variant when the model reports a
        /// neighbouring leg but no train for it, the first- or last-leg variant otherwise.
        /// </summary>
        [SerializeField] private CachedLocalizedString lsNoPreviousLeg;
        [SerializeField] private CachedLocalizedString lsNoNextLeg;
        [SerializeField] private CachedLocalizedString lsFirstLegShown;
        [SerializeField] private CachedLocalizedString lsLastLegShown;

        /// <summary>
        /// Exposes the shunting toggle; this view keeps its state in sync through the no-notify
        /// setter.
        /// </summary>
        public ToggleButton ShuntingToggle => shuntingToggle;
        
        /// <summary>
        /// Model of the shown train, assigned in SetPlaceable and null before then.
        /// </summary>
        private TrainBottomBarPlaceable trainBottomBarPlaceable;

        /// <summary>
        /// Binds the view to a new model. The schedule area is built before the status and buttons
        /// are refreshed, and the train is selected and announced only afterwards. Reward holders
        /// appear only for positive awards: a primary award of 0 hides the green holder, while a
        /// secondary award of 3 shows the red holder with the text 3. The blue holder is not
        /// touched here.
        /// </summary>
        public override void SetPlaceable(IPlaceable model)
        {
            base.SetPlaceable(model);
            
            trainBottomBarPlaceable = model as TrainBottomBarPlaceable;
            
            SetupVisualsTrainSchedule();
            UpdateInfoVisualsSection();
            UpdateTrainControlButtonsSection();
            
            trainBottomBarPlaceable.SelectTrain();
            Ctx.Deps.EventManager.TriggerTrainDetailsShown(trainBottomBarPlaceable.Train);

            // DISPLAY POINTS
            pointsHolder.SetActive(trainBottomBarPlaceable.PointRewardsShown);
            // Without a contract leg, or with rewards hidden, only the holder's visibility
            // changes.
            if (trainBottomBarPlaceable.Train.ContractLeg != null && trainBottomBarPlaceable.PointRewardsShown)
            {
                greenPointsHolder.SetActiveWithCheck(trainBottomBarPlaceable.PrimaryResearchAward > 0);
                greenPointsAmount.text = trainBottomBarPlaceable.PrimaryResearchAward.ToString();
                // Amounts start in the upgrade colour with the tooltip off. UpdateRewards switches
                // to the surface content colour, a zero amount and an enabled tooltip while the
                // reward is not valid.
                greenPointIcon.color = Ctx.Deps.Colors.Upgrade1Color;
                greenPointsAmount.color = Ctx.Deps.Colors.Upgrade1Color;
                rewardsTooltip.enabled = false;

                redPointsHolder.SetActiveWithCheck(trainBottomBarPlaceable.SecondaryResearchAward > 0);
                redPointsAmount.text = trainBottomBarPlaceable.SecondaryResearchAward.ToString();
            }
        }

        /// <summary>
        /// The five handlers subscribed here are removed again in OnDestroy, so they live exactly
        /// as long as the view.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            
            Ctx.Deps.EventManager.ResearchCompleted += OnResearchCompleted;
            Ctx.Deps.EventManager.UIPanelVisibilityChanged += OnUIPanelVisibilityChanged;
            Ctx.Deps.EventManager.TrainAdded += OnTrainAdded;
            Ctx.Deps.EventManager.TrainScheduleChanged += OnTrainScheduleChanged;
            Ctx.Deps.EventManager.TimetableStopChanged += OnTimetableStopChanged;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            Ctx.Deps.EventManager.ResearchCompleted -= OnResearchCompleted;
            Ctx.Deps.EventManager.UIPanelVisibilityChanged -= OnUIPanelVisibilityChanged;
            Ctx.Deps.EventManager.TrainAdded -= OnTrainAdded;
            Ctx.Deps.EventManager.TrainScheduleChanged -= OnTrainScheduleChanged;
            Ctx.Deps.EventManager.TimetableStopChanged -= OnTimetableStopChanged;

            // Releases the selection made in SetPlaceable; the null check covers a view destroyed
            // before any model was bound.
            trainBottomBarPlaceable?.ClearTrainSelection();
        }

        /// <summary>
        /// Per-frame refresh of status, buttons and rewards. The schedule and side sections are
        /// rebuilt only from SetPlaceable and the event handlers.
        /// </summary>
        protected void Update()
        {
            UpdateInfoVisualsSection();
            UpdateTrainControlButtonsSection();
            UpdateRewards();
        }

        /// <summary>
        /// Inactive views ignore the event. Otherwise the contract toggle is matched to the
        /// contracts panel's visibility through the no-notify setter.
        /// </summary>
        private void OnUIPanelVisibilityChanged(AbstractUiView changedPanel)
        {
            if (!gameObject.activeSelf)
            {
                return;
            }

            showActiveContractToggle.SetIsOnWithoutNotify(Ctx.Deps.MenuController.ContractsShown);
        }
        
        /// <summary>
        /// Only completion of the Shunting research triggers a button refresh; any other research
        /// item is ignored.
        /// </summary>
        private void OnResearchCompleted(ResearchController.ResearchItem researchItem)
        {
            if (!gameObject.activeSelf)
            {
                return;
            }

            if (researchItem.Research != ResearchController.Research.Shunting)
            {
                return;
            }

            UpdateTrainControlButtonsSection();
        }

        /// <summary>
        /// A train added on the same contract leg can fill the previous or next leg slot, so the
        /// side sections are rebuilt. The static Equals treats two null legs as equal, so a train
        /// with no contract leg also triggers a rebuild when the shown train has none.
        /// </summary>
        private void OnTrainAdded(Train.Train train)
        {
            if (!gameObject.activeSelf)
            {
                return;
            }
            
            if (!Equals(train?.ContractLeg, trainBottomBarPlaceable.Train.ContractLeg))
            {
                return;
            }

            UpdateSideButtonSections();
        }
        
        /// <summary>
        /// Rebuilds the schedule and buttons when a stop of the shown train changes; visits without
        /// a station return early.
        /// </summary>
        private void OnTimetableStopChanged(Train.Train train, StationVisit stationVisit)
        {
            if (!Equals(train, trainBottomBarPlaceable.Train))
            {
                return;
            }

            if (stationVisit.Station == null)
            {
                return;
            }
            
            SetupVisualsTrainSchedule();
            UpdateTrainControlButtonsSection();
        }
        
        /// <summary>
        /// The whole refresh is skipped if any updated visit has no station, so one station-less
        /// visit among five blocks it.
        /// </summary>
        private void OnTrainScheduleChanged(Train.Train train, IEnumerable<StationVisit> updatedVisits, TimeSpan? _)
        {
            if (!gameObject.activeSelf)
            {
                return;
            }
            
            if (!Equals(train, trainBottomBarPlaceable.Train))
            {
                return;
            }

            if (updatedVisits.Any(visit => visit.Station == null))
            {
                return;
            }
            
            SetupVisualsTrainSchedule();
            UpdateTrainControlButtonsSection();
        }
        
        /// <summary>
        /// True when the given train is not the shown one. A null argument throws, because Equals
        /// is called on it.
        /// </summary>
        public bool ModelNeedsUpdate(Train.Train train)
        {
            return !train.Equals(trainBottomBarPlaceable.Train);
        }

        /// <summary>
        /// Fills the name, the speed widget and the braking-penalty icon. It then shows either the
        /// detached-vehicle view or the normal schedule with side sections and stop list, toggling
        /// the two content objects as a pair so only one is visible.
        /// </summary>
        private void SetupVisualsTrainSchedule()
        {
            scheduleTrainName.text = trainBottomBarPlaceable.TrainName;
            trainSpeed.AssignTrain(trainBottomBarPlaceable.Train);
            brakingPenaltyIcon.SetActive(Ctx.Deps.LevelController.CurrentLevel.LevelDefinition.ScoringModel == ScoringModel.Score
                                         && !trainBottomBarPlaceable.Train.NoBrakingPenalization);
            
            if (trainBottomBarPlaceable.DetachedTrainShown)
            {
                scheduleContent.SetActiveWithCheck(false);
                detachedVehicleContent.SetActiveWithCheck(true);
                // The highlight is switched off each time the detached view is built.
                detachedVehicleHighlight.SetActiveWithCheck(false);
                detachedVehicleName.text = trainBottomBarPlaceable.DetachedTrainName;
            }
            else
            {
                scheduleContent.SetActiveWithCheck(true);
                detachedVehicleContent.SetActiveWithCheck(false);
                
                UpdateSideButtonSections();
                trainStops.DisplayTrain(trainBottomBarPlaceable.Train);
            }
        }

        /// <summary>
        /// Builds the status line from conditions checked in a fixed priority order, where the
        /// first match wins: arrival wait, next-leg wait, coach yard, rolling stock, scheduled
        /// later, stop reasons, missing locomotive, locomotive pushing, and otherwise normal
        /// operation. For example, a train with a stop reason and no locomotive shows the stop
        /// text, not the no-locomotive text.
        /// </summary>
        private void UpdateInfoVisualsSection()
        {
            // In the editor both the state section and the call number are hidden and no text is
            // computed.
            if (Ctx.Deps.CurrentMode == GameMode.Editor)
            {
                trainStateSection.SetActiveWithCheck(false);
                trainCallNumber.gameObject.SetActiveWithCheck(false);
                return;
            }
            
            trainStateSection.SetActiveWithCheck(true);

            // VISUALS - TRAIN STATE
            string statusLabel;
            if (Ctx.Deps.CurrentMode == GameMode.Editor)
            {
                statusLabel = string.Empty;
            }
            else if (trainBottomBarPlaceable.WaitingForArrival)
            {
                statusLabel = lsTrainWaitingToArrive.GetLocalizedString();
            }
            else if (trainBottomBarPlaceable.Train.WaitingForNextLeg)
            {
                statusLabel = lsWaitingForNextLeg.GetLocalizedString();
            }
            else if (trainBottomBarPlaceable.WaitingInCoachYard)
            {
                statusLabel = lsTrainWaitingInCoachYard.GetLocalizedString();
            }
            else if (trainBottomBarPlaceable.WaitingForRollingStock)
            {
                statusLabel = lsTrainWaitingForReuse.GetLocalizedString();
            }
            else if (trainBottomBarPlaceable.ScheduledForLater)
            {
                statusLabel = lsTrainScheduledForLater.GetLocalizedString();
            }
            else if (trainBottomBarPlaceable.Train.StopReasons.Count > 0)
            {
                // Trains heading to the coach yard show the contract label alone, without a
                // stop-reason suffix.
                if (trainBottomBarPlaceable.Train.GoingToCoachYard)
                {
                    statusLabel = lsTrainStateContract.GetLocalizedString();
                }
                else
                {
                    // A moving train gets the stopping prefix and a standing train the stopped
                    // prefix; the reason text is appended after a space.
                    statusLabel = trainBottomBarPlaceable.Train.CurrentSpeed > 0 ? lsTrainStateStopping.GetLocalizedString() : lsTrainStateStopped.GetLocalizedString();

                    string trainStatus = null;
                    // Reasons without a case leave trainStatus null, so only the prefix is shown.
                    switch (trainBottomBarPlaceable.Train.StopReasons.First())
                    {
                        case StopReason.AutoBlock:
                        case StopReason.Semaphore:
                            trainStatus = lsTrainStateAtSemaphore.GetLocalizedString();
                            break;
                        case StopReason.Station:
                            trainStatus = lsTrainStateAtStation.GetLocalizedString();
                            // While standing at the last visited station, the at-station text
                            // replaces the prefix and the suffix becomes the station name with the
                            // remaining dwell time. For example, To at 10:05 and a current time of
                            // 10:03:30 gives the name followed by 1 minute 30 seconds formatted by
                            // TimeMMSS. Once the time has run out, only the name is shown.
                            StationVisit stationVisit = trainBottomBarPlaceable.Train.LastVisited;
                            if (stationVisit != null && trainBottomBarPlaceable.Train.CurrentSpeed == 0)
                            {
                                statusLabel = trainStatus;
                                TimeSpan remainingTime = stationVisit.To - Ctx.Deps.GameControllers.TimeController.CurrentTime;
                                if (remainingTime.TotalMinutes > 0)
                                {
                                    trainStatus = $"{stationVisit.Station.LocalizedName} · {remainingTime.TimeMMSS()}";
                                }
                                else
                                {
                                    trainStatus = $"{stationVisit.Station.LocalizedName ?? string.Empty}";
                                }
                            }
                            break;
                        case StopReason.Train:
                            trainStatus = lsTrainStateJoinTrains.GetLocalizedString();
                            break;
                        case StopReason.IncompleteSchedule:
                            trainStatus = lsTrainStateIncompleteSchedule.GetLocalizedString();
                            break;
                        case StopReason.UnfinishedTrial:
                            trainStatus = lsTrainStateUnfinishedTrial.GetLocalizedString();
                            break;
                        case StopReason.DestinationCoachYard:
                            trainStatus = lsTrainStateDestinationCoachYard.GetLocalizedString();
                            break;
                        case StopReason.Reversing:
                            trainStatus = lsTrainStateReversing.GetLocalizedString();
                            break;
                    }
                    
                    if (trainStatus != null)
                    {
                        statusLabel = $"{statusLabel} {trainStatus}";
                    }
                }
            }
            else if (!trainBottomBarPlaceable.TrainHasLocomotive)
            {
                statusLabel = lsTrainNoLocomotive.GetLocalizedString();
            }
            else if (trainBottomBarPlaceable.Train.LocoPushing)
            {
                statusLabel = lsTrainControlUnitNotInFront.GetLocalizedString();
            }
            else
            {
                statusLabel = lsTrainOperatingNormally.GetLocalizedString();
            }

            // The tooltip carries the same text and is active only when the label is cut off.
            trainStatusMessage.text = statusLabel;
            trainStatusMessageTooltip.TooltipText = statusLabel;
            trainStatusMessageTooltip.enabled = trainStatusMessage.isTextTruncated;
            
            // VISUALS - TRAIN NUMBERING
            if (trainBottomBarPlaceable.Train.ContractLeg == null)
            {
                trainCallNumber.gameObject.SetActiveWithCheck(false);
                return;
            }
            
            // The show call below turns the number back on after it has been hidden. A train
            // without an ordinal leaves the previous text in place. The ordinal is zero-based,
            // so 0 of a 3-train contract displays "1/3".
            if (trainBottomBarPlaceable.Train.OrdinalInContract.HasValue)
            {
                trainCallNumber.gameObject.SetActiveWithCheck(true);
                trainCallNumber.text = $"{trainBottomBarPlaceable.Train.OrdinalInContract.Value + 1}/{trainBottomBarPlaceable.Train.ContractLeg.Contract.MandatoryCount}";
            }
        }
        
        /// <summary>
        /// Syncs every control with the model each frame: interactable flags, on and off states
        /// through no-notify setters, and the matching tooltips.
        /// </summary>
        private void UpdateTrainControlButtonsSection()
        {
            bool onBoard = trainBottomBarPlaceable.Train.OnBoard;
            followTrainToggle.Interactable = onBoard;
            // Following is possible only while the train is on board; otherwise the unavailable
            // tooltip is enabled.
            followTrainUnavailableTooltip.enabled = !followTrainToggle.Interactable;
            followTrainToggle.SetIsOnWithoutNotify(trainBottomBarPlaceable.CameraIsFollowingTrain);
            
            // Shunting needs both the unlock and the current possibility. The toggle's on or off
            // state is synced only while it is interactable.
            shuntingToggle.Interactable = trainBottomBarPlaceable.ShuntingUnlocked && trainBottomBarPlaceable.ShuntingPossible;
            if (shuntingToggle.Interactable)
            {
                shuntingToggle.SetIsOnWithoutNotify(trainBottomBarPlaceable.TrainIsShunting);
                shuntingOnTooltip.enabled = trainBottomBarPlaceable.TrainIsShunting;
                shuntingOffTooltip.enabled = !trainBottomBarPlaceable.TrainIsShunting;
                shuntingUnavailableTooltip.enabled = false;
            }
            else
            {
                shuntingOnTooltip.enabled = shuntingOffTooltip.enabled = false;
                shuntingUnavailableTooltip.enabled = true;
            }
            
            showActiveContractToggle.Interactable = trainBottomBarPlaceable.CanShowActiveContract;
            showActiveContractToggle.SetIsOnWithoutNotify(Ctx.Deps.MenuController.ContractsShown);
            activeContractUnavailableTooltip.enabled = !showActiveContractToggle.Interactable;
            
            disableAutomationToggle.Interactable = trainBottomBarPlaceable.CanDisableAutomation;
            disableAutomationToggle.SetIsOnWithoutNotify(trainBottomBarPlaceable.Train.AutomationDisabled);

            reverseToggle.Interactable = trainBottomBarPlaceable.CanReverse;
            // The setter is called only when the toggle differs from ReverseOnceStopped.
            if (reverseToggle.IsOn != trainBottomBarPlaceable.Train.ReverseOnceStopped)
            {
                reverseToggle.SetIsOnWithoutNotify(trainBottomBarPlaceable.Train.ReverseOnceStopped);
            }

            // When the toggle is not interactable, the text is the not-available one. When it is
            // on, the text is in-progress if the train is already stopping to reverse and
            // to-be-performed otherwise. When it is off, the plain reverse text is used.
            string reverseTooltipText;
            if (reverseToggle.Interactable)
            {
                if (reverseToggle.IsOn)
                {
                    reverseTooltipText = trainBottomBarPlaceable.TrainStoppingToReverse ? lsReverseInProgress.GetLocalizedString() : lsReverseToBePerformed.GetLocalizedString();
                }
                else
                {
                    reverseTooltipText = lsReverseTrain.GetLocalizedString();
                }
            }
            else
            {
                reverseTooltipText = lsReverseTrainNotAvailable.GetLocalizedString();
            }
            
            reverseTooltip.Text = reverseTooltipText;

            // When neither button applies, the start button stays visible but disabled with an
            // explanatory tooltip, so the slot is never empty. Otherwise each button follows its
            // own flag, and if both flags are set both appear.
            if (!trainBottomBarPlaceable.ShowStartTrainButton && !trainBottomBarPlaceable.ShowStopTrainButton)
            {
                startButton.gameObject.SetActiveWithCheck(true);
                startButton.Interactable = false;
                
                stopButton.gameObject.SetActiveWithCheck(false);

                startStopUnavailableTooltip.enabled = true;
            }
            else
            {
                startButton.gameObject.SetActiveWithCheck(trainBottomBarPlaceable.ShowStartTrainButton);
                startButton.Interactable = true;
                
                stopButton.gameObject.SetActiveWithCheck(trainBottomBarPlaceable.ShowStopTrainButton);

                startStopUnavailableTooltip.enabled = false;
            }
        }

        /// <summary>
        /// Multi-leg trains show both side sections filled from the neighbouring leg trains.
        /// Single-leg trains hide both sections and disable both leg buttons. SetLayout runs after
        /// the visibility change in either case.
        /// </summary>
        private void UpdateSideButtonSections()
        {
            if (trainBottomBarPlaceable.IsMultiLeg)
            {
                scheduleButtonSectionLeft.SetActive(true);
                scheduleButtonSectionRight.SetActive(true);

                UpdateMultiLegSideInfo();
            }
            else
            {
                scheduleButtonSectionLeft.SetActive(false);
                scheduleButtonSectionRight.SetActive(false);

                previousLegButton.Interactable = false;
                nextLegButton.Interactable = false;
            }
            
            SetLayout();
        }

        /// <summary>
        /// Each side shows the neighbouring leg train's reporting number, the From time of its
        /// first scheduled visit and that visit's station. When no train is available, it shows a
        /// fallback text and disables the leg button.
        /// </summary>
        private void UpdateMultiLegSideInfo()
        {
            Train.Train previousLegTrain = trainBottomBarPlaceable.PreviousLegTrain;
            if (previousLegTrain != null)
            {
                multiLegInfoSectionLeft.SetActiveWithCheck(true);
                noPreviousLegText.gameObject.SetActiveWithCheck(false);

                previousLegButton.Interactable = true;
                
                // UPDATE DATA
                previousLegName.text = previousLegTrain.ReportingNumber;
                previousLegArrival.text = previousLegTrain.FirstScheduled.From.TimeHHMM();

                previousLegFirstStation.gameObject.SetActive(true);
                previousLegFirstStation.SetStation(previousLegTrain.FirstScheduled.Station);
            }
            else
            {
                multiLegInfoSectionLeft.SetActiveWithCheck(false);
                noPreviousLegText.gameObject.SetActiveWithCheck(true);

                if (trainBottomBarPlaceable.HasPreviousLeg)
                {
                    noPreviousLegText.text = lsNoPreviousLeg.GetLocalizedString();
                }
                else
                {
                    noPreviousLegText.text = lsFirstLegShown.GetLocalizedString();
                }
                
                previousLegButton.Interactable = false;
                
                previousLegFirstStation.gameObject.SetActive(false);
            }
            
            Train.Train nextLegTrain = trainBottomBarPlaceable.NextLegTrain;
            if (nextLegTrain != null)
            {
                multiLegInfoSectionRight.SetActiveWithCheck(true);
                noNextLegText.gameObject.SetActiveWithCheck(false);

                nextLegButton.Interactable = true;
                
                // UPDATE DATA
                nextLegName.text = nextLegTrain.ReportingNumber;
                nextLegArrival.text = nextLegTrain.FirstScheduled.From.TimeHHMM();

                nextLegFirstStation.gameObject.SetActive(true);
                nextLegFirstStation.SetStation(nextLegTrain.FirstScheduled.Station);
            }
            else
            {
                multiLegInfoSectionRight.SetActiveWithCheck(false);
                noNextLegText.gameObject.SetActiveWithCheck(true);

                if (trainBottomBarPlaceable.HasNextLeg)
                {
                    noNextLegText.text = lsNoNextLeg.GetLocalizedString();
                }
                else
                {
                    noNextLegText.text = lsLastLegShown.GetLocalizedString();
                }

                nextLegButton.Interactable = false;
                
                nextLegFirstStation.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Returns early while the reward is valid, keeping the values from SetPlaceable.
        /// Otherwise, every frame it shows only the green holder with 0 in the surface content
        /// colour, hides red and blue, and enables the rewards tooltip.
        /// </summary>
        private void UpdateRewards()
        {
            if (trainBottomBarPlaceable.IsRewardValid)
            {
                return;
            }
            
            greenPointsHolder.SetActiveWithCheck(true);
            greenPointIcon.color = Ctx.Deps.Colors.SurfaceContentColor;
            greenPointsAmount.color = Ctx.Deps.Colors.SurfaceContentColor;
            greenPointsAmount.text = "0";
            
            redPointsHolder.SetActiveWithCheck(false);
            bluePointsHolder.SetActiveWithCheck(false);
            
            rewardsTooltip.enabled = true;
        }
        
        /// <summary>
        /// Requires a bound model.
        /// </summary>
        public Train.Train GetShownTrain()
        {
            return trainBottomBarPlaceable.Train;
        }
        
        // -- CALLBACKS

        public void TrainNameClicked()
        {
            trainBottomBarPlaceable.FocusOnTrain();
        }

        /// <summary>
        /// Re-reads the shunting state after the toggle, so the toggle shows the model's result
        /// rather than the raw click.
        /// </summary>
        public void TrainShuntingClicked()
        {
            trainBottomBarPlaceable.ToggleTrainShunting();
            shuntingToggle.SetIsOnWithoutNotify(trainBottomBarPlaceable.TrainIsShunting);
        }

        /// <summary>
        /// The toggle's new state decides whether following starts or stops.
        /// </summary>
        public void FollowTrainClicked()
        {
            if (followTrainToggle.IsOn)
            {
                trainBottomBarPlaceable.FollowTrain();
            }
            else
            {
                trainBottomBarPlaceable.StopFollowingTrain();
            }
        }
        
        public void ReverseTrainClicked()
        {
            // Hides the reverse tooltip through its pointer-exit handler before the model is asked
            // to reverse.
            reverseTooltip.OnPointerExit(null);
            
            trainBottomBarPlaceable.ReverseTrain();
        }
        
        public void StopTrainClicked()
        {
            trainBottomBarPlaceable.StopTrain();
        }

        public void StartTrainClicked()
        {
            trainBottomBarPlaceable.StartTrain();
        }

        public void ShowContractClicked()
        {
            trainBottomBarPlaceable.ShowActiveContract(showActiveContractToggle.IsOn);
        }
        
        public void DisableAutomationClicked()
        {
            trainBottomBarPlaceable.DisableAutomation(disableAutomationToggle.IsOn);
        }
        
        public void PreviousLegClicked()
        {
            // Moves one leg back here and one leg forward in NextLegClicked, through the model.
            trainBottomBarPlaceable.ShiftLeg(-1);
        }
        
        public void NextLegClicked()
        {
            trainBottomBarPlaceable.ShiftLeg(1);
        }

        public void PreviousInstanceClicked()
        {
            // Opens a new bottom bar for the previous or next instance instead of rebinding this
            // view.
            Ctx.Deps.UI.BottomBarController.ShowBottomBar(new TrainBottomBarPlaceable(trainBottomBarPlaceable.PreviousInstance));
        }

        public void NextInstanceClicked()
        {
            Ctx.Deps.UI.BottomBarController.ShowBottomBar(new TrainBottomBarPlaceable(trainBottomBarPlaceable.NextInstance));
        }

        public void FocusOnDetachedClicked()
        {
            trainBottomBarPlaceable.FocusOnDetached();
        }
    }
}
