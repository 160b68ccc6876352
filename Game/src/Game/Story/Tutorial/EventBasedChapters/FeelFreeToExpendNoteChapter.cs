/*
 * Plays the "feel_free_to_expend" narration as soon as the chapter activates, and toggles hints
 * when that narration stops. Registering the chapter clears the hints controller's DoNotShowAgain
 * flag. The narration-stopped handler is attached on activation or on load as active, and detached
 * in OnDestroy.
 */
using Game.Context;
using Game.Narrations;
using Newtonsoft.Json;

namespace Game.Story.Tutorial.EventBasedChapters {
  public class FeelFreeToExpendNoteChapter : NarrativeChapter {
    public override bool ShouldActivate => true;
    public override int LevelOfPriority => 0;

    protected override void AfterActivationOrLoadAsActive() {
      base.AfterActivationOrLoadAsActive();
      // Subscribed here rather than in OnActivate so that a chapter loaded while already active
      // also reacts; OnDestroy removes it.
      Ctx.Deps.EventManager.NarrationStopped += OnNarrationStopped;
    }

    private void OnNarrationStopped(Narration narration) {
      // Every narration stop passes through here, so the voiceover name filters for this chapter's
      // own narration.
      if (narration.Voiceover.Equals("feel_free_to_expend")) {
        Ctx.Deps.GameControllers.HintsController.ToggleHints();
      }
    }

    public override void OnRegister() {
      base.OnRegister();
      // Cleared on registration so the hints can be shown again.
      Ctx.Deps.GameControllers.HintsController.DoNotShowAgain = false;
    }

    public override void OnActivate() {
      base.OnActivate();
      RunNarration(new NarrationDefinition("feel_free_to_expend").Immediately());
    }

    public override void OnDestroy() {
      base.OnDestroy();
      Ctx.Deps.EventManager.NarrationStopped -= OnNarrationStopped;
    }

    public override SavedChapterState GetSavedState() {
      return new FeelFreeToExpendNoteChapterState(this);
    }

    [System.Serializable]
    public class FeelFreeToExpendNoteChapterState : SavedNarrativeChapterState {
      private FeelFreeToExpendNoteChapterState() { }
      public FeelFreeToExpendNoteChapterState(FeelFreeToExpendNoteChapter item) : base(item) { }

      public override Chapter Load() {
        var chapter = new FeelFreeToExpendNoteChapter();
        LoadBase(chapter);
        return chapter;
      }
    }
  }
}
