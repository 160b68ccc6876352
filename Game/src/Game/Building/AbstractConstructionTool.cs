/*
 * Defines two construction actions and a base tool that turns the cursor position into a set of
 * offered actions. The grab action reuses a bulldozer but reports zero cost and keeps the refund
 * the plain bulldoze would give. The signal-clearing action does nothing on execution beyond
 * reporting its signal. SetContext picks one builder and one bulldozer through the derived
 * SelectConstructionWorker, selects or deselects them when they change, then rebuilds
 * ConstructionActions through the register hooks, so PrimaryAction, ToHighlight and
 * ActingConstructionWorker only describe the current point after it runs. Clear deselects the
 * bulldozer and empties the action and bulldozer lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Board;
using Game.Context;
using Game.Level;
using Game.Railroad;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.InputSystem;
using Utils;

namespace Game.Building
{
    public class GrabAction : BulldozeAction
    {
        public override FMODUnity.EventReference SuccessSound { get; } =
            FMODUnity.RuntimeManager.PathToEventReference("event:/Dispatcher board/construction/build");
        public override CachedLocalizedString ActionDescription { get; } = Ctx.Deps.LocalizationController.LsGrab;
        
        public GrabAction([NotNull] IBulldozer bulldozer) : base(bulldozer)
        {
        }

        public override Type ActionType => Type.Grab;

        public override string FontIcon => "\uE456";

        /// <summary>
        /// Reports the bulldozer's own feasibility and message with a zero balance change, passing
        /// the bulldozed object in both object slots, so a grab is shown as free even where a
        /// bulldoze would refund money.
        /// </summary>
        public override ExecutionResult EventualResult =>
            new ExecutionResult(bulldozer.CanBulldoze, bulldozer.BulldozingMessage, new Score.Wallet.BalanceChange(0),
                bulldozer.Bulldozed, bulldozer.Bulldozed);
        
        public Score.Wallet.BalanceChange DiscardingRefund { get; private set; }

        public override ExecutionResult ExecuteInternal()
        {
            // The refund the inherited bulldoze result would report is captured before Bulldoze()
            // runs, so it reflects the object as it was before removal.
            DiscardingRefund = base.EventualResult.BalanceChange;
            var executionResult = EventualResult;
            // Only an executable result removes the object and plays the grab animation; otherwise
            // the result is returned unchanged so the caller can show the bulldozer's message.
            if (executionResult.Executable)
            {
                bulldozer.Bulldoze();
                bulldozer.PlayGrabbingAnimation();
            }
            return executionResult;
        }
    }

    /// <summary>
    /// Single-stage action bound to the secondary input whose result is always executable, costs
    /// nothing and refers to the given signal in both object slots; executing it only returns that
    /// result.
    /// </summary>
    public class ClearSignalAction : ConstructionAction
    {
        private readonly Railroad.Semaphore signal;
        public override Type ActionType => Type.Other;

        public override Mode OperationMode => Mode.SingleStage;

        public override CachedLocalizedString ActionDescription => Ctx.Deps.LocalizationController.LsDeallocate;

        public override string FontIcon => "\uF09C";

        public override ExecutionResult EventualResult => new ExecutionResult(true, null,
            new Score.Wallet.BalanceChange(0), signal, signal);

        public override InputAction InputAction { get; set; } = Ctx.Deps.InputActions.GameControls.SecondaryAction;

        public ClearSignalAction(Railroad.Semaphore signal)
        {
            this.signal = signal;
        }

        public override ExecutionResult ExecuteInternal() => EventualResult;
    }

    public abstract class AbstractConstructionTool : IConstructionTool
    {
        protected IList<IBulldozer> mousePointBulldozers;
        protected IList<IBulldozer> gridCellBulldozers;
        protected IBuilder actingBuilder;
        protected IBulldozer actingBulldozer;
        protected bool isCleared;

        public abstract UnityEngine.Vector2 VisualizationPoint { get; }

        protected abstract void SelectConstructionWorker(out IBuilder toBeBuilder, out IBulldozer toBeBulldozer);
        public abstract void OnConstructionActionExecuted(ConstructionAction constructionAction,
            ConstructionAction.ExecutionResult result);

        public Vector2 GridPoint { get; private set; }

        /// <summary>
        /// A builder takes precedence over a bulldozer; the value is null when neither was
        /// selected.
        /// </summary>
        public IConstructionWorker ActingConstructionWorker => actingBuilder ?? (IConstructionWorker)actingBulldozer;

        public ConstructionAction PrimaryAction { get; protected set; }

        public IBoardObject Ghost => actingBuilder?.Ghost;

        public IFocusable ToFocus => actingBulldozer?.Focused;

        /// <summary>
        /// The place to highlight comes from the first action of type Bulldoze, SectionBulldoze,
        /// NextType or PreviousType, else from PrimaryAction, else from the first listed action.
        /// For example, with a primary build action followed by a Bulldoze action, the bulldoze
        /// target is highlighted. EventualResult is evaluated anew on each access.
        /// </summary>
        protected IModelObject ConstructionPlace => (ConstructionActions.FirstOrDefault(action =>
            (new[]
            {
                ConstructionAction.Type.Bulldoze, ConstructionAction.Type.SectionBulldoze,
                ConstructionAction.Type.NextType, ConstructionAction.Type.PreviousType
            }).Contains(action.ActionType))
        ?? PrimaryAction
        ?? ConstructionActions.FirstOrDefault())?.EventualResult.ConstructionPlace;

        public IBoardObject ToHighlight => ConstructionPlace?.BoardObject;

        public List<ConstructionAction> ConstructionActions { get; } = new();

        public virtual void SetContext(Vector2 gridPoint, IList<IBulldozer> mousePointBulldozers,
            IList<IBulldozer> gridCellBulldozers)
        {
            GridPoint = gridPoint;
            this.mousePointBulldozers = mousePointBulldozers;
            this.gridCellBulldozers = gridCellBulldozers;

            // The derived class decides which of the supplied bulldozers, and which builder, act
            // at this point.
            SelectConstructionWorker(out var toBeBuilder, out var toBeBulldozer);
            // Reference comparison keeps Select and Deselect from firing again when the same
            // worker stays under the cursor across calls.
            if (!ReferenceEquals(toBeBuilder, actingBuilder))
            {
                DeselectBuilder();
                actingBuilder = toBeBuilder;
                SelectBuilder();
            }

            if (!ReferenceEquals(toBeBulldozer, actingBulldozer))
            {
                DeselectBulldozer();
                actingBulldozer = toBeBulldozer;
                SelectBulldozer();
            }

            // Actions are rebuilt from scratch on every call, in the order builder, bulldozer,
            // then common actions. The FirstOrDefault fallbacks in ConstructionPlace depend on
            // this order.
            PrimaryAction = null;
            ConstructionActions.Clear();

            if (actingBuilder != null)
            {
                RegisterBuilderActions(actingBuilder);
            }

            if (actingBulldozer != null)
            {
                RegisterBulldozerActions(actingBulldozer);
            }

            RegisterCommonActions();
        }

        protected virtual void RegisterBuilderActions(IBuilder builder)
        {
            /* are implemented by the derived class */
        }

        protected virtual void RegisterBulldozerActions(IBulldozer bulldozer)
        {
            /* are implemented by the derived class */
        }

        protected virtual void RegisterCommonActions()
        {
            // Configure actions are offered only when something lies under the mouse point and the
            // acting bulldozer reports a configuration context action.
            if (mousePointBulldozers.Count <= 0)
            {
                return;
            }

            if (actingBulldozer?.HasConfigurationContextAction != true)
            {
                return;
            }

            // Two identical configure actions are added, one per input binding, so either binding
            // triggers the same no-op action.
            ConstructionActions.Add(new ConfigureAction(Ctx.Deps.InputActions.GameControls.Configure));
            ConstructionActions.Add(new ConfigureAction(Ctx.Deps.InputActions.GameControls.ConfigureAlternative));
        }

        private void SelectBuilder()
        {
            actingBuilder?.Select();
        }

        private void DeselectBuilder()
        {
            // Casting to MonoBehaviour uses Unity's overloaded null check, so a builder whose
            // component was destroyed is not deselected. A plain ?. check would still call into
            // it.
            if ((MonoBehaviour)actingBuilder != null)
            {
                actingBuilder.Deselect();
            }
        }

        private void SelectBulldozer()
        {
            actingBulldozer?.Select();
        }

        private void DeselectBulldozer()
        {
            if ((MonoBehaviour)actingBulldozer != null)
            {
                actingBulldozer.Deselect();
            }

            // The bulldozer field is reset here, whereas DeselectBuilder leaves actingBuilder in
            // place, so Clear keeps the previous builder.
            actingBulldozer = null;
        }

        protected ConstructionAction PreferredBulldozingAction(IList<ConstructionAction> bulldozerActions)
        {
            // Maps the player's preferred bulldozing setting to an action type; any other setting
            // value throws.
            ConstructionAction.Type preferredBulldozeAction = PlayerSettings.GetPreferredBulldozingAction() switch
            {
                ActionReference.Bulldoze => ConstructionAction.Type.Bulldoze,
                ActionReference.SectionBulldoze => ConstructionAction.Type.SectionBulldoze,
                _ => throw new ArgumentOutOfRangeException()
            };

            // Falls back to the plain Bulldoze action when the preferred type is absent, and
            // returns null for a null list. SingleOrDefault throws if two actions share the
            // searched type.
            return bulldozerActions?.SingleOrDefault(action => action.ActionType == preferredBulldozeAction) ??
                   bulldozerActions?.SingleOrDefault(action =>
                       action.ActionType == ConstructionAction.Type.Bulldoze);
        }

        public virtual void Clear()
        {
            DeselectBulldozer();
            PrimaryAction = null;
            ConstructionActions.Clear();
            // These are the list instances handed to SetContext, so the caller's lists are emptied
            // as well.
            mousePointBulldozers?.Clear();
            gridCellBulldozers?.Clear();
            isCleared = true;
        }

        public override string ToString() =>
            $"{GetType()}:{GridPoint} {actingBuilder?.ToString() ?? "-"}/{actingBulldozer?.ToString() ?? "-"}";

        /// <summary>
        /// Configure action with a fixed input binding set once in the constructor; its result is
        /// always executable, costs nothing and has no construction place.
        /// </summary>
        private class ConfigureAction : ConstructionAction
        {
            public override Type ActionType => Type.Other;

            public override Mode OperationMode => Mode.SingleStage;

            public sealed override InputAction InputAction { get; set; }

            public override string FontIcon => "\uF013";
            public override CachedLocalizedString ActionDescription => Ctx.Deps.LocalizationController.LsConfigure;

            public override ExecutionResult EventualResult => new ExecutionResult(true, null, new Score.Wallet.BalanceChange(0),
                null, null);

            public ConfigureAction(InputAction inputAction)
            {
                InputAction = inputAction;
            }

            public override ExecutionResult ExecuteInternal() => EventualResult;
        }
    }
}
