/*
 * Base type for every construction operation, plus the struct that reports whether an operation
 * can run, its message, its cost and where it applies. Callers use Execute, which hands the action
 * to the construction controller. That controller checks constraints and affordability against
 * EventualResult before it calls the subclass's ExecuteInternal. Subclasses describe themselves
 * through ActionType, OperationMode, a localized description with an optional parameter, an icon
 * and a bound input action.
 */
using System;
using FMODUnity;
using Game.Context;
using Game.Placeables;
using Game.Score;
using Utils;
using UnityEngine;
using UnityEngine.InputSystem;
using UIElements.ActionWheel;
using Object = UnityEngine.Object;
using BalanceChange = Game.Score.Wallet.BalanceChange;

namespace Game.Building
{
    public abstract class ConstructionAction : IExecutableAction
    {
        /// <summary>
        /// Information about what this action does.
        /// </summary>
        public enum Type
        {
            Build,
            Bulldoze,
            SectionBulldoze,
            Grab,
            Cancel,
            EmptyHand,
            Rotate,
            PreviousType,
            NextType,
            Other,
        }

        /// <summary>
        /// Information about the multistage operation type.
        /// </summary>
        public enum Mode
        {
            SingleStage,
            MultiStageStart,
            MultiStageContinuation,
            MultiStageFinish
        }

        /// <summary>
        /// Immutable outcome of an action: Executable says whether it ran or may run, Message
        /// explains a refusal, BalanceChange is what the wallet is charged, and the two model
        /// objects default to null.
        /// </summary>
        public readonly struct ExecutionResult
        {
            public bool Executable { get; }
            public CachedLocalizedString Message { get; }
            public BalanceChange BalanceChange { get; }
            public IModelObject ConstructionPlace { get; }
            public IModelObject Subject { get; }

            public ExecutionResult(bool executable, CachedLocalizedString message, BalanceChange balanceChange, IModelObject constructionPlace = null, IModelObject subject=null)
            {
                Executable = executable;
                Message = message;
                BalanceChange = balanceChange;
                ConstructionPlace = constructionPlace;
                Subject = subject;
            }

            public override string ToString()
            {
                return $"ExecutionResult={Executable}(at={ConstructionPlace} subj={Subject} msg={Message?.GetLocalizedString()})";
            }
        }

        public abstract Type ActionType { get; }
        public abstract Mode OperationMode { get; }
        /// <summary>
        /// The default sounds are resolved from FMOD event paths when each instance is created; the
        /// controller plays them only when they are not null.
        /// </summary>
        public virtual FMODUnity.EventReference SuccessSound { get; } = RuntimeManager.PathToEventReference("event:/Dispatcher board/construction/build");
        public virtual FMODUnity.EventReference ErrorSound { get; } = RuntimeManager.PathToEventReference("event:/Dispatcher board/construction/cannot_build");

        public virtual CachedLocalizedString DescriptionParameter => null;
        public abstract CachedLocalizedString ActionDescription { get; }
        public virtual string FontIcon => null;
        public abstract InputAction InputAction { get; set; }
        /// <summary>
        /// Predicted outcome, read by the controller for its affordability check before
        /// ExecuteInternal runs.
        /// </summary>
        public abstract ExecutionResult EventualResult { get; }

        public ExecutionResult Execute()
        {
            return Ctx.Deps.ConstructionController.Execute(this);
        }

        public void FillActionDescription(Action<string> callback)
        {
            if (DescriptionParameter != null)
            {
                // The parameter is resolved first, its line breaks are replaced by spaces, and it
                // is then passed as the only argument when the description is resolved, so the
                // callback receives the combined text.
                DescriptionParameter.FillLocalizedStringOnce(p => ActionDescription.FillLocalizedStringOnce(callback, new []{p.Replace("\n", " ")}));
            }
            else
            {
                ActionDescription.FillLocalizedStringOnce(callback);
            }
        }

        public abstract ExecutionResult ExecuteInternal();

        public override string ToString()
        {
            // Includes EventualResult, so formatting an action runs its checks.
            return $"{GetType()}({ActionType}/{OperationMode}) {EventualResult}";
        }
    }
}
