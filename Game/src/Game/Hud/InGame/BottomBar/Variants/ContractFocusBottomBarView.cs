/*
 * Fills a bottom bar for the focused contract from a ContractFocusBottomBarPlaceable and passes
 * button clicks straight to that placeable. SetPlaceable stores the placeable and refreshes.
 * Refresh reads the contract number, the leg position and the placeable's flags to decide what is
 * visible and enabled, and for custom contracts it hands the selected leg to the stop list for
 * editing.
 */
using Game.Placeables;
using TMPro;
using UIElements;
using UnityEngine;

namespace Game.Hud.InGame.BottomBar.Variants
{
    /// <summary>
    /// Focus bar for a contract: the contract number, which leg of how many is shown, and the
    /// leg buttons (previous, next, add, remove, generate waypoints) enabled from the placeable.
    /// </summary>
    public class ContractFocusBottomBarView : FocusBottomBarView
    {
        [SerializeField] private TextMeshProUGUI contractNumber;
        [SerializeField] private TextMeshProUGUI legIndex;
        [SerializeField] private NormalButton previousLegButton;
        [SerializeField] private NormalButton nextLegButton;
        [SerializeField] private NormalButton addLegButton;
        [SerializeField] private NormalButton removeLegButton;
        [SerializeField] private NormalButton generateWaypointsButton;
        [SerializeField] private Schedule.TrainStops trainStops;

        private ContractFocusBottomBarPlaceable contractPlaceable;

        public NormalButton NextLegButton => nextLegButton;

        public override void SetPlaceable(IPlaceable model)
        {
            base.SetPlaceable(model);
            // The cast throws for any other placeable, so this view must only be given contract
            // placeables.
            contractPlaceable = (ContractFocusBottomBarPlaceable)model;
            Refresh();
        }

        public override void Refresh()
        {
            base.Refresh();
            // Before SetPlaceable runs there is no contract to show, so only the base refresh
            // takes place.
            if (contractPlaceable == null)
            {
                return;
            }

            var contract = contractPlaceable.Contract;
            contractNumber.text = contract.ContractNumber;
            // The leg number is one-based, so the second of three legs reads 2/3; a selected leg
            // missing from Legs gives IndexOf -1 and reads 0/3.
            legIndex.text = $"{contract.Legs.IndexOf(contractPlaceable.SelectedLeg) + 1}/{contract.Legs.Count}";
            legIndex.gameObject.SetActive(contractPlaceable.IsMultiLeg);

            previousLegButton.gameObject.SetActive(contractPlaceable.IsMultiLeg);
            nextLegButton.gameObject.SetActive(contractPlaceable.IsMultiLeg);
            previousLegButton.Interactable = contractPlaceable.HasPreviousLeg;
            nextLegButton.Interactable = contractPlaceable.HasNextLeg;

            // Add and remove appear only for custom contracts that can have several legs, and
            // remove can still be disabled by CanRemoveCurrentLeg.
            addLegButton.gameObject.SetActive(contractPlaceable.CustomContract && contractPlaceable.CanBeMultiLeg);
            removeLegButton.gameObject.SetActive(contractPlaceable.CustomContract && contractPlaceable.CanBeMultiLeg);
            removeLegButton.Interactable = contractPlaceable.CanRemoveCurrentLeg;
            generateWaypointsButton.gameObject.SetActive(contractPlaceable.CustomContract);
            generateWaypointsButton.Interactable = contractPlaceable.GenerateWaypointsPossible;
            // A custom contract's visits are listed for editing: a stop's insert adds a visit, its remove takes it out.
            if (contractPlaceable.CustomContract)
                trainStops.DisplayEditorContract(contractPlaceable.SelectedLeg, contractPlaceable.AddVisit, contractPlaceable.RemoveVisit, contractPlaceable.RequiredFirstStation);
        }

        /// <summary>
        /// These handlers assume SetPlaceable has already run; whether a move is allowed shows only
        /// through the Interactable flags that Refresh sets.
        /// </summary>
        public void PreviousLegClicked() => contractPlaceable.ShiftLeg(-1);

        public void NextLegClicked() => contractPlaceable.ShiftLeg(1);

        public void AddLegClicked() => contractPlaceable.AddLeg();

        public void RemoveLegClicked() => contractPlaceable.RemoveLeg();

        public void GenerateWaypointsClicked() => contractPlaceable.GenerateWaypoints();
    }
}
