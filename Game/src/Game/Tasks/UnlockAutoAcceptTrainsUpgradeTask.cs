/*
 * Defines a guided task that walks the player through earning research points, opening the
 * upgrades panel on its first system page and unlocking the auto-accept-trains upgrade, then
 * closing the panel. Its principal goal is met once AutomationAutoAccept research is completed,
 * whether that happened before activation or is reported later through the ResearchCompleted
 * event. Saving captures the task in a nested state that rebuilds it from its uuid.
 */
using Game.Context;
using Game.Tasks.SubTasks;
using System;

namespace Game.Tasks
{
    public class UnlockAutoAcceptTrainsUpgradeTask : Task
    {
        public static UnlockAutoAcceptTrainsUpgradeTask Create(int numOfPoints)
        {
            var task = new UnlockAutoAcceptTrainsUpgradeTask();
                // numOfPoints is the only value the caller supplies; every other subtask argument
                // is fixed here.
                var subtask = new GainResearchGreenPointsSubtask(numOfPoints, "gain_green_points", true, false, false, 30.0f);
                task.AddSubTask(subtask);

                var subtask1 = new OpenUpgradesPanelSubtask("open_upgrades_panel", true, true, true, true);
                task.AddSubTask(subtask1);

                var subtask2 = new OpenSystemUpgradePageSubTask(0);
                task.AddSubTask(subtask2);

                var subtask3 = new UnderstandSystemUpgrades();
                task.AddSubTask(subtask3);

                var subtask4 = new UnlockAutoAcceptTrainsUpgradeSubtask();
                task.AddSubTask(subtask4);

                var subtask5 =
                    new ClickUpgradeButtonSubtask(Ctx.Deps.ResearchController.GetResearchItem(ResearchController.Research
                        .AutomationAutoAccept), "click_upgrade_button", false, true, true, true);
                task.AddSubTask(subtask5);

                var subtask6 = new CloseUpgradesPanelSubtask();
                task.AddSubTask(subtask6);

                // These calls address subtasks by index, so reordering or inserting AddSubTask
                // calls above changes which subtasks get their icon placed below.
                task.SubTaskIconPosition(3, SubTask.TaskIconPlacement.Below);
                task.SubTaskIconPosition(5, SubTask.TaskIconPlacement.Below);
            return task;
        }

        private UnlockAutoAcceptTrainsUpgradeTask(string uuid = null) : base(uuid)
        {
            var locString = new Utils.CachedLocalizedString(Ctx.Deps.LocalizationController.TutorialTableReference,
                "task_unlock_auto_accept_trains_upgrade");
            SetDescription(locString);
        }

        protected override void AfterActivationOrLoadAsActive()
        {
            base.AfterActivationOrLoadAsActive();
            // The handler is attached only when the task is activated or loaded as active, and
            // OnDestroy detaches it. Removing a handler that was never added leaves the event
            // unchanged.
            Ctx.Deps.EventManager.ResearchCompleted += OnResearchCompleted;

            // Covers research that finished before this point, which the event would never report.
            if (Ctx.Deps.ResearchController.HasResearched(ResearchController.Research.AutomationAutoAccept))
                OnPrincipalGoalFulfilled();
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            Ctx.Deps.EventManager.ResearchCompleted -= OnResearchCompleted;
        }

        private void OnResearchCompleted(ResearchController.ResearchItem researchItem)
        {
            if (researchItem.Research == ResearchController.Research.AutomationAutoAccept)
                OnPrincipalGoalFulfilled();
        }

        public override SavedTaskState GetSavedState()
        {
            return new UnlockAutoAcceptTrainsUpgradeTaskState(this);
        }

        [Serializable]
        public class UnlockAutoAcceptTrainsUpgradeTaskState : SavedTaskState
        {
            private UnlockAutoAcceptTrainsUpgradeTaskState() { }

            public UnlockAutoAcceptTrainsUpgradeTaskState(Task item) : base(item) { }

            public override Task Load()
            {
                // Builds the task with the saved uuid instead of setting up its subtasks through
                // Create; LoadBase then applies the saved base state.
                var task = new UnlockAutoAcceptTrainsUpgradeTask(uuid);
                LoadBase(task);
                return task;
            }
        }
    }
}
