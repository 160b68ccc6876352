/*
 * Story chapter that plays the "story_s1_p1" narration after a CycleFinishedTrigger built with 1
 * and the given timer fires. Unlike the other chapters here, it allows delayed activation. When it
 * finishes, it destroys its trigger and registers SwitchBuiltChapter, which chains the story
 * onward.
 */
using Game.Context;
using Game.Narrations;
using Game.Story.Triggers;
using Newtonsoft.Json;

namespace Game.Story.Tutorial.EventBasedChapters {
  public class StoryS1P1Chapter : TriggerBasedChapter<bool> {
    public override int LevelOfPriority => 0;
    protected override bool DelayedActivationAllowed => true;

    public StoryS1P1Chapter(Timer timer) : this() {
      // The timer is handed to the cycle trigger together with the count of 1.
      SetTrigger(new CycleFinishedTrigger(1, timer));
    }
    /// <summary>
    /// Used by Load; it sets no trigger itself.
    /// </summary>
    private StoryS1P1Chapter() { }

    protected override bool OnTrigger(bool context) {
      return true;
    }

    public override void OnActivate() {
      base.OnActivate();
      RunNarration(new NarrationDefinition("story_s1_p1").Immediately());
      trigger.Clear();
    }

    public override void OnFinish() {
      base.OnFinish();
      // The trigger is destroyed rather than just cleared, since this chapter does not run again.
      trigger.Destroy();
      // Registers the next story chapter.
      Ctx.Deps.StoryController.RegisterChapter(new SwitchBuiltChapter());
    }

    public override SavedChapterState GetSavedState() {
      return new StoryS1P1ChapterState(this);
    }

    [System.Serializable]
    public class StoryS1P1ChapterState : TriggerBasedChapterState {
      private StoryS1P1ChapterState() { }
      public StoryS1P1ChapterState(StoryS1P1Chapter item) : base(item) {
        trigger = new CycleFinishedTrigger.CycleFinishedTriggerState((CycleFinishedTrigger)item.trigger);
      }

      public override Chapter Load() {
        var chapter = new StoryS1P1Chapter();
        LoadBase(chapter);
        return chapter;
      }
    }
  }
}
