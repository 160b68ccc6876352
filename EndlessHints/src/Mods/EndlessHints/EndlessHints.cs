/*
 * Registers this mod's hints for Endless levels. OnContextChanged runs first: on entering Play
 * mode it keeps the controllers and hooks LevelStarted to the event raised before a level starts.
 * LevelStarted skips non-Economy levels and the editor, and registers the welcome, contract and
 * experience hints. It adds the Happy Passengers hint only when that DLC is owned, and three more
 * hints when the checked game version is at most 1.17.0.
 */
using System.Threading.Tasks;
using Game;
using Game.Context;
using Game.Hints;
using Game.Level;
using Game.Mod;
using Mods.EndlessHints.Hints;
using UnityEngine;
using Utils;

namespace Mods.EndlessHints
{
    public class EndlessHints : AbstractMod
    {
        /// <summary>
        /// Set only when the context becomes Play; LevelStarted reads it, so it relies on
        /// OnContextChanged having run first.
        /// </summary>
        private IControllers deps;

        public override CachedLocalizedString Title => "Endless Hints";

        public override CachedLocalizedString Description
            => "Useful hints for the Endless Game Mode.";

        public override async Task OnContextChanged(IControllers dependencies)
        {
            Debug.Log("Context changed: " + dependencies.CurrentMode);
            if (dependencies.CurrentMode == GameMode.Play)
            {
                deps = dependencies;
                Ctx.Deps.EventManager.BeforeLevelStarted += LevelStarted;
            }

            await Task.Yield();
        }

        private void LevelStarted(Level level)
        {
            if (level.LevelDefinition.ScoringModel != ScoringModel.Economy ||
                deps.CurrentMode == GameMode.Editor)
            {
                return;
            }

            deps.GameControllers.HintsController.RegisterHint(new WelcomeHint(deps.GameControllers.HintsController));
            deps.GameControllers.HintsController.RegisterHint(new ContractHint(deps.GameControllers.HintsController));
            deps.GameControllers.HintsController.RegisterHint(
                new ExperiencePointsHint(deps.GameControllers.HintsController));
            if (deps.ModController.IsDlcOwned(ModController.Dlc.HappyPassengers))
            {
                deps.GameControllers.HintsController.RegisterHint(new HappyPassengersDLCHint(deps.GameControllers
                    .HintsController));
            }

            // Uses the loaded save's version, falling back to the level definition's version when
            // there is no save. CompareVersions <= 0 includes equality: "1.17.0" registers these
            // hints, "1.18.0" does not.
            if (StringUtils.CompareVersions(Ctx.Deps.GameController.LoadedSave?.GameVersion ?? level.LevelDefinition.GameVersion, "1.17.0") <= 0)
            {
                deps.GameControllers.HintsController.RegisterHint(new OfferedContractsHint(deps.GameControllers
                    .HintsController));
                deps.GameControllers.HintsController.RegisterHint(new TiersHint(deps.GameControllers
                    .HintsController));
                deps.GameControllers.HintsController.RegisterHint(new TrialTrainHint(deps.GameControllers
                    .HintsController));
            }
        }
    }
}
