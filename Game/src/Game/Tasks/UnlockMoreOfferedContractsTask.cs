/*
 * Builds a tutorial task in which the player gains twenty green research points and then selects
 * and clicks the upgrade for level 2 of the OfferedContracts research. Create fetches that
 * research item locally and hands it to the two upgrade subtasks, so the task itself keeps no
 * reference to it. When activated or loaded as active, the task subscribes to ResearchCompleted
 * and fulfils its principal goal at once if level 2 is already researched. Saved state holds only
 * base task data.
 */
using System;
using Game.Context;
using Game.Tasks.SubTasks;
using UIElements;
using UnityEngine;
using Newtonsoft.Json;
using UnityEngine.InputSystem;
using Utils;

namespace Game.Tasks {
    public class UnlockMoreOfferedContractsTask : Task {
        public override bool SkipAble => false;

        public static UnlockMoreOfferedContractsTask Create() {
            var task = new UnlockMoreOfferedContractsTask();
            // Fetched here only for the subtasks; activation looks it up again.
            ResearchController.ResearchItem researchItem = Ctx.Deps.ResearchController.GetResearchItem(ResearchController.Research.OfferedContracts, 2);
            task.AddSubTask(new GainResearchGreenPointsSubtask(20, "gain_green_points_more_offered_contracts", true, true, true, 240f));
            task.AddSubTask(new SelectUpgradeSubtask(researchItem, "click_upgrade_button_more_offered_contracts"));
            task.AddSubTask(new ClickUpgradeButtonSubtask(researchItem, "click_upgrade_button_more_offered_contracts", false, true, true, true));
            task.SubTaskIconPosition(0, SubTask.TaskIconPlacement.Above);
            return task;
        }

        private UnlockMoreOfferedContractsTask(string uuid = null) : base(uuid) {
            SetDescription(new CachedLocalizedString(Ctx.Deps.LocalizationController.TutorialTableReference, "task_unlock_more_offered_contracts"));
        }

        protected override void AfterActivationOrLoadAsActive() {
            base.AfterActivationOrLoadAsActive();
            Ctx.Deps.EventManager.ResearchCompleted += OnResearchCompleted;
            // Covers research completed before activation or before loading, since no completion
            // event would follow.
            if (Ctx.Deps.ResearchController.GetResearchItem(ResearchController.Research.OfferedContracts, 2).Researched) {
                OnPrincipalGoalFulfilled();
            }
        }

        public override void OnDestroy() {
            base.OnDestroy();
            Ctx.Deps.EventManager.ResearchCompleted -= OnResearchCompleted;
        }

        private void OnResearchCompleted(ResearchController.ResearchItem researchItem) {
            // Matches on the research kind only, so completing any level of OfferedContracts
            // fulfils the goal, not just level 2.
            if (researchItem.Research == ResearchController.Research.OfferedContracts) {
                OnPrincipalGoalFulfilled();
            }
        }

        public override SavedTaskState GetSavedState() {
            return new UnlockMoreOfferedContractsTaskState(this);
        }

        [Serializable]
        public class UnlockMoreOfferedContractsTaskState : SavedTaskState {
            private UnlockMoreOfferedContractsTaskState() { }

            public UnlockMoreOfferedContractsTaskState(UnlockMoreOfferedContractsTask item) : base(item) { }

            public override Task Load() {
                var task = new UnlockMoreOfferedContractsTask(uuid);
                LoadBase(task);
                return task;
            }
        }
    }
}
