/*
 * Drives the contract-slot part of a scheduler office's configuration panel. SetPlaceable stores
 * the placeable, draws the slots and subscribes to two research events, and Destroy unsubscribes
 * them. SetupContractSlots redraws every slot from the placeable's slot count and contract list.
 * It runs on setup, after station selection, after a delete, and when OfferedContracts research
 * completes or the starting research state changes. Button clicks are passed to the placeable by
 * slot index.
 */
using System;
using System.Collections.Generic;
using Game.Building.Office.FocusView;
using Game.Context;
using TMPro;
using UIElements;
using UnityEngine;
using Utils;

namespace Game.Building.SchedulerOffice.FocusView
{
    public class SchedulerOfficeConfigurationView : ContractOfficeConfigurationView
    {
        /// <summary>
        /// Serializable so each slot's label and three buttons can be assigned per list entry in
        /// the inspector.
        /// </summary>
        [Serializable]
        private struct CustomContractConfig
        {
            public TextMeshProUGUI contractName;
            public NormalButton addContractButton;
            public NormalButton editContractButton;
            public NormalButton deleteContractButton;
        }

        [SerializeField] private GameObject contractSlotsHolder;
        [SerializeField] private List<CustomContractConfig> contractSlots;

        [SerializeField] private CachedLocalizedString lsEmptySlot;
        [SerializeField] private CachedLocalizedString lsUnavailableSlot;

        private SchedulerOfficeConfigurationPlaceable schedulerOfficePlaceable;

        /// <summary>
        /// The cast throws if the placeable is not a SchedulerOfficeConfigurationPlaceable. The
        /// event handlers added here are removed in Destroy.
        /// </summary>
        public override void SetPlaceable(Game.Placeables.IPlaceable placeable)
        {
            base.SetPlaceable(placeable);
            schedulerOfficePlaceable = (SchedulerOfficeConfigurationPlaceable)placeable;

            SetupContractSlots();
            Ctx.Deps.EventManager.ResearchCompleted += OnResearchCompleted;
            Ctx.Deps.EventManager.StartingResearchStateChanged += OnStartingResearchChanged;
        }

        /// <summary>
        /// UI slots at indexes below AvailableContractSlots show either a contract or an empty
        /// slot, and the rest show as unavailable. For example, with three UI slots, two available,
        /// Contracts[0] set and Contracts[1] null: slot 0 shows the contract number with edit and
        /// delete, slot 1 shows the empty text with add, and slot 2 shows the unavailable text with
        /// add visible but not clickable. Contracts must have an entry for each available index.
        /// </summary>
        private void SetupContractSlots()
        {
            if (!schedulerOfficePlaceable.ShowContractSlots)
            {
                contractSlotsHolder.SetActiveWithCheck(false);
                return;
            }
            
            contractSlotsHolder.SetActiveWithCheck(true);
            int availableSlots = schedulerOfficePlaceable.AvailableContractSlots;

            for (int index = 0; index < contractSlots.Count; index++)
            {
                // A copy of the struct, but its fields are references, so changes made through it
                // reach the actual UI components, including those in the localization callbacks.
                CustomContractConfig contractSlot = contractSlots[index];
                if (index < availableSlots)
                {
                    bool isEmpty = schedulerOfficePlaceable.Contracts[index] == null;
                    contractSlot.contractName.color = Ctx.Deps.Colors.DefaultColor;
                    if (!isEmpty)
                    {
                        contractSlot.contractName.text = schedulerOfficePlaceable.Contracts[index].ContractNumber;
                    }
                    else
                    {
                        lsEmptySlot.FillLocalizedString(
                            (string s) => { contractSlot.contractName.text = s; }
                        );
                    }

                    contractSlot.addContractButton.gameObject.SetActiveWithCheck(isEmpty);
                    contractSlot.editContractButton.gameObject.SetActiveWithCheck(!isEmpty);
                    contractSlot.deleteContractButton.gameObject.SetActiveWithCheck(!isEmpty);

                    contractSlot.addContractButton.Interactable = true;
                }
                else
                {
                    contractSlot.contractName.color = Ctx.Deps.Colors.ContentDisabledColor;
                    lsUnavailableSlot.FillLocalizedString(
                        (string s) => { contractSlot.contractName.text = s; }
                    );

                    contractSlot.addContractButton.gameObject.SetActiveWithCheck(true);
                    contractSlot.editContractButton.gameObject.SetActiveWithCheck(false);
                    contractSlot.deleteContractButton.gameObject.SetActiveWithCheck(false);

                    contractSlot.addContractButton.Interactable = false;
                }
            }
        }

        /// <summary>
        /// Only the OfferedContracts research redraws the slots; other completed research is
        /// ignored.
        /// </summary>
        private void OnResearchCompleted(ResearchController.ResearchItem researchItem)
        {
            if (researchItem.Research != ResearchController.Research.OfferedContracts) return;
            
            SetupContractSlots();
        }

        private void OnStartingResearchChanged()
        {
            SetupContractSlots();
        }

        public override void Destroy()
        {
            Ctx.Deps.EventManager.ResearchCompleted -= OnResearchCompleted;
            Ctx.Deps.EventManager.StartingResearchStateChanged -= OnStartingResearchChanged;

            base.Destroy();
        }

        /// <summary>
        /// Does nothing if SetPlaceable has not yet set the placeable.
        /// </summary>
        public void StationSelected()
        {
            if (schedulerOfficePlaceable == null) return;
            
            SetupContractSlots();
        }

        public void AddContractClicked(int slot)
        {
            schedulerOfficePlaceable.AddContractClicked(slot);
        }

        public void EditContractClicked(int slot)
        {
            schedulerOfficePlaceable.EditContractClicked(slot);
        }

        /// <summary>
        /// Redraws right after the delete so the slot switches back to its empty state with the add
        /// button.
        /// </summary>
        public void DeleteContractClicked(int slot)
        {
            schedulerOfficePlaceable.DeleteContractClicked(slot);
            SetupContractSlots();
        }
    }
}
