/*
 * Draws one row of the editor's contract list and fills its columns from a contract's legs,
 * schedule, rewards and penalties. SetItem first picks the row width and calls
 * VisibleColumnsChanged. That method shows or hides columns by scoring model and missing stations,
 * then lays the columns out left to right. Fields are filled only for columns left active.
 * Clicking the row toggles a detail section, placed above or below the row depending on scroll
 * position, with one train-stops element per leg. The row buttons reject the contract, clone it,
 * or open it in a focus view that reopens the contracts menu when closed.
 */
using System.Linq;
using Game.Context;
using Game.Contract;
using Game.FocusViews;
using Game.GameIcons;
using Game.Hud.LeftPanel;
using Game.Hud.Schedule;
using Game.Level;
using Game.Railroad;
using Game.Schedule;
using TMPro;
using UIElements;
using UnityEngine;
using UnityEngine.UI;
using Utils;

namespace Game.Hud.Contracts
{
    public class EditorContractItem : AbstractListPanelItem<Contract.Contract>
    {
        /// <summary>
        /// Preferred row widths for the two layouts; SetItem uses the rush-hour value only for the
        /// RushHour scoring model.
        /// </summary>
        public static float MinimumWidthRushHour = 2199;
        public static float MinimumWidthNonRushHour = 2399;

        [SerializeField] private LayoutElement itemlayoutElement;

        [Header("Fields")]
        [SerializeField] private TextMeshProUGUI number;
        [SerializeField] private ContractTypeIcon trainType;
        [SerializeField] private TextMeshProUGUI arrival;
        [SerializeField] private StationSignUi from;
        [SerializeField] private StationSignUi mandatory;
        [SerializeField] private TextMeshProUGUI multiLegCount;
        [SerializeField] private StationSignUi to;
        [SerializeField] private TextMeshProUGUI departure;
        [SerializeField] private TextMeshProUGUI legs;
        [SerializeField] private TextMeshProUGUI repeat;
        [SerializeField] private TextMeshProUGUI moneyReward;
        [SerializeField] private TrainWithNumber pointReward;
        [SerializeField] private TextMeshProUGUI occurrence;

        [Header("Fields changing visibility")]
        [SerializeField] private GameObject arrivalColumn;
        [SerializeField] private GameObject originStationSign;
        [SerializeField] private GameObject originMissingText;
        [SerializeField] private GameObject mandatoryColumn;
        [SerializeField] private GameObject multiLegCountColumn;
        [SerializeField] private GameObject destinationStationSign;
        [SerializeField] private GameObject destinationMissingText;
        [SerializeField] private GameObject departureColumn;
        [SerializeField] private GameObject occurrenceColumn; // In rush

        [Header("Columns for repositioning")]
        [SerializeField] private RectTransform fromRect;
        [SerializeField] private RectTransform mandatoryRect;
        [SerializeField] private RectTransform toRect;
        [SerializeField] private RectTransform departureRect;
        [SerializeField] private RectTransform legsRect;
        [SerializeField] private RectTransform repeatRect;
        [SerializeField] private RectTransform moneyRewardRect;
        [SerializeField] private RectTransform pointRewardRect;
        [SerializeField] private RectTransform occurrenceRect;

        /// <summary>
        /// Overwritten with the contract's MandatoryCount in each SetItem call.
        /// </summary>
        [HideInInspector] public int MandatoryTrainAmount = 1;

        [Header("Buttons")]
        [SerializeField] private NormalButton removeButton;

        [Header("Detail Sections")]
        [SerializeField] private GameObject detailSection;
        [SerializeField] private RectTransform detailSectionRect;

        [Space]
        [SerializeField] private RectTransform trainStopsHolder;
        [SerializeField] private TrainStops trainStopsPrefab;

