/*
 * Shows the offered-contracts hint at level start only when a save made before version 1.12.0 is
 * loaded into an Economy level. New games, other scoring models and newer saves are skipped. The
 * listener is added on registration and removed on unregistration.
 */
using Game;
using Game.Context;
using Game.Hints;
using Game.Level;
using UnityEngine;
using Utils;

namespace Mods.EndlessHints.Hints
{
    public class OfferedContractsHint : AbstractHint
    {
        public override string Id { get; } = "OfferedContractsHint";

        public override CachedLocalizedString Title
        => new CachedLocalizedString(Ctx.Deps.GameControllers.LocalizationController.TutorialTableReference,
            "hints_offered_contracts_title");

        public override string Icon { get; } = "\uE178";
        public override string MessageAddress =>
            "Assets/Mods/EndlessHints/Prefabs/Offered Contracts Hint Message.prefab";

        public OfferedContractsHint(HintsController hintsController) : base(hintsController)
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
            // A null save and a null version both end here, so the later direct read of
            // LoadedSave.GameVersion only runs once a save with a version is present.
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

            // Only strictly older saves get the hint: "1.11.9" compares below and shows it, while
            // "1.12.0" returns here.
            if (StringUtils.CompareVersions(Ctx.Deps.GameController.LoadedSave.GameVersion, "1.12.0") >= 0)
            {
                return;
            }


            HintsController.ShowHint(Id, priority: true);
        }
    }

    public class OfferedContractsHintMessage : MonoBehaviour
    {
    }
}
