/*
 * Shows the Endless welcome hint once the hints controller has been initialized, provided a hint
 * may be shown at that moment; it subscribes to no events.
 */
using Game;
using Game.Context;
using Game.Hints;
using Utils;

namespace Mods.EndlessHints.Hints
{
    public class WelcomeHint : AbstractHint
    {
        public override string Id { get; } = "EndlessWelcome";

        public override CachedLocalizedString Title
        => new CachedLocalizedString(Ctx.Deps.GameControllers.LocalizationController.TutorialTableReference,
            "endless_welcome_title");

        public override string Icon { get; } = "\uF890";

        public override string MessageAddress
            => "Assets/Mods/EndlessHints/Prefabs/Welcome Hint Message.prefab";

        public WelcomeHint(HintsController hintsController) : base(hintsController)
        {
        }

        public override void OnControllerInitialized()
        {
            base.OnControllerInitialized();

            // If no hint can be shown at initialization, this method does not try again later.
            if (!HintsController.CanShowHint())
            {
                return;
            }

            HintsController.ShowHint(Id, priority: false);
        }
    }
}
