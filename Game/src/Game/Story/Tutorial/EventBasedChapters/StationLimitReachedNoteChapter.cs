/*
 * Reusable chapter at priority 0 that plays the station-limit note each time its trigger fires. It
 * accepts every trigger context and clears the trigger after starting the narration.
 */
using Game.Narrations;
using Game.Story.Triggers;
using Newtonsoft.Json;

namespace Game.Story.Tutorial.EventBasedChapters {
  public class StationLimitReachedNoteChapter : TriggerBasedChapter<object> {
    public override int LevelOfPriority => 0;
    protected override bool DelayedActivationAllowed => false;
    /// <summary>
    /// Reusable, so the note can play again each time the limit is reached.
    /// </summary>
    public override bool Reusable => true;

    public StationLimitReachedNoteChapter() {
      SetTrigger(new StationLimitReachedTrigger());
    }

    protected override bool OnTrigger(object context) {
      // Any firing activates the chapter.
      return true;
    }

    public override void OnActivate() {
      base.OnActivate();
      RunNarration(new NarrationDefinition("station_limit_reached_note").Immediately());
      // Cleared once the note is running.
      trigger.Clear();
    }

    public override SavedChapterState GetSavedState() {
      return new StationLimitReachedNoteChapterState(this);
    }

    [System.Serializable]
    public class StationLimitReachedNoteChapterState : TriggerBasedChapterState {
      private StationLimitReachedNoteChapterState() { }
      /// <summary>
      /// No chapter-specific fields are saved; Load rebuilds a fresh chapter and restores the base
      /// state.
      /// </summary>
      public StationLimitReachedNoteChapterState(StationLimitReachedNoteChapter item) : base(item) {}

      public override Chapter Load() {
        var chapter = new StationLimitReachedNoteChapter();
        LoadBase(chapter);
        return chapter;
      }
    }
  }
}
