/*
 * A tutorial task asking the player to set a signal to stop. Create adds one subtask that waits
 * for the semaphore to reach the Free state, using the signal_stop narration, with an icon
 * placement the caller may choose and that defaults to below. The saved state stores the semaphore
 * as a name-based node reference; Load casts it back to Semaphore and rebuilds the task with the
 * saved uuid.
 */
using System;
using Game.Context;
using Game.Narrations;
using Game.Railroad;
using Game.Tasks.SubTasks;

namespace Game.Tasks
{
    public class SignalGoRedTask : Task
    {
        private Semaphore semaphore;

        public static SignalGoRedTask Create(Semaphore semaphore, SubTask.TaskIconPlacement taskIconPlacement = SubTask.TaskIconPlacement.Below)
        {
            SignalGoRedTask task = new SignalGoRedTask(semaphore);
            task.AddSubTask(new SignalChangeStateSubTask(semaphore,Node.State.Free, "signal_stop", false, true, true));
            // Index 0 is the only subtask this task adds.
            task.SubTaskIconPosition(0, taskIconPlacement);
            return task;
        }

        private SignalGoRedTask(Semaphore semaphore, string uuid=null) : base(uuid)
        {
            this.semaphore = semaphore;
            SetDescription(new Utils.CachedLocalizedString(Ctx.Deps.LocalizationController.TutorialTableReference, "task_signal_stop_text"));
        }

        public override SavedTaskState GetSavedState()
        {
            return new SignalGoRedTaskState(this);
        }

        [Serializable]
        public class SignalGoRedTaskState : SavedTaskState
        {
            private SavedNodeReference semaphore;

            private SignalGoRedTaskState()
            {
            }

            public SignalGoRedTaskState(SignalGoRedTask item) : base(item)
            {
                semaphore = new SavedNodeNameReference(item.semaphore);
            }

            public override Task Load()
            {
                var task = new SignalGoRedTask((Semaphore) semaphore.GetNode(),uuid);
                LoadBase(task);
                return task;
            }
        }
    }
}
