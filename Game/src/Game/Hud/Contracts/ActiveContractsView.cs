/*
 * Hosts the active-contracts sub-page: it shows and hides ActiveContractsPanel, keeps the contract
 * count label current and sets the starting point for keyboard or pad navigation. ShowSubPage
 * subscribes to contract and selection events only once while the listener flag is false.
 * HideSubPage unsubscribes and clears the flag, so the next show subscribes again. The event
 * handlers do nothing while IsPageShown is false.
 */
using System.Linq;
using Game.Context;
using Game.Contract;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Utils;

namespace Game.Hud.Contracts
{
    public class ActiveContractsView : MonoBehaviour
    {
        [SerializeField]
        private ActiveContractsPanel activeContractsPanel;
        
        [SerializeField]
        private TextMeshProUGUI numOfContractsText;
        [Space]
        [SerializeField]
        private Selectable firstSelected;
        [SerializeField]
        private ScrollRect scrollRect;

        public bool IsPageShown { get; private set; }

        private bool eventListenersSetup = false;

        private void OnContractAccepted(Contract.Contract contract)
        {
            if (!IsPageShown)
            {
                return;
            }
            RefreshActiveContractsNumber();
            activeContractsPanel.RefreshInMultipleFrames();
        }
        
        /// <summary>
        /// Rejections whose previous status was OFFERED skip the count and list refresh.
        /// </summary>
        private void OnContractRejected(Contract.Contract contract, ContractStatus oldStatus)
        {
            if (!IsPageShown)
            {
                return;
            }

            if (oldStatus == ContractStatus.OFFERED)
            {
                return;
            }
            RefreshActiveContractsNumber();
            activeContractsPanel.RefreshInMultipleFrames();
        }

        /// <summary>
        /// Keeps the selected control in view while navigating, scrolling only when the selection
        /// carries a Selectable.
        /// </summary>
        private void OnLastSelectedUpdated()
        {
            if (EventSystem.current.currentSelectedGameObject == null) return;

            var selectable = EventSystem.current.currentSelectedGameObject.GetComponent<Selectable>();

            if (selectable == null) return;

            scrollRect.ScrollToItem(scrollRect.content, selectable.transform as RectTransform, 0.35f);
        }

        private void RefreshActiveContractsNumber()
        {
            // Count() walks the whole ActiveContracts sequence on each call.
            numOfContractsText.text = Ctx.Deps.ContractController.ActiveContracts.Count().ToString();
        }

        public void SetContract(Contract.Contract contract, bool scrollToContract)
        {
            StartCoroutine(activeContractsPanel.ShowContract(contract, scrollToContract));
        }

        public void BeforeCloseCallback()
        {
            activeContractsPanel.BeforeCloseCallback();
        }

        /// <summary>
        /// ShowContent runs before Show so a fade left over from closing cannot leave the shown
        /// panel transparent.
        /// </summary>
        public void ShowSubPage()
        {
            if (!eventListenersSetup)
            {
                Ctx.Deps.EventManager.ContractAccepted += OnContractAccepted;
                Ctx.Deps.EventManager.ContractRejected += OnContractRejected;
                Ctx.Deps.EventManager.LastSelectedUpdated += OnLastSelectedUpdated;
                eventListenersSetup = true;
            }

            activeContractsPanel.ShowContent();
            activeContractsPanel.Show();
            activeContractsPanel.RefreshInMultipleFrames(true);
            
            RefreshActiveContractsNumber();

            var subPageFirstSelected = GetSubPageFirstSelected();
            Ctx.Deps?.InputController.AllowNavigationInGame(subPageFirstSelected);

            // Navigation focus moves only when the page goes from hidden to shown, so calling this
            // again while shown keeps the current selection. IsPageShown is set last so this check
            // still sees the old state.
            if (!IsPageShown && subPageFirstSelected != null)
            {
                Ctx.Deps?.InputController.SetNavigationIfActive(subPageFirstSelected);
            }

            IsPageShown = true;
        }

        public void HideSubPage()
        {
            IsPageShown = false;
            // Listeners are removed and the flag cleared, so the next ShowSubPage subscribes once
            // more.
            Ctx.Deps.EventManager.TriggerUIPanelVisibilityChanged(activeContractsPanel);
            Ctx.Deps.EventManager.ContractAccepted -= OnContractAccepted;
            Ctx.Deps.EventManager.ContractRejected -= OnContractRejected;
            Ctx.Deps.EventManager.LastSelectedUpdated -= OnLastSelectedUpdated;
            eventListenersSetup = false;
            activeContractsPanel.Hide();
        }

        /// <summary>
        /// Prefers the first usable row, then the configured firstSelected if it is active in the
        /// hierarchy, and otherwise logs a warning and returns null.
        /// </summary>
        public GameObject GetSubPageFirstSelected()
        {
            var calculatedFirstSelected = GetCalculatedSubPageFirstSelected();
            if (calculatedFirstSelected is not null)
            {
                return calculatedFirstSelected;
            }
            
            if (firstSelected is not null && firstSelected.isActiveAndEnabled && firstSelected.gameObject.activeInHierarchy)
            {
                return firstSelected.gameObject;
            }

            Debug.LogWarning("Subpage first selected not found, navigation will be incorrect");
            return null;
        }

        /// <summary>
        /// Returns the first child of the item list that is active and not tagged Unselectable, in
        /// sibling order.
        /// </summary>
        public virtual GameObject GetCalculatedSubPageFirstSelected()
        {
            for (var i = 0; i < activeContractsPanel.ItemList.childCount; i++)
            {
                var child = activeContractsPanel.ItemList.GetChild(i).gameObject;
                if (child.activeSelf && !child.CompareTag("Unselectable"))
                {
                    return child;
                }
            }
            return null;
        }
    }
}
