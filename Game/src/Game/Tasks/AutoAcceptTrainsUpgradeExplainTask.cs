/*
 * Builds a tutorial task that introduces automatic train acceptance on a station. Create queues
 * three subtasks: open the station panel, notice the auto-accept checkbox, then enable auto-accept
 * on that station, with icon placements above, below, above. GetSavedState wraps the task in a
 * serializable state. Its Load rebuilds the task through the private constructor with the saved
 * uuid and then applies the base state.
 */
using Game.Context;
using Game.FocusViews;
using Game.Railroad;
using Game.Tasks.SubTasks;
using JetBrains.Annotations;
using UnityEngine;

namespace Game.Tasks
{
    public class AutoAcceptTrainsUpgradeExplainTask : Task
    {
        public static AutoAcceptTrainsUpgradeExplainTask Create(Station station)
        {
            var task = new AutoAcceptTrainsUpgradeExplainTask();

            task.AddSubTask(new OpenStationPanelSubtask(station));
            task.AddSubTask(new NoticeAutoAcceptTrainsCheckboxSubtask(station));
            task.AddSubTask(new EnableAutoAcceptTrainsOnStationSubtask(station));
            
            task.SubTaskIconPosition(0, SubTask.TaskIconPlacement.Above);
            task.SubTaskIconPosition(1, SubTask.TaskIconPlacement.Below);
            task.SubTaskIconPosition(2, SubTask.TaskIconPlacement.Above);

            return task;
        }

        private AutoAcceptTrainsUpgradeExplainTask([CanBeNull] string uuid = null) : base(uuid)
        {
            var description = new Utils.CachedLocalizedString(
                Ctx.Deps.LocalizationController.TutorialTableReference,
                "task_Auto_Accept_Trains_Upgrade_Explain");
            SetDescription(description);
        }

        public override SavedTaskState GetSavedState()
        {
            return new AutoAcceptTrainsUpgradeExplainTaskState(this);
        }

        [System.Serializable]
        public class AutoAcceptTrainsUpgradeExplainTaskState : SavedTaskState
        {
            private AutoAcceptTrainsUpgradeExplainTaskState()
            {
            }

            public AutoAcceptTrainsUpgradeExplainTaskState(Task item) : base(item)
            {
            }

            /// <summary>
            /// The restored task is created with the stored uuid, and LoadBase is applied to it
            /// before it is returned.
            /// </summary>
            public override Task Load()
            {
                var task = new AutoAcceptTrainsUpgradeExplainTask(uuid);
                LoadBase(task);
                return task;
            }
        }
    }
}
