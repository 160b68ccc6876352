/*
 * Lists the current contracts in the editor as sortable, filterable rows and sizes the scrolling
 * content to fit them. Each column maps to a sort key in orderDictionary and, for some columns, to
 * a text predicate in filterDictionary, which the base panel applies in GetItems through
 * SortAndFilterEnumerable. UI buttons and input fields call the SortBy and FilterBy handlers,
 * which route through ChangeOrder and SetFilter. Game-mode changes and editor starts rerun
 * VisibleColumnsChanged, which swaps the rush-hour headers and fixes the minimum row width that
 * OnUiUpdate uses to choose between fitting the viewport and scrolling horizontally.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Game.Contract;
using Game.Hud.LeftPanel;
using Game.Level;
using TMPro;
using UIElements;
using UnityEngine;
using UnityEngine.UI;

#endregion

namespace Game.Hud.Contracts;

// MonoBehaviour containing UI Callbacks
// ReSharper disable once Unity.RedundantEventFunction
public class EditorContractsPanel : AbstractSortedListPanel<Contract.Contract, EditorContractItem, EditorContractColumns>
{
    // Special columns are not multiplied and cause issues with sizes. Only non special must have same horizontal
    // layout, special columns are equally spread after remaining categories

    private readonly Dictionary<EditorContractColumns, Func<Contract.Contract, object>> orderDictionary = new()
    {
        {
            EditorContractColumns.Default,
            contract => contract.ContractNumber
        },
        {
            EditorContractColumns.Number,
            contract => contract.ContractNumber
        },
        {
            EditorContractColumns.TrainType,
            contract => contract.TrainType.ToString()
        },
        {
            EditorContractColumns.Arrival,
            contract => contract.Legs[0].Schedule[0].From
        },
        {
            EditorContractColumns.Origin,
            contract => contract.Legs.First().Origin.Station
                .LocalizedName
        },
        {
            EditorContractColumns.Mandatory,
            contract =>
            {
                // Show only with one leg, to keep it simple
                return contract.Legs.Count == 1 && contract.Legs.Single().MandatoryStop != null
                    ? contract.Legs.Single().MandatoryStop.Station.LocalizedName
                    : "";
            }
        },
        {
            EditorContractColumns.Destination,
            contract => contract.Legs.Last().Destination.Station
                .LocalizedName
        },
        {
            EditorContractColumns.Departure,
            contract => contract.Legs.Last().Schedule.Last().To
        },
        {
            EditorContractColumns.Legs,
            contract => contract.Legs.Count()
        },
        {
            EditorContractColumns.Repeat,
            contract => contract.Period
        },
        {
            EditorContractColumns.Occurrence,
            contract => contract.WaveOccurrenceFactor
        },
        {
            EditorContractColumns.MoneyReward,
            contract => contract.Legs.Sum(leg => leg.PaymentPerTrainMaximum)
        },
        {
            EditorContractColumns.ExperienceReward,
            contract => contract.PrimaryResearchAward > 0
                ? 10 + contract.PrimaryResearchAward * contract.Legs.Count
                : contract.SecondaryResearchAward > 0
                    ? 20 + contract.SecondaryResearchAward * contract.Legs.Count
                    : 0 // NormalContractLeg research is multiplied by number of legs
        }
    };

    /// <summary>
    /// Text predicates per column, and only Number, Origin, Mandatory and Destination can be
    /// filtered. Number matches a case-sensitive prefix of the contract number, so "12" keeps 123
    /// but not 412. The station filters match any substring, ignoring case. Mandatory checks every
    /// leg's mandatory stop and treats legs without one as no match.
    /// </summary>
    private readonly Dictionary<EditorContractColumns, Func<Contract.Contract, string, bool>> filterDictionary =
        new()
        {
            {
                EditorContractColumns.Number,
                (contract, value) => contract.ContractNumber.ToString().StartsWith(value)
            },
            {
                EditorContractColumns.Origin,
                (contract, value) => contract.Legs.First().Origin.Station.LocalizedName
                    .Contains(value, StringComparison.OrdinalIgnoreCase)
            },
            {
                EditorContractColumns.Mandatory,
                (contract, value) => contract.Legs.Select(leg => leg.MandatoryStop)
                    .Any(visit => visit?.Station.LocalizedName.Contains(value, StringComparison.OrdinalIgnoreCase) ??
                                  false)
            },
            {
                EditorContractColumns.Destination,
                (contract, value) => contract.Legs.Last().Destination.Station.LocalizedName
                    .Contains(value, StringComparison.OrdinalIgnoreCase)
            }
        };

    /// <summary>
    /// ShowContract writes a contract number into this field to narrow the list to that contract.
    /// </summary>
    [SerializeField] private TMP_InputField reportingNumberFilterField;

    /// <summary>
    /// Returned by GetItemPrefab as the template for each listed contract row.
    /// </summary>
    [SerializeField] private EditorContractItem editorContractItem;

    /// <summary>
    /// Faded out by BeforeCloseCallback and restored to full opacity by ShowContent.
    /// </summary>
    [SerializeField] private CanvasGroup contentGroup;

    [SerializeField] private ScrollRect itemScrollRect;
    /// <summary>
    /// OnUiUpdate resizes these rects. horizontalLayoutElement gets the minimum row width so the
    /// horizontal scrollbar spans the widest row.
    /// </summary>
    [Header("Layouting elements")] [SerializeField]
    private RectTransform horizontalViewportRect;

    [SerializeField] private RectTransform horizontalContentRect;
    [SerializeField] private RectTransform verticalViewportRect;
    [SerializeField] private RectTransform verticalContentRect;
    [SerializeField] private LayoutElement verticalContentLayoutElement;
    [SerializeField] private LayoutElement horizontalLayoutElement;
    [SerializeField] private ContentSizeFitter editorContractsSizeFitter;
    /// <summary>
    /// Rush-hour levels show the occurrence header instead of the arrival and departure headers;
    /// see VisibleColumnsChanged.
    /// </summary>
    [Header("Gamemode specific headers")] [SerializeField] private GameObject arrivalHeader;
    [SerializeField] private GameObject departureHeader;
    [SerializeField] private GameObject occurrenceHeader;

    /// <summary>
    /// Width a row needs in the current game mode plus padding. It stays zero until a level is
    /// loaded, which makes OnUiUpdate take the fit-to-viewport branch.
    /// </summary>
    private float minimumItemWidth;

    protected override bool ManualLayout => true;
    protected override EditorContractColumns DefaultColumn => EditorContractColumns.Default;

    /// <summary>
    /// Default and Number both sort by contract number. Arrival reads the first leg's first
    /// schedule entry and Departure the last leg's last entry, so each contract needs at least one
    /// leg with a schedule. Mandatory yields an empty string unless there is exactly one leg with a
    /// mandatory stop, so multi-leg contracts sort together. ExperienceReward checks primary
    /// research first: primary 3 on 2 legs gives 10 + 3 × 2 = 16, secondary 3 on 2 legs gives 20 +
    /// 6 = 26, and neither gives 0.
    /// </summary>
    protected override Dictionary<EditorContractColumns, Func<Contract.Contract, object>> OrderDictionary => orderDictionary;

    protected override Dictionary<EditorContractColumns, Func<Contract.Contract, string, bool>> FilterDictionary =>
        filterDictionary;

    /// <summary>
    /// Sets the base panel's lazy and non-automatic update flags, then subscribes to mode and
    /// editor events. It also sets the headers and minimum width once for any level already loaded.
    /// OnDestroy removes both subscriptions.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();
        LazyInitiated = true;
        AutomaticUpdate = false;
        Deps.EventManager.MapGameModeChanged += VisibleColumnsChanged;
        Deps.EventManager.EditorStarted += OnEditorStarted;
        VisibleColumnsChanged();
    }

    /// <summary>
    /// Starts a 0.1-second fade to transparent, which ShowContent cancels.
    /// </summary>
    public void BeforeCloseCallback()
    {
        contentGroup.DOFade(0.0f, 0.1f).Play();
    }

    public void ShowContent()
    {
        // Completes any running fade before forcing alpha, so a fade left over from closing cannot
        // finish later and hide the reopened content.
        contentGroup.DOComplete();
        contentGroup.alpha = 1;
    }

    /// <summary>
    /// Runs after the base update. Example: with minimumItemWidth 835 and a 1000-wide viewport,
    /// rows fit, so the fitter is off and the vertical content takes the viewport width. With a
    /// 700-wide viewport, the vertical content is 835 wide and the fitter resizes the horizontal
    /// content for scrolling.
    /// </summary>
    protected override void OnUiUpdate()
    {
        base.OnUiUpdate();
        if (minimumItemWidth < horizontalViewportRect.rect.width)
        {
            // Disable size fitter to disable layouting above parent size.
            // This also helps performance wise to avoid recalculating
            editorContractsSizeFitter.enabled = false;
            // Clears any size the fitter applied while it was enabled.
            horizontalContentRect.sizeDelta = Vector2.zero;
            // Height still follows the layout element's preferred height, so vertical scrolling
            // covers all rows.
            verticalContentRect.sizeDelta = new Vector2(verticalViewportRect.rect.width,
                verticalContentLayoutElement.preferredHeight);
        }
        else
        {
            // Must keep fitter enabled to ensure that calculated size is shrinked if horizontal viewport grows. Viewport
            // and content must be relative to items as items must be able to dictate minimum width needed.
            verticalContentRect.sizeDelta = new Vector2(minimumItemWidth, verticalContentLayoutElement.preferredHeight);
            editorContractsSizeFitter.enabled = true;
        }
    }

    private void OnDestroy()
    {
        Deps.EventManager.MapGameModeChanged -= VisibleColumnsChanged;
        Deps.EventManager.EditorStarted -= OnEditorStarted;
    }

    /// <summary>
    /// The level definition argument is not used; a newly started editor may have a different
    /// scoring model, so headers and width are recomputed.
    /// </summary>
    private void OnEditorStarted(LevelDefinition a)
    {
        VisibleColumnsChanged();
    }

    private void VisibleColumnsChanged()
    {
        // Without a level there is no scoring model, so headers and minimum width keep their
        // previous values.
        if (Deps.LevelController.CurrentLevel == null) return;

        var isRushHour = Deps.LevelController.CurrentLevel.LevelDefinition.ScoringModel == ScoringModel.RushHour;

        if (isRushHour)
        {
            arrivalHeader.SetActive(false);
            departureHeader.SetActive(false);
            occurrenceHeader.SetActive(true);
        }
        else
        {
            arrivalHeader.SetActive(true);
            departureHeader.SetActive(true);
            occurrenceHeader.SetActive(false);
        }

        // A fixed 35 is added on top of the item's own minimum for either mode.
        minimumItemWidth = (isRushHour
                               ? EditorContractItem.MinimumWidthRushHour
                               : EditorContractItem.MinimumWidthNonRushHour) +
                           35f;

        // If found smaller width scrollbar gets stuck
        horizontalLayoutElement.minWidth = minimumItemWidth;
    }

    protected override EditorContractItem GetItemPrefab()
    {
        return editorContractItem;
    }

    protected override IList<Contract.Contract> GetItems()
    {
        var contracts = Deps.ContractController.Contracts;
        // The active sort column and filters come from the base panel, and ToList takes a snapshot
        // of the sorted, filtered contracts.
        return SortAndFilterEnumerable(contracts).ToList();
    }

    /// <summary>
    /// Either scrolls to and highlights the row already shown for the contract, matched by Uuid, or
    /// clears the filters and filters by the contract's number. Scrolling does nothing if no row
    /// for the contract is present.
    /// </summary>
    public void ShowContract(Contract.Contract contract, bool scrollToContract)
    {
        if (scrollToContract)
        {
            var existingComponent = ItemList.GetComponentsInChildren<EditorContractItem>()
                .FirstOrDefault(item => item.Item.Uuid == contract.Uuid);
            if (existingComponent == null) return;
            ScrollRectExtensions.ScrollToItem(itemScrollRect, itemScrollRect.content, existingComponent.RectTransform,
                0);
            existingComponent.Highlight();
        }
        else
        {
            ClearFilters();
            // Because the number filter matches by prefix, other contracts whose numbers begin
            // with this one stay listed too.
            reportingNumberFilterField.text = contract.ContractNumber;
        }
    }

    /// <summary>
    /// Button callbacks: each handler passes its column and the clicked SortingButton to
    /// ChangeOrder in the base panel.
    /// </summary>
    public void SortByNumberClicked(SortingButton sortingButton)
    {
        ChangeOrder(EditorContractColumns.Number, sortingButton);
    }

    public void SortByTrainTypeClicked(SortingButton sortingButton)
    {
        ChangeOrder(EditorContractColumns.TrainType, sortingButton);
    }

    public void SortByArrivalClicked(SortingButton sortingButton)
    {
        ChangeOrder(EditorContractColumns.Arrival, sortingButton);
    }

    public void SortByFromClicked(SortingButton sortingButton)
    {
        ChangeOrder(EditorContractColumns.Origin, sortingButton);
    }

    public void SortByMandatoryClicked(SortingButton sortingButton)
    {
        ChangeOrder(EditorContractColumns.Mandatory, sortingButton);
    }

    public void SortByToClicked(SortingButton sortingButton)
    {
        ChangeOrder(EditorContractColumns.Destination, sortingButton);
    }

    public void SortByDepartureClicked(SortingButton sortingButton)
    {
        ChangeOrder(EditorContractColumns.Departure, sortingButton);
    }

    public void SortByLegsClicked(SortingButton sortingButton)
    {
        ChangeOrder(EditorContractColumns.Legs, sortingButton);
    }

    public void SortByRepeatClicked(SortingButton sortingButton)
    {
        ChangeOrder(EditorContractColumns.Repeat, sortingButton);
    }

    public void SortByOccurrenceClicked(SortingButton sortingButton)
    {
        ChangeOrder(EditorContractColumns.Occurrence, sortingButton);
    }

    public void SortByMoneyRewardClicked(SortingButton sortingButton)
    {
        ChangeOrder(EditorContractColumns.MoneyReward, sortingButton);
    }

    public void SortByExperienceRewardClicked(SortingButton sortingButton)
    {
        ChangeOrder(EditorContractColumns.ExperienceReward, sortingButton);
    }

    /// <summary>
    /// Input field callbacks: the field text becomes the filter for its column and is matched by
    /// the predicates in filterDictionary.
    /// </summary>
    public void FilterByNumber(TMP_InputField field)
    {
        SetFilter(EditorContractColumns.Number, field.text);
    }

    public void FilterByOrigin(TMP_InputField field)
    {
        SetFilter(EditorContractColumns.Origin, field.text);
    }

    public void FilterByMandatory(TMP_InputField field)
    {
        SetFilter(EditorContractColumns.Mandatory, field.text);
    }

    public void FilterByDestination(TMP_InputField field)
    {
        SetFilter(EditorContractColumns.Destination, field.text);
    }
}
