/*
 * Forces the tiers hint at level start for endless levels loaded from older saves. OnRegistered
 * starts listening to LevelStarted and OnUnregistered stops, so the check runs on each level start
 * while the hint is registered. The handler returns for a new game, for a scoring model other than
 * Economy, or for a save that is not old enough, and otherwise calls ShowHint with priority.
 * Nothing records that it was shown, so it repeats on each matching start.
 */
using Game;
using Game.Context;
using Game.Hints;
using Game.Level;
using UnityEngine;
using Utils;

namespace Mods.EndlessHints.Hints
{
    /// <summary>
    /// Forced on endless levels from saves older than 1.16.0; new games skip it.
    /// </summary>
    public class TiersHint : AbstractHint
    {
        public override string Id { get; } = "TiersHint";

        public override CachedLocalizedString Title
        => new CachedLocalizedString(Ctx.Deps.GameControllers.LocalizationController.TutorialTableReference,
            "hints_tiers_title");

        public override string Icon { get; } = "\uF238";
        public override string MessageAddress =>
            "Assets/Mods/EndlessHints/Prefabs/Tiers Hint Message.prefab";

        public TiersHint(HintsController hintsController) : base(hintsController)
        {
        }

        public override void OnRegistered()
        {
            base.OnRegistered();
            Ctx.Deps.EventManager.StartListening(Ctx.Deps.EventManager.LevelStarted, OnLevelStarted, false);
        }

        public override void OnUnregistered()
        {
            base.OnUnregistered();
            Ctx.Deps.EventManager.StopListening(Ctx.Deps.EventManager.LevelStarted, OnLevelStarted);
        }

        private void OnLevelStarted(object[] arg0)
        {
            // The null check runs first, so the version comparison below can read
            // LoadedSave.GameVersion directly without a null-conditional.
            if (Ctx.Deps.GameController.LoadedSave?.GameVersion == null)
            {
                // Started new game
                return;
            }

            if (Ctx.Deps.LevelController.CurrentLevel.LevelDefinition.ScoringModel != ScoringModel.Economy)
            {
                // Skip non Endless campaign levels 
                return;
            }

            // "1.15.x" saves show the hint; "1.16.0" and later return.
            if (StringUtils.CompareVersions(Ctx.Deps.GameController.LoadedSave.GameVersion, "1.16.0") >= 0)
            {
                return;
            }


            HintsController.ShowHint(Id, priority: true);
        }
    }
}