        [Header("Detail - penalizations")]
        [SerializeField] private TextMeshProUGUI delayPenalization;
        [SerializeField] private TextMeshProUGUI wrongPlatformPenalization;
        [SerializeField] private TextMeshProUGUI rejectPenalization;

        [Header("Localizations")]
        [SerializeField] private CachedLocalizedString lsPerMinute;
        [SerializeField] private CachedLocalizedString lsMultipleLegs;
        [SerializeField] private CachedLocalizedString lsContractRepeat;

        protected override void OnShow()
        {
            // Starts the row with its detail section collapsed.
            detailSection.SetActiveWithCheck(false);
        }

        public override void SetItem(Contract.Contract item, bool even)
        {
            base.SetItem(item, even);

            /* Set sizes */
            itemlayoutElement.preferredWidth =
                Deps.LevelController.CurrentLevel.LevelDefinition.ScoringModel == ScoringModel.RushHour ? MinimumWidthRushHour : MinimumWidthNonRushHour;
            // Keeps the row's current height as its preferred height.
            itemlayoutElement.preferredHeight = RectTransform.sizeDelta.y;

            // Must run before the fields below, because they check activeSelf on the columns it
            // toggles.
            VisibleColumnsChanged();

            /* Contract Nr. */
            number.text = item.ContractNumber.ToString();

            /* Train type */
            trainType.Init(item);

            /* Get time range of the first and last leg */
            var arrivalStation = item.Legs.First().Schedule.FirstOrDefault();
            // First() and Last() throw on a contract with no legs; an empty schedule gives null
            // and is shown as "-".
            var departureStation = item.Legs.Last().Schedule.LastOrDefault();


            /* Arrival */
            if (arrivalColumn.activeSelf)
            {
                arrival.text = arrivalStation == null ? "-" : StringUtils.TimeHHMM(arrivalStation.From);
            }

            /* Origin */
            if (originStationSign.activeSelf)
            {
                from.SetStation(item.Legs.First().Origin?.Station);
            }

            // A single leg shows its mandatory stop if it has one; multiple legs hide the
            // mandatory column and show a stop summary instead.
            var legCount = item.Legs.Count;
            if (legCount == 1)
            {
                multiLegCountColumn.SetActiveWithCheck(false);

                var leg = item.Legs[0];
                if (leg.MandatoryStop != null)
                {
                    mandatory.SetStation(leg.MandatoryStop.Station);
                    mandatoryColumn.SetActiveWithCheck(true);
                }
                else
                {
                    mandatoryColumn.SetActiveWithCheck(false);
                }
            }
            else
            {
                multiLegCountColumn.SetActiveWithCheck(true);
                mandatoryColumn.SetActiveWithCheck(false);

                // Flattens the contracted entries of all legs and drops the first and last. For
                // example, 3 legs with 2 entries each give 6 entries and 4 intermediate stops.
                var intermediateStops = item.Legs.SelectMany(contractLeg => contractLeg.Contracted).Skip(1).SkipLast(1).ToList();
                lsMultipleLegs.FillLocalizedString(
                                                   s =>
                                                   {
                                                       multiLegCount.text = s;
                                                   },
                                                   intermediateStops.Count, item.Legs.Count);
            }


            /* Destination */
            if (destinationStationSign.activeSelf)
            {
                // Destination is not null-checked here, but this sign is active only when the last
                // leg's Destination is non-null.
                to.SetStation(item.Legs.Last().Destination.Station);
            }

            /* Departure */
            if (departureColumn.activeSelf)
            {
                // Uses the end time of the last schedule entry of the last leg.
                departure.text = departureStation == null ? "-" : StringUtils.TimeHHMM(departureStation.To);
            }

            /* Leg count */
            legs.text = item.Legs.Count.ToString();

            MandatoryTrainAmount = item.MandatoryCount;


            /* Repeat (how often) */
            if (item.MaxCount == 1)
            {
                repeat.text = "-";
            }
            else
            {
                lsContractRepeat.FillLocalizedStringOnce(s =>
                                                         {
                                                             repeat.text = s;
                                                         },
                                                         item.Period.TotalMinutes);
            }

            /* Point grade */
            if (Item.PrimaryResearchAward > 0)
            {
                pointReward.ShownResearchType = ResearchController.ResearchType.Green;
                pointReward.SetNumber(Item.PrimaryResearchAward * Item.Legs.Count, true);
            }
            else if (Item.SecondaryResearchAward > 0)
            {
                pointReward.ShownResearchType = ResearchController.ResearchType.Red;
                pointReward.SetNumber(Item.SecondaryResearchAward * Item.Legs.Count, true);
            }
            else
            {
                pointReward.ShownResearchType = ResearchController.ResearchType.Blue;
                pointReward.SetNumber(1, true, true);
            }

            pointReward.UpdateColor();

            /* Wave occurrence (except in rush hour) */
            if (item.WaveOccurrenceFactor != null)
            {
                // Shown one higher than the stored factor, so a factor of 0 displays as 1; when
                // the factor is null the text is left unchanged.
                occurrence.text = (item.WaveOccurrenceFactor.Value + 1).ToString();
            }

            /* Detail section */
            delayPenalization.text = "";
            lsPerMinute.FillLocalizedString(s =>
            {
                delayPenalization.text = $"{Item.DelayPenalization:n0} {s}";
            });
            wrongPlatformPenalization.text = $"{Item.WrongPlatformPenalization:n0}";

            // Collapsed again because the row content changed.
            detailSection.SetActiveWithCheck(false);
        }

