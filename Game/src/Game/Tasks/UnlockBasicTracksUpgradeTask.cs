/*
 * Builds a tutorial task in which the player earns ten green research points, selects and clicks
 * the upgrade for the track-speed research item at Connection.Speeds[1], opens the build menu and
 * notices the "track1" construction item. The private constructor resolves that research item
 * before Create adds any subtasks, so the two upgrade subtasks receive a live reference. Once the
 * task is active or loaded as active, it subscribes to ResearchCompleted and fulfils its principal
 * goal either at once, if the item is already researched, or when that exact item completes. Saved
 * state keeps only base task data, and Load rebuilds through the constructor, which resolves the
 * research item again.
 */
using System;
using Game.Context;
using Game.Railroad;
using Game.Tasks.SubTasks;
using UIElements;
using UnityEngine;
using Newtonsoft.Json;
using UnityEngine.InputSystem;
using Utils;

namespace Game.Tasks {
    public class UnlockBasicTracksUpgradeTask : Task {
        private readonly ResearchController.ResearchItem researchItem;

        public override bool SkipAble => false;

        public static UnlockBasicTracksUpgradeTask Create() {
            var task = new UnlockBasicTracksUpgradeTask();
            task.AddSubTask(new GainResearchGreenPointsSubtask(10, "gain_green_points_basic_tracks"));
            task.AddSubTask(new SelectUpgradeSubtask(task.researchItem, "select_basic_tracks_upgrade"));
            task.AddSubTask(new ClickUpgradeButtonSubtask(task.researchItem, "click_upgrade_button_basic_tracks_upgrade", false));
            task.AddSubTask(new OpenBuildMenuSubTask("click_build_button_basic_tracks_upgrade", false));
            task.AddSubTask(new NoticeItemInConstructionMenuSubTask(Ctx.Deps.BuildingItemRepository.GetItem("track1"), "notice_track_speed_change_item"));
            // Index 0 is the green-points subtask, so its icon is drawn above the target.
            task.SubTaskIconPosition(0, SubTask.TaskIconPlacement.Above);
            return task;
        }

        private UnlockBasicTracksUpgradeTask(string uuid = null) : base(uuid) {
            researchItem = Ctx.Deps.ResearchController.GetResearchItem(ResearchController.Research.TrackSpeed, Connection.Speeds[1]);
            SetDescription(new CachedLocalizedString(Ctx.Deps.LocalizationController.TutorialTableReference, "task_unlock_basic_tracks_update"));
        }

        protected override void AfterActivationOrLoadAsActive() {
            base.AfterActivationOrLoadAsActive();
            Ctx.Deps.EventManager.ResearchCompleted += OnResearchCompleted;
            // This check covers research finished before activation or before a save was loaded,
            // when no ResearchCompleted event will arrive for it.
            if (researchItem.Researched) {
                OnPrincipalGoalFulfilled();
            }
        }

        private void OnResearchCompleted(ResearchController.ResearchItem researchItem) {
            // Reference comparison, so completing any other research item, including other track
            // speeds, is ignored.
            if (this.researchItem == researchItem) {
                OnPrincipalGoalFulfilled();
            }
        }

        public override void OnDestroy() {
            base.OnDestroy();
            // Unsubscribing keeps a destroyed task from reacting to later research events.
            Ctx.Deps.EventManager.ResearchCompleted -= OnResearchCompleted;
        }

        public override SavedTaskState GetSavedState() {
            return new UnlockBasicTracksUpgradeTaskState(this);
        }

        [Serializable]
        public class UnlockBasicTracksUpgradeTaskState : SavedTaskState {
            private UnlockBasicTracksUpgradeTaskState() { }

            public UnlockBasicTracksUpgradeTaskState(Task item) : base(item) { }

            public override Task Load() {
                var task = new UnlockBasicTracksUpgradeTask(uuid);
                LoadBase(task);
                return task;
            }
        }
    }
}
