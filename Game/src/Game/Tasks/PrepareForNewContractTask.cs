/*
 * Prepares the player for a new contract in two steps: open the detail view of the given station,
 * then wait for the given span of time, with that station passed along. Only the first subtask's
 * icon placement is set, to below. Saving keeps only the base state, and Load rebuilds the task
 * from the saved uuid.
 */
using System;
using Game.Railroad;
using Game.Tasks.SubTasks;
using Utils;

namespace Game.Tasks
{
    public class PrepareForNewContractTask : Task
    {
        public static PrepareForNewContractTask Create(Station acceptTo, TimeSpan timeToWaitFor)
        {
            var task = new PrepareForNewContractTask();
            
            task.AddSubTask(new OpenStationDetailSubTask(acceptTo));
            // Both subtasks receive the same station object, acceptTo.
            task.AddSubTask(new WaitForTimeSubTask(timeToWaitFor, acceptTo));
            task.SubTaskIconPosition(0, SubTask.TaskIconPlacement.Below);
            return task;
        }

        private PrepareForNewContractTask(string uuid = null) : base(uuid)
        {
            var description = new CachedLocalizedString(Context.Ctx.Deps.LocalizationController.TutorialTableReference, "task_prepare_for_new_contract_text");
            SetDescription(description);
        }

        public override SavedTaskState GetSavedState()
        {
            return new PrepareForNewContractTaskState(this);
        }

        /////////////////////////////////////
        /// Saving
        /////////////////////////////////////
        
        [Serializable]
        public class PrepareForNewContractTaskState : SavedTaskState
        { 
            private PrepareForNewContractTaskState() { }
            
            public PrepareForNewContractTaskState(Task item) : base(item)
            {
            }

            public override Task Load()
            {
                var item = new PrepareForNewContractTask(uuid);
                LoadBase(item);
                return item;
            }
        }
    }
}
