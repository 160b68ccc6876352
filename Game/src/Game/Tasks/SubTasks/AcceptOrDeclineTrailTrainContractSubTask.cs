/*
 * Tracks a tutorial step in which the player must either accept or decline a trial train contract.
 * It tags the accept button of the trial train info panel for that contract, and caches the
 * panel's view once found. The step is Done when the contract is accepted or rejected. It is
 * Erroneous when the contract's single leg has a disposed prototype that still has a next station
 * visit. Only the contract reference is saved and reloaded.
 */
using System;
using System.Linq;
using Game.Board;
using Game.Contract;
using Game.Context;
using Game.Hud.InGame.InfoPanel.Variants;
using Object = UnityEngine.Object;

namespace Game.Tasks.SubTasks
{
    public class AcceptOrDeclineTrailTrainContractSubTask : SubTask
    {
        private TrialTrainInfoPanelView trialTrainInfoPanelView;
        private readonly Contract.Contract contract;

        public AcceptOrDeclineTrailTrainContractSubTask(Contract.Contract contract)
        {
            this.contract = contract;
            
            SetDescription();
            SetActionToDo();
        }

        public override bool SuspendedByPreceding => true;

        public override string NarrationKey => "accept_or_decline_contract";

        protected override string LsKey => "subtask_accept_or_decline_contract";

        public override IFocusable GameBoardAreaToTag => null;

        /// <summary>
        /// Returns null until a trial train panel for this contract is open. After that, the cached
        /// view's accept button is returned without another lookup.
        /// </summary>
        public override UnityEngine.GameObject UiElementToTag
        {
            get
            {
                if (trialTrainInfoPanelView != null)
                {
                    return trialTrainInfoPanelView.AcceptButton.gameObject;
                }

                var model = Ctx
                    .Deps.UI.InfoPanelsController.GetInfoPanelModels<TrialTrainInfoPanelModel>()
                    .SingleOrDefault(model => Equals(model.Contract, contract));

                if (model == null)
                {
                    return null;
                }

                trialTrainInfoPanelView = Ctx
                    .Deps.UI.InfoPanelsController.GetInfoPanel<TrialTrainInfoPanelView>(model);

                return trialTrainInfoPanelView.AcceptButton.gameObject;
            }
        }
        
        protected override SubTaskStatus EvaluateState(bool anyPreviousToDo)
        {
            // Legs.Single() requires the contract to have exactly one leg. A null prototype, or
            // one that is not disposed, skips this check.
            if (contract.Legs.Single().Prototype?.Disposed ?? false)
            {
                var nextStationVisit = contract.Legs.Single().Prototype?.NextStationVisit();
                if (nextStationVisit != null)
                {
                    return SubTaskStatus.Erroneous;
                }
            }

            return contract.Status.Equals(ContractStatus.ACCEPTED) || contract.Status.Equals(ContractStatus.REJECTED) 
                ? SubTaskStatus.Done 
                : SubTaskStatus.ToDo;
        }
        
        [Serializable]
        public class AcceptOrRejectTrailTrainContractSubTaskState : SavedSubTaskState
        {
            public Contract.Contract.SavedContractReference contract;
    
            private AcceptOrRejectTrailTrainContractSubTaskState() {}

            public AcceptOrRejectTrailTrainContractSubTaskState(AcceptOrDeclineTrailTrainContractSubTask item) : base(item)
            {
                contract = new Contract.Contract.SavedContractReference(item.contract);
            }
            
            public override SubTask Load()
            {
                var subTask = new AcceptOrDeclineTrailTrainContractSubTask(contract.Load());
                LoadBase(subTask);
                return subTask;
            }
        }
        
        public override SavedSubTaskState GetSavedState()
        {
            return new AcceptOrRejectTrailTrainContractSubTaskState(this);
        }
    }
}
