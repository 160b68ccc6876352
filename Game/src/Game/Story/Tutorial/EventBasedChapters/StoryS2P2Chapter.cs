/*
 * Plays the story_s2_p2 voiceover when its TimerTrigger fires and, once finished, registers a
 * ReachTierChapter goal, ending this run of timed story parts. Only the trigger state is saved.
 * Load builds a timerless chapter and passes it to LoadBase to restore that state.
 */
using System;
using Game.Context;
using Game.Narrations;
using Game.Story.Triggers;
using Newtonsoft.Json;

namespace Game.Story.Tutorial.EventBasedChapters {
  /// <summary>
  /// Story chapter that queues the green research tier goal when it ends.
  /// </summary>
  public class StoryS2P2Chapter : TriggerBasedChapter<object> {
    protected override bool DelayedActivationAllowed => false;
    public override int LevelOfPriority => 0;

    /// <summary>
    /// Always true, so activation depends only on the timer trigger firing.
    /// </summary>
    protected override bool OnTrigger(object context) {
      return true;
    }

    public StoryS2P2Chapter(Timer timer = null) {
      SetTrigger(new TimerTrigger(timer));
    }

    public override void OnActivate() {
      base.OnActivate();
      RunNarration(new NarrationDefinition("story_s2_p2").Immediately());
      trigger.Clear();
    }

    public override void OnFinish() {
      base.OnFinish();
      // Asks for green research tier 2, with a zero wait and five more minutes.
      Ctx.Deps.StoryController.RegisterChapter(new ReachTierChapter(new Timer(TimeSpan.Zero, TimeSpan.FromMinutes(5)), ResearchController.ResearchType.Green, 2));
    }

    public override SavedChapterState GetSavedState() {
      return new StoryS2P2ChapterState(this);
    }

    [System.Serializable]
    public class StoryS2P2ChapterState : TriggerBasedChapterState {
      private StoryS2P2ChapterState() { }
      public StoryS2P2ChapterState(StoryS2P2Chapter item) : base(item) {
        // Casts the chapter's trigger to the TimerTrigger that the constructor always installs, so
        // its state can be saved alongside the base chapter state.
        trigger = new TimerTrigger.TimerTriggerState((TimerTrigger)item.trigger);
      }

      public override Chapter Load() {
        var chapter = new StoryS2P2Chapter();
        LoadBase(chapter);
        return chapter;
      }
    }
  }
}
