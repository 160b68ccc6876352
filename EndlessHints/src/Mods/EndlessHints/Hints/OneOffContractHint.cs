/*
 * Shows a hint after a contract is accepted, if the hints controller allows hints and the
 * contract's MaxCount is 1, and never forces it. OnRegistered attaches the handler to
 * ContractAccepted and OnUnregistered detaches it, so the handler reacts only while the hint is
 * registered with the controller passed to the constructor.
 */
using Game;
using Game.Context;
using Game.Contract;
using Game.Hints;
using UnityEngine;
using Utils;

namespace Mods.EndlessHints.Hints
{
    /// <summary>
    /// Shown when an accepted contract can only be fulfilled once.
    /// </summary>
    public class OneOffContractHint : AbstractHint
    {
        public CachedLocalizedString MenuTitle;


        public override string Id { get; } = "OneOffContractHint";

        public override CachedLocalizedString Title
        => new CachedLocalizedString(Ctx.Deps.GameControllers.LocalizationController.TutorialTableReference,
            "hints_oneoff_title");

        public override string Icon { get; } = "\uF061";

        public override string MessageAddress =>
            "Assets/Mods/EndlessHints/Prefabs/OneOff Contract Hint Message.prefab";

        public OneOffContractHint(HintsController hintsController) : base(hintsController)
        {
        }

        public override void OnRegistered()
        {
            base.OnRegistered();
            Ctx.Deps.EventManager.ContractAccepted += OnContractAccepted;
        }

        public override void OnUnregistered()
        {
            base.OnUnregistered();
            Ctx.Deps.EventManager.ContractAccepted -= OnContractAccepted;
        }

        private void OnContractAccepted(Contract contract)
        {
            // A refusing controller makes the method return before the contract is read, so
            // ShowHint is not called for any contract then.
            if (!HintsController.CanShowHint())
            {
                return;
            }

            // MaxCount of 1 marks a one-off contract; recurring contracts skip this hint.
            if (contract.MaxCount == 1)
            {
                HintsController.ShowHint(Id, priority: false);
            }
        }
    }
}
