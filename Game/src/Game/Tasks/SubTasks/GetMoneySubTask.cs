using Game.Board;
using Game.Context;

#nullable enable
namespace Game.Tasks.SubTasks
{
    /// <summary>
    /// Subtask of having some amount of money.
    /// For now, it is a subclass of <see cref="AbstractNarrationSubTask"/>.
    /// </summary>
    public class GetMoneySubTask : AbstractNarrationSubTask
    {
        /// <summary>
        /// Set once in the constructor and copied by the nested state class when saving.
        /// </summary>
        private readonly int amountOfMoneyToHave;

        protected override string? LsKey => "subtask_get_money";

        public override IFocusable? GameBoardAreaToTag => null;

        public override UnityEngine.GameObject? UiElementToTag => null;

        protected override bool DoneWhenPrincipalGoalFulfilled => true;

        public GetMoneySubTask(int amountOfMoneyToHave, string? narrationKey = null, bool hasNarrationStart = true,
            bool hasNarrationRepeat = true, bool hasNarrationEnd = true) : base(narrationKey,
            hasNarrationStart, hasNarrationRepeat, hasNarrationEnd)
        {
            this.amountOfMoneyToHave = amountOfMoneyToHave;
            SetDescription(amountOfMoneyToHave);
        }

        protected override SubTaskStatus EvaluateState(bool anyPreviousToDo)
        {
            // Inclusive comparison: with amountOfMoneyToHave 1000, a balance of 1000 fulfils the
            // subtask and 999 does not.
            if (Ctx.Deps.GameControllers.Wallet.MoneyAmount >= amountOfMoneyToHave)
            {
                return SubTaskStatus.Fulfilled;
            }

            return SubTaskStatus.ToDo;
        }

        public override SavedSubTaskState GetSavedState()
        {
            return new GetMoneySubTaskState(this);
        }

        #region Save state

        [System.Serializable]
        public class GetMoneySubTaskState : SavedAbstractNarrationSubTaskState
        {
            private int amountOfMoneyToHave;

            private GetMoneySubTaskState()
            {
            }

            public GetMoneySubTaskState(GetMoneySubTask item)
                : base(item)
            {
                amountOfMoneyToHave = item.amountOfMoneyToHave;
            }

            public override SubTask Load()
            {
                // Only the amount is passed, so the narration key and flags take their constructor
                // defaults before LoadBase applies the saved base state.
                var subtask = new GetMoneySubTask(amountOfMoneyToHave);

                LoadBase(subtask);
                return subtask;
            }
        }
        #endregion
    }
}
