/*
 * Reusable chapter fired by a timer trigger. Each activation plays one of fourteen fun narrations,
 * chosen by MultipleChapterNarrations' GetNextRandomNarration, and clears the trigger. On finish
 * it resets the timer so that the next firing waits again. The saved state holds both the
 * narration state and the timer trigger's state.
 */
using Game.Narrations;
using Game.Story.Triggers;
using Newtonsoft.Json;

namespace Game.Story.Tutorial.EventBasedChapters {
  public class FunChapter : TriggerBasedChapter<object> {
    protected override bool DelayedActivationAllowed => false;

    protected override bool OnTrigger(object context) {
      return true;
    }

    public override bool Reusable => true;

    /// <summary>
    /// Holds the fourteen keys plus whatever state drives GetNextRandomNarration; that state is
    /// saved in FunChapterState.
    /// </summary>
    private readonly MultipleChapterNarrations narrations = new MultipleChapterNarrations();

    /// <summary>
    /// A null timer is passed straight into the TimerTrigger; Load uses this path.
    /// </summary>
    public FunChapter(Timer timer = null) {
      narrations
        .WithNarration("fun_narration1")
        .WithNarration("fun_narration2")
        .WithNarration("fun_narration3")
        .WithNarration("fun_narration4")
        .WithNarration("fun_narration5")
        .WithNarration("fun_narration6")
        .WithNarration("fun_narration7")
        .WithNarration("fun_narration8")
        .WithNarration("fun_narration9")
        .WithNarration("fun_narration10")
        .WithNarration("fun_narration11")
        .WithNarration("fun_narration12")
        .WithNarration("fun_narration13")
        .WithNarration("fun_narration14");
      SetTrigger(new TimerTrigger(timer));
    }

    public override void OnActivate() {
      base.OnActivate();
      RunNarration(new NarrationDefinition(narrations.GetNextRandomNarration()).Immediately());
      // The trigger is cleared once the narration has started.
      trigger.Clear();
    }

    public override void OnFinish() {
      base.OnFinish();
      // Resetting here rather than on activation makes the wait start only after the chapter is
      // done.
      trigger.ResetTimer();
    }

    public override SavedChapterState GetSavedState() {
      return new FunChapterState(this);
    }

    [System.Serializable]
    public class FunChapterState : TriggerBasedChapterState {
      private MultipleChapterNarrations.SavedMultipleChapterNarrationsState narrations;

      private FunChapterState() { }
      public FunChapterState(FunChapter item) : base(item) {
        narrations = new MultipleChapterNarrations.SavedMultipleChapterNarrationsState(item.narrations);
        trigger = new TimerTrigger.TimerTriggerState((TimerTrigger)item.trigger);
      }

      public override Chapter Load() {
        var chapter = new FunChapter(null);
        // If the save held no narration state, the fresh defaults from the constructor remain.
        narrations?.Load(chapter.narrations);
        LoadBase(chapter);
        return chapter;
      }
    }
  }
}
