/*
 * Completes when the contract focus bottom bar has the given contract leg selected. Narration is
 * switched off through base(null, false, false, false). The UI tag is found lazily: the view is
 * fetched from the active bottom bar, cached once found, and its next-leg button is tagged. The
 * saved state stores a leg reference, which is resolved through the ContractController on load.
 */
using Game.Context;
using Game.Contract;
using Game.Hud.InGame.BottomBar;
using Game.Hud.InGame.BottomBar.Variants;
using Game.Hud.InGame.InfoPanel.Variants;
using Game.Railroad;
using JetBrains.Annotations;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Game.Tasks.SubTasks
{
    public class ReviewLegSubTask : AbstractNarrationSubTask
    {
        private readonly ContractLeg contractLeg;
        /// <summary>
        /// Stays null until a contract focus bar is active; once found it is kept.
        /// </summary>
        private ContractFocusBottomBarView contractFocusBottomBarView;

        protected override bool DoneWhenPrincipalGoalFulfilled => true;

        protected override string LsKey => "contract_select_next_leg";

        public override bool SuspendedByPreceding => true;
        public override Board.IFocusable GameBoardAreaToTag => null;

        public override GameObject UiElementToTag
        {
            get
            {
                if (contractFocusBottomBarView == null)
                {
                    // The null-conditionals give null when the active bottom bar is not a contract
                    // focus bar, and the lookup is then retried on the next read.
                    contractFocusBottomBarView = ContractFocusBottomBarPlaceable?.GameObject?.GetComponent<ContractFocusBottomBarView>();
                }
                return contractFocusBottomBarView?.NextLegButton.gameObject;
            }
        }

        /// <summary>
        /// The as cast gives null for any other kind of bottom bar.
        /// </summary>
        private static ContractFocusBottomBarPlaceable ContractFocusBottomBarPlaceable => Ctx.Deps.UI.BottomBarController.ActiveBottomBar as ContractFocusBottomBarPlaceable;

        public ReviewLegSubTask(ContractLeg contractLeg)
            : base(null, false, false, false)
        {
            this.contractLeg = contractLeg;
            SetDescription();
            SetActionToDo();
        }

        protected override SubTaskStatus EvaluateState(bool anyPreviousToDo)
        {
            if (ContractFocusBottomBarPlaceable?.SelectedLeg != contractLeg)
            {
                return SubTaskStatus.ToDo;
            }

            return SubTaskStatus.Done;
        }

        public override SavedSubTaskState GetSavedState()
        {
            return new ReviewLegSubTaskState(this);
        }

        [System.Serializable]
        public class ReviewLegSubTaskState : SavedAbstractNarrationSubTaskState
        {
            private ContractLeg.SavedContractLegReference contractLeg;

            private ReviewLegSubTaskState()
            { }

            public ReviewLegSubTaskState(ReviewLegSubTask item) : base(item)
            {
                contractLeg = new ContractLeg.SavedContractLegReference(item.contractLeg);
            }

            public override SubTask Load()
            {
                // The leg reference can only be resolved through the contract controller, so that
                // controller must already be loaded.
                ReviewLegSubTask subTask = new ReviewLegSubTask(contractLeg.Load(Ctx.Deps.ContractController));

                LoadBase(subTask);
                return subTask;
            }
        }
    }
}
