/*
 * Waits until every on-board train has finished its schedule and has no next contract leg. Trains
 * not on the board are ignored, and with no on-board trains All returns true, so the subtask is
 * Fulfilled. It tags nothing, needs no player action and saves no state.
 */
using System.Linq;
using Game.Board;
using Game.Context;
using UnityEngine;

#nullable enable
namespace Game.Tasks.SubTasks
{
    /// <summary>
    /// Subtask fulfilled when all trains on board have finished their schedules
    /// and have no next contract leg.
    /// </summary>
    public class FinishTrainsSchedulesSubtask : SubTask
    {
        #region Overrides of SubTask

        public override IFocusable? GameBoardAreaToTag => null;

        public override GameObject? UiElementToTag => null;

        protected override string? LsKey => "subtask_finish_trains_schedules";

        public override bool SuspendedByPreceding => true;

        public override bool RequiresAction => false;

        #endregion

        public FinishTrainsSchedulesSubtask()
        {
            SetDescription();
        }

        protected override SubTaskStatus EvaluateState(bool anyPreviousToDo)
        {
            if (!Ctx.Deps.TrainRepository.Trains
                .Where(train => train.OnBoard)
                .All(train => train.FinishedSchedule && train.ContractLeg?.Next == null))
            {
                return SubTaskStatus.ToDo;
            }
            return SubTaskStatus.Fulfilled;
        }

        /// <summary>
        /// Returns null, so nothing about this subtask is kept in a save.
        /// </summary>
        public override SavedSubTaskState? GetSavedState() => null;
    }
}
