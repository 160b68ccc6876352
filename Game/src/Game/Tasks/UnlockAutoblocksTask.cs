/*
 * Defines a guided task that leads the player to open the upgrades panel on its first system page,
 * select the Autoblock upgrade and press its upgrade button. The principal goal is met when
 * Autoblock research completes, or at once on activation if it already has. A nested state class
 * saves the task and rebuilds it from its uuid.
 */
using System;
using Game.Context;
using Game.Tasks.SubTasks;

namespace Game.Tasks
{
    public class UnlockAutoblocksTask : Task
    {
        public static UnlockAutoblocksTask Create()
        {
            var task = new UnlockAutoblocksTask();

            // One research value feeds both the select and the click subtasks, so both always
            // point at the same upgrade item.
            var research = ResearchController.Research.Autoblock;

            var subtask3 = new OpenUpgradesPanelSubtask("select_autoblocks_upgrade", true, false, false, true);
            task.AddSubTask(subtask3);

            var subtask31 = new OpenSystemUpgradePageSubTask(0);
            task.AddSubTask(subtask31);

            var subtask4 =
                new SelectUpgradeSubtask(Ctx.Deps.ResearchController.GetResearchItem(research), null, false, false,
                    false, true);
            task.AddSubTask(subtask4);

            var subtask5 =
                new ClickUpgradeButtonSubtask(
                    Ctx.Deps.ResearchController.GetResearchItem(research),
                    "click_upgrade_button_autoblocks_upgrade", false, false, true, true);
            task.AddSubTask(subtask5);

            // Placement is given by subtask index, so it shifts if the AddSubTask calls above are
            // reordered.
            task.SubTaskIconPosition(0, SubTask.TaskIconPlacement.Above);

            return task;
        }

        // Used for loading tasks
        private UnlockAutoblocksTask(string uuid = null) : base(uuid)
        {
            var locString =
                new Utils.CachedLocalizedString(Ctx.Deps.LocalizationController.TutorialTableReference,
                    "task_unlock_autoblocks");
            SetDescription(locString);
            // The handler is attached at construction for every instance, including tasks made by
            // Create that are still waiting behind the displayed head. A matching research event
            // therefore reaches OnPrincipalGoalFulfilled even before activation. OnDestroy
            // detaches it.
            Ctx.Deps.EventManager.ResearchCompleted += OnResearchCompleted;
        }

        protected override void AfterActivationOrLoadAsActive()
        {
            base.AfterActivationOrLoadAsActive();
            // Catches research completed before activation, which no later event would report.
            if (Ctx.Deps.ResearchController.HasResearched(ResearchController.Research.Autoblock))
                OnPrincipalGoalFulfilled();
        }

        private void OnResearchCompleted(ResearchController.ResearchItem researchItem)
        {
            if (researchItem.Research.Equals(ResearchController.Research.Autoblock))
                OnPrincipalGoalFulfilled();
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            Ctx.Deps.EventManager.ResearchCompleted -= OnResearchCompleted;
        }

        public override SavedTaskState GetSavedState()
        {
            return new UnlockAutoblocksTaskState(this);
        }

        [Serializable]
        public class UnlockAutoblocksTaskState : SavedTaskState
        {
            private UnlockAutoblocksTaskState() { }

            public UnlockAutoblocksTaskState(UnlockAutoblocksTask item) : base(item) { }

            public override Task Load()
            {
                // Rebuilds without the subtask setup done in Create; LoadBase restores the saved
                // base state onto the bare task.
                var task = new UnlockAutoblocksTask(uuid);
                LoadBase(task);
                return task;
            }
        }
    }
}
