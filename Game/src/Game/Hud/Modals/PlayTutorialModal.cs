/*
 * Asks whether to start a tutorial level, identified by a storage and id that Show stores for
 * YesClicked. In play mode the current game is saved first, unless the running level is itself a
 * mini tutorial. That save's file name then goes into the tutorial's start settings. In any other
 * mode the editor saves its level and the tutorial starts from the editor.
 */
using System;
using System.Linq;
using Game.Context;
using Game.Level;

namespace Game.Hud.Modals
{
    public class PlayTutorialModal : AbstractModal
    {
        private Storage storage;
        private String tutorialId;

        public void Show(Game.Level.Storage storage, string tutorialId)
        {
            this.storage = storage;
            this.tutorialId = tutorialId;
            Show();
        }

        public void YesClicked()
        {
            LevelDefinition levelDefinition = Ctx.Deps.StorageController.GetLevelDefinition(storage, tutorialId);
            if (Ctx.Deps.CurrentMode == GameMode.Play)
            {
                if (Ctx.Deps.LevelController.CurrentLevel.LevelScript is MiniTutorialLevelScript)
                {
                    // Inside a mini tutorial no new save is made; the first entry from GetSaves is
                    // reused, or null if there is none.
                    StartTutorial(levelDefinition, Ctx.Deps.StorageController.GetSaves().FirstOrDefault()?.FileName);
                }
                else
                {
                    // StartTutorial runs only once the save reports its name through this
                    // callback.
                    Ctx.Deps.GameController.SaveGameAndWait("before tutorial", saveName => StartTutorial(levelDefinition, saveName));
                }
            }
            else
            {
                StartTutorial(levelDefinition);
            }

            // Hide runs right away, possibly before the save callbacks here or in StartTutorial
            // have fired.
            Hide();
        }

        private void StartTutorial(LevelDefinition levelDefinition, string previousSaveFileName = null)
        {
            if (Ctx.Deps.CurrentMode == GameMode.Play)
            {
                MapStartSettings mapStartSettingf = new MapStartSettings.MapSettingsBuilder().PreviousSave(previousSaveFileName).Build();
                SceneController.Instance.StartNewGameWithoutReloadingScene(levelDefinition, mapStartSettingf, true);
            }
            else
            {
                // CurrentMode is checked again here, so the branch follows the mode at the time
                // StartTutorial runs, after any save has finished.
                Ctx.Deps.EditorController.SaveAndWait(false, () =>
                {
                    MapStartSettings mapStartSettingg = new MapStartSettings.MapSettingsBuilder().FromEditor().Build();
                    SceneController.Instance.StartNewGameWithoutReloadingScene(levelDefinition, mapStartSettingg, true);
                });
            }
        }

        public void NoClicked()
        {
            Hide();
        }
    }
}
