/*
 * Keeps a tutorial step open while the game is in Building or Buying mode, pointing at the
 * build-mode toggle, and reports it complete once the player is in any other mode. The nested
 * saved state stores activateOnlyOnce and the running application version. On load, it first gives
 * version-less saves fixed narration settings, then rebuilds the step.
 */
using System;
using Game.Board;
using Game.Context;
using UnityEngine;
using UnityEngine.InputSystem;

namespace Game.Tasks.SubTasks
{
    /// <summary>
    /// Tutorial step asking the player to leave building or buying mode.
    /// </summary>
    public class CloseBuildMenuSubTask : AbstractNarrationSubTask
    {
        /// <summary>
        /// Chooses the status reported once neither mode is active: Done when true, Fulfilled when
        /// false.
        /// </summary>
        private readonly bool activateOnlyOnce;

        public override bool SuspendedByPreceding => true;

        public override bool DisplayTagWhenSuspended => false;

        public override string NarrationKey => this.narrationKey;

        protected override string LsKey => "subtask_close_build_menu";

        public override InputAction FirstInputAction => Ctx.Deps.InputActions.ConstructionControls.Build;

        public CloseBuildMenuSubTask(
            string narrationKey = null,
            bool hasNarrationStart = true,
            bool hasNarrationRepeat = true,
            bool hasNarrationEnd = true,
            bool activateOnlyOnce = false)
            : base(narrationKey, hasNarrationStart, hasNarrationRepeat, hasNarrationEnd)
        {
            this.activateOnlyOnce = activateOnlyOnce;
            this.SetDescription();
            this.SetActionToDo();
        }

        /// <summary>
        /// No board area is tagged; only the UI toggle below is.
        /// </summary>
        public override IFocusable GameBoardAreaToTag => null;

        public override GameObject UiElementToTag =>
            Ctx.Deps.UI.MenuButtonsController.BuildModeToggle.gameObject;

        protected override SubTaskStatus EvaluateState(bool anyPreviousToDo)
        {
            var gameMode = Ctx.Deps.GameController.CurrentGameMode;
            // Both Building and Buying count as the menu being open; any other mode falls through
            // to the completion checks.
            if (gameMode == GameController.GameMode.Building || gameMode == GameController.GameMode.Buying)
            {
                return SubTaskStatus.ToDo;
            }

            // For example, after leaving Buying mode, a step built with the default false yields
            // Fulfilled, while one built with true yields Done.
            if (!this.activateOnlyOnce)
            {
                return SubTaskStatus.Fulfilled;
            }

            return SubTaskStatus.Done;
        }

        public override SavedSubTaskState GetSavedState()
        {
            return new CloseBuildMenuSubTaskState(this);
        }

        [Serializable]
        public class CloseBuildMenuSubTaskState : SavedAbstractNarrationSubTaskState
        {
            [JetBrains.Annotations.CanBeNull]
            private string gameVersion;
            
            private readonly bool activateOnlyOnce;
            
            private CloseBuildMenuSubTaskState()
            {
            }
            
            public CloseBuildMenuSubTaskState(CloseBuildMenuSubTask item)
                : base(item)
            {
                // Storing the version marks the save as current, so HandleOldSubtaskCompatibility
                // leaves its narration fields untouched on load.
                this.gameVersion = Application.version;

                this.activateOnlyOnce = item.activateOnlyOnce;
            }

            /// <summary>
            /// Saves without a game version get the narration settings they are assumed to have
            /// used.
            /// </summary>
            private void HandleOldSubtaskCompatibility()
            {
                // A null version is the only sign of an older save; any stored string skips the
                // override.
                if (this.gameVersion != null)
                {
                    return;
                }

                this.narrationKey = "build_close";
                this.hasNarrationStart = true;
                this.hasNarrationRepeat = true;
                this.hasNarrationEnd = true;
            }

            public override SubTask Load()
            {
                // Runs first, so the filled-in narration fields are already in place when LoadBase
                // reads this state.
                this.HandleOldSubtaskCompatibility();
                
                // The narration arguments are left at their defaults here; LoadBase is expected to
                // apply the saved narration values afterwards.
                var item = new CloseBuildMenuSubTask(activateOnlyOnce: this.activateOnlyOnce);
                LoadBase(item);
                return item;
            }
        }
    }
}
