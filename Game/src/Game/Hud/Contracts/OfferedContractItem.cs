/*
 * Fills one row of the offered-contracts list from a Contract and lets the player expand, accept
 * or reject it. SetItem writes every summary column when the row is bound. For single-leg
 * contracts it shows a mandatory-stop column, for multi-leg ones an intermediate-stop count, and
 * it collapses the detail section. ContractClicked toggles that section, anchoring it above or
 * below the row depending on the room left in the parent, and rebuilds one TrainStops child per
 * leg each time it opens. The accept and reject buttons pass the contract to controllers reached
 * through Ctx.Deps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Context;
using Game.Contract;
using Game.FocusViews;
using Game.GameIcons;
using Game.Hud.InGame.BottomBar.Variants;
using Game.Hud.LeftPanel;
using Game.Hud.Schedule;
using Game.Railroad;
using TMPro;
using UIElements;
using UnityEngine;
using UnityEngine.Localization.Components;
using UnityEngine.UI;
using Utils;

namespace Game.Hud.Contracts
{
    public class OfferedContractItem : AbstractListPanelItem<Contract.Contract> 
    {
        /// <summary>
        /// Shared by every row; SetItem writes it into the layout element's preferred width, so
        /// changing it affects rows bound afterwards.
        /// </summary>
        public static float MinimumWidth = 2524;

        [SerializeField] private LayoutElement itemlayoutElement = null;

        [Header("Fields")] 
        [SerializeField] private TextMeshProUGUI number = null;
        [SerializeField] private ContractTypeIcon trainType = null;
        [SerializeField] private TextMeshProUGUI maxSpeed = null;
        [SerializeField] private StationSignUi from = null;
        [SerializeField] private StationSignUi mandatory = null;
        [SerializeField] private TextMeshProUGUI multiLegCount = null;
        [SerializeField] private StationSignUi to = null;
        [SerializeField] private TextMeshProUGUI legs = null;
        [SerializeField] private TextMeshProUGUI complete = null;
        [SerializeField] private TextMeshProUGUI repeat = null;
        [SerializeField] private LocalizeStringEvent repeatLocalization = null;
        [SerializeField] private TextMeshProUGUI moneyReward = null;
        [SerializeField] private TrainWithNumber pointReward = null;
        [Space]
        [SerializeField] private UIElements.NormalButton acceptContractButton = null;
        [SerializeField] private UIElements.NormalButton rejectContractButton = null;

        [Header("Fields changing visibility")]
        [SerializeField] private GameObject mandatoryColumn = null;
        [SerializeField] private GameObject multiLegCountColumn = null;

        [Header("Detail Sections")]
        [SerializeField] private GameObject detailSection = null;
        [SerializeField] private RectTransform detailSectionRect = null;
        
        [Space]
        [SerializeField] private RectTransform trainStopsHolder = null;
        [SerializeField] private TrainStops trainStopsPrefab = null;

        [Header("Detail - penalizations")] 
        [SerializeField] private TextMeshProUGUI delayPenalization = null;
        [SerializeField] private TextMeshProUGUI wrongPlatformPenalization = null;
        [SerializeField] private TextMeshProUGUI rejectPenalization = null;

        [Header("Localizations")]
        [SerializeField] private CachedLocalizedString lsPerMinute = null;
        [SerializeField] private CachedLocalizedString lsMultipleLegs = null;
        [SerializeField] private CachedLocalizedString lsComplete = null;
        [SerializeField] private CachedLocalizedString lsContractRepeat = null;
        
        /// <summary>
        /// These hold the last values passed to the localized strings; contractRepeat starts at 60
        /// minutes and only changes for contracts that can repeat.
        /// </summary>
        private int mandatoryTrainAmount = 1;
        private int contractRepeat = (int)TimeSpan.FromHours(1).TotalMinutes;

        protected override void OnShow()
        {
            detailSection.SetActiveWithCheck(false);
        }

        public override void SetItem(Contract.Contract item, bool even)
        {
            base.SetItem(item, even);
            
            itemlayoutElement.preferredWidth = MinimumWidth;
            // The height is taken from the row's current RectTransform, and ContractClicked later
            // adds it to the detail height to test for overflow.
            itemlayoutElement.preferredHeight = RectTransform.sizeDelta.y;

            number.text = $"{item.ContractNumber}";
            trainType.Init(item);
            maxSpeed.text = item.MaxSpeed.ToString();
            
            // First() and Last() throw on a contract with no legs, so at least one leg is
            // required.
            from.SetStation(item.Legs.First().Origin.Station);
            ContractedStationVisit mandatoryStop;
            // A single leg can show its mandatory stop; with several legs the mandatory column is
            // hidden and the intermediate-stop count is shown instead.
            if (item.Legs.Count == 1)
            {
                multiLegCountColumn.SetActiveWithCheck(false);
                mandatoryStop = item.Legs[0].MandatoryStop;
                if (mandatoryStop != null)
                {
                    mandatory.SetStation(mandatoryStop.Station); 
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

                // Flattens the contracted stations of all legs and drops the first and last,
                // leaving the ones in between; e.g. legs listing [A,B] and [B,C] give [A,B,B,C],
                // so the count is 2, with B counted twice.
                List<Station> list = item.Legs
                    .SelectMany(contractLeg => contractLeg.Contracted)
                    .Skip(1)
                    .SkipLast(1)
                    .ToList();

                lsMultipleLegs.FillLocalizedString((s) => multiLegCount.text = s, list.Count, item.Legs.Count);
            }

            to.SetStation(item.Legs.Last().Destination.Station);

            legs.text = item.Legs.Count.ToString();
            mandatoryTrainAmount = item.MandatoryCount;
            lsComplete.FillLocalizedStringOnce((s) => complete.text = s, mandatoryTrainAmount);
            // A contract that runs at most once shows a dash with its localizer disabled;
            // otherwise the period in whole minutes, truncated by the int cast, fills the repeat
            // text.
            if (item.MaxCount == 1)
            {
                repeatLocalization.enabled = false;
                repeat.text = "-";
            }
            else
            {
                contractRepeat = (int)item.Period.TotalMinutes;
                repeatLocalization.enabled = true;
                lsContractRepeat.FillLocalizedStringOnce((s) => repeat.text = s, contractRepeat);
            }
            // The money column is the sum of each leg's maximum per-train payment, e.g. legs
            // paying 400 and 250 show 650.
            moneyReward.text = item.Legs.Sum(leg => leg.PaymentPerTrainMaximum).ToString();
            
            // Primary research points take precedence over secondary: 3 primary points on a 2-leg
            // contract show 6 in green; with neither award the row shows 1 in blue.
            if (Item.PrimaryResearchAward > 0)
            {
                pointReward.ShownResearchType = ResearchController.ResearchType.Green;
                pointReward.SetNumber(Item.PrimaryResearchAward * Item.Legs.Count, true, false);
            }
            else if (Item.SecondaryResearchAward > 0)
            {
                pointReward.ShownResearchType = ResearchController.ResearchType.Red;
                pointReward.SetNumber(Item.SecondaryResearchAward * Item.Legs.Count, true, false);
            }
            else
            {
                pointReward.ShownResearchType = ResearchController.ResearchType.Blue;
                pointReward.SetNumber(1, true, true);    
            }
            
            pointReward.UpdateColor();
            
            rejectContractButton.Interactable = Item.IsRejectable;

            // Cleared first so a reused row does not keep the previous contract's value until the
            // callback writes it with the per-minute suffix; n0 gives group separators and no
            // decimals.
            delayPenalization.text = "";
            lsPerMinute.FillLocalizedString((s) => delayPenalization.text = $"{Item.DelayPenalization:n0} {s}");
            wrongPlatformPenalization.text = $"{Item.WrongPlatformPenalization:n0}";
            
            detailSection.SetActiveWithCheck(false);
        }

        public void ContractClicked()
        {
            // Old stop rows are destroyed on every click, so closing empties the holder and
            // opening rebuilds it from scratch.
            ObjectUtils.DestroyChildren(trainStopsHolder);
            
            if (detailSection.activeSelf)
            {
                detailSection.SetActive(false);
                ClearHighlight();
            }
            else
            {
                rejectPenalization.text = $"{Item.RejectPenalization:n0}";
                
                // Top anchoring if overflow
                if (RectTransform.anchoredPosition.y-(itemlayoutElement.preferredHeight+detailSectionRect.sizeDelta.y) 
                    < -((RectTransform) transform.parent).sizeDelta.y)
                {
                    // Example of the overflow test: a row at y -900, height 100, with a 300-high
                    // detail reaches -1300, below -1200 for a 1200-high parent, so anchors span
                    // the row's top edge and the bottom-left pivot opens the section upward.
                    detailSectionRect.anchorMin = Vector2.up;
                    detailSectionRect.anchorMax = Vector2.one;
                    detailSectionRect.pivot = Vector2.zero;

                    detailSectionRect.anchoredPosition = Vector2.zero;
                }
                else
                {
                    // Otherwise anchors span the row's bottom edge and the top-left pivot makes
                    // the section hang below the row.
                    detailSectionRect.anchorMin = Vector2.zero;
                    detailSectionRect.anchorMax = Vector2.right;
                    detailSectionRect.pivot = Vector2.up;

                    detailSectionRect.anchoredPosition = Vector2.zero;
                    
                }

                detailSection.SetActive(true);
                Highlight();

                foreach (ContractLeg leg in Item.Legs)
                {
                    TrainStops stops = Instantiate(trainStopsPrefab, trainStopsHolder);

                    // Trial contracts show each leg's prototype train instead of the leg itself.
                    if (Item.Status == ContractStatus.TRIAL)
                        stops.DisplayTrain(leg.Prototype);
                    else
                        stops.DisplayContractLeg(leg);
                }
            }
        }

        public void RejectContractClicked()
        {
            Ctx.Deps.ContractController.Reject(Item);
        }

        public void AcceptContractClicked()
        {
            // The contracts menu is hidden while the focus view is open; closing the view reopens
            // the menu with this contract passed back in.
            Ctx.Deps.MenuController.HideContracts();
            Ctx.Deps.FocusViewController.ShowView(new OfferedContractFocusView
            {
                OnCloseCallback = () => Ctx.Deps.MenuController.ShowContracts(Item, true)
            }, Item);
        }
    }
}
