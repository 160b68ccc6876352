/*
 * A tutorial task that introduces signals through a single SignalIntroductionSubtask whose icon
 * sits above. It holds no fields of its own, so its saved state carries only what the base state
 * stores, and Load rebuilds the task from the saved uuid before LoadBase restores the rest.
 */
using System;
using Game.Context;
using Game.Narrations;
using Game.Railroad;
using Game.Tasks.SubTasks;

namespace Game.Tasks
{
    public class SignalIntroductionTask : Task
    {
        public static SignalIntroductionTask Create()
        {
            SignalIntroductionTask task = new SignalIntroductionTask();
            task.AddSubTask(new SignalIntroductionSubtask());
            task.SubTaskIconPosition(0, SubTask.TaskIconPlacement.Above);

            return task;
        }

        private SignalIntroductionTask(string uuid=null) : base(uuid)
        {
            Utils.CachedLocalizedString description =  new Utils.CachedLocalizedString(Ctx.Deps.LocalizationController.TutorialTableReference, "task_signal_introduction");
            SetDescription(description);
        }

        public override SavedTaskState GetSavedState()
        {
            return new SignalIntroductionTaskState(this);
        }

        [Serializable]
        public class SignalIntroductionTaskState : SavedTaskState
        {
            private SignalIntroductionTaskState()
            {
            }

            /// <summary>
            /// Accepts any Task, since no task-specific data is copied.
            /// </summary>
            public SignalIntroductionTaskState(Task item) : base(item)
            {
            }

            public override Task Load()
            {
                var task = new SignalIntroductionTask(uuid);
                LoadBase(task);
                return task;
            }
        }
    }
}
