/*
 * Single-stage construction action, bound to the action wheel toggle input, that flips the wheel
 * through the construction controller. It can always run and never changes the balance.
 */
using Game.Context;
using UnityEngine.InputSystem;
using Utils;

namespace Game.Building
{
    public class ToggleActionWheelAction : ConstructionAction
    {
        public override Type ActionType => Type.Other;
        public override Mode OperationMode => Mode.SingleStage;
        public override string FontIcon => "\uE105";
        public override FMODUnity.EventReference SuccessSound { get; }
        public override FMODUnity.EventReference ErrorSound { get; }
        public override InputAction InputAction { get; set; } = Ctx.Deps.InputActions.ConstructionControls.ConstructionActionWheelToggle;
        public override CachedLocalizedString ActionDescription { get; } = Ctx.Deps.LocalizationController.LsActivateActionWheel;
        /// <summary>
        /// A new result on every read: executable, with no message and a zero balance change.
        /// </summary>
        public override ExecutionResult EventualResult => new(true, null, new(0));

        public override ExecutionResult ExecuteInternal()
        {
            Ctx.Deps.ConstructionController.ToggleActionWheel();
            return EventualResult;
        }
    }
}
