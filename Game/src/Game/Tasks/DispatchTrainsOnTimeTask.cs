/*
 * Builds a task made of a run of on-time dispatch subtasks, one per train, that share the same
 * start time and departure flag. The description gets totalCount as a format argument. The saved
 * state records only what the base class keeps and rebuilds the task from its uuid.
 */
using System;
using Game.Tasks.SubTasks;
using Utils;

namespace Game.Tasks
{
    public class DispatchTrainsOnTimeTask : Task
    {
        public static DispatchTrainsOnTimeTask Create(int totalCount, TimeSpan startTime, bool waitForDeparture = true, string taskLsKey = "task_dispatch_trains_on_time", string subtaskLsKey = null)
        {
            var result = new DispatchTrainsOnTimeTask();

            var description =
                new CachedLocalizedString(Context.Ctx.Deps.LocalizationController.TutorialTableReference, taskLsKey);
            result.SetDescription(description, totalCount);

            // Subtasks are numbered from 1. For example, totalCount 3 yields subtasks (1, 3), (2,
            // 3) and (3, 3), and a totalCount of 0 or less yields none.
            for (int i = 0; i < totalCount; i++)
            {
                // A null subtaskLsKey falls back to the default subtask key; apart from the key,
                // both branches pass the same arguments.
                result.AddSubTask(subtaskLsKey != null 
                    ? new DispatchTrainOnTimeSubTask(i + 1, totalCount, startTime, waitForDeparture: waitForDeparture, lsKey: subtaskLsKey)
                    : new DispatchTrainOnTimeSubTask(i + 1, totalCount, startTime, waitForDeparture: waitForDeparture, lsKey: "subtask_dispatch_train_ontime")
                    );
            }

            return result;
        }
        
        private DispatchTrainsOnTimeTask(string uuid = null) : base(uuid)
        {
        }

        public override SavedTaskState GetSavedState()
        {
            return new DispatchTrainsOnTimeTaskState(this);
        }
        
        /////////////////////////////////////
        /// Saving
        /////////////////////////////////////
        
        [Serializable]
        public class DispatchTrainsOnTimeTaskState : SavedTaskState
        {
            private DispatchTrainsOnTimeTaskState() { }
            
            /// <summary>
            /// Adds no fields of its own, so Load can only recreate the task from its uuid before
            /// calling LoadBase.
            /// </summary>
            public DispatchTrainsOnTimeTaskState(Task item) : base(item)
            {
            }

            public override Task Load()
            {
                var item = new DispatchTrainsOnTimeTask(uuid);
                LoadBase(item);
                return item;
            }
        }
    }
}
