using System;
using Game.Board;
using Game.Context;
using UnityEngine;
using UnityEngine.InputSystem;

namespace Game.Tasks.SubTasks
{
    /// <summary>
    /// Tutorial step asking the player to close the system upgrades panel, pointing at its toggle
    /// button.
    /// </summary>
    public class CloseUpgradesPanelSubtask : SubTask
    {
        public override bool DisplayTagWhenSuspended => false;

        public override bool HasNarrationRepeat => true;

        public override string NarrationKey => "close_upgrade_panel";

        protected override string LsKey => "subtask_close_upgrades_panel";

        public override bool SuspendedByPreceding => true;

        public override IFocusable GameBoardAreaToTag => null;

        public override GameObject UiElementToTag => Ctx.Deps.UI.MenuButtonsController.SystemUpgradesButton.gameObject;

        public override InputAction FirstInputAction => Ctx.Deps.InputActions.GameControls.SystemUpgrades;

        public CloseUpgradesPanelSubtask()
        {
            this.SetDescription();
        }

        protected override SubTaskStatus EvaluateState(bool anyPreviousToDo)
        {
            if (Ctx.Deps.MenuController.SystemUpgradesShown)
            {
                return SubTaskStatus.ToDo;
            }

            return SubTaskStatus.Fulfilled;
        }

        public override SavedSubTaskState GetSavedState()
        {
            return new CloseUpgradesPanelSubtaskState(this);
        }
        
        [Serializable]
        public class CloseUpgradesPanelSubtaskState : SavedSubTaskState
        {
            private CloseUpgradesPanelSubtaskState()
            {
                
            }
            
            public CloseUpgradesPanelSubtaskState(CloseUpgradesPanelSubtask item)
                : base(item)
            {
            }

            /// <summary>
            /// The step has no own fields, so only the base state is restored.
            /// </summary>
            public override SubTask Load()
            {
                var subTask = new CloseUpgradesPanelSubtask();
                this.LoadBase(subTask);
                return subTask;
            }

        }
    }
}
