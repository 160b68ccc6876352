/*
 * Builds the tutorial task that walks the player through accepting an offered contract, in two
 * variants made by static factories that differ in description key and subtask sequence. Each
 * factory queues subtasks in order and sets which of their icons sit below their target. While
 * active, the task holds the time speed constraint at 1 and listens for contract acceptance and
 * rejection; acceptance fulfils the goal, rejection fails it, and OnDestroy undoes both. Only the
 * description key is saved, so a reloaded task is rebuilt from that key and the uuid, and LoadBase
 * then applies the base state.
 */
using System.Linq;
using Game.Contract;
using Game.Context;
using Game.Controller;
using Game.Time;
using Game.Tasks.SubTasks;
using JetBrains.Annotations;
using Utils;

namespace Game.Tasks
{
    public class AcceptContractTask : Task
    {
        [System.Serializable]
        public class AcceptContractTaskState : SavedTaskState
        {
            /// <summary>
            /// Description key captured at save time; it can be null in deserialized state, which
            /// Load handles.
            /// </summary>
            [CanBeNull] private string lsKey;

            private AcceptContractTaskState()
            {
            }

            public AcceptContractTaskState(AcceptContractTask item) : base(item)
            {
                this.lsKey = item.lsKey;
            }

            public override Task Load()
            {
                // A null key falls back to the same default the constructor uses, so the
                // description lookup never receives null.
                if (this.lsKey == null)
                {
                    this.lsKey = "task_accept_contract_text";
                }
                
                // The saved uuid is passed to the constructor, and LoadBase then applies the base
                // saved state to this new instance.
                AcceptContractTask task = new(this.lsKey, uuid);
                LoadBase(task);
                return task;
            }
        }
        
        /// <summary>
        /// SoJ variant: open the offered contract, notice the train visits, adjust three visits of
        /// the first leg (origin, second contracted station, destination), then accept. First()
        /// throws on an empty Legs, and the first leg needs a second Contracted entry.
        /// </summary>
        public static AcceptContractTask CreateForSoJ(global::Game.Contract.Contract contract)
        {
            AcceptContractTask task = new("task_accept_contract_text");

            ContractLeg firstLeg = contract.Legs.First();
            task.AddSubTask(new ClickOfferedContractIconSubTask(contract, "contracts_open", true, true, false));
            task.AddSubTask(new NoticeTrainVisitsSubTask());
            // Positions passed for the three visits are 1 for the origin, FindIndex + 1 for the
            // second contracted station and Schedule.Count for the destination. Example: a
            // five-visit schedule with that station at index 2 gives 1, 3 and 5.
            task.AddSubTask(new AdjustContractVisitSubTask(firstLeg.Origin.Station, contract, 1, 1, "contract_adjust_arrival", "subtask_contract_adjust_arrival"));
            // FindIndex returns -1 when the station is not in Schedule, which makes the value
            // passed 0.
            task.AddSubTask(new AdjustContractVisitSubTask(firstLeg.Contracted[1], contract, firstLeg.Schedule.FindIndex(visit => visit.Station == firstLeg.Contracted[1]) + 1, 0, "contract_adjust_bubny", "subtask_contract_adjust_bubny"));
            task.AddSubTask(new AdjustContractVisitSubTask(firstLeg.Destination.Station, contract, firstLeg.Schedule.Count, 0, "contract_adjust_leaving", "subtask_contract_adjust_leaving"));
            task.AddSubTask(new AcceptContractSubTask(contract, "contract_select", true, true, false, true));
            // Icons of subtasks 0, 2, 3 and 4 go below; subtask 1 (notice visits) and 5 (accept)
            // keep their default placement.
            task.SubTaskIconPosition(0, SubTask.TaskIconPlacement.Below);
            task.SubTaskIconPosition(2, SubTask.TaskIconPlacement.Below);
            task.SubTaskIconPosition(3, SubTask.TaskIconPlacement.Below);
            task.SubTaskIconPosition(4, SubTask.TaskIconPlacement.Below);
            
            return task;
        }

        /// <summary>
        /// Regional variant: open the contract, review the second leg, accept. Reading Legs[1]
        /// needs at least two legs.
        /// </summary>
        public static AcceptContractTask CreateForRegionalTrainsTutorial(global::Game.Contract.Contract contract)
        {
            AcceptContractTask task = new("task_accept_regional_contract");

            task.AddSubTask(new ClickOfferedContractIconSubTask(contract, "contracts_open", false, false, false));
            task.AddSubTask(new ReviewLegSubTask(contract.Legs[1]));
            task.AddSubTask(new AcceptContractSubTask(contract, "contract_select", false, false, false, false));
            task.SubTaskIconPosition(0, SubTask.TaskIconPlacement.Below);
            task.SubTaskIconPosition(1, SubTask.TaskIconPlacement.Below);

            return task;
        }

        private readonly string lsKey;

        /// <summary>
        /// The description is resolved from the tutorial localization table using the given key.
        /// </summary>
        private AcceptContractTask(string lsKey = "task_accept_contract_text", string uuid = null) : base(uuid)
        {
            this.lsKey = lsKey;

            CachedLocalizedString cachedLocalizedString = new(Ctx.Deps.LocalizationController.TutorialTableReference,
                lsKey);
            SetDescription(cachedLocalizedString);
        }
        
        protected override void AfterActivationOrLoadAsActive()
        {
            base.AfterActivationOrLoadAsActive();
            
            // Set on activation and on load as active, so a reloaded active task restores the
            // constraint; OnDestroy sets it back to null.
            Ctx.Deps.GameControllers.TimeController.TimeSpeedConstraint = 1;
            Ctx.Deps.EventManager.ContractAccepted += OnContractAccepted;
            Ctx.Deps.EventManager.ContractRejected += OnContractRejected;
        }

        public override SavedTaskState GetSavedState()
        {
            return new AcceptContractTaskState(this);
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            
            Ctx.Deps.GameControllers.TimeController.TimeSpeedConstraint = null;
            Ctx.Deps.EventManager.ContractAccepted -= OnContractAccepted;
            Ctx.Deps.EventManager.ContractRejected -= OnContractRejected;
        }

        /// <summary>
        /// The contract argument is ignored, so accepting any contract fulfils this task.
        /// </summary>
        private void OnContractAccepted(global::Game.Contract.Contract contract)
        {
            OnPrincipalGoalFulfilled();
        }

        /// <summary>
        /// oldStatus is not consulted; every rejection counts as failure.
        /// </summary>
        private void OnContractRejected(global::Game.Contract.Contract contract, ContractStatus oldStatus)
        {
            OnPrincipalGoalFailed();
        }
    }
}
