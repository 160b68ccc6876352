/*
 * Shows a single contract in the bottom bar. SetPlaceable fills in the contract number, the type
 * icon and one TrainStops entry per leg. When the contract has a schedule, it also shows the
 * research point rewards. The show-contract button forwards to the placeable, which opens the
 * contracts menu.
 */
using Game.Contract;
using Game.GameIcons;
using Game.Placeables;
using Game.Hud.Schedule;
using TMPro;
using UnityEngine;
using Utils;

namespace Game.Hud.InGame.BottomBar.Variants
{
    public class ContractBottomBarView : BottomBarView
    {
        [SerializeField] private TextMeshProUGUI contractNumberText;

        [SerializeField] private ContractTypeIcon contractTypeIcon;

        [Space]
        [SerializeField] private RectTransform trainStopsHolder;
        [SerializeField] private TrainStops trainStopsPrefab;

        [Header("Rewards")]
        [SerializeField] private GameObject pointsHolder;
        [SerializeField] private GameObject greenPointsHolder;
        [SerializeField] private TextMeshProUGUI greenPointsAmount;
        [SerializeField] private GameObject redPointsHolder;
        [SerializeField] private TextMeshProUGUI redPointsAmount;
        [SerializeField] private GameObject bluePointsHolder;
        [SerializeField] private TextMeshProUGUI bluePointsAmount;

        private ContractBottomBarPlaceable contractBottomBarPlaceable;

        public override void SetPlaceable(IPlaceable model)
        {
            base.SetPlaceable(model);
            // Needs a ContractBottomBarPlaceable; any other model leaves this null and the next
            // line throws.
            contractBottomBarPlaceable = model as ContractBottomBarPlaceable;
            contractNumberText.text = contractBottomBarPlaceable.ShownContract.ContractNumber;
            contractTypeIcon.Init(contractBottomBarPlaceable.ShownContract);
            RefreshShownSchedule();

            // Rewards appear only when the contract's schedule is not empty, and each colour
            // holder shows only for an award above zero, e.g. primary 3 and secondary 0 show green
            // with 3 and hide red.
            if (contractBottomBarPlaceable.RewardsShown)
            {
                pointsHolder.SetActive(true);
                greenPointsHolder.SetActiveWithCheck(contractBottomBarPlaceable.ShownContract.PrimaryResearchAward > 0);
                greenPointsAmount.text = contractBottomBarPlaceable.ShownContract.PrimaryResearchAward.ToString();
                redPointsHolder.SetActiveWithCheck(contractBottomBarPlaceable.ShownContract.SecondaryResearchAward > 0);
                redPointsAmount.text = contractBottomBarPlaceable.ShownContract.SecondaryResearchAward.ToString();
            }
            else
            {
                pointsHolder.SetActive(false);
            }
        }

        private void RefreshShownSchedule()
        {
            // Old entries are removed first so repeated calls do not pile up; a contract with
            // three legs ends with three TrainStops children.
            trainStopsHolder.DestroyChildren();

            foreach (ContractLeg leg in contractBottomBarPlaceable.ShownContract.Legs)
            {
                TrainStops trainStops = Instantiate(trainStopsPrefab, trainStopsHolder);
                trainStops.DisplayContractLegSchedule(leg);
            }
        }

        public void ShowContractClicked()
        {
            contractBottomBarPlaceable.ShowContract();
        }
    }
}
