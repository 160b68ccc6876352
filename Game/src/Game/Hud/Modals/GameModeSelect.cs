/*
 * Each game mode option closes the modal and starts a new game: timetable raises LevelCompleted
 * then loads the tutorial, endless loads prague with default settings.
 */
using Game.Level;

namespace Game.Hud.Modals
{
    public class GameModeSelect : AbstractModal
    {
        public void TimetableSelected()
        {
            Hide();
            Game.Context.Ctx.Deps.EventManager.TriggerEvent(Game.Context.Ctx.Deps.EventManager.LevelCompleted, Game.Context.Ctx.Deps.LevelController.CurrentLevel);
            Game.Context.Ctx.Deps.GameController.StartNewGame(Storage.Tutorial, "automaticRoutingTutorial", null);
        }

        public void EndlessSelected()
        {
            Hide();
            Game.Context.Ctx.Deps.GameController.StartNewGame(Storage.Main, "prague", new DefaultSettings());
        }
    }
}
