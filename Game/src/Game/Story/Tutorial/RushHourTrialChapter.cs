/*
 * Sends the player from the current map to the rush hour trial level and finishes once the game
 * comes back flagged as passed. On activation the game is saved, and the save name and completion
 * arrive through two callbacks. OnFixedUpdateCall waits for the save to finish, then starts the
 * trial level with that save as its previous save and the continuation flag RushHourTrial.
 * newGameStarted is not part of the saved state, so each fresh instance can start the level once.
 */
using System;
using Game.Level;
using Game.Context;
using Utils;
using Game.Story.Tutorial.EventBasedChapters;

namespace Game.Story.Tutorial {
  public class RushHourTrialChapter : Chapter {
    private string? saveName = null;
    private bool saveDone = false;
    private bool newGameStarted = false;

    public override bool ShouldActivate => true; // Activates right away

    public override int LevelOfPriority => 0;

    /// <summary>
    /// True only when the level's start settings carry exactly this flag. When there are no start
    /// settings, the null-conditional yields null and the result is false.
    /// </summary>
    private bool RushHourPassed
      => Ctx.Deps.LevelController.StartSettings?.ContinuationFlag == "RushHourPassed";

    public override void OnActivate() {
      base.OnActivate();
      // The first callback records the save name. The second sets saveDone, which unblocks
      // OnFixedUpdateCall.
      Ctx.Deps.GameController.SaveGameAndWait("Before Rush Hour Trial", saveName => { this.saveName = saveName; }, saveName => { saveDone = true; });
    }

    public override bool IsFinished() => RushHourPassed;

    public override void OnFixedUpdateCall() {
      base.OnFixedUpdateCall();
      // Each guard returns early, so the level starts only after the save is done, only if the
      // trial is not yet passed, and only once per instance.
      if (RushHourPassed) return;
      if (!saveDone) return;
      if (newGameStarted) return;

      var mapSettings = new MapStartSettings.MapSettingsBuilder()
                        .PreviousSave(saveName!)
                        .ContinuationFlag("RushHourTrial")
                        .Build();

      var definition = Ctx.Deps.StorageController.GetLevelDefinition(Storage.Main, "prague-waves");
      SceneController.Instance.StartNewGameWithoutReloadingScene(definition, mapSettings, true);
      newGameStarted = true;
    }

    public override void OnFinish() {
      base.OnFinish();

      Ctx.Deps.StoryController.RegisterChapter(new StoryS9P2Chapter());
    }

    public override SavedChapterState GetSavedState() => new StoryS8P6ChapterState(this);

    [Serializable]
    public class StoryS8P6ChapterState : SavedChapterState {
      private string? saveName = null;

      private StoryS8P6ChapterState() { }

      public StoryS8P6ChapterState(RushHourTrialChapter item) : base(item) {
        saveName = item.saveName;
      }

      public override Chapter Load() {
        var chapter = new RushHourTrialChapter();
        LoadBase(chapter);
        chapter.saveName = saveName;
        // The save counts as done whenever a save name was stored. A state captured before the
        // name callback ran therefore loads with saveDone false.
        chapter.saveDone = saveName != null;
        return chapter;
      }
    }
  }
}
