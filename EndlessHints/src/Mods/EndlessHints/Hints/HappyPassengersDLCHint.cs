/*
 * Shows the Happy Passengers hint once, at the start of an Economy level, when the level's start
 * settings enable Happy Passengers and disable the narrated story. A player setting records that
 * the hint was shown, so later level starts skip it. The level-start listener is added in
 * OnRegistered and removed in OnUnregistered.
 */
using Game;
using Game.Context;
using Game.Hints;
using Game.Level;
using UnityEngine;
using Utils;

namespace Mods.EndlessHints.Hints
{
    public class HappyPassengersDLCHint : AbstractHint
    {
        public CachedLocalizedString MenuTitle;


        public override string Id { get; } = "HappyPassengersDLCHint";

        public override CachedLocalizedString Title
        => new CachedLocalizedString(Ctx.Deps.GameControllers.LocalizationController.TutorialTableReference,
            "hints_happy_passengers_title");

        public override string Icon { get; } = "\uF118";

        public override string MessageAddress
            => "Assets/Mods/EndlessHints/Prefabs/Happy Passengers DLC Hint Message.prefab";

        public HappyPassengersDLCHint(HintsController hintsController) : base(hintsController)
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

            // Both conditions must hold, Happy Passengers on and narrated story off; otherwise
            // nothing is shown and nothing is recorded.
            if (!Ctx.Deps.LevelController.StartSettings.HappyPassengersEnabled ||
                Ctx.Deps.LevelController.StartSettings.NarratedStoryEnabled)
            {
                return;
            }

            if (PlayerSettings.GetHappyPassengersHintShown())
            {
                return;
            }

            // The shown flag is written after ShowHint, so the hint appears at most once per
            // stored setting; on any later start the check above returns early.
            HintsController.ShowHint(Id, priority: true);
            PlayerSettings.SetHappyPassengersHintShown(true);
        }
    }

    public class HappyPassengersDLCHintMessage : MonoBehaviour
    {
    }
}
