/*
 * Teaches the basic tracks research upgrade when its timer trigger fires. On activation or load as
 * active, it clears the research unlocking constraint, attaches the narration handler and stops
 * time. OnActivate plays the intro, and when it ends, the upgrade task is added as lastTask.
 * Finishing marks the campaign script, resumes time and registers two follow-up chapters with
 * their own timers.
 */
using System;
using Game.Context;
using static Game.Level.Campaign;
using Game.Narrations;
using Utils;
using Game.Story.Triggers;

namespace Game.Story.Tutorial {
  public class UnlockBasicTracksUpgradeChapter : TriggerBasedChapter<object> {
    protected override bool DelayedActivationAllowed => false;

    public override int LevelOfPriority => 0;

    public UnlockBasicTracksUpgradeChapter(Timer timer) : base() {
      SetTrigger(new TimerTrigger(timer));
    }

    /// <summary>
    /// Used only by Load and sets no trigger.
    /// </summary>
    private UnlockBasicTracksUpgradeChapter() { }

    protected override bool OnTrigger(object context) => true;

    protected override void AfterActivationOrLoadAsActive() {
      base.AfterActivationOrLoadAsActive();
      Ctx.Deps.ResearchController.UnlockingConstraint = null;
      Ctx.Deps.EventManager.NarrationStopped += OnNarrationStopped;
      Ctx.Deps.GameControllers.TimeController.TimeZero();
    }

    private void OnNarrationStopped(Narration narration) {
      if (narration.Voiceover.Equals("unlock_basic_tracks_intro")) {
        lastTask = Ctx.Deps.GameControllers.TasksController.AddTask(Tasks.UnlockBasicTracksUpgradeTask.Create());
      }
    }

    public override void OnActivate() {
      base.OnActivate();
      Ctx.Deps.NarrationController.Play(new NarrationDefinition("unlock_basic_tracks_intro").Immediately());
    }

    public override void OnFinish() {
      base.OnFinish();
      ((CampaignScript)Ctx.Deps.LevelController.CurrentLevel.LevelScript!).HasFinishedBasicTracksUpgrade = true;
      Ctx.Deps.GameControllers.TimeController.TimeNormal();
      // The first follow-up is given a zero-length timer. The second gets a timer built from 60
      // minutes and 5 minutes.
      Ctx.Deps.StoryController.RegisterChapter(new EventBasedChapters.StoryS3P1Chapter(new Timer(TimeSpan.Zero)));
      Ctx.Deps.StoryController.RegisterChapter(new EventBasedChapters.UnlockFasterTracksNoteChapter(new Timer(TimeSpan.FromMinutes(60), TimeSpan.FromMinutes(5))));
    }

    public override void OnDestroy() {
      base.OnDestroy();
      Ctx.Deps.EventManager.NarrationStopped -= OnNarrationStopped;
    }

    public override SavedChapterState GetSavedState() => new UnlockBasicTracksUpgradeChapterState(this);

    [Serializable]
    public class UnlockBasicTracksUpgradeChapterState : TriggerBasedChapterState {
      private UnlockBasicTracksUpgradeChapterState() { }
      /// <summary>
      /// Stores the timer trigger state, since the private constructor used by Load does not create
      /// one.
      /// </summary>
      public UnlockBasicTracksUpgradeChapterState(UnlockBasicTracksUpgradeChapter item) : base(item) { trigger = new TimerTrigger.TimerTriggerState((TimerTrigger)item.trigger); }

      public override Chapter Load() {
        var chapter = new UnlockBasicTracksUpgradeChapter();
        LoadBase(chapter);
        return chapter;
      }
    }
  }
}
