/*
 * Asks the player to buy an autoblock, and completes once either of two fixed autoblocks on the
 * grid is active. The tag points at the title panel of the autoblock at cell (29, 41), while the
 * check also accepts the one at (29, 40). A nested serializable state restores only the base
 * fields.
 */
using System;
using Game.Context;

namespace Game.Tasks.SubTasks
{
    public class ClickBuyAutoblockButtonSubTask : SubTask
    {
        public override bool HasNarrationEnd => true;

        public override string NarrationKey => "buy_autoblock";

        protected override string LsKey => "subtask_buy_autoblock";

        public override bool SuspendedByPreceding => true;

        protected override bool DoneWhenPrincipalGoalFulfilled => true;
        /// <summary>
        /// Looks up the cell and its board autoblock again on every read.
        /// </summary>
        public override Board.IFocusable GameBoardAreaToTag => Ctx.Deps.GameGrid.GetGridCell(29, 41).GetBoardAutoBlock().TagTitlePanel;

        public override UnityEngine.GameObject UiElementToTag => null;

        public ClickBuyAutoblockButtonSubTask()
        {
            SetDescription();
        }

        protected override SubTaskStatus EvaluateState(bool anyPreviousToDo)
        {
            if (!Ctx.Deps.GameGrid.GetGridCell(29, 41).GetBoardAutoBlock().AutoBlock.Active
                && !Ctx.Deps.GameGrid.GetGridCell(29, 40).GetBoardAutoBlock().AutoBlock.Active)
            {
                return SubTaskStatus.ToDo;
            }
            return SubTaskStatus.Done;
        }

        public override SavedSubTaskState GetSavedState() => new ClickBuyAutoblockButtonSubTaskState(this);

        [Serializable]
        public class ClickBuyAutoblockButtonSubTaskState : SavedSubTaskState
        {
            private ClickBuyAutoblockButtonSubTaskState() { }

            public ClickBuyAutoblockButtonSubTaskState(ClickBuyAutoblockButtonSubTask item) : base(item) { }

            public override SubTask Load()
            {
                // There are no fields besides the base ones, so Load only needs a fresh instance.
                ClickBuyAutoblockButtonSubTask subTask = new();
                LoadBase(subTask);
                return subTask;
            }
        }
    }
}
