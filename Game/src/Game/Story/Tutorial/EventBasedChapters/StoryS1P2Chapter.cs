/*
 * Plays the story_s1_p2 voiceover once its timer trigger fires, then registers StoryS2P1Chapter,
 * so each finished part queues the next in a timed chain. Saving keeps only the trigger's state.
 * Load rebuilds the chapter with no timer and hands the saved trigger state to LoadBase.
 */
using Game.Context;
using Game.Narrations;
using Game.Story.Triggers;
using Newtonsoft.Json;
using System;

namespace Game.Story.Tutorial.EventBasedChapters {
  /// <summary>
  /// Story chapter fired by its timer; a null timer is accepted and is what Load passes.
  /// </summary>
  public class StoryS1P2Chapter : TriggerBasedChapter<object> {
    protected override bool DelayedActivationAllowed => false;
    public override int LevelOfPriority => 0;
    /// <summary>
    /// SetTrigger runs on every construction, including the timerless one that Load uses, so a
    /// TimerTrigger instance always exists.
    /// </summary>
    public StoryS1P2Chapter(Timer timer = null) {
      SetTrigger(new TimerTrigger(timer));
    }

    /// <summary>
    /// There is no extra condition: the chapter accepts every firing of its trigger.
    /// </summary>
    protected override bool OnTrigger(object context) {
      return true;
    }

    public override void OnActivate() {
      base.OnActivate();
      RunNarration(new NarrationDefinition("story_s1_p2").Immediately());
      trigger.Clear();
    }

    public override void OnFinish() {
      base.OnFinish();
      // Queues the next part after 20 minutes plus 5 more.
      Ctx.Deps.StoryController.RegisterChapter(new StoryS2P1Chapter(new Timer(TimeSpan.FromMinutes(20), TimeSpan.FromMinutes(5))));
    }

    public override SavedChapterState GetSavedState() {
      return new StoryS1P2ChapterState(this);
    }

    [System.Serializable]
    public class StoryS1P2ChapterState : TriggerBasedChapterState {
      private StoryS1P2ChapterState() { }
      public StoryS1P2ChapterState(StoryS1P2Chapter item) : base(item) {
        // The cast relies on the constructor having set a TimerTrigger.
        trigger = new TimerTrigger.TimerTriggerState((TimerTrigger)item.trigger);
      }

      public override Chapter Load() {
        var chapter = new StoryS1P2Chapter();
        LoadBase(chapter);
        return chapter;
      }
    }
  }
}
