/*
 * Hosts the editor contracts panel as a menu sub-page, keeps the contract count label current and
 * creates new contracts. ShowSubPage subscribes to contract and selection events once, shows the
 * panel, forces a refresh and sets up navigation. HideSubPage removes those subscriptions and
 * clears the guard flag, so the next show subscribes again. Contract events call Refresh, which
 * does nothing while the page is hidden unless forced.
 */
#region

using System.Linq;
using Game.Context;
using Game.Contract;
using Game.FocusViews;
using Game.Railroad;
using TMPro;
using UIElements;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

#endregion

namespace Game.Hud.Contracts;

public class EditorContractsView : MonoBehaviour
{
    [SerializeField] private EditorContractsPanel editorContractsPanel;

    [SerializeField] private TextMeshProUGUI editorContractsAmount;

    [SerializeField] private NormalButton addContractButton;

    [SerializeField] private Tooltip addContractButtonTooltip;

    [Space]
    [SerializeField]
    private Selectable firstSelected;

    [SerializeField] private ScrollRect scrollRect;

    /// <summary>
    /// Prevents subscribing twice when ShowSubPage runs while the page is already shown.
    /// </summary>
    private bool eventListenersSetup;

    public bool IsPageShown { get; private set; }

    private void OnContractRejected(Contract.Contract contract, ContractStatus oldStatus)
    {
        Refresh();
    }

    private void OnContractGenerated(Contract.Contract contract)
    {
        Refresh();
    }

    private void OnContractModified(Contract.Contract contract)
    {
        Refresh();
    }

    /// <summary>
    /// Events that arrive while the page is hidden are ignored. ShowSubPage passes force so the
    /// list is current when it appears.
    /// </summary>
    public void Refresh(bool force = false)
    {
        if (!IsPageShown && !force) return;
        editorContractsPanel.RefreshInMultipleFrames(force);
        RefreshEditorContractsNumber();
    }

    /// <summary>
    /// Scrolls so the newly selected Selectable stays in view. Selections without a Selectable
    /// component are ignored.
    /// </summary>
    private void OnLastSelectedUpdated()
    {
        if (EventSystem.current.currentSelectedGameObject == null) return;

        var selectable
            = EventSystem.current.currentSelectedGameObject.GetComponent<Selectable>();
        if (selectable == null) return;

        // Scroll to current selected row
        ScrollRectExtensions.ScrollToItem(scrollRect, scrollRect.content,
            (RectTransform)selectable.transform,
            0.35f);
    }

    private void RefreshEditorContractsNumber()
    {
        // Counts every contract in the controller, not only the rows left after filtering.
        editorContractsAmount.text = Ctx.Deps.ContractController.Contracts.Count().ToString();
    }

    public void SetContract(Contract.Contract contract, bool scrollToContract)
    {
        editorContractsPanel.ShowContract(contract, scrollToContract);
    }

    public void BeforeCloseCallback()
    {
        editorContractsPanel.BeforeCloseCallback();
    }

    public void ShowSubPage()
    {
        if (!eventListenersSetup)
        {
            Ctx.Deps.EventManager.ContractRejected += OnContractRejected;
            Ctx.Deps.EventManager.LastSelectedUpdated += OnLastSelectedUpdated;
            Ctx.Deps.EventManager.NewContractGenerated += OnContractGenerated;
            Ctx.Deps.EventManager.ContractModified += OnContractModified;
            eventListenersSetup = true;
        }

        editorContractsPanel.ShowContent();
        editorContractsPanel.Show();
        Refresh(true);

        var subpageFirstSelected = GetSubPageFirstSelected();
        // Navigation focus is set only when the page goes from hidden to shown, so repeated shows
        // keep the current selection.
        Ctx.Deps?.InputController.AllowNavigationInGame(subpageFirstSelected);
        if (!IsPageShown && subpageFirstSelected != null)
            Ctx.Deps?.InputController.SetNavigationIfActive(subpageFirstSelected);
        IsPageShown = true;

        // Adding contracts is enabled only for levels stored as saved maps. The tooltip is enabled
        // exactly when the button is not, including when Deps is null.
        addContractButton.Interactable = Ctx.Deps?.LevelController.CurrentLevel.LevelDefinition.StoredAsSavedMap ?? false;
        addContractButtonTooltip.enabled = Ctx.Deps?.LevelController.CurrentLevel.LevelDefinition.StoredAsSavedMap != true;
    }

