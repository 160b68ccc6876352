/*
 * A tutorial task that introduces switches through a single SwitchIntroductionSubtask whose icon
 * sits above. It has no fields of its own, so its saved state carries only the base state, and
 * Load rebuilds the task from the saved uuid before LoadBase restores the rest.
 */
using System;
using Game.Context;
using Game.Narrations;
using Game.Tasks.SubTasks;

namespace Game.Tasks
{
    public class SwitchIntroductionTask : Task
    {
        public static SwitchIntroductionTask Create()
        {
            SwitchIntroductionTask task = new SwitchIntroductionTask();
            task.AddSubTask(new SwitchIntroductionSubtask());
            task.SubTaskIconPosition(0, SubTask.TaskIconPlacement.Above);

            return task;
        }

        private SwitchIntroductionTask(string uuid=null) : base(uuid)
        {
            Utils.CachedLocalizedString description =  new Utils.CachedLocalizedString(Ctx.Deps.LocalizationController.TutorialTableReference, "task_switch_introduction");
            SetDescription(description);
        }

        public override SavedTaskState GetSavedState()
        {
            return new SwitchIntroductionTaskState(this);
        }

        [Serializable]
        public class SwitchIntroductionTaskState : SavedTaskState
        {
            private SwitchIntroductionTaskState()
            {
            }

            /// <summary>
            /// Accepts any Task, since nothing beyond the base state is copied.
            /// </summary>
            public SwitchIntroductionTaskState(Task item) : base(item)
            {
            }

            public override Task Load()
            {
                var task = new SwitchIntroductionTask(uuid);
                LoadBase(task);
                return task;
            }
        }
    }
}
