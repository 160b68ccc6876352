/*
 * Lists the player's active contracts as a table whose rows can be sorted and filtered, built on
 * AbstractSortedListPanel. The order and filter dictionaries turn each column into a sort key or a
 * text test, and GetItems runs the controller's active contracts through SortAndFilterEnumerable.
 * On each UI update the panel checks whether rows fit the horizontal viewport or must scroll
 * sideways, against a minimum width that VisibleColumnsChanged sets from the level's scoring
 * model. VisibleColumnsChanged runs in Awake and again on each LevelStarted event. ShowContract
 * either scrolls to and highlights a contract's row or puts its number into the filter field.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Game.Context;
using Game.Contract;
using Game.Hud.LeftPanel;
using Game.Level;
using TMPro;
using UIElements;
using UnityEngine;
using UnityEngine.UI;
using Utils;

namespace Game.Hud.Contracts
{
    public class ActiveContractsPanel : AbstractSortedListPanel<Contract.Contract, ActiveContractItem, ContractColumns>
    {
        [SerializeField]
        private TMP_InputField reportingNumberFilterField;

        [SerializeField] private ActiveContractItem activeContractItem;

        [SerializeField]
        private CanvasGroup contentGroup;

        [SerializeField] private ScrollRect itemScrollRect;

        [Header("Layouting elements")]
        [SerializeField] private RectTransform horizontalViewportRect;
        [SerializeField] private RectTransform horizontalContentRect;
        [SerializeField] private RectTransform verticalViewportRect;
        [SerializeField] private RectTransform verticalContentRect;
        [SerializeField] private LayoutElement verticalContentLayoutElement;
        [SerializeField] private LayoutElement horizontalLayoutElement;
        [SerializeField] private ContentSizeFitter activeContractsSizeFitter;

        /// <summary>
        /// Row width below which the table scrolls sideways. It stays 0 until VisibleColumnsChanged
        /// finds a current level, and while it is 0 OnUiUpdate always takes its fitting branch.
        /// </summary>
        private float minimumItemWidth;

        [Header("Gamemode specific headers")]
        [SerializeField]
        [Space]
        private GameObject stateHeader;
        [SerializeField] private GameObject rewardMoneyHeader;
        [SerializeField] private GameObject rewardPointsHeader;
        [SerializeField] private GameObject improvementsHeader;

        protected override bool ManualLayout =>
            true;

        protected override ContractColumns DefaultColumn =>
            ContractColumns.Default;

        protected override Dictionary<ContractColumns, Func<Contract.Contract, object>>
            OrderDictionary =>
            orderDictionary;

        /// <summary>
        /// Sort key per column. Default and Number both sort by contract number. Next and Origin
        /// read the first leg and Destination the last, so every contract needs at least one leg.
        /// Mandatory uses a stop name only for single-leg contracts and sorts all others as an
        /// empty string. LiveTrain is null unless some leg's current train has OnBoard set.
        /// ExperienceReward example: primary award 5 on 3 legs gives 10 + 5*3 = 25. Primary 0 and
        /// secondary 4 on 2 legs gives 20 + 4*2 = 28. Both 0 gives 0.
        /// </summary>
        private Dictionary<ContractColumns, Func<Contract.Contract, object>> orderDictionary =
            new()
            {
                { ContractColumns.Default, contract => contract.ContractNumber },
                { ContractColumns.Number, contract => contract.ContractNumber },
                { ContractColumns.TrainType, contract => contract.TrainType.ToString() },
                { ContractColumns.Next, contract => contract.Legs.First().NextArrival },
                { ContractColumns.Origin, contract => contract.Legs.First().Origin.Station.LocalizedName },
                {
                    ContractColumns.Mandatory,
                    contract => contract.Legs.Count == 1 && contract.Legs.Single().MandatoryStop != null
                        ? contract.Legs.Single().MandatoryStop.Station.LocalizedName
                        : ""
                },
                { ContractColumns.Destination, contract => contract.Legs.Last().Destination.Station.LocalizedName },
                {
                    ContractColumns.LiveTrain,
                    contract => contract.Legs.FirstOrDefault(leg => leg.CurrentTrain is { OnBoard: true })
                        ?.CurrentTrain.ReportingNumber
                },
                { ContractColumns.State, contract => contract.Status },
                {
                    ContractColumns.MoneyReward, contract => contract.PaymentPerInstanceActual
                },
                {
                    ContractColumns.ExperienceReward,
                    contract =>
                        contract.PrimaryResearchAward > 0
                            ? 10 + contract.PrimaryResearchAward * contract.Legs.Count
                            : contract.SecondaryResearchAward > 0
                                ? 20 + contract.SecondaryResearchAward * contract.Legs.Count
                                : 0
                },
                {
                    ContractColumns.Improvement,
                    contract => contract.GetPossibleRewardImprovement()
                }
            };

        /// <summary>
        /// Text test per column, and only these four columns can be filtered. Number is a prefix
        /// match with the default StartsWith comparison, so it keeps case. The name filters are
        /// substring matches that ignore case. Mandatory checks the stop on any leg, unlike its
        /// sort key, which reads only single-leg contracts.
        /// </summary>
        private readonly Dictionary<ContractColumns, Func<Contract.Contract, string, bool>> filterDictionary =
            new()
            {
                {
                    ContractColumns.Number, (contract, value) => contract.ContractNumber.ToString().StartsWith(value)
                },
                {
                    ContractColumns.Origin,
                    (contract, value) => contract.Legs.First().Origin.Station.LocalizedName.Contains(value,
                        StringComparison.OrdinalIgnoreCase)
                },
                {
                    ContractColumns.Mandatory,
                    (contract, value) => contract.Legs.Select(leg => leg.MandatoryStop).Any(visit =>
                        visit != null &&
                        visit.Station.LocalizedName.Contains(value, StringComparison.OrdinalIgnoreCase))
                },
                {
                    ContractColumns.Destination,
                    (contract, value) => contract.Legs.Last().Destination.Station.LocalizedName.Contains(value,
                        StringComparison.OrdinalIgnoreCase)
                }
            };

        protected override Dictionary<ContractColumns, Func<Contract.Contract, string, bool>>
            FilterDictionary =>
            filterDictionary;

        /// <summary>
        /// Subscribes to LevelStarted, which OnDestroy removes again. The direct
        /// VisibleColumnsChanged call covers a level that is already running when the panel wakes.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            LazyInitiated = true;
            AutomaticUpdate = false;
            Deps.EventManager.StartListening(Deps.EventManager.LevelStarted, OnLevelStarted);
            VisibleColumnsChanged();
        }

        public void BeforeCloseCallback()
        {
            // Fades the content to transparent over 0.1, and ShowContent undoes it.
            contentGroup.DOFade(0, 0.1f).Play();
        }

        public void ShowContent()
        {
            // Completing any running fade first stops a pending tween from overwriting the alpha
            // restored on the next line.
            contentGroup.DOComplete();
            contentGroup.alpha = 1;
        }

        /// <summary>
        /// Chooses between two layouts. If the rows fit, for example a minimum of 900 in a
        /// 1000-wide viewport, the size fitter is switched off and the vertical content is
        /// stretched to the viewport width. Otherwise the vertical content is set to the minimum
        /// width and the fitter is switched back on.
        /// </summary>
        protected override void OnUiUpdate()
        {
            base.OnUiUpdate();
            if (minimumItemWidth < horizontalViewportRect.rect.width)
            {
                activeContractsSizeFitter.enabled = false;
                horizontalContentRect.sizeDelta = Vector2.zero;
                verticalContentRect.sizeDelta = new Vector2(verticalViewportRect.rect.width, verticalContentLayoutElement.preferredHeight);
            }
            else
            {
                verticalContentRect.sizeDelta = new Vector2(minimumItemWidth, verticalContentLayoutElement.preferredHeight);
                activeContractsSizeFitter.enabled = true;
            }
        }

        private void OnDestroy()
        {
            Deps.EventManager.StopListening(Deps.EventManager.LevelStarted, OnLevelStarted);
        }
        
        private void OnLevelStarted(object[] obj)
        {
            VisibleColumnsChanged();
        }

        private void VisibleColumnsChanged()
        {
            // With no level the headers and minimum width keep their previous state.
            if (Deps.LevelController.CurrentLevel == null)
            {
                return;
            }

            // Score-model levels hide the state, both reward and the improvement headers, and use
            // the narrower timetable row width.
            var timeTable = Deps.LevelController.CurrentLevel.LevelDefinition.ScoringModel == ScoringModel.Score;

            if (timeTable)
            {
                stateHeader.SetActive(false);
                rewardPointsHeader.SetActive(false);
                rewardMoneyHeader.SetActive(false);
                improvementsHeader.SetActive(false);
            }
            else
            {
                stateHeader.SetActive(true);
                rewardPointsHeader.SetActive(true);
                rewardMoneyHeader.SetActive(true);
                improvementsHeader.SetActive(true);
            }

            minimumItemWidth = (timeTable ? ActiveContractItem.MinimumWidthTimetable : ActiveContractItem.MinimumWidth) + 35f;
            // The layout element takes the same minimum so the layout agrees with the branch
            // OnUiUpdate picks.
            horizontalLayoutElement.minWidth = minimumItemWidth;
        }

        protected override ActiveContractItem GetItemPrefab() => activeContractItem;

        protected override IList<Contract.Contract> GetItems()
        {
            // The base helper sorts and filters with the dictionaries above, and ToList makes a
            // fixed snapshot for the item list.
            var contracts = Deps.ContractController.ActiveContracts;
            return SortAndFilterEnumerable(contracts).ToList();
        }

        /// <summary>
        /// Runs as a coroutine, started by ActiveContractsView.SetContract.
        /// </summary>
        public IEnumerator ShowContract(Contract.Contract contract, bool scrollToContract)
        {
            if (scrollToContract)
            {
                // Rows may not exist yet after a refresh, so this waits for one with a matching
                // Uuid, giving up after the 2 argument.
                yield return new WaitUntilWithTimeout(() => ItemList.GetComponentsInChildren<ActiveContractItem>()
                    .Any(item => item.Item.Uuid == contract.Uuid), 2f);

                // The wait returns no row, so the list is searched again. A null result means the
                // timeout passed and the method ends quietly.
                var item = ItemList.GetComponentsInChildren<ActiveContractItem>()
                    .FirstOrDefault(item => item.Item.Uuid == contract.Uuid);

                if (item == null)
                {
                    yield break;
                }

                itemScrollRect.ScrollToItem(itemScrollRect.content, item.RectTransform);
                item.Highlight();
            }
            else
            {
                // Filters are cleared first so the contract number alone decides which rows stay.
                ClearFilters();
                reportingNumberFilterField.text = contract.ContractNumber;
            }
        }

        /// <summary>
        /// Header buttons call these handlers, and each passes its column and the clicked
        /// SortingButton to the base ChangeOrder.
        /// </summary>
        public void SortByNumberClicked(SortingButton sortingButton) =>
            ChangeOrder(ContractColumns.Number, sortingButton);

        public void SortByTrainTypeClicked(SortingButton sortingButton)
        {
            ChangeOrder(ContractColumns.TrainType, sortingButton);
        }

        public void SortByNextClicked(SortingButton sortingButton) =>
            ChangeOrder(ContractColumns.Next, sortingButton);

        public void SortByFromClicked(SortingButton sortingButton) =>
            ChangeOrder(ContractColumns.Origin, sortingButton);

        public void SortByMandatoryClicked(SortingButton sortingButton) =>
            ChangeOrder(ContractColumns.Mandatory, sortingButton);

        public void SortByToClicked(SortingButton sortingButton) =>
            ChangeOrder(ContractColumns.Destination, sortingButton);

        public void SortByLiveTrainClicked(SortingButton sortingButton) =>
            ChangeOrder(ContractColumns.LiveTrain, sortingButton);

        public void SortByStateClicked(SortingButton sortingButton) =>
            ChangeOrder(ContractColumns.State, sortingButton);

        public void SortByMoneyRewardClicked(SortingButton sortingButton) =>
            ChangeOrder(ContractColumns.MoneyReward, sortingButton);

        public void SortByExperienceRewardClicked(SortingButton sortingButton) =>
            ChangeOrder(ContractColumns.ExperienceReward, sortingButton);

        public void SortByImprovementClicked(SortingButton sortingButton) =>
            ChangeOrder(ContractColumns.Improvement, sortingButton);

        /// <summary>
        /// Input fields call these handlers with their current text, which SetFilter pairs with the
        /// matching entry of filterDictionary.
        /// </summary>
        public void FilterByNumber(TMP_InputField field) =>
            SetFilter(ContractColumns.Number, field.text);

        public void FilterByOrigin(TMP_InputField field) =>
            SetFilter(ContractColumns.Origin, field.text);

        public void FilterByMandatory(TMP_InputField field) =>
            SetFilter(ContractColumns.Mandatory, field.text);

        public void FilterByDestination(TMP_InputField field) =>
            SetFilter(ContractColumns.Destination, field.text);
    }
}