        private void VisibleColumnsChanged()
        {
            // Rush hour swaps the arrival and departure columns for the occurrence column.
            var rushHour = Deps.LevelController.CurrentLevel.LevelDefinition.ScoringModel == ScoringModel.RushHour;

            arrivalColumn.SetActiveWithCheck(!rushHour);
            departureColumn.SetActiveWithCheck(!rushHour);

            occurrenceColumn.SetActiveWithCheck(rushHour);
            // Exactly one of the sign and the missing-station text is active for each end of the
            // route.
            originStationSign.SetActiveWithCheck(Item.Legs[0].Origin != null);
            originMissingText.SetActiveWithCheck(!originStationSign.activeSelf);

            destinationStationSign.SetActiveWithCheck(Item.Legs.Last().Destination != null);
            destinationMissingText.SetActiveWithCheck(!destinationStationSign.activeSelf);

            // Start x depends on whether the arrival column is present. Each column then sits at
            // the running x, which grows by the column width plus a 10 gap. For example, from at
            // 282 with width 300 puts mandatory at 592.
            float x = arrivalColumn.activeSelf ? 492 : 282;

            fromRect.anchoredPosition = new Vector2(x, fromRect.anchoredPosition.y);
            x += fromRect.sizeDelta.x + 10;

            mandatoryRect.anchoredPosition = new Vector2(x, mandatoryRect.anchoredPosition.y);
            x += mandatoryRect.sizeDelta.x + 10;

            toRect.anchoredPosition = new Vector2(x, toRect.anchoredPosition.y);
            x += toRect.sizeDelta.x + 10;

            // Skipped in rush hour, so later columns shift left by its width and gap.
            if (departureColumn.activeSelf)
            {
                departureRect.anchoredPosition = new Vector2(x, departureRect.anchoredPosition.y);
                x += departureRect.sizeDelta.x + 10;
            }

            legsRect.anchoredPosition = new Vector2(x, legsRect.anchoredPosition.y);
            x += legsRect.sizeDelta.x + 10;

            repeatRect.anchoredPosition = new Vector2(x, repeatRect.anchoredPosition.y);
            x += repeatRect.sizeDelta.x + 10;

            pointRewardRect.anchoredPosition = new Vector2(x, pointRewardRect.anchoredPosition.y);
            // The occurrence column follows the point reward only when active; otherwise x is not
            // advanced past the reward.
            if (occurrenceColumn.activeSelf)
            {
                x += pointRewardRect.sizeDelta.x + 10;
                occurrenceRect.anchoredPosition = new Vector2(x, occurrenceRect.anchoredPosition.y);
            }
        }

