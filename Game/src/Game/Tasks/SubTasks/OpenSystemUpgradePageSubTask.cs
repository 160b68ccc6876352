/*
 * Checks that the system upgrades menu is shown with a chosen sub-tab active. The sub-tab index
 * given to the constructor, 0 by default, drives both EvaluateState and the UI tag. The tag points
 * at that sub-tab's selector button, but only while the menu is shown. Tags are hidden when the
 * subtask is done or suspended. The nested saved state stores just the index and runs the
 * constructor again on load.
 */
using System;
using Game.Context;
using Game.Hud.InGame.InfoPanel.Variants;
using JetBrains.Annotations;
using UnityEngine;

namespace Game.Tasks.SubTasks {
    public class OpenSystemUpgradePageSubTask : SubTask {
        /// <summary>
        /// Passed unchanged to GetSubTabSelectorButton and IsSubTabActive on the upgrades menu.
        /// </summary>
        private readonly int wantedSubTabIndex;


        public OpenSystemUpgradePageSubTask(int wantedSubTabIndex = 0) {
            this.wantedSubTabIndex = wantedSubTabIndex;
            SetDescription();
        }

        protected override string LsKey => "subtask_open_upgrades_page";

        public override Board.IFocusable GameBoardAreaToTag => null;

        /// <summary>
        /// The menu is queried only while it is shown; otherwise there is no element to tag.
        /// </summary>
        public override GameObject UiElementToTag => Ctx.Deps.MenuController.SystemUpgradesShown
            ? Ctx.Deps.MenuController.SystemUpgradesMenu.GetSubTabSelectorButton(wantedSubTabIndex)
            : null;
        public override string NarrationKey => null;
        public override bool HasNarrationStart => false;
        public override bool HasNarrationEnd => false;

        public override bool SuspendedByPreceding => true;

        protected override bool DoneWhenPrincipalGoalFulfilled => true;
        public override bool DisplayTagWhenDone => false;
        public override bool DisplayTagWhenSuspended => false;


        protected override SubTaskStatus EvaluateState(bool anyPreviousToDo) {
            if (!Ctx.Deps.MenuController.SystemUpgradesShown) {
                return SubTaskStatus.ToDo;
            }

            if (!Ctx.Deps.MenuController.SystemUpgradesMenu.IsSubTabActive(wantedSubTabIndex)) {
                return SubTaskStatus.ToDo;
            }

            return SubTaskStatus.Fulfilled;
        }

        public override SavedSubTaskState GetSavedState() {
            return new OpenSystemUpgradePageSubTaskState(this);
        }

        [Serializable]
        public class OpenSystemUpgradePageSubTaskState : SavedSubTaskState {
            private readonly int wantedSubTabIndex;

            private OpenSystemUpgradePageSubTaskState() { }

            public OpenSystemUpgradePageSubTaskState(OpenSystemUpgradePageSubTask item) : base(item) {
                // Only the index is kept; the rest of the state is rebuilt by the constructor on
                // load.
                wantedSubTabIndex = item.wantedSubTabIndex;
            }

            public override SubTask Load() {
                OpenSystemUpgradePageSubTask subTask = new OpenSystemUpgradePageSubTask(wantedSubTabIndex);

                LoadBase(subTask);
                return subTask;
            }
        }
    }
}
