/*
 * Tutorial step that is fulfilled once the perpetual circuit attached to a given auto signal is
 * executing. It tags that circuit on the game board, hides its tag while suspended and offsets its
 * external icon downward. It returns no saved state.
 */
using Game.Board;
using Game.Context;
using Game.FocusViews.Placeables;
using Game.Railroad;
using UnityEngine;

namespace Game.Tasks.SubTasks
{
    public class ActivatePerpetualCircuitSubTask : SubTask{
        private readonly Semaphore autoSignal;
        
        public ActivatePerpetualCircuitSubTask(Semaphore autoSignal)
        {
            this.autoSignal = autoSignal;
            
            SetDescription();
            SetActionToDo();
        }
        
        protected override string LsKey => "subtask_activate_perpetual_circuit";

        public override IFocusable GameBoardAreaToTag => autoSignal.PerpetualCircuit.BoardPerpetualCircuit;

        public override GameObject UiElementToTag => null;

        public override bool SuspendedByPreceding => true;
        
        protected override bool DoneWhenPrincipalGoalFulfilled => true;

        public override bool DisplayTagWhenSuspended => false;

        /// <summary>
        /// Shifts the icon 20 units along negative Y, giving (0, -20, 0).
        /// </summary>
        public override Vector3 ExternalIconOffset => Vector3.down * 20;

        protected override SubTaskStatus EvaluateState(bool anyPreviousToDo)
        {
            if (!(autoSignal.PerpetualCircuit?.Executing ?? false))
            {
                return SubTaskStatus.ToDo;
            }
            
            return SubTaskStatus.Fulfilled;
        }
        
        public override SavedSubTaskState GetSavedState()
        {
            return null;
        }
    }
}
