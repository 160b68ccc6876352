/*
 * Backs the tiers hint message. Every frame it copies the research controller's ignore-tier flag
 * into a checkbox. The checkbox's click handler writes the checkbox state back to that flag, first
 * topping up secondary research tokens to 3 when needed.
 */
using Game;
using Game.Context;
using UIElements;
using UnityEngine;

namespace Mods.EndlessHints.Hints
{
    public class TiersHintMessage : MonoBehaviour
    {
        /// <summary>
        /// Time in minutes in which new contract will be dealt
        /// </summary>
        public double RepeatingInterval => Ctx.Deps.LevelController.StartSettings.ContractRepeatTime.TotalMinutes;

        [SerializeField] private CustomCheckbox unlockTiersCheckbox;

        /// <summary>
        /// Runs every frame, so changes made to the flag elsewhere still show up on the checkbox.
        /// </summary>
        private void Update() =>
            unlockTiersCheckbox.SetIsOnWithoutNotify(Ctx.Deps.ResearchController.IgnoreTierRequirements);

        public void UnlockTiersClicked()
        {
            // top up secondary tokens to 3 if we are short of that
            if (!Ctx.Deps.ResearchController.IgnoreTierRequirements &&
                Ctx.Deps.GameControllers.Wallet.ResearchPointsSecondary < 3 &&
                !Ctx.Deps.ResearchController.HasResearched(ResearchController.Research.FreightAdvancedContracts) &&
                !Ctx.Deps.ResearchController.HasResearched(ResearchController.Research.RegionalContracts))
            {
                // For example, a balance of 1 adds 2 tokens. The top-up happens only while the
                // flag is still off and neither of the two contract researches is done.
                var missingTokens = 3 - Ctx.Deps.GameControllers.Wallet.ResearchPointsSecondary;
                Ctx.Deps.GameControllers.Wallet.AddResearchPointsSecondary(missingTokens, null);
            }

            Ctx.Deps.ResearchController.IgnoreTierRequirements = unlockTiersCheckbox.IsOn;
        }
    }
}
