using System;
using Game.Board;
using Game.Context;
using UnityEngine;

#nullable enable
namespace Game.Tasks.SubTasks
{
    /// <summary>
    /// Subtask of gaining some green research points.
    /// </summary>
    public class GainResearchGreenPointsSubtask : AbstractNarrationSubTask
    {
        #region Private fields and constants

        private readonly int numOfPoints;
        /// <summary>
        /// Defaults to 30 in the constructor and is returned by the TimeBetweenRepeatNarrations
        /// override for the base narration logic.
        /// </summary>
        private readonly float timeBetweenRepeatNarrations;

        #endregion

        #region SubTask overrides

        protected override string LsKey => "subtask_gain_green_points";

        protected override bool DoneWhenPrincipalGoalFulfilled => true;

        public override bool SuspendedByPreceding => true;

        protected override float TimeBetweenRepeatNarrations => timeBetweenRepeatNarrations;

        #endregion

        public GainResearchGreenPointsSubtask(int numOfPoints, string? narrationKey = null,
            bool hasNarrationStart = true, bool hasNarrationRepeat = true, bool hasNarrationEnd = true,
            float timeBetweenRepeatNarrations = 30) : base(
            narrationKey, hasNarrationStart, hasNarrationRepeat, hasNarrationEnd)
        {
            this.numOfPoints = numOfPoints;
            this.timeBetweenRepeatNarrations = timeBetweenRepeatNarrations;
            SetDescription(numOfPoints);
            SetActionToDo();
        }

        public override IFocusable? GameBoardAreaToTag => null;

        public override UnityEngine.GameObject? UiElementToTag => null;

        protected override SubTaskStatus EvaluateState(bool anyPreviousToDo)
        {
            // Inclusive comparison: with numOfPoints 10, a primary balance of 10 fulfils the
            // subtask and 9 does not.
            if (Ctx.Deps.GameControllers.Wallet.ResearchPointsPrimary >= numOfPoints)
            {
                return SubTaskStatus.Fulfilled;
            }

            return SubTaskStatus.ToDo;
        }

        public override SavedSubTaskState GetSavedState()
        {
            return new GainResearchGreenPointsState(this);
        }

        #region Save state

        [System.Serializable]
        public class GainResearchGreenPointsState : SavedAbstractNarrationSubTaskState
        {
            private int numOfPoints;
            /// <summary>
            /// Nullable so that saved data without this value can be told apart on Load and
            /// replaced by 30.
            /// </summary>
            private float? timeBetweenRepeatNarrations;

            private GainResearchGreenPointsState()
            {
            }

            public GainResearchGreenPointsState(GainResearchGreenPointsSubtask item)
                : base(item)
            {
                numOfPoints = item.numOfPoints;
                timeBetweenRepeatNarrations = item.timeBetweenRepeatNarrations;
            }

            public override SubTask Load()
            {
                // A null or empty saved key is replaced by a fixed narration key, so a loaded
                // subtask always has one.
                if (string.IsNullOrEmpty(narrationKey))
                {
                    narrationKey = "gain_green_points";
                }
                
                // All three narration flags are set to true here, whatever the subtask was created
                // with, and the delay falls back to 30 when it was not saved.
                var subtask = new GainResearchGreenPointsSubtask(numOfPoints, 
                    narrationKey, 
                    true,
                    true, 
                    true, 
                    timeBetweenRepeatNarrations ?? 30);

                LoadBase(subtask);
                return subtask;
            }
        }

        #endregion
    }
}