        public void ContractClicked()
        {
            // Old stop rows are removed on every click, whether the section is opening or closing.
            ObjectUtils.DestroyChildren(trainStopsHolder);

            if (detailSection.activeSelf)
            {
                detailSection.SetActive(false);
                ClearHighlight();
                return;
            }

            // Filled only when opening, unlike the other penalties, which are set in SetItem.
            rejectPenalization.text = $"{Item.RejectPenalization:n0}";

            // The casts throw InvalidCastException if the parent or grandparent is not a
            // RectTransform.
            var scrollRect = (RectTransform)transform.parent;
            var scrollRectHeight = scrollRect.sizeDelta.y;
            var viewportHeight = ((RectTransform)scrollRect.parent).rect.height;

            // Vertical position of the bottom of the expanded row. For example, y -700, height 100
            // and detail 300 give -1100.
            var itemRectPosition = RectTransform.anchoredPosition.y - (itemlayoutElement.preferredHeight + detailSectionRect.sizeDelta.y);

            // Check if the contract item is fully visible and adjust the detail section accordingly
            if (viewportHeight + itemRectPosition < 0.0f && itemRectPosition < -scrollRectHeight)
            {
                // Set direction of detailSection to above the contract item
                detailSectionRect.anchorMin = Vector2.up;
                // Anchored to the row's top edge with a bottom-left pivot, so the section extends
                // upward.
                detailSectionRect.anchorMax = Vector2.one;
                detailSectionRect.pivot = Vector2.zero;
                detailSectionRect.anchoredPosition = Vector2.zero;
            }
            else
            {
                // Set direction of detailSection to below the contract item
                detailSectionRect.anchorMin = Vector2.zero;
                // Anchored to the row's bottom edge with a top-left pivot, so the section extends
                // downward.
                detailSectionRect.anchorMax = Vector2.right;
                detailSectionRect.pivot = Vector2.up;
                detailSectionRect.anchoredPosition = Vector2.zero;
            }

            detailSection.SetActive(true);
            Highlight();

            // One train-stops element per leg, in leg order.
            foreach (var leg in Item.Legs)
            {
                Object.Instantiate(
                                   trainStopsPrefab,
                                   trainStopsHolder).DisplayContractLegSchedule(leg);
            }
        }


        public void RemoveContractClicked()
        {
            removeButton.ClearHighlight();
            // Removal goes through the contract controller's Reject.
            Deps.ContractController.Reject(Item);
        }

        public void EditContractClicked()
        {
            var editorContractFocusView = new EditorContractFocusView(null)
            {
                OnCloseCallback = () =>
                {
                    // The menu is reopened only when a focus view is still active but the
                    // contracts menu is not shown.
                    if (Deps.GameController.CurrentGameMode == GameController.GameMode.FocusView && !Deps.MenuController.ContractsShown)
                    {
                        /* Reopen the contracts menu only if the focus view is still being shown but without the contracts. This means it was switched. */
                        Ctx.Deps.MenuController.ShowContracts(Item);
                    }
                }
            };

            Ctx.Deps.FocusViewController.ShowView(editorContractFocusView, Item);
            // Hidden after the focus view is shown, so ContractsShown is false when the close
            // callback later checks it.
            Ctx.Deps.MenuController.HideContracts();
        }


        public void CloneContractClicked()
        {
            var clone = Ctx.Deps.ContractController.CloneContract(Item);
            Ctx.Deps.ContractController.AddContract(clone);
            // The event lets listeners react to the added clone.
            Deps.EventManager.TriggerNewContractGenerated(clone);
        }
    }
}
