/*
 * Hosts the offered-contracts sub-page: it shows the list panel, keeps the offered-contract count
 * label current and sets up keyboard or controller navigation. ShowSubPage subscribes to the
 * accept, reject and selection events once, refreshes the panel and count, and picks the object to
 * focus; HideSubPage unsubscribes and hides the panel. While the page is shown, an accept or
 * reject refreshes the count and the panel, and a new selection scrolls the list to the selected
 * item.
 */
using System.Linq;
using Game.Contract;
using Game.Context;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;

namespace Game.Hud.Contracts
{
    public class OfferedContractsView : MonoBehaviour 
    {
        [SerializeField] private OfferedContractsPanel offeredContractsPanel = null;
        [SerializeField] private TextMeshProUGUI offeredContractsAmount = null;
        
        [Space]
        [SerializeField] private Selectable firstSelected = null;
        [SerializeField] private ScrollRect scrollRect = null;
        
        /// <summary>
        /// Guards the event subscriptions so repeated ShowSubPage calls add each handler only once;
        /// HideSubPage clears it together with the handlers.
        /// </summary>
        private bool eventListenersSetup = false;
        public bool IsPageShown { get; private set; } = false;

        
        private void OnContractAccepted(Contract.Contract contract)
        {
            // Events arriving while the page is not shown are ignored.
            if (!IsPageShown) return;
            
            RefreshOfferedContractsNumber();
            offeredContractsPanel.RefreshInMultipleFrames(false);
        }
        
        private void OnContractRejected(Contract.Contract contract, ContractStatus oldStatus)
        {
            if (!IsPageShown) return;

            RefreshOfferedContractsNumber();
            offeredContractsPanel.RefreshInMultipleFrames(false);
        }
        
        private void OnLastSelectedUpdated()
        {
            // Only a selected object carrying a Selectable component moves the list; anything else
            // leaves the scroll position alone.
            if (EventSystem.current.currentSelectedGameObject == null) return;
            
            Selectable newSelectableObject = EventSystem.current.currentSelectedGameObject.GetComponent<Selectable>();
            if (newSelectableObject == null) return;

            scrollRect.ScrollToItem(scrollRect.content, (RectTransform) newSelectableObject.transform, 0.35f);
        }

        private void RefreshOfferedContractsNumber()
        {
            // Count() enumerates the controller's offered contracts each time the label is
            // refreshed.
            offeredContractsAmount.text = Ctx.Deps.ContractController.OfferedContracts.Count().ToString();
        }

        public void SetContract(Contract.Contract contract, bool scrollToContract)
        {
            offeredContractsPanel.ShowContract(contract, scrollToContract);
        }

        public void BeforeCloseCallback()
        {
            offeredContractsPanel.BeforeCloseCallback();
        }

        #region Sub-page Logic

        public void ShowSubPage()
        {
            if (!eventListenersSetup)
            {
                Ctx.Deps.EventManager.ContractAccepted += OnContractAccepted;
                Ctx.Deps.EventManager.ContractRejected += OnContractRejected;
                Ctx.Deps.EventManager.LastSelectedUpdated += OnLastSelectedUpdated;
                eventListenersSetup = true;
            }
            offeredContractsPanel.ShowContent();
            offeredContractsPanel.Show();
            offeredContractsPanel.RefreshInMultipleFrames(true);
            
            RefreshOfferedContractsNumber();

            // Input
            GameObject subPageFirstSelected = GetSubPageFirstSelected();
            // The navigation target is computed on every show, but focus is only moved onto it on
            // the first one, since IsPageShown becomes true only after this check.
            Ctx.Deps?.InputController.AllowNavigationInGame(subPageFirstSelected);
            if (!IsPageShown && subPageFirstSelected != null)
            {
                Ctx.Deps?.InputController.SetNavigationIfActive(subPageFirstSelected);
            }

            IsPageShown = true;
        }

        public void HideSubPage()
        {
            IsPageShown = false;
            Ctx.Deps.EventManager.ContractAccepted -= OnContractAccepted;
            Ctx.Deps.EventManager.ContractRejected -= OnContractRejected;
            Ctx.Deps.EventManager.LastSelectedUpdated -= OnLastSelectedUpdated;
            offeredContractsPanel.Hide();
            eventListenersSetup = false;
        }

        public GameObject GetSubPageFirstSelected()
        {
            // Preference order: the first usable list row, then the serialized fallback if it is
            // active in the hierarchy, else null with a warning.
            GameObject firstSubpageNavigationObject = GetCalculatedSubPageFirstSelected();
            if (firstSubpageNavigationObject is not null) return firstSubpageNavigationObject;
            
            if (firstSelected is not null && firstSelected.isActiveAndEnabled && firstSelected.gameObject.activeInHierarchy)
                return firstSelected.gameObject;
            
            Debug.LogWarning("Subpage first selected not found, navigation will be incorrect");
            
            return null;
        }

        public virtual GameObject GetCalculatedSubPageFirstSelected()
        {
            for (int i = 0; i < offeredContractsPanel.ItemList.childCount; i++)
            {
                GameObject child = offeredContractsPanel.ItemList.GetChild(i).gameObject;
                // Returns the first row in sibling order that is itself active and not tagged
                // Unselectable; activeSelf ignores whether a parent is inactive.
                if (child.activeSelf && !child.CompareTag("Unselectable"))
                {
                    return child;
                }
            }
            
            return null;
        }

        #endregion
    }
}
