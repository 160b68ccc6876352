/*
 * Plays the sink note narration when its trigger fires. Every trigger context is accepted, and the
 * trigger is cleared once the narration starts.
 */
using Game.Narrations;
using Game.Story.Triggers;
using Newtonsoft.Json;

namespace Game.Story.Tutorial.EventBasedChapters {
  public class SinkNoteChapter : TriggerBasedChapter<object> {
    public SinkNoteChapter() {
      SetTrigger(new SinkNoteTrigger());
    }

    protected override bool DelayedActivationAllowed => false;

    protected override bool OnTrigger(object context) {
      // No condition on the context; the trigger alone controls activation.
      return true;
    }

    public override void OnActivate() {
      base.OnActivate();
      // Played immediately, then the trigger is cleared.
      RunNarration(new NarrationDefinition("sink_note").Immediately());
      trigger.Clear();
    }

    public override SavedChapterState GetSavedState() {
      return new SinkNoteChapterState(this);
    }

    [System.Serializable]
    public class SinkNoteChapterState : TriggerBasedChapterState {
      private SinkNoteChapterState() { }
      /// <summary>
      /// Only the base state is saved; nothing chapter-specific is stored.
      /// </summary>
      public SinkNoteChapterState(SinkNoteChapter item) : base(item) { }

      public override Chapter Load() {
        var chapter = new SinkNoteChapter();
        LoadBase(chapter);
        return chapter;
      }
    }
  }
}
