/*
 * Panel model for reviewing a contract's adjusted terms. It exposes schedule and trial flags and
 * the reject cost to ContractAdjustmentsView, forwards accept or reject to the contract controller
 * and closes the focus view, and saves itself as a contract reference that is rebuilt on load.
 */
using System;
using System.Linq;
using Game.Context;
using Game.Contract;

namespace Game.Hud.InGame.InfoPanel.Variants
{
    public class ContractAdjustmentsModel : ContractDetailModel
    {
        public override Type ViewType => typeof(ContractAdjustmentsView);
        /// <summary>
        /// The sign of the inherited possibleRewardImprovement gives the schedule result; at
        /// exactly zero both flags are false.
        /// </summary>
        public bool IsFasterThanSchedule => possibleRewardImprovement > 0;
        public bool IsSlowerThanSchedule => possibleRewardImprovement < 0;
        /// <summary>
        /// Last() throws InvalidOperationException if the contract has no legs.
        /// </summary>
        public bool IsTrialConfirm => Contract.Status == ContractStatus.TRIAL && Contract.Legs.Last().Prototype.FinishedSchedule;
        public int RejectCost => Contract.RejectPenalization;
        
        public ContractAdjustmentsModel(Contract.Contract contract, PanelLocation panelLocation, PanelOwnership panelOwnership) : base(contract, panelLocation, panelOwnership)
        {
        }
        
        public override SavedInfoPanelModel GetSavedState()
        {
            return new SavedContractAdjustmentsModel(this);
        }

        public void AcceptContract()
        {
            Ctx.Deps.ContractController.AcceptContractConditions(Contract);
            // The focus view is hidden right after either decision, so the panel closes as soon as
            // the choice is made.
            Ctx.Deps.FocusViewController.HideView(true);
        }

        public void RejectContract()
        {
            Ctx.Deps.ContractController.DeclineContractConditions(Contract);
            Ctx.Deps.FocusViewController.HideView(true);
        }

        [Serializable]
        public class SavedContractAdjustmentsModel : SavedInfoPanelModel
        {
            private Contract.Contract.SavedContractReference contract;

            private SavedContractAdjustmentsModel()
            {
                // Required by reflection.
            }

            public SavedContractAdjustmentsModel(ContractAdjustmentsModel model) : base(model)
            {
                // Only a reference to the contract is stored, not the contract itself; Load
                // resolves it back through contract.Load().
                contract = new Contract.Contract.SavedContractReference(model.Contract);

            }

            public override InfoPanelModel Load()
            {
                // Loads as a ContractAdjustmentsModel, so a restored panel comes back with the
                // adjustments view type.
                InfoPanelModel model = new ContractAdjustmentsModel(contract.Load(), CurrentPanelLocation, Ownership);
                // Copies the base saved fields onto the new model after construction, with
                // location and ownership already passed to the constructor.
                LoadBase(model);
                return model;
            }
        }
    }
}
