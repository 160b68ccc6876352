/*
 * Plays the story_s2_p1 voiceover when its TimerTrigger fires and, once finished, queues
 * StoryS2P2Chapter, continuing the timed story chain. Like the other parts, it saves only the
 * trigger state. That state is restored through LoadBase onto a chapter built without a timer.
 */
using Game.Context;
using Game.Narrations;
using Game.Story.Triggers;
using Newtonsoft.Json;
using System;

namespace Game.Story.Tutorial.EventBasedChapters {
  /// <summary>
  /// Story chapter fired by its timer; finishing it queues the second part.
  /// </summary>
  public class StoryS2P1Chapter : TriggerBasedChapter<object> {
    protected override bool DelayedActivationAllowed => false;
    public override int LevelOfPriority => 0;

    protected override bool OnTrigger(object context) {
      return true;
    }

    /// <summary>
    /// Load calls this with no argument, so timer is null there, and LoadBase is given the saved
    /// trigger state afterwards.
    /// </summary>
    public StoryS2P1Chapter(Timer timer = null) {
      SetTrigger(new TimerTrigger(timer));
    }

    public override void OnActivate() {
      base.OnActivate();
      RunNarration(new NarrationDefinition("story_s2_p1").Immediately());
      trigger.Clear();
    }

    public override void OnFinish() {
      base.OnFinish();
      // Queues the next part after 15 minutes plus 2 more.
      Ctx.Deps.StoryController.RegisterChapter(new StoryS2P2Chapter(new Timer(TimeSpan.FromMinutes(15), TimeSpan.FromMinutes(2))));
    }

    public override SavedChapterState GetSavedState() {
      return new StoryS2P1ChapterState(this);
    }

    [System.Serializable]
    public class StoryS2P1ChapterState : TriggerBasedChapterState {
      private StoryS2P1ChapterState() { }
      public StoryS2P1ChapterState(StoryS2P1Chapter item) : base(item) {
        trigger = new TimerTrigger.TimerTriggerState((TimerTrigger)item.trigger);
      }

      public override Chapter Load() {
        // Built with a null timer; LoadBase then applies the saved base and trigger state to it.
        var chapter = new StoryS2P1Chapter();
        LoadBase(chapter);
        return chapter;
      }
    }
  }
}
