using Game.Board;
using Game.Context;
using Game.FocusViews;
using UnityEngine;
using UnityEngine.InputSystem;

namespace Game.Tasks.SubTasks
{
    public class CloseFocusViewSubtask<T> : SubTask where T : IFocusView
    {
        public override IFocusable GameBoardAreaToTag => null;

        public override GameObject UiElementToTag => null;
        
        /// <summary>
        /// Get-only auto-property that only the constructor can assign; it holds the localization
        /// key passed by the caller.
        /// </summary>
        protected override string LsKey { get; } 
        
        public override bool SuspendedByPreceding => true;

        public override bool DisplayTagWhenSuspended => false;

        public override InputAction FirstInputAction => Ctx.Deps.InputActions.GameControls.SecondaryAction;

        public CloseFocusViewSubtask(string lsKey)
        {
            this.LsKey = lsKey;
            this.SetDescription();
        }

        protected override SubTaskStatus EvaluateState(bool anyPreviousToDo)
        {
            if (Ctx.Deps.FocusViewController.IsFocusViewActive<T>())
            {
                return SubTaskStatus.ToDo;
            }

            return SubTaskStatus.Fulfilled;
        }

        public override SavedSubTaskState GetSavedState()
        {
            // Returns null rather than a saved state; this subtask has no nested state class.
            return null;
        }
    }
}
