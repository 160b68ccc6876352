using System;
using Game.Board;
using Game.Context;
using Game.Railroad;

#nullable enable
namespace Game.Tasks.SubTasks
{
    /// <summary>
    /// Subtask of left clicking on an autosignal.
    /// Tagging the next semaphore.
    /// For now, it is a subclass of <see cref="AbstractNarrationSubTask"/>.
    /// </summary>
    public class LeftClickAutoSignalSubTask : AbstractNarrationSubTask
    {
        #region Private fields and constants

        private readonly Semaphore autoSignal;

        #endregion

        #region SubTask overrides

        protected override string? LsKey => "subtask_left_click_auto_signal";

        public override IFocusable? GameBoardAreaToTag => autoSignal.BoardNode;

        public override UnityEngine.GameObject? UiElementToTag => null;

        public override bool SuspendedByPreceding => true;

        protected override bool DoneWhenPrincipalGoalFulfilled => true;

        public override bool DisplayTagWhenSuspended => false;

        #endregion

        public LeftClickAutoSignalSubTask(Semaphore autoSignal, string? narrationKey = null,
            bool hasNarrationStart = true, bool hasNarrationRepeat = true, bool hasNarrationEnd = true) : base(
            narrationKey, hasNarrationStart, hasNarrationRepeat, hasNarrationEnd)
        {
            this.autoSignal = autoSignal;
            SetDescription();
        }

        protected override SubTaskStatus EvaluateState(bool anyPreviousToDo)
        {
            if (autoSignal.AllocationState == Node.State.Allocated)
            {
                return SubTaskStatus.Fulfilled;
            }

            // The cast requires the signal's board node to be a BoardSemaphore; any other type
            // throws InvalidCastException here.
            if (((BoardSemaphore)autoSignal.BoardNode).State != VisualState.Selected)
            {
                return SubTaskStatus.ToDo;
            }

            return SubTaskStatus.Fulfilled;
        }

        public override SavedSubTaskState GetSavedState()
        {
            return new LeftClickAutoSignalSubTaskState(this);
        }

        #region Save state

        [System.Serializable]
        public class LeftClickAutoSignalSubTaskState : SavedAbstractNarrationSubTaskState
        {
            private SavedNodeReference autoSignal = null!;

            private LeftClickAutoSignalSubTaskState()
            {
            }

            public LeftClickAutoSignalSubTaskState(LeftClickAutoSignalSubTask item)
                : base(item)
            {
                // When the subtask has no signal, the reference stays null and Load later passes
                // null to the constructor.
                if (item.autoSignal != null)
                {
                    autoSignal = new SavedNodeNameReference(item.autoSignal);
                }
            }

            public override SubTask Load()
            {
                // The as cast yields null if the saved node is missing or is not a Semaphore.
                var subtask = new LeftClickAutoSignalSubTask((autoSignal?.GetNode() as Semaphore)!);

                LoadBase(subtask);
                return subtask;
            }
        }

        #endregion
    }
}
