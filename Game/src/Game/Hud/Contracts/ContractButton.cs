/*
 * A button that shows a contract's number, with a second label that appears while the pointer
 * hovers over it, and that opens the bottom bar for that contract when clicked.
 */
using Game.Context;
using Game.Hud.InGame.BottomBar.Variants;
using UnityEngine;

namespace Game.Hud.Contracts
{
    public class ContractButton : MonoBehaviour
    {
        [SerializeField]
        private TMPro.TextMeshProUGUI contractName;

        [SerializeField]
        private GameObject contractNameHoverObject;
        [SerializeField]
        private TMPro.TextMeshProUGUI contractNameHover;

        private Contract.Contract shownContract;

        /// <summary>
        /// Must run before ContractClicked, which passes shownContract on. The hover label is
        /// hidden again each time a contract is assigned.
        /// </summary>
        public void AssignContract(Contract.Contract contract)
        {
            shownContract = contract;
            contractName.text = contractNameHover.text = contract.ContractNumber;
            contractNameHoverObject.SetActive(false);
        }

        public void ContractClicked()
        {
            Ctx.Deps.UI.BottomBarController.ShowBottomBar(new ContractBottomBarPlaceable(shownContract));
        }

        public void PointerEntered()
        {
            contractNameHoverObject.SetActive(true);
        }

        public void PointerExited()
        {
            contractNameHoverObject.SetActive(false);
        }
    }
}
