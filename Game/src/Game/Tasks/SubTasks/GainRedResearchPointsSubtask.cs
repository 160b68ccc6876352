using System;
using Game.Board;
using Game.Context;

#nullable enable
namespace Game.Tasks.SubTasks
{
    /// <summary>
    /// Subtask of gaining some researchPoints
    /// For now, it is a subclass of <see cref="AbstractNarrationSubTask"/>.
    /// </summary>
    [Obsolete("Not used after removing the red points from the basic track required point to unlock")]
    public class GainRedResearchPointsSubtask : AbstractNarrationSubTask
    {
        #region Private fields and constants

        private readonly int numOfPoints;

        #endregion

        #region SubTask overrides

        protected override string LsKey => "subtask_gain_red_points";

        protected override bool DoneWhenPrincipalGoalFulfilled => true;

        public override bool SuspendedByPreceding => true;

        public override IFocusable? GameBoardAreaToTag => null;

        public override UnityEngine.GameObject? UiElementToTag => null;

        #endregion

        public GainRedResearchPointsSubtask(int numOfPoints, string? narrationKey = null,
            bool hasNarrationStart = true, bool hasNarrationRepeat = true, bool hasNarrationEnd = true) : base(
            narrationKey, hasNarrationStart, hasNarrationRepeat, hasNarrationEnd)
        {
            this.numOfPoints = numOfPoints;
            SetDescription(numOfPoints);
            SetActionToDo();
        }

        protected override SubTaskStatus EvaluateState(bool anyPreviousToDo)
        {
            // The comparison is inclusive: with numOfPoints 5, a balance of exactly 5 fulfils the
            // subtask, and a count of zero or less is fulfilled at once.
            if (Ctx.Deps.GameControllers.Wallet.ResearchPointsSecondary >= numOfPoints)
            {
                return SubTaskStatus.Fulfilled;
            }

            return SubTaskStatus.ToDo;
        }

        public override SavedSubTaskState GetSavedState()
        {
            return new GainRedResearchPointsSubtaskState(this);
        }

        #region Save state

        [System.Serializable]
        public class GainRedResearchPointsSubtaskState : SavedAbstractNarrationSubTaskState
        {
            /// <summary>
            /// Copied from the subtask when saving and passed back into the constructor by Load.
            /// </summary>
            private int numOfPoints;

            private GainRedResearchPointsSubtaskState()
            {
            }

            public GainRedResearchPointsSubtaskState(GainRedResearchPointsSubtask item)
                : base(item)
            {
                numOfPoints = item.numOfPoints;
            }

            public override SubTask Load()
            {
                // Only the count and narration key are passed, so the three narration flags take
                // their constructor defaults of true before LoadBase applies the saved base state.
                var subtask = new GainRedResearchPointsSubtask(numOfPoints,
                    narrationKey);

                LoadBase(subtask);
                return subtask;
            }
        }

        #endregion
    }
}
