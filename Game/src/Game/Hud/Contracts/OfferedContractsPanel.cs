/*
 * Lists the contract controller's offered contracts, minus custom ones, as sortable and filterable
 * rows. It gives a base list panel per-column sort keys, per-column filter predicates, the row
 * prefab and the item source. UI handlers pass a fixed column to ChangeOrder for each clicked sort
 * button and to SetFilter with each filter field's text, and GetItems runs the non-custom
 * contracts through SortAndFilterEnumerable. OnUiUpdate runs after the base update and either
 * stretches rows to the viewport or pins them to a minimum width that scrolls sideways.
 * ShowContract either scrolls to and highlights a row that is already shown, or clears filters and
 * writes the contract number into the number filter field.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Game.Contract;
using Game.Hud.LeftPanel;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UIElements;
using Utils;

namespace Game.Hud.Contracts
{
    /// <summary>
    /// Sortable, filterable list of offered contracts, excluding custom ones.
    /// </summary>
    public class OfferedContractsPanel : AbstractSortedListPanel<Contract.Contract, OfferedContractItem, OfferedContractColumns>
    {
        /// <summary>
        /// Sort keys per column; the default order is by contract number.
        /// </summary>
        private readonly Dictionary<OfferedContractColumns, Func<Contract.Contract, object>> orderDictionary = new Dictionary<OfferedContractColumns, Func<Contract.Contract, object>>
        {
            { OfferedContractColumns.Default, contract => contract.ContractNumber }, // default ordering
            { OfferedContractColumns.Number, contract => contract.ContractNumber },
            { OfferedContractColumns.TrainType, contract => contract.TrainType.ToString() },
            { OfferedContractColumns.MaxSpeed, contract => contract.MaxSpeed },
            { OfferedContractColumns.Origin, contract => contract.Legs.First().Origin.Station.LocalizedName },
            { OfferedContractColumns.Mandatory, contract => contract.Legs.Count == 1 && contract.Legs.Single().MandatoryStop != null ? contract.Legs.Single().MandatoryStop.Station.LocalizedName : "" },
            { OfferedContractColumns.Destination, contract => contract.Legs.Last().Destination.Station.LocalizedName },
            { OfferedContractColumns.Legs, contract => contract.Legs.Count() },
            { OfferedContractColumns.Complete, contract => contract.MandatoryCount },
            { OfferedContractColumns.Repeat, contract => contract.Period },
            { OfferedContractColumns.MoneyReward, contract => contract.Legs.Sum(leg => leg.PaymentPerTrainMaximum) },
            { OfferedContractColumns.ExperienceReward, contract => contract.PrimaryResearchAward > 0
                ? 10 + contract.PrimaryResearchAward * contract.Legs.Count
                : contract.SecondaryResearchAward > 0
                    ? 20 + contract.SecondaryResearchAward * contract.Legs.Count
                    : 0 }
        };

        /// <summary>
        /// Number filtering matches prefixes and is case-sensitive; station filters match
        /// substrings ignoring case.
        /// </summary>
        private Dictionary<OfferedContractColumns, Func<Contract.Contract, string, bool>> filterDictionary = new()
        {
            { OfferedContractColumns.Number, (contract, value) => contract.ContractNumber.ToString().StartsWith(value) },
            { OfferedContractColumns.Origin, (contract, value) => contract.Legs.First().Origin.Station.LocalizedName.Contains(value, StringComparison.OrdinalIgnoreCase) },
            { OfferedContractColumns.Mandatory, (contract, value) => contract.Legs.Select(leg => leg.MandatoryStop)
                                                                             .Any(visit => visit != null && visit.Station.LocalizedName.Contains(value, StringComparison.OrdinalIgnoreCase)) },
            { OfferedContractColumns.Destination, (contract, value) => contract.Legs.Last().Destination.Station.LocalizedName.Contains(value, StringComparison.OrdinalIgnoreCase) }
        };

        /// <summary>
        /// Inspector references; the number filter field is the one ShowContract writes into, and
        /// the layout group below is resized by OnUiUpdate.
        /// </summary>
        [SerializeField] private TMP_InputField reportingNumberFilterField = null;
        [SerializeField] private OfferedContractItem offeredContractItem = null;
        [SerializeField] private CanvasGroup contentGroup = null;
        [SerializeField] private ScrollRect itemScrollRect = null;

        [Header("Layouting elements")]
        [SerializeField] private RectTransform horizontalViewportRect = null;
        [SerializeField] private RectTransform horizontalContentRect = null;
        [SerializeField] private RectTransform verticalViewportRect = null;
        [SerializeField] private RectTransform verticalContentRect = null;
        [SerializeField] private LayoutElement verticalContentLayoutElement = null;
        [SerializeField] private LayoutElement horizontalLayoutElement = null;
        [SerializeField] private ContentSizeFitter offeredContractsSizeFitter = null;

        /// <summary>
        /// Row width plus margin, fixed in Awake; OnUiUpdate compares the viewport width against it
        /// to choose a layout.
        /// </summary>
        private float minimumItemWidth;

        
        protected override bool ManualLayout => true;

        /// <summary>
        /// Default and Number use the same key, so the initial order matches sorting by number.
        /// </summary>
        protected override OfferedContractColumns DefaultColumn => OfferedContractColumns.Default;

        protected override Dictionary<OfferedContractColumns, Func<Contract.Contract, object>> OrderDictionary => orderDictionary;

        protected override Dictionary<OfferedContractColumns, Func<Contract.Contract, string, bool>> FilterDictionary => filterDictionary;

        protected override void Awake()
        {
            base.Awake();

            LazyInitiated = true;
            AutomaticUpdate = false;
            // The 35 added to the row width is extra room used by the layout width checks.
            minimumItemWidth = OfferedContractItem.MinimumWidth + 35;
            // Keeps the horizontal row container from being laid out narrower than one full row
            // plus margin.
            horizontalLayoutElement.minWidth = minimumItemWidth;
        }

        public void BeforeCloseCallback()
        {
            // Fades only the content group's alpha to zero over 0.1 seconds; the panel itself is
            // not hidden here.
            contentGroup.DOFade(0, 0.1f).Play();
        }
        
        public void ShowContent()
        {
            // The running fade is completed before alpha is set. If the order were reversed,
            // completing the fade would snap alpha back to 0 after it had been set to 1.
            contentGroup.DOComplete();
            contentGroup.alpha = 1;
        }

        protected override void OnUiUpdate()
        {
            base.OnUiUpdate();
            
            // Vertical layout override
            if (minimumItemWidth < horizontalViewportRect.rect.width)
            {
                // The fitter is disabled before the sizes are written, because an enabled
                // ContentSizeFitter would override sizeDelta on the next layout pass. Zeroing the
                // horizontal content's sizeDelta removes any size left over from the narrow
                // layout.
                offeredContractsSizeFitter.enabled = false;
                horizontalContentRect.sizeDelta = Vector2.zero;

                // Width follows the vertical viewport, and height comes from the layout element's
                // preferred height, so every row fits without horizontal scrolling.
                verticalContentRect.sizeDelta = new Vector2(
                    verticalViewportRect.rect.width, verticalContentLayoutElement.preferredHeight);
            }
            else
            {
                // The content stays at least as wide as one row. The fitter is re-enabled so the
                // horizontal content grows to match and can scroll.
                verticalContentRect.sizeDelta = new Vector2
                    (minimumItemWidth, verticalContentLayoutElement.preferredHeight);
                offeredContractsSizeFitter.enabled = true;
            }
        }

        protected override OfferedContractItem GetItemPrefab()
        {
            return offeredContractItem;
        }

        protected override IList<Contract.Contract> GetItems()
        {
            // Custom contracts are removed before sorting and filtering, so no filter or sort can
            // bring them back into the list.
            IEnumerable<Contract.Contract> enumerable = Deps.ContractController.OfferedContracts
                .Where(contract => !contract.IsCustom);

            // ToList materialises the sorted, filtered sequence, so the returned list does not
            // change if the offered contracts change later.
            return SortAndFilterEnumerable(enumerable)
                .ToList();
        }

        /// <summary>
        /// Scrolling finds an already shown row by Uuid; otherwise all filters are cleared and the
        /// contract number is typed into the number filter.
        /// </summary>
        public void ShowContract(Contract.Contract contract, bool scrollToContract)
        {
            if (scrollToContract)
            {
                // The search covers only row components that already exist under ItemList and
                // matches them by Uuid, not by reference. A contract hidden by the current filter
                // therefore has no row to match.
                OfferedContractItem foundItem = ItemList.GetComponentsInChildren<OfferedContractItem>()
                    .FirstOrDefault(item => item.Item.Uuid == contract.Uuid);

                // Contract should be found, but check just in case
                if (foundItem == null) return;

                itemScrollRect.ScrollToItem(itemScrollRect.content, foundItem.RectTransform, 0f);
                foundItem.Highlight();
            }
            else
            {
                // Filters are cleared first, so only the number text written next can restrict the
                // list, and that filter matches by prefix.
                ClearFilters();
                reportingNumberFilterField.text = contract.ContractNumber;
            }
        }
        
        /// <summary>
        /// Each sort handler pairs one fixed column with the clicked button and leaves all ordering
        /// logic to ChangeOrder. The Origin and Destination keys use the first leg's origin and the
        /// last leg's destination, so they expect at least one leg.
        /// </summary>
        public void SortByNumberClicked(SortingButton sortingButton)
        {
            ChangeOrder(OfferedContractColumns.Number, sortingButton);
        }

        public void SortByTrainTypeClicked(SortingButton sortingButton)
        {
            ChangeOrder(OfferedContractColumns.TrainType, sortingButton);
        }
        
        public void SortByMaxSpeedClicked(SortingButton sortingButton)
        {
            ChangeOrder(OfferedContractColumns.MaxSpeed, sortingButton);
        }
        
        public void SortByFromClicked(SortingButton sortingButton)
        {
            ChangeOrder(OfferedContractColumns.Origin, sortingButton);
        }
        
        public void SortByMandatoryClicked(SortingButton sortingButton)
        {
            // The Mandatory sort key returns a station name only for single-leg contracts that
            // have a mandatory stop; all others sort under an empty string. The Mandatory filter,
            // by contrast, matches a stop on any leg.
            ChangeOrder(OfferedContractColumns.Mandatory, sortingButton);
        }

        public void SortByToClicked(SortingButton sortingButton)
        {
            ChangeOrder(OfferedContractColumns.Destination, sortingButton);
        }
        
        public void SortByLegsClicked(SortingButton sortingButton)
        {
            ChangeOrder(OfferedContractColumns.Legs, sortingButton);
        }
        
        public void SortByCompleteClicked(SortingButton sortingButton)
        {
            ChangeOrder(OfferedContractColumns.Complete, sortingButton);
        }
        
        public void SortByRepeatClicked(SortingButton sortingButton)
        {
            ChangeOrder(OfferedContractColumns.Repeat, sortingButton);
        }
        
        public void SortByMoneyRewardClicked(SortingButton sortingButton)
        {
            ChangeOrder(OfferedContractColumns.MoneyReward, sortingButton);
        }
        
        /// <summary>
        /// The experience key adds 10 plus the primary award times the leg count, so 5 over 3 legs
        /// gives 25. Only when the primary award is zero or less does it use 20 plus the secondary
        /// award times the leg count, so 4 over 2 legs gives 28.
        /// </summary>
        public void SortByExperienceRewardClicked(SortingButton sortingButton)
        {
            ChangeOrder(OfferedContractColumns.ExperienceReward, sortingButton);
        }

        /// <summary>
        /// Each filter handler passes the field text unchanged, so spaces count toward the match.
        /// For Number the match is a case-sensitive prefix, and for stations it is a
        /// case-insensitive substring.
        /// </summary>
        public void FilterByNumber(TMP_InputField field)
        {
            SetFilter(OfferedContractColumns.Number, field.text);
        }

        public void FilterByOrigin(TMP_InputField field)
        {
            SetFilter(OfferedContractColumns.Origin, field.text);
        }

        public void FilterByMandatory(TMP_InputField field)
        {
            SetFilter(OfferedContractColumns.Mandatory, field.text);
        }

        public void FilterByDestination(TMP_InputField field)
        {
            SetFilter(OfferedContractColumns.Destination, field.text);
        }
    }
}
