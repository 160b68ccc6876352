/*
 * Introduces the camera controls as two subtasks in order: moving, then zooming, under a localized
 * description. Only the zoom subtask's icon placement is set, to below. Saving keeps nothing
 * beyond the base state, and Load rebuilds the task through the private constructor with the saved
 * uuid before passing it to LoadBase.
 */
using System;
using Game.Tasks.SubTasks;
using Utils;

namespace Game.Tasks
{
    public class InterfaceIntroductionTask : Task
    {
        public static InterfaceIntroductionTask Create()
        {
            var task = new InterfaceIntroductionTask();
            
            task.AddSubTask(new CameraMoveSubTask());
            task.AddSubTask(new CameraZoomSubTask());
            
            // Index 1 is the zoom subtask, the second one added.
            task.SubTaskIconPosition(1, SubTask.TaskIconPlacement.Below);
            return task;
        }

        private InterfaceIntroductionTask(string uuid = null) : base(uuid)
        {
            SetDescription(new CachedLocalizedString(Context.Ctx.Deps.LocalizationController.TutorialTableReference, "task_interface_introduction_text"));
        }

        public override SavedTaskState GetSavedState()
        {
            return new InterfaceIntroductionTaskState(this);
        }

        /////////////////////////////////////
        /// Saving
        /////////////////////////////////////
        
        [Serializable]
        public class InterfaceIntroductionTaskState : SavedTaskState
        {
            private InterfaceIntroductionTaskState() { }
            
            public InterfaceIntroductionTaskState(Task item) : base(item)
            {
            }

            public override Task Load()
            {
                var item = new InterfaceIntroductionTask(uuid);
                LoadBase(item);
                return item;
            }
        }
    }
}
