/*
 * Story chapter that plays "story_s3_p1" when its timer-based trigger fires, then uses the same
 * trigger's timer as a countdown. On activation the timer is reset, adjusted and paused. When the
 * narration stops, the timer resumes and an illustration starts. The chapter counts as finished
 * once the timer finishes waiting while it is active. Finishing registers StoryS3P2Chapter with a
 * new Timer.
 */
using Game.Context;
using Game.Narrations;
using Game.Story.Triggers;
using Newtonsoft.Json;
using Timer = Game.Story.Timer;

namespace Game.Story.Tutorial.EventBasedChapters {
  public class StoryS3P1Chapter : TriggerBasedChapter<object> {
    protected override bool DelayedActivationAllowed => false;
    public override int LevelOfPriority => 0;

    /// <summary>
    /// Overrides the expiration time to 30 minutes.
    /// </summary>
    protected override System.TimeSpan ExpirationTime => System.TimeSpan.FromMinutes(30);

    public StoryS3P1Chapter(Timer timer) {
      SetTrigger(new StoryS3P1Trigger(timer));
    }
    private StoryS3P1Chapter() { }

    protected override bool OnTrigger(object context) {
      return true;
    }

    protected override void AfterActivationOrLoadAsActive() {
      base.AfterActivationOrLoadAsActive();
      // Attached here so that a chapter loaded while already active also resumes the timer;
      // OnDestroy removes it.
      Ctx.Deps.EventManager.NarrationStopped += OnNarrationStopped;
    }

    public override void OnActivate() {
      base.OnActivate();
      Ctx.Deps.NarrationController.Play(new NarrationDefinition("story_s3_p1").Immediately());
      trigger.Clear();
      // Reset, adjust and pause run in this order, so the countdown is set up but does not run
      // while the narration plays.
      trigger.ResetTimer();
      trigger.AdjustTimer(System.TimeSpan.FromMinutes(5), System.TimeSpan.Zero);
      trigger.PauseTimer();
    }

    private void OnNarrationStopped(Narration narration) {
      if (narration.Voiceover.Equals("story_s3_p1")) {
        // Resumed only when this chapter's own narration ends, which starts the countdown.
        trigger.ResumeTimer();
        Ctx.Deps.IllustrationController.StartJozicOutIllustration();
      }
    }
    public override bool IsFinished() {
      // The active check keeps the timer from finishing a chapter that has not activated yet.
      return base.IsFinished() || (active && trigger.Timer.FinishedWaitingTime);
    }

    public override void OnFinish() {
      base.OnFinish();
      // Registers the next story part with a new Timer.
      Ctx.Deps.StoryController.RegisterChapter(new StoryS3P2Chapter(new Timer()));
    }

    public override void OnDestroy() {
      base.OnDestroy();
      Ctx.Deps.EventManager.NarrationStopped -= OnNarrationStopped;
    }

    public override SavedChapterState GetSavedState() {
      return new StoryS3P1ChapterState(this);
    }

    [System.Serializable]
    public class StoryS3P1ChapterState : TriggerBasedChapterState {
      private StoryS3P1ChapterState() { }
      public StoryS3P1ChapterState(StoryS3P1Chapter item) : base(item) {
        trigger = new StoryS3P1Trigger.StoryS3P1TriggerState((StoryS3P1Trigger)item.trigger);
      }

      public override Chapter Load() {
        var chapter = new StoryS3P1Chapter();
        LoadBase(chapter);
        return chapter;
      }
    }
  }
}