    public void HideSubPage()
    {
        IsPageShown = false;
        Ctx.Deps.EventManager.ContractRejected -= OnContractRejected;
        Ctx.Deps.EventManager.LastSelectedUpdated -= OnLastSelectedUpdated;
        Ctx.Deps.EventManager.NewContractGenerated -= OnContractGenerated;
        Ctx.Deps.EventManager.ContractModified -= OnContractModified;
        editorContractsPanel.Hide();
        eventListenersSetup = false;
    }

    /// <summary>
    /// Prefers the first listed row that is active and not tagged Unselectable, then the serialized
    /// fallback if it is active. Otherwise it logs a warning and returns null.
    /// </summary>
    public GameObject GetSubPageFirstSelected()
    {
        var fixedSubpageFirstSelected = GetCalculatedSubPageFirstSelected();
        if (fixedSubpageFirstSelected is not null) return fixedSubpageFirstSelected;

        if (firstSelected is not null && firstSelected.isActiveAndEnabled &&
            firstSelected.gameObject.activeInHierarchy)
            return firstSelected.gameObject;

        Debug.LogWarning("Subpage first selected not found, navigation will be incorrect");
        return null;
    }

    public virtual GameObject GetCalculatedSubPageFirstSelected()
    {
        // Uses activeSelf, so a row counts even when an inactive parent hides it.
        for (var i = 0; i < editorContractsPanel.ItemList.childCount; i++)
        {
            var child = editorContractsPanel.ItemList.GetChild(i).gameObject;
            if (child.activeSelf && !child.CompareTag("Unselectable")) return child;
        }

        return null;
    }

    /// <summary>
    /// Creates a one-leg commuter contract with a random reporting number and primary research
    /// award 1, so the panel's experience column shows 10 + 1 × 1 = 11. It applies the level's
    /// scoring-mode defaults, adds the contract and opens it in a focus view.
    /// </summary>
    public void AddContractClicked()
    {
        var newContractNumber = Ctx.Deps.TrainRepository.GetRandomReportingNumber();
        var newContract = new Contract.Contract(null, null!, TrainType.COMMUTER, newContractNumber, true,
            new System.TimeSpan(1, 0, 0), 1, null, null);
        var leg = new ContractLeg(null, newContract.ContractNumber, newContract, ReuseMode.ARRIVE_EXIT, null!, null!,
            null!, System.TimeSpan.Zero, false);
        newContract.Legs.Add(leg);
        newContract.PrimaryResearchAward = 1;
        newContract.MaxSpeed = TrainTypeConfig.DefaultMaxSpeed(TrainType.COMMUTER);
        Ctx.Deps.ContractController.ApplyModeDefaults(Ctx.Deps.LevelController.CurrentLevel.LevelDefinition.ScoringModel,
            newContract);

        // ContractControllerInterface has different Add function
        (Ctx.Deps.ContractController as Contract.ContractController)?.AddContract(newContract);

        // The contracts menu stays hidden while the focus view is open. Closing the view reopens
        // the menu with scrollToContract true, so the new contract's row is scrolled to and
        // highlighted.
        Ctx.Deps.MenuController.HideContracts();
        var newFocus = new EditorContractFocusView(null!)
        {
            OnCloseCallback = () => { Ctx.Deps.MenuController.ShowContracts(newContract, true); }
        };
        Ctx.Deps.FocusViewController.ShowView(newFocus, newContract);
    }
}
