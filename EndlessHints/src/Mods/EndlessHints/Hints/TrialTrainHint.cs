/*
 * Shows the trial-train hint at the start of Economy levels, except the level whose Uuid is
 * "prague". It shows when the last played Endless version stored in player settings is empty or
 * older than 1.17.0. Otherwise it shows only for a loaded save made before 1.17.0. The level-start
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
    public class TrialTrainHint : AbstractHint
    {
        public override string Id { get; } = "TrialTrainHint";

        public override CachedLocalizedString Title
        => new CachedLocalizedString(Ctx.Deps.GameControllers.LocalizationController.TutorialTableReference,
            "hints_trial_train_title");

        public override string Icon { get; } = "\uF492";

        public override string MessageAddress =>
            "Assets/Mods/EndlessHints/Prefabs/Trial Train Hint Message.prefab";

        public TrialTrainHint(HintsController hintsController) : base(hintsController)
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
            if (Ctx.Deps.LevelController.CurrentLevel.LevelDefinition.ScoringModel != ScoringModel.Economy)
            {
                // Skip non Endless campaign levels 
                return;
            }

            if (Ctx.Deps.LevelController.CurrentLevel.LevelDefinition.Uuid == "prague")
            {
                // skip prague
                return;
            }

            var lastPlayedEndlessVersion = PlayerSettings.GetLastPlayedEndlessVersion();
            // This runs before the new-game check, so an empty or older stored version shows the
            // hint even when no save is loaded. For example, "1.16.2" shows the hint and returns
            // here.
            if (lastPlayedEndlessVersion == string.Empty
                || StringUtils.CompareVersions(lastPlayedEndlessVersion, "1.17.0") < 0)
            {
                HintsController.ShowHint(Id, priority: true);
                return;
            }

            if (Ctx.Deps.GameController.LoadedSave?.GameVersion == null)
            {
                // Started new game
                return;
            }

            // Reached only when the stored version is at least 1.17.0; then a save at "1.15.0"
            // shows the hint, and one at "1.17.0" or later does not.
            if (StringUtils.CompareVersions(Ctx.Deps.GameController.LoadedSave.GameVersion, "1.17.0") >= 0)
            {
                return;
            }


            HintsController.ShowHint(Id, priority: true);
        }
    }

    public class TrialTrainHintMessage : MonoBehaviour
    {
    }
}
