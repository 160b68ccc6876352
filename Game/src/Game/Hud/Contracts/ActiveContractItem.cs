/*
 * Shows one active contract as a row of a list panel and keeps that row up to date. SetItem fills
 * every column from the contract's legs and picks a narrower score-mode layout or the full layout.
 * It then collapses the expandable sections and calls RefreshScheduleRelatedItems, which is also
 * re-run when a prototype train of this contract gets a new schedule. Clicking the row toggles a
 * detail section with one stop list per leg. The reject flow opens a confirmation section and
 * raises an event that makes other rows close theirs. Event subscriptions made in Awake are
 * removed in OnDestroy.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Game.Contract;
using Game.Context;
using Game.FocusViews;
using Game.GameIcons;
using Game.Hud.InGame.BottomBar.Variants;
using Game.Hud.LeftPanel;
using Game.Hud.Schedule;
using Game.Level;
using Game.Schedule;
using TMPro;
using UnityEngine.EventSystems;
using UnityEngine;
using UnityEngine.UI;
using Utils;
using Object = UnityEngine.Object;
using UIElements;

namespace Game.Hud.Contracts {
    public class ActiveContractItem : AbstractListPanelItem<Contract.Contract> {

        [SerializeField] private LayoutElement itemlayoutElement;
        [SerializeField] private RectTransform dataSection;

        [Header("Fields")]
        [SerializeField] private TextMeshProUGUI number;
        [SerializeField] private ContractTypeIcon trainType;

        [SerializeField] private TextMeshProUGUI nextDue;

        [SerializeField] private StationSignUi from;
        [SerializeField] private StationSignUi mandatory;
        [SerializeField] private TextMeshProUGUI multiLegCount;
        [SerializeField] private StationSignUi to;

        [SerializeField] private TextMeshProUGUI liveTrain;
        [SerializeField] private TextButton liveTrainButton;
        [SerializeField] private TextMeshProUGUI state;
        [SerializeField] private TextMeshProUGUI moneyReward;
        [SerializeField] private TrainWithNumber pointReward;
        [SerializeField] private TextMeshProUGUI possibleImprovementIcon;
        [SerializeField] private TextMeshProUGUI possibleImprovement;

        [Header("Fields changing visibility")]
        [SerializeField] private GameObject mandatoryColumn;
        [SerializeField] private GameObject multiLegCountColumn;

        [SerializeField] private GameObject liveTrainIcon;
        [SerializeField] private GameObject liveTrainName;
        [SerializeField] private GameObject stateColumn;
        [SerializeField] private GameObject moneyRewardColumn;
        [SerializeField] private GameObject pointsRewardColumn;
        [SerializeField] private GameObject improvementsColumn;

        [Space]
        [SerializeField] private NormalButton rejectContractButton;
        [SerializeField] private NormalButton editContractButton;
        [SerializeField] private NavigationUI rejectContractButtonNavigation;

        [Header("Suboptimal Schedule")]
        [SerializeField] private Tooltip optimizedTooltip;
        [SerializeField] private Tooltip delayedRunTooltip;
        [SerializeField] private Tooltip fasterRunTooltip;

        [Header("Detail Sections")] 
        [SerializeField] private GameObject detailSection;
        [SerializeField] private RectTransform detailSectionRect;

        [Space]
        [SerializeField] private RectTransform trainStopsHolder;
        [SerializeField] private TrainStops trainStopsPrefab;

        [Space]
        [SerializeField] private RectTransform rejectContractSection;
        [SerializeField] private TextMeshProUGUI rejectPenalizationAmount;
        [SerializeField] private Selectable confirmRejectButton;

        [Header("Detail - penalizations")]
        [SerializeField] private GameObject rejectPenaltyHolder;
        [SerializeField] private TextMeshProUGUI delayPenalization;
        [SerializeField] private TextMeshProUGUI wrongPlatformPenalization;
        [SerializeField] private TextMeshProUGUI rejectPenalization;

        [Space]
        [SerializeField] private GameObject trainsCountHolder;
        [SerializeField] private TextMeshProUGUI trainCount;

        [Header("Localizations")]
        [SerializeField] private CachedLocalizedString lsPerMinute;
        [SerializeField] private CachedLocalizedString lsMultipleLegs;

        /// <summary>
        /// Public, non-readonly statics used as the row's preferred width; score mode takes
        /// MinimumWidthTimetable, every other mode takes MinimumWidth.
        /// </summary>
        public static float MinimumWidth = 2514;
        public static float MinimumWidthTimetable = 1554;

        /// <summary>
        /// Sum of every leg's PaymentPerTrainMaximum, cached by SetItem and used as the denominator
        /// of the money text, so RefreshScheduleRelatedItems shows a stale or zero maximum if it
        /// runs before SetItem.
        /// </summary>
        private int maxReward;

        /// <summary>
        /// Recomputed on each access: the current train of the first leg whose train is on board,
        /// or null when none is; a leg with no current train counts as not on board.
        /// </summary>
        private Train.Train currentTrain => Item.Legs.Select(leg => leg.CurrentTrain).FirstOrDefault(train => train?.OnBoard ?? false);

        protected override void Awake() {
            base.Awake();
            Deps.EventManager.TrainScheduleChanged += OnTrainScheduleChanged;

            Deps.EventManager.RejectContractConfirmationShown += OnRejectContractConfirmationShown;
        }

        /// <summary>
        /// Removes the same two handlers added in Awake so the event manager stops calling into a
        /// destroyed row.
        /// </summary>
        private void OnDestroy() {
            Deps.EventManager.TrainScheduleChanged -= OnTrainScheduleChanged;
            
            Deps.EventManager.RejectContractConfirmationShown -= OnRejectContractConfirmationShown;

        }


        protected override void OnShow() {
            // No matter if it is shown or not, make sure it is collapsed by default.
           VisibleSectionsChanged(false, false);
        }
        /// <summary>
        /// Turns off the edit button's assigned action while the row is hidden, as leaving the
        /// pointer would.
        /// </summary>
        protected override void OnHide() {
            OnPointerExit();
        }

        public override void SetItem(Contract.Contract item, bool even) {
            base.SetItem(item, even);

            // If there is no current level the comparison is false, so the full layout is used.
            bool isScoreMode = Deps.LevelController.CurrentLevel?.LevelDefinition.ScoringModel == ScoringModel.Score;
            
            itemlayoutElement.preferredWidth = isScoreMode ? MinimumWidthTimetable : MinimumWidth;
            itemlayoutElement.preferredHeight = RectTransform.sizeDelta.y;
            // Must run before the points block below, which reads pointsRewardColumn.activeSelf as
            // set here.
            VisibleColumnsChanged(isScoreMode);
            number.text = Item.ContractNumber.ToString();
            trainType.Init(item);

            // The contract is assumed to have at least one leg; First, Last and Legs[0] below all
            // rely on it.
            var simpleArrivalTime = Item.Legs.First().NextArrival;
            if (simpleArrivalTime != null)
                nextDue.text = StringUtils.TimeHHMM(simpleArrivalTime.Value);
            else
                nextDue.text = "-";

            from.SetStation(Item.Legs.First().Origin.Station);

            // A single leg shows its mandatory stop, if any; several legs hide that column and
            // show a leg and transshipment count instead.
            if (Item.Legs.Count == 1) {
                multiLegCountColumn.SetActiveWithCheck(false);
                ContractedStationVisit mandatoryStopOrNull = Item.Legs[0].MandatoryStop;
                if (mandatoryStopOrNull != null) {
                    mandatory.SetStation(mandatoryStopOrNull.Station);
                    mandatoryColumn.SetActiveWithCheck(true);
                } else {
                    mandatoryColumn.SetActiveWithCheck(false);
                }
            } else {
                multiLegCountColumn.SetActiveWithCheck(true);
                mandatoryColumn.SetActiveWithCheck(false);
                // Flattens the contracted visits of all legs and drops the first and last; for two
                // legs with visits [A, B] and [B, C] the list has four entries and the count is 2.
                int transshipmentCount = Item.Legs.SelectMany(contractLeg => contractLeg.Contracted).Skip(1).SkipLast(1).ToList().Count;
                lsMultipleLegs.FillLocalizedString(s => multiLegCount.text = s, transshipmentCount,Item.Legs.Count);
            }

            to.SetStation(Item.Legs.Last().Destination.Station);

            var train = currentTrain;
            if (train != null && train.OnBoard) {
                liveTrain.text = train.ReportingNumber;
                liveTrainIcon.SetActiveWithCheck(true);
                liveTrainName.SetActiveWithCheck(true);
            } else {
                liveTrainIcon.SetActiveWithCheck(false);
                liveTrainName.SetActiveWithCheck(false);
            }
            
            state.text = Ctx.Deps.LocalizationController.LocalizeContractStatus(Item.Status);
            
            maxReward = Item.Legs.Sum(leg => leg.PaymentPerTrainMaximum);

            // Skipped in score mode, where VisibleColumnsChanged has hidden this column.
            if (pointsRewardColumn.activeSelf) {
                // Primary award is scaled by leg count and shown green, e.g. 3 per leg on 2 legs
                // shows 6; otherwise a secondary award is shown red the same way; with neither, a
                // blue 1 is shown.
                if (Item.PrimaryResearchAward > 0) {
                    pointReward.ShownResearchType = ResearchController.ResearchType.Green;
                    pointReward.SetNumber(Item.PrimaryResearchAward * Item.Legs.Count, true);
                } else if (Item.SecondaryResearchAward > 0) {
                    pointReward.ShownResearchType = ResearchController.ResearchType.Red;
                    pointReward.SetNumber(Item.SecondaryResearchAward * Item.Legs.Count, true);
                } else {
                    pointReward.ShownResearchType = ResearchController.ResearchType.Blue;
                    pointReward.SetNumber(1, true, true);
                }
                
                pointReward.UpdateColor();
            }

            rejectContractButton.Interactable = Item.IsRejectable;

            trainsCountHolder.SetActive(!isScoreMode);
            // Bold dispatched count over mandatory count, e.g. "<b>3</b>/5".
            trainCount.text = $"<b>{Item.DispatchedCount}</b>/{Item.MandatoryCount}";
            
            rejectPenaltyHolder.SetActive(!isScoreMode);
            rejectPenalizationAmount.text = $"{Item.RejectPenalization:n0}";
            // Cleared first because the text is only set inside the localization callback, which
            // appends the per-minute unit to the amount.
            this.delayPenalization.text = "";
            lsPerMinute.FillLocalizedString(s => this.delayPenalization.text = $"{Item.DelayPenalization:n0} {s}");
            wrongPlatformPenalization.text = $"{Item.WrongPlatformPenalization:n0}";
            
            // Every newly assigned contract starts collapsed, then the schedule-dependent fields
            // are filled.
            VisibleSectionsChanged(false, false);
            RefreshScheduleRelatedItems();
        }


        /// <summary>
        /// Raised when any row opens its reject confirmation; rows showing a different contract
        /// close their reject section, and doing so with (false, false) closes their detail section
        /// as well.
        /// </summary>
        private void OnRejectContractConfirmationShown(Contract.Contract contract) {
            if (object.Equals(contract, Item)) return; // if the contract is still the same as this, don't hide the reject button
            
            if (rejectContractSection.gameObject.activeSelf) {
                VisibleSectionsChanged(false, false);
            }
        }

        /// <summary>
        /// Timetable (score) mode hides the state, both reward columns, the improvement column and
        /// the edit and reject buttons.
        /// </summary>
        private void VisibleColumnsChanged(bool timetableMode) {
            stateColumn.SetActive(!timetableMode);
            moneyRewardColumn.SetActive(!timetableMode);
            pointsRewardColumn.SetActive(!timetableMode);
            improvementsColumn.SetActive(!timetableMode);
            editContractButton.gameObject.SetActive(!timetableMode);
            rejectContractButton.gameObject.SetActive(!timetableMode);
            
        }

        private void RefreshScheduleRelatedItems() {
            if (Item == null) return;

            // Actual payment summed over all legs against the cached maximum, e.g.
            // "<b>1,200</b>/1,500" with group separators from the current culture.
            moneyReward.text = $"<b>{Item.Legs.Sum(leg => leg.PaymentPerTrainActual):n0}</b>/{maxReward:n0}";

            var hasErrors = false;
            var hasChanges = false;
            // The sign picks the display: negative marks a suboptimal schedule in the critical
            // color, positive offers an improvement with "+ n" and the amount passed to the
            // faster-run tooltip, and zero leaves both flags false.
            int newReward = Item.GetPossibleRewardImprovement();
            if (newReward < 0) {
                // suboptimal schedule
                possibleImprovementIcon.color = possibleImprovement.color = Deps.Colors.ContentCriticalColor;
                hasErrors = true;
            } else if (newReward > 0) {
                // Improved schedule
                fasterRunTooltip.LocalizationParameters = new object[]{newReward};
                possibleImprovementIcon.color = possibleImprovement.color = Deps.Colors.ContentErrorColor;
                possibleImprovement.text = $"+ {newReward}";
                hasChanges = true;
            }

            // The icon shows for either case but the number only for an improvement; exactly one
            // of the three tooltips ends up enabled.
            possibleImprovementIcon.gameObject.SetActiveWithCheck(hasErrors | hasChanges);
            possibleImprovement.gameObject.SetActiveWithCheck(hasChanges);
            optimizedTooltip.enabled = !(hasErrors || hasChanges);
            delayedRunTooltip.enabled = hasErrors;
            fasterRunTooltip.enabled = hasChanges;
        }

        /// <summary>
        /// Positions the reject section directly under the detail section when that is open,
        /// otherwise under the data section, and routes down-navigation from the reject button to
        /// the confirm button only while the section is visible.
        /// </summary>
        private void VisibleSectionsChanged(bool detailSectionVisible, bool rejectContractSectionVisible) {
            detailSection.SetActiveWithCheck(detailSectionVisible);
            rejectContractSection.gameObject.SetActiveWithCheck(rejectContractSectionVisible);
            if (rejectContractSectionVisible) {
                rejectContractSection.anchoredPosition = new Vector2(0,
                    detailSectionVisible ? detailSectionRect.anchoredPosition.y - rejectContractSection.sizeDelta.y : -dataSection.sizeDelta.y);
                rejectContractButtonNavigation.SetExplicitNavigationOverride(
                    confirmRejectButton, // reject button
                    MoveDirection.Down);
            } else {
                rejectContractButtonNavigation.ResetExplicitNavigationOverride(MoveDirection.Down);
            }
        }

        public void ShowTrainClicked() {
            Ctx.Deps.UI.BottomBarController.ShowBottomBar(new TrainBottomBarPlaceable(currentTrain));
        }

        public void NextClicked() {
            // Opens the bottom bar for the first leg's next train, not the train currently on
            // board.
            Ctx.Deps.UI.BottomBarController.ShowBottomBar(new TrainBottomBarPlaceable(Item.Legs.First().NextTrain));
        }

        /// <summary>
        /// The event is raised only when the section is being opened; this row's own handler
        /// ignores it because the contract matches.
        /// </summary>
        public void RejectContractClicked() {
            //We trigger this to make sure that the previous contract that also had its rejection window open doesn't keep said window open.
            if(!rejectContractSection.gameObject.activeSelf){
                Ctx.Deps.EventManager.TriggerRejectContractConfirmationShown(Item);
            }
            // The reject section always opens with the detail section closed.
            rejectPenalizationAmount.text = $"{Item.RejectPenalization:n0}"; // re-check the value, because it might have changed meanwhile
            VisibleSectionsChanged(false, true);
        }

        public void RejectNoClicked() {
            // Closes only the reject section and keeps the detail section as it is.
            VisibleSectionsChanged(detailSection.activeSelf, false);
        }

        public void RejectConfirmClicked() {
            // Rejection is left to the contract controller; the row changes no UI here.
            Ctx.Deps.ContractController.Reject(Item);
        }

        /// <summary>
        /// Shows the contract details on its right, with its current state.
        /// </summary>
        public void ContractClicked() {
            // Stop lists are destroyed on both open and close, so each opening rebuilds them from
            // the current legs.
            trainStopsHolder.DestroyChildren();

            // Already open: close the details, keep the reject section's state and drop the
            // highlight.
            if (detailSection.activeSelf) {
                VisibleSectionsChanged(false, rejectContractSection.gameObject.activeSelf);
                ClearHighlight();
                return;
            }
            
            rejectPenalization.text = $"{Item.RejectPenalization:n0}"; // re-check the value, because it might have changed meanwhile
            // Checks whether the row's bottom plus the detail height falls below the parent's
            // bottom edge, y growing negative downward; e.g. row at -800, height 100, detail 300
            // gives -1200, which is below -1000 for a parent 1000 high, so the details are
            // anchored along the row's top edge and grow upward from a bottom pivot instead of
            // hanging below it.
            if (RectTransform.anchoredPosition.y - (itemlayoutElement.preferredHeight + detailSectionRect.sizeDelta.y) < -((RectTransform)transform.parent).sizeDelta.y) {
                // The panel will go beyond the list area, show it in Top/Bottom mode instead of Left/Right
                detailSectionRect.anchorMin = Vector2.up;
                detailSectionRect.anchorMax = Vector2.one;
                detailSectionRect.pivot = Vector2.zero;
                detailSectionRect.anchoredPosition = Vector2.zero;
            } else {
                // reset it to the default mode
                detailSectionRect.anchorMin = Vector2.zero;
                detailSectionRect.anchorMax = Vector2.right;
                detailSectionRect.pivot = Vector2.up;
                detailSectionRect.anchoredPosition = Vector2.zero;
            }

            VisibleSectionsChanged(true, rejectContractSection.gameObject.activeSelf);
            Highlight();


            // One stop list per leg: trial contracts show the leg's prototype train, others show
            // the contracted leg.
            foreach (var leg in Item.Legs) {
                var otherPanelStopInstance = Object.Instantiate(trainStopsPrefab, trainStopsHolder);
                if (Item.Status == ContractStatus.TRIAL) {
                    otherPanelStopInstance.DisplayTrain(leg.Prototype);
                } else {
                    otherPanelStopInstance.DisplayContractLeg(leg);
                }
            }
        }

        /// <summary>
        /// Hides the contracts menu and opens a focus view on this contract; closing that view
        /// reopens the contracts menu on the same contract.
        /// </summary>
        public void EditScheduleClicked() {
            Ctx.Deps.MenuController.HideContracts();

            var focusView = new ActiveContractFocusView(null) {
                OnCloseCallback = () => Ctx.Deps.MenuController.ShowContracts(Item, true)
            };

            Ctx.Deps.FocusViewController.ShowView(focusView, Item);
        }

        /// <summary>
        /// Only refreshes for a prototype train whose contract leg belongs to this row's contract,
        /// compared with !=; calls while the row's object is inactive are skipped.
        /// </summary>
        private void OnTrainScheduleChanged(Train.Train train, IEnumerable<StationVisit> updatedVisits, TimeSpan? plannedArrivalAtFirstDestination) {
            if (!gameObject.activeSelf) return; // unneeded work, as the update will happen once this gets visible.
            if (train == null) return;
            if (!train.IsPrototype) return;
            if (Item != train.ContractLeg?.Contract) return;
            RefreshScheduleRelatedItems();
        }

        /// <summary>
        /// The edit button listens to its assigned action only while the pointer is over this row.
        /// </summary>
        public void OnPointerEnter() {
            editContractButton.ListenToAssignedAction = true;
        }

        public void OnPointerExit() {
            editContractButton.ListenToAssignedAction = false;
        }
    }
}
