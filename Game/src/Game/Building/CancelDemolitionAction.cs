/*
 * Offers a single-stage cancel action for a node under demolition. EventualResult reports it as
 * executable, with the cancel description and a zero balance change, only while the node's
 * construction state is Demolishing. ExecuteInternal repeats that check before handing the node to
 * DelayedConstruction.CancelDemolition.
 */
using Game.Board;
using Game.Context;
using Game.Placeables;
using static Game.Score.Wallet;
using Game.Railroad;
using System;
using FMODUnity;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Serialization;
using static UnityEngine.InputSystem.InputAction;
using Utils;

namespace Game.Building
{
    public class CancelDemolitionAction : ConstructionAction
    {
        public override Type ActionType => Type.Cancel;

        public override Mode OperationMode => Mode.SingleStage;

        public override string FontIcon => "\uf00d"; // fa-times

        /// <summary>
        /// The executing worker is always the bulldozer given to the constructor.
        /// </summary>
        public IConstructionWorker Executor => bulldozer;

        public override InputAction InputAction { get; set; } = Ctx.Deps.InputActions.GameControls.PrimaryAction;

        public override CachedLocalizedString ActionDescription { get; } = Ctx.Deps.LocalizationController.LsCancel;

        public override EventReference SuccessSound { get; } = RuntimeManager.PathToEventReference("event:/Dispatcher board/construction/cancel");

        private readonly IBulldozer bulldozer;
        private readonly Node node;

        public CancelDemolitionAction(IBulldozer bulldozer, Node node)
        {
            this.bulldozer = bulldozer;
            this.node = node;
        }

        public override ExecutionResult EventualResult
        {
            get
            {
                // Only a node still actually demolishing can be restored; anything else is inert.
                if (node.ConstructionState != ConstructionState.Demolishing)
                {
                    // The inert result carries no description. The balance change is zero in both
                    // branches.
                    return new ExecutionResult(false, null, new BalanceChange(0), node, node);
                }

                return new ExecutionResult(true, ActionDescription, new BalanceChange(0), node, node);
            }
        }

        public override ExecutionResult ExecuteInternal()
        {
            // EventualResult is read again at execution time. A node whose demolition ended or was
            // already cancelled meanwhile then returns the inert result without reaching
            // CancelDemolition.
            var result = EventualResult;
            if (!result.Executable)
            {
                return result;
            }

            DelayedConstruction.CancelDemolition(node);
            return result;
        }
    }
}
