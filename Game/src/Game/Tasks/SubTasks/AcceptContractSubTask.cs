using System;
using System.Linq;
using Game.Board;
using Game.Contract;
using Game.Context;
using Game.Hud.InGame.InfoPanel.Variants;
using Game.Railroad;
using TMPro;
using UIElements;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Game.Tasks.SubTasks
{
    public class AcceptContractSubTask : AbstractNarrationSubTask
    {
        private readonly bool disableAcceptButtonIfSuspended;
        private readonly Station station;
        private Contract.Contract contract;

        private ContractDetailView cachedContractDetailView;
        private ContractDetailModel contractDetailModel;

        private AcceptContractSubTask(
            string narrationKey = "contract_select",
            bool hasNarrationStart = true,
            bool hasNarrationRepeat = true,
            bool hasNarrationEnd = false,
            bool disableAcceptButtonIfSuspended = false
        ) : base(narrationKey, hasNarrationStart, hasNarrationRepeat, hasNarrationEnd)
        {
            this.disableAcceptButtonIfSuspended = disableAcceptButtonIfSuspended;
            
            // Runs after the base constructor but before either public constructor body, so
            // contract and station are still unset here.
            SetDescription();
            SetActionToDo();
        }

        public AcceptContractSubTask(
            Contract.Contract contract,
            string narrationKey = "contract_select",
            bool hasNarrationStart = true,
            bool hasNarrationRepeat = true,
            bool hasNarrationEnd = false,
            bool disableAcceptButtonIfSuspended = false
        ) : this(narrationKey, hasNarrationStart, hasNarrationRepeat, hasNarrationEnd, disableAcceptButtonIfSuspended)
        {
            this.contract = contract;
        }

        public AcceptContractSubTask(
            Station station,
            string narrationKey = "contract_select",
            bool hasNarrationStart = true,
            bool hasNarrationRepeat = true,
            bool hasNarrationEnd = false,
            bool disableAcceptButtonIfSuspended = false
        ) : this(narrationKey, hasNarrationStart, hasNarrationRepeat, hasNarrationEnd, disableAcceptButtonIfSuspended)
        {
            this.station = station;
            Ctx.Deps.EventManager.ContractAccepted += OnContractAccepted;
        }

        /// <summary>
        /// Called for every accepted contract, but only one whose stations include this subtask's
        /// station is adopted. Unsubscribing after the first match means a later contract accepted
        /// at the same station does not replace it.
        /// </summary>
        private void OnContractAccepted(Contract.Contract contract)
        {
            if (!contract.Stations.Any(s => Equals(s, station)))
            {
                return;
            }

            this.contract = contract;
            Ctx.Deps.EventManager.ContractAccepted -= OnContractAccepted;
        }

        protected override string LsKey => "subtask_accept_contract";

        public override bool SuspendedByPreceding => true;

        public override IFocusable GameBoardAreaToTag => null;

        public override GameObject UiElementToTag => ContractDetailView?.AcceptButton.gameObject;

        /// <summary>
        /// Lazily resolves and caches the contract detail view, and fills contractDetailModel as a
        /// side effect that EvaluateState relies on. In station mode any single open detail panel
        /// is taken, whatever its contract; in contract mode only the panel for that contract
        /// matches. SingleOrDefault throws if more than one panel qualifies. While no panel is open
        /// it returns null, and the lookup is retried on the next access.
        /// </summary>
        private ContractDetailView ContractDetailView
        {
            get
            {
                if (cachedContractDetailView != null)
                {
                    return cachedContractDetailView;
                }

                contractDetailModel = station != null
                    ? Ctx.Deps.UI.InfoPanelsController.GetInfoPanelModels<ContractDetailModel>()
                        .SingleOrDefault()
                    : Ctx.Deps.UI.InfoPanelsController.GetInfoPanelModels<ContractDetailModel>()
                        .SingleOrDefault(model => Equals(model.Contract, contract));

                if (contractDetailModel == null)
                {
                    return null;
                }

                cachedContractDetailView =
                    Ctx.Deps.UI.InfoPanelsController.GetInfoPanel<ContractDetailView>(contractDetailModel);
                return cachedContractDetailView;
            }
        }

        protected override SubTaskStatus EvaluateState(bool anyPreviousToDo)
        {
            if (ContractDetailView != null)
            {
                contractDetailModel.LockedByTutorial = disableAcceptButtonIfSuspended && anyPreviousToDo;
            }

            if (contract == null)
            {
                return SubTaskStatus.ToDo;
            }

            // TRIAL counts as accepted here; REJECTED and PURGED give Erroneous, and every other
            // status keeps the subtask waiting.
            return contract.Status switch
            {
                ContractStatus.TRIAL => SubTaskStatus.Done,
                ContractStatus.REJECTED or ContractStatus.PURGED => SubTaskStatus.Erroneous,
                _ => SubTaskStatus.ToDo
            };
        }

        [Serializable]
        public class AcceptContractSubTaskState : SavedAbstractNarrationSubTaskState
        {
            private Contract.Contract.SavedContractReference contract;
            private SavedStationReference station;
            private bool disableAcceptButtonIfSuspended;
    
            private AcceptContractSubTaskState() {}

            public AcceptContractSubTaskState(AcceptContractSubTask item) : base(item)
            {
                contract = item.contract != null ? new Contract.Contract.SavedContractReference(item.contract) : null;
                station = new SavedStationReference(item.station);
                disableAcceptButtonIfSuspended = item.disableAcceptButtonIfSuspended;
            }

            public override SubTask Load()
            {
                // On load, a station that resolves selects station mode and keeps any contract it
                // had already picked up; otherwise the saved contract, which may be null, is used.
                var station = this.station?.Load();
                var savedContract = contract?.Load();
                var subTask = station != null
                    ? new AcceptContractSubTask(station, "contract_select", true, true, false, disableAcceptButtonIfSuspended)
                    : new AcceptContractSubTask(savedContract, "contract_select", true, true, false, disableAcceptButtonIfSuspended);
                // The station constructor subscribed to ContractAccepted. When a contract had
                // already been adopted before saving, it is restored directly and the subscription
                // is dropped, so no new acceptance overwrites it.
                if (station != null && savedContract != null)
                {
                    subTask.contract = savedContract;
                    Ctx.Deps.EventManager.ContractAccepted -= subTask.OnContractAccepted;
                }
                LoadBase(subTask);
                return subTask;
            }
        }
        
        public override SavedSubTaskState GetSavedState()
        {
            return new AcceptContractSubTaskState(this);
        }
        
    }
}
