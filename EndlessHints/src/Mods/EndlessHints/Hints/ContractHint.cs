/*
 * Shows the recurrent-contract hint each time the player accepts a contract, as long as the hints
 * controller allows a hint at that moment. The event subscription lasts only from OnRegistered to
 * OnUnregistered.
 */
using Game;
using Game.Context;
using Game.Contract;
using Game.Hints;
using Utils;

namespace Mods.EndlessHints.Hints
{
    public class ContractHint : AbstractHint
    {
         public override string Id { get; } = "RecurrentContractHint";

        public override CachedLocalizedString Title
        => new CachedLocalizedString(Ctx.Deps.GameControllers.LocalizationController.TutorialTableReference,
            "hints_recurrent_title");

        public override string Icon { get; } = "\uF364";

        public override string MessageAddress
            => "Assets/Mods/EndlessHints/Prefabs/Recurrent Contract Hint Message.prefab";

        public ContractHint(HintsController hintsController) : base(hintsController)
        {
        }

        public override void OnRegistered()
        {
            base.OnRegistered();
            // Paired with the removal in OnUnregistered, so the handler stops firing once the hint
            // is unregistered.
            Ctx.Deps.EventManager.ContractAccepted += OnContractAccepted;
        }

        public override void OnUnregistered()
        {
            base.OnUnregistered();
            Ctx.Deps.EventManager.ContractAccepted -= OnContractAccepted;
        }

        private void OnContractAccepted(Contract contract)
        {
            // When CanShowHint is false, this acceptance is ignored, and a later accepted contract
            // gets another chance.
            if (!HintsController.CanShowHint())
            {
                return;
            }

            HintsController.ShowHint(Id, priority: false);
        }
    }
}
