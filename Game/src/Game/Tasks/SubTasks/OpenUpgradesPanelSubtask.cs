using System;
using Game.Context;
using Game.FocusViews;
using Game.Hud.InGame.InfoPanel.Variants;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.InputSystem;

namespace Game.Tasks.SubTasks
{
    /// <summary>
    /// Spotlight the upgrades button and complete when the panel is open.
    /// </summary>
    public class OpenUpgradesPanelSubtask : AbstractNarrationSubTask
    {
        public OpenUpgradesPanelSubtask(
            [CanBeNull] string narrationKey = null,
            bool hasNarrationStart = true,
            bool hasNarrationRepeat = true,
            bool hasNarrationEnd = true,
            bool playRepeatNarrationDirectly = true
        ) : base(
            narrationKey,
            hasNarrationStart,
            hasNarrationRepeat,
            hasNarrationEnd,
            playRepeatNarrationDirectly: playRepeatNarrationDirectly
        )
        {
            SetDescription();
            SetActionToDo();
        }

        protected override string LsKey => "subtask_open_upgrades_panel";
        protected override bool DoneWhenPrincipalGoalFulfilled => true;
        public override bool SuspendedByPreceding => true;
        public override bool DisplayTagWhenDone => false;
        public override Board.IFocusable GameBoardAreaToTag => null;
        /// <summary>
        /// Reads the button at each access; the menu buttons controller and its button must exist
        /// whenever the tag is shown.
        /// </summary>
        public override GameObject UiElementToTag => Ctx.Deps.UI.MenuButtonsController.SystemUpgradesButton.gameObject;
        public override InputAction FirstInputAction => Ctx.Deps.InputActions.GameControls.SystemUpgrades;

        protected override SubTaskStatus EvaluateState(bool anyPreviousToDo)
        {
            bool systemUpgradesShown = Ctx.Deps.MenuController.SystemUpgradesShown;
            if (!systemUpgradesShown)
            {
                return SubTaskStatus.ToDo;
            }

            return SubTaskStatus.Fulfilled;
        }

        public override SavedSubTaskState GetSavedState()
        {
            return new OpenUpgradesPanelSubtaskState(this);
        }

        [Serializable]
        public class OpenUpgradesPanelSubtaskState : SavedAbstractNarrationSubTaskState
        {
            [CanBeNull]
            private string gameVersion;

            private OpenUpgradesPanelSubtaskState()
            { }

            public OpenUpgradesPanelSubtaskState(OpenUpgradesPanelSubtask item) : base(item)
            {
                // Marks the save as one that holds the narration fields, and
                // HandleOldSubtaskCompatibility skips on any saved value that is not null.
                gameVersion = Application.version;
            }

            private void HandleOldSubtaskCompatibility()
            {
                // A null version marks a save made before the version was stored, so the narration
                // fields get fixed defaults.
                if (gameVersion != null)
                {
                    return;
                }

                /*
                 * Before version 1.0.7 this subtask was used in the automatic routing tutorial.
                 * There where fields like narrationKey, hasNarrationStart ... used to configure the subtask w.r.t. the current tutorial
                 * Now those values are hardcoded in the subtask but in savegames we still keep them to be compatible with older versions
                */

                narrationKey = "open_upgrades_panel";
                hasNarrationStart = true;
                hasNarrationRepeat = true;
                hasNarrationEnd = true;
            }

            public override SubTask Load()
            {
                HandleOldSubtaskCompatibility();
                // Built with default arguments, so the narration settings come from LoadBase and
                // the saved fields.
                OpenUpgradesPanelSubtask subTask = new OpenUpgradesPanelSubtask();

                LoadBase(subTask);
                // A null value only comes from a save without the field; only the automatic
                // routing narration key then turns direct repeat playback off.
                if (playRepeatNarrationDirectly == null)
                {
                    // We have an old savegame that doesn't have the playRepeatNarrationDirectly field
                    if (narrationKey == "open_upgrade_panel_automatic_routing")
                    {
                        subTask.playRepeatNarrationDirectly = false;
                    }
                }

                return subTask;
            }
        }
    }
}
