/*
 * Compact contract tile showing the origin station, number and type icon of one contract, with a
 * highlight that follows the pointer and a click that opens the contract in the bottom bar.
 */
using System.Linq;
using Game.Contract;
using Game.Context;
using Game.GameIcons;
using Game.Hud.InGame.BottomBar.Variants;
using Game.Schedule;
using UIElements;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Game.Hud.Contracts
{
    public class SimpleContractView : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler
    {
        [SerializeField] private StationSignUi originStationSign = null;
        [SerializeField] private TMPro.TextMeshProUGUI contractNumber = null;
        [SerializeField] private ContractTypeIcon contractTypeIcon = null;
        [SerializeField] private GameObject highlight = null;

        private Contract.Contract shownContract = null;
    
        public void SetContract(Contract.Contract contract)
        {
            this.shownContract = contract;
            // The origin is the first schedule visit; First() throws if the schedule is empty.
            StationVisit origin = contract.Schedule.First();
            originStationSign.SetStation(origin.Station);
            contractNumber.text = contract.ContractNumber;
            contractTypeIcon.Init(contract);
            highlight.SetActive(false);
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            highlight.SetActive(true);
        }
        
        public void OnPointerExit(PointerEventData eventData)
        {
            highlight.SetActive(false);
        }

        /// <summary>
        /// SetContract must run before a click, because the click hands shownContract to the bottom
        /// bar placeable.
        /// </summary>
        public void OnPointerClick(PointerEventData eventData)
        {
            Ctx.Deps.UI.BottomBarController.ShowBottomBar(new ContractBottomBarPlaceable(shownContract));
        }
    }
}
