/*
 * Asks the player to click the board icon of one offered contract, and is fulfilled as soon as any
 * contract focus view is open. The board tag is found by matching the contract among the
 * offered-contract icon placeables, and the view is cached once found. The step finishes early
 * when the principal goal is met. Saving keeps a contract reference plus the narration state.
 * Loading rebuilds the subtask through the constructor with the default narration arguments, and
 * LoadBase then restores the base fields.
 */
using System;
using System.Linq;
using Game.Board;
using Game.Context;
using Game.Contract;
using Game.FocusViews;
using Game.GameIcons.OfferedContract;
using UnityEngine;

namespace Game.Tasks.SubTasks
{
    public class ClickOfferedContractIconSubTask : AbstractNarrationSubTask
    {
        private readonly Contract.Contract contract;
        private OfferedContractIconView offeredContractIconView;

        protected override string LsKey => "subtask_click_contract_icon";
        protected override bool DoneWhenPrincipalGoalFulfilled => true;

        public override IFocusable GameBoardAreaToTag
        {
            get
            {
                // Once the view has been found it is returned without another search. Until then,
                // every read repeats the lookup.
                if (offeredContractIconView != null) return offeredContractIconView;
                // SingleOrDefault throws if two placeables carry the same contract, and gives null
                // when none does.
                var offeredContractIconPlaceable =
                    Ctx.Deps.PlaceableController.GetPlaceablesOfType<OfferedContractIconPlaceable>()
                        .SingleOrDefault(placeable => Equals(placeable.Contract, contract));
                if (offeredContractIconPlaceable == null) return null;
                return offeredContractIconView = offeredContractIconPlaceable.GameObject
                    .GetComponent<OfferedContractIconView>();
            }
        }

        public override GameObject UiElementToTag => null;


        public ClickOfferedContractIconSubTask(
            Contract.Contract contract,
            string narrationKey = "contracts_open",
            bool hasNarrationStart = true,
            bool hasNarrationRepeat = true,
            bool hasNarrationEnd = false
        ) : base(
            narrationKey,
            hasNarrationStart,
            hasNarrationRepeat,
            hasNarrationEnd
        )
        {
            this.contract = contract;
            SetDescription();
            SetActionToDo();
        }

        protected override SubTaskStatus EvaluateState(bool anyPreviousToDo)
        {
            // Any AbstractContractFocusView counts here, not only one opened for this contract.
            return !Ctx.Deps.FocusViewController.IsFocusViewActive<AbstractContractFocusView>()
                ? SubTaskStatus.ToDo
                : SubTaskStatus.Fulfilled;
        }

        public override SavedSubTaskState GetSavedState()
        {
            return new ClickOfferedContractIconSubTaskState(this);
        }

        [Serializable]
        public class ClickOfferedContractIconSubTaskState : SavedAbstractNarrationSubTaskState
        {
            private readonly Contract.Contract.SavedContractReference contract;

            private ClickOfferedContractIconSubTaskState()
            {
            }

            public ClickOfferedContractIconSubTaskState(ClickOfferedContractIconSubTask item) : base(item)
            {
                contract = new Contract.Contract.SavedContractReference(item.contract);
            }

            public override SubTask Load()
            {
                // A missing contract reference loads as a null contract instead of failing.
                var subTask = new ClickOfferedContractIconSubTask(contract?.Load());
                LoadBase(subTask);
                return subTask;
            }
        }
    }
}
