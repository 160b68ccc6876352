/*
 * Offers and configures a reuse shunting command, which has an adjustable advance time.
 * CandidatesFrom yields at most one candidate, seeded with the last advance the player used. While
 * the command is highlighted, the change-advance input is subscribed and its context action is
 * registered. Each input changes the advance by whole minutes and saves the new value to player
 * settings, so the next candidate starts from it. OnHighlightEnd and Destroy both undo the
 * subscription and registration.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Context;
using Game.Contract;
using Game.Hud.ContextActions;
using Game.Railroad;
using Game.Shunting.AttachLoco;
using Game.Shunting.DetachLoco;
using Game.Train;
using UnityEngine.InputSystem;
using Utils;

namespace Game.Shunting.Reuse
{
    public class ReuseShuntingCommandPlaceable : ShuntingCommandPlaceable<ReuseShuntingCommand>
    {
        /// <summary>
        /// Built once in the constructor and shared by the register and unregister calls, so both
        /// act on the same instance.
        /// </summary>
        private ContextAction changeAdvanceAction;

        public TimeSpan Advance => ShuntingCommand.Advance;

        public override bool AdvancePanelShown => true;
        public override bool HasConfiguration => true;

        public ReuseShuntingCommandPlaceable(
            ReuseShuntingCommand reuseShuntingCommand,
            Semaphore executedOn, IShuntingCommandPlaceable.EPhase phase = IShuntingCommandPlaceable.EPhase.Enqueued
        ) : base(
            reuseShuntingCommand, executedOn,
            reuseShuntingCommand.Simulate(executedOn)?.NextSemaphore,
            phase, "Assets/Prefabs/Placeables/Focus Views/Shunting/Reuse Shunting Command View.prefab"
        )
        {
            changeAdvanceAction = new ContextAction(
                InputActionReference.Create(Ctx.Deps.InputActions.GameControls.ChangeAdvance),
                new CachedLocalizedString(Ctx.Deps.LocalizationController.UiTableReference, "keybind_ChangeAdvance"));
        }

        /// <summary>
        /// With a null train, every train-based check is skipped, because each one either uses
        /// null-conditional access or tests train != null. Only the queue checks then apply.
        /// </summary>
        public static IEnumerable<IShuntingCommandPlaceable> CandidatesFrom(
            Semaphore origin, ShuntingQueue queue, Train.Train train = null
        )
        {
            // Only allow reuse if we're not in the middle of a shunting routine
            if (queue.Queue.OfType<DetachLocoShuntingCommand>().Any() &&
                !queue.Queue.OfType<AttachLocoShuntingCommand>().Any())
            {
                yield break;
            }

            // We must not be in a detachment
            if (train?.DetachmentOf != null)
            {
                yield break;
            }

            if (train?.ContractLeg?.Contract?.Status == ContractStatus.REJECTED)
            {
                yield break;
            }

            // A train whose contract leg has no following leg, or which has no leg at all, gets no
            // reuse.
            if (train != null && train.ContractLeg?.Next == null)
            {
                yield break;
            }

            // If we already have a reuse in our queue.
            if (queue.Queue.OfType<ReuseShuntingCommand>().Any())
            {
                yield break;
            }

            ReuseShuntingCommand command = new ReuseShuntingCommand(PlayerSettings.GetLastUsedShuntingAdvanceTime());
            yield return new ReuseShuntingCommandPlaceable(command, origin, IShuntingCommandPlaceable.EPhase.Candidate);
        }

        /// <summary>
        /// The step is the sign of the input value. An input of 0.4 adds one minute, -3 removes
        /// one, and 0 leaves the advance unchanged but still saves it.
        /// </summary>
        private void ChangeAdvance(InputAction.CallbackContext ctx)
        {
            int direction = Math.Sign(ctx.ReadValue<float>());
            // Stops a decrease from zero, so going down from 0 does not reach -1 minute.
            if (ShuntingCommand.Advance == TimeSpan.Zero && direction < 0)
            {
                return;
            }
            ShuntingCommand.Advance += TimeSpan.FromMinutes(direction);
            // Saving here is what makes CandidatesFrom seed later reuse commands with this value.
            PlayerSettings.SetLastUsedShuntingAdvanceTime(ShuntingCommand.Advance);
        }

        public override void OnHighlight()
        {
            base.OnHighlight();
            // Subscribes only while highlighted, so the input changes just the highlighted
            // command.
            Ctx.Deps.InputActions.GameControls.ChangeAdvance.performed += ChangeAdvance;
            Ctx.Deps.ContextActionController.RegisterContextAction(changeAdvanceAction);
        }

        public override void OnHighlightEnd()
        {
            base.OnHighlightEnd();
            Ctx.Deps.InputActions.GameControls.ChangeAdvance.performed -= ChangeAdvance;
            Ctx.Deps.ContextActionController.UnregisterContextAction(changeAdvanceAction);
        }

        /// <summary>
        /// Also unsubscribes here in case the command is destroyed while highlighted. Removing a
        /// handler that is not attached does nothing in C#.
        /// </summary>
        public override void Destroy()
        {
            base.Destroy();
            Ctx.Deps.ContextActionController.UnregisterContextAction(changeAdvanceAction);
            Ctx.Deps.InputActions.GameControls.ChangeAdvance.performed -= ChangeAdvance;
        }

        public override bool OnConfigureAction()
        {
            (BoardPlaceable as ReuseShuntingCommandView).ShowConfigureHint();
            return true;
        }

        /// <summary>
        /// Reuse draws no path.
        /// </summary>
        public override List<Node> GetVisualizationPath() => new List<Node>();
    }
}
