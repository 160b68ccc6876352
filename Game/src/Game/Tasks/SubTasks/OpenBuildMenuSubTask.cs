using Game.Board;
using Game.Context;
using UnityEngine;
using UnityEngine.InputSystem;

#nullable enable
namespace Game.Tasks.SubTasks
{
    /// <summary>
    /// Subtask that only highlights the Build UI button.
    /// Player either opens or has already opened the building menu
    /// </summary>
    /// <remarks>
    /// This subtask doesn't have any narration on its own
    /// It should be set up by the subtask where the build menu should be open -
    /// narration and narration key that will be played at both starts and ends of this subtask</remarks>
    public class OpenBuildMenuSubTask : AbstractNarrationSubTask
    {
        #region Private fields

        private readonly bool doneWhenPrincipalGoalFulfilled;
        private bool doneWhenOpenedOnce;

        #endregion

        public override bool DisplayTagWhenDone => false;

        /// <summary>
        /// The null argument leaves that base parameter unset. playRepeatNarrationDirectly is
        /// forwarded for repeat narration timing.
        /// </summary>
        public OpenBuildMenuSubTask(string? narrationKey = null, bool doneWhenPrincipalGoalFulfilled = true,
            bool hasNarrationStart = true, bool hasNarrationRepeat = true, bool hasNarrationEnd = true,
            bool doneWhenOpenedOnce = false, bool playRepeatNarrationDirectly = true) :
            base(narrationKey, hasNarrationStart, hasNarrationRepeat, hasNarrationEnd, 
                null, playRepeatNarrationDirectly)
        {
            this.doneWhenOpenedOnce = doneWhenOpenedOnce;
            this.doneWhenPrincipalGoalFulfilled = doneWhenPrincipalGoalFulfilled;
            SetDescription();
            SetActionToDo();
        }

        #region SubTask Overrides

        public override string? NarrationKey => narrationKey;

        protected override string? LsKey => "subtask_open_build_menu";

        public override IFocusable? GameBoardAreaToTag => null;

        public override GameObject UiElementToTag => Ctx.Deps.UI.MenuButtonsController.BuildModeToggle.gameObject;

        public override bool SuspendedByPreceding => true;

        protected override bool DoneWhenPrincipalGoalFulfilled => doneWhenPrincipalGoalFulfilled;

        /// <inheritdoc />
        /// Because used for building subtasks
        public override InputAction FirstInputAction => Ctx.Deps.InputActions.ConstructionControls.Build;

        protected override SubTaskStatus EvaluateState(bool anyPreviousToDo)
        {
            if (Ctx.Deps.ConstructionController.InConstructionMode && !anyPreviousToDo)
            {
                return doneWhenOpenedOnce ? SubTaskStatus.Done : SubTaskStatus.Fulfilled;
            }

            return SubTaskStatus.ToDo;
        }

        public override SavedSubTaskState GetSavedState() => new OpenBuildMenuSubTaskState(this);

        #endregion

        #region Save state

        [System.Serializable]
        public class OpenBuildMenuSubTaskState : SavedAbstractNarrationSubTaskState
        {
            /// <summary>
            /// Null in saves that predate this field. Compatibility handling keys on this.
            /// </summary>
            [JetBrains.Annotations.CanBeNull]
            private string? gameVersion;

            private bool doneWhenPrincipalGoalFulfilled;
            private bool doneWhenOpenedOnce;
            
            private OpenBuildMenuSubTaskState()
            {
            }

            public OpenBuildMenuSubTaskState(OpenBuildMenuSubTask item) : base(item)
            {
                doneWhenPrincipalGoalFulfilled = item.doneWhenPrincipalGoalFulfilled;
                // Any non-null version marks the save as having the current layout.
                gameVersion = Application.version;
                doneWhenOpenedOnce = item.doneWhenOpenedOnce;
            }

            /// <summary>
            /// Fix saves without the subtask narration key for the moment.
            /// </summary>
            private void HandleOldSubtaskCompatibility()
            {
                // Saves carrying a version already hold the narration fields and goal flag, so
                // nothing is overridden.
                if (gameVersion != null)
                {
                    return;
                }

                // Saves without a version get the default build narration with all narration
                // phases enabled.
                narrationKey = "build_open";
                hasNarrationStart = true;
                hasNarrationRepeat = true;
                hasNarrationEnd = true;

                // track removal migration
                doneWhenPrincipalGoalFulfilled = false;
            }

            public override SubTask Load()
            {
                // Compatibility handling runs before construction so the migrated values reach the
                // constructor.
                HandleOldSubtaskCompatibility();
                var subtask = new OpenBuildMenuSubTask(narrationKey, doneWhenPrincipalGoalFulfilled,
                    doneWhenOpenedOnce: doneWhenOpenedOnce); // playRepeatNarrationDirectly set to true

                LoadBase(subtask);

                // fix for narrations that should be only repeated in tile selection submode
                if (playRepeatNarrationDirectly == null && narrationKey == "click_build_button_automatic_routing")
                {
                    subtask.playRepeatNarrationDirectly = false;
                }
                
                return subtask;
            }
        }
        #endregion
    }
}
