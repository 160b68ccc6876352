/*
 * Shows the experience-points hint whenever points are awarded and the primary research balance
 * has reached 5. It also provides the message button that closes hints and opens the system
 * upgrades menu. The award handler is attached in OnRegistered and detached in OnUnregistered.
 */
using Game;
using Game.Context;
using Game.Hints;
using UnityEngine;
using Utils;

namespace Mods.EndlessHints.Hints
{
    public class ExperiencePointsHint : AbstractHint
    {
        public CachedLocalizedString MenuTitle;


        public override string Id { get; } = "ExperiencePointsHint";

        public override CachedLocalizedString Title
        => new CachedLocalizedString(Ctx.Deps.GameControllers.LocalizationController.TutorialTableReference,
            "hints_experience_points_title");

        public override string Icon { get; } = "\uF238";

        public override string MessageAddress
            => "Assets/Mods/EndlessHints/Prefabs/Experience Points Hint Message.prefab";


        public ExperiencePointsHint(HintsController hintsController) : base(hintsController)
        {
        }

        public override void OnRegistered()
        {
            base.OnRegistered();
            Ctx.Deps.EventManager.ExperiencePointsAwarded += OnExperiencePointsAwarded;
        }

        public override void OnUnregistered()
        {
            base.OnUnregistered();
            Ctx.Deps.EventManager.ExperiencePointsAwarded -= OnExperiencePointsAwarded;
        }

        /// <summary>
        /// The research type and both integers are ignored; only the current primary research
        /// balance decides.
        /// </summary>
        private void OnExperiencePointsAwarded(
            ResearchController.ResearchType f,
            int __,
            int ___
        )
        {
            // The threshold is inclusive: a balance of 4 shows nothing, while 5 or more shows the
            // hint on every award.
            if (Ctx.Deps.GameControllers.Wallet.ResearchPointsPrimary >= 5)
            {
                HintsController.ShowHint(Id, priority: false);
            }
        }
    }

    public class ExperiencePointsHintMessage : MonoBehaviour
    {
        public void SystemUpgradesClicked()
        {
            // Hints are closed before the upgrades menu opens, and no research item is passed to
            // it.
            Ctx.Deps.GameControllers.HintsController.CloseHints();
            Ctx.Deps.MenuController.ShowSystemUpgrades((ResearchController.ResearchItem)null);
        }
    }
}
