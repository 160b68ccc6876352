/*
 * Plays the red contracts hint once its trigger fires. Activation always proceeds because
 * OnTrigger accepts every context. The trigger is cleared after the narration starts, and the
 * trigger's state is saved with the chapter.
 */
using Game.Narrations;
using Game.Story.Triggers;
using Newtonsoft.Json;

namespace Game.Story.Tutorial.EventBasedChapters {
  public class RedContractsHintChapter : TriggerBasedChapter<object> {
    protected override bool DelayedActivationAllowed => false;

    public RedContractsHintChapter() {
      SetTrigger(new RedContractsHintTrigger());
    }

    protected override bool OnTrigger(object context) {
      // Accepts every firing; the trigger alone decides when this chapter activates.
      return true;
    }

    public override void OnActivate() {
      base.OnActivate();
      RunNarration(new NarrationDefinition("red_contracts_hint").Immediately());
      // Cleared after starting the narration, as in the other note chapters.
      trigger.Clear();
    }

    public override SavedChapterState GetSavedState() {
      return new RedContractsHintChapterState(this);
    }

    [System.Serializable]
    public class RedContractsHintChapterState : TriggerBasedChapterState {
      private RedContractsHintChapterState() { }
      public RedContractsHintChapterState(RedContractsHintChapter item) : base(item) {
        // Wraps the trigger's own saved state so Load can restore it through LoadBase.
        trigger = new RedContractsHintTrigger.RedContractsHintTriggerState((RedContractsHintTrigger)item.trigger);
      }

      public override Chapter Load() {
        var chapter = new RedContractsHintChapter();
        LoadBase(chapter);
        return chapter;
      }
    }
  }
}
