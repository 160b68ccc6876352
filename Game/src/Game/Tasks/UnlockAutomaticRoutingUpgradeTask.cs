/*
 * Defines a guided task in which the player earns five green research points, opens the upgrades
 * panel on its first system page, selects and buys the AutomaticRouting upgrade, then opens the
 * build menu and notices the auto-signal item in the construction menu. The principal goal is tied
 * to AutomaticRouting research completing: it is checked once on activation and afterwards through
 * the ResearchCompleted event, which OnDestroy detaches. A nested state class saves the task and
 * rebuilds it from its uuid.
 */
using System;
using Game.Building.Signal;
using Game.Context;
using Game.Tasks.SubTasks;

namespace Game.Tasks
{
    public class UnlockAutomaticRoutingUpgradeTask : Task
    {
        public static UnlockAutomaticRoutingUpgradeTask Create()
        {
            var task = new UnlockAutomaticRoutingUpgradeTask();

            var research = ResearchController.Research.AutomaticRouting;

            // The point target is fixed at 5 here rather than passed into Create.
            var subtask3 = new GainResearchGreenPointsSubtask(5, "gain_green_points_automatic_routing", true, false, false, 30.0f);
            task.AddSubTask(subtask3);

            var subtask4 = new OpenUpgradesPanelSubtask("open_upgrade_panel_automatic_routing", true, true, false, false);
            task.AddSubTask(subtask4);

            var subtask41 = new OpenSystemUpgradePageSubTask(0);
            task.AddSubTask(subtask41);

            var subtask5 =
                new SelectUpgradeSubtask(Ctx.Deps.ResearchController.GetResearchItem(research),
                    "select_automatic_routing_upgrade", true, true, false, false);
            task.AddSubTask(subtask5);

            var subtask6 =
                new ClickUpgradeButtonSubtask(Ctx.Deps.ResearchController.GetResearchItem(research),
                    "click_upgrade_button_automatic_routing", true, true, true, false);
            task.AddSubTask(subtask6);

            // The last two subtasks follow the purchase. The item they look for is fetched from
            // the building item repository by type, so it is the AutoSignalItem registered there.
            var subtask8 = new OpenBuildMenuSubTask("click_build_button_automatic_routing", false, true, true, false, true, false);
            task.AddSubTask(subtask8);

            var subtask9 =
                new NoticeItemInConstructionMenuSubTask(Ctx.Deps.BuildingItemRepository.GetItem<AutoSignalItem>(),
                    "notice_auto_signal", true, false, false);
            task.AddSubTask(subtask9);

            // Icon placement is given by subtask index, so the order of AddSubTask calls above
            // decides which two subtasks are affected.
            task.SubTaskIconPosition(0, SubTask.TaskIconPlacement.Above);
            task.SubTaskIconPosition(3, SubTask.TaskIconPlacement.Below);

            return task;
        }

        private UnlockAutomaticRoutingUpgradeTask(string uuid = null) : base(uuid)
        {
            var locString =
                new Utils.CachedLocalizedString(Ctx.Deps.LocalizationController.TutorialTableReference,
                    "task_unlock_automatic_routing_upgrade");
            SetDescription(locString);
        }

        protected override void AfterActivationOrLoadAsActive()
        {
            base.AfterActivationOrLoadAsActive();
            // Subscribing here rather than in the constructor means a task still waiting in the
            // list ignores research events until it is activated or loaded as active.
            Ctx.Deps.EventManager.ResearchCompleted += OnResearchCompleted;

            // Catches research completed before activation, which the event would never report.
            if (Ctx.Deps.ResearchController.HasResearched(ResearchController.Research.AutomaticRouting))
                OnPrincipalGoalFulfilled();
        }

        public override SavedTaskState GetSavedState()
        {
            return new UnlockAutomaticRoutingUpgradeTaskState(this);
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            Ctx.Deps.EventManager.ResearchCompleted -= OnResearchCompleted;
        }

        private void OnResearchCompleted(ResearchController.ResearchItem researchItem)
        {
            if (researchItem.Research == ResearchController.Research.AutomaticRouting)
                OnPrincipalGoalFulfilled();
        }

        [Serializable]
        public class UnlockAutomaticRoutingUpgradeTaskState : SavedTaskState
        {
            private UnlockAutomaticRoutingUpgradeTaskState() { }

            public UnlockAutomaticRoutingUpgradeTaskState(UnlockAutomaticRoutingUpgradeTask item) : base(item) { }

            public override Task Load()
            {
                // Rebuilds without the subtask setup done in Create; LoadBase restores the saved
                // base state onto the bare task.
                var task = new UnlockAutomaticRoutingUpgradeTask(uuid);
                LoadBase(task);
                return task;
            }
        }
    }
}
