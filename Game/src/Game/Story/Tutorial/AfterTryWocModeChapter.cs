/*
 * Runs a tutorial step that activates at once. If HasPlayedWocMode is set, it first plays the
 * "woc_back_to_prague" narration. After a timed wait it plays "woc_jozic_back". Flow is driven by
 * polling in OnFixedUpdateCall: on the WOC path the timer waits until the NarrationStopped event
 * reports that the first narration has ended, and otherwise it starts on the first poll. The timer
 * trigger is created paused and is only reset and resumed when the wait begins. The three progress
 * flags and the trigger state are saved and restored through the nested state class.
 */
using System;
using Game.Context;
using Game.Narrations;
using Game.Story.Triggers;

namespace Game.Story.Tutorial;

public class AfterTryWocModeChapter : TriggerBasedChapter<object>
{
    /// <summary>
    /// Chooses between the two paths in OnActivate and OnFixedUpdateCall, and is restored from the
    /// saved state on load.
    /// </summary>
    public bool HasPlayedWocMode = false;
    private bool backNarrationWasPlayed = false;
    private bool jozicBackNarrationWasPlayed = false;
    /// <summary>
    /// Not part of the saved state, so after a load the first poll resets the timer again and the
    /// wait restarts in full.
    /// </summary>
    private bool jozicTimerWasReset = false;

    public override bool ShouldActivate => true;

    protected override bool DelayedActivationAllowed => false;

    public AfterTryWocModeChapter(Timer timer = null)
    {
        SetTrigger(new TimerTrigger(timer));
        // Paused right away so the wait does not count down until PlayJozicNarrationAfterTime
        // resets and resumes it.
        trigger.PauseTimer();
    }

    protected override bool OnTrigger(object context)
    {
        return true;
    }

    public override void OnActivate()
    {
        base.OnActivate();
        if (HasPlayedWocMode)
        {
            Ctx.Deps.NarrationController.Play(new NarrationDefinition("woc_back_to_prague").Immediately());
        }
        trigger.Clear();
    }

    protected override void AfterActivationOrLoadAsActive()
    {
        base.AfterActivationOrLoadAsActive();
        // Subscribing here rather than in OnActivate also re-attaches the handler when an already
        // active chapter is loaded. OnDestroy removes it.
        Ctx.Deps.EventManager.NarrationStopped += OnNarrationStopped;
    }

    private void OnNarrationStopped(Narration narration)
    {
        if (narration.Voiceover == "woc_back_to_prague")
        {
            backNarrationWasPlayed = true;
        }
    }

    public override void OnFixedUpdateCall()
    {
        // Once the second narration has run, every later poll returns here, including the base
        // update.
        if (!active || jozicBackNarrationWasPlayed)
            return;
        base.OnFixedUpdateCall();
        // On the WOC path the wait starts only after the back narration has stopped. Otherwise it
        // starts on the first active poll.
        if (HasPlayedWocMode)
        {
            if (backNarrationWasPlayed)
            {
                PlayJozicNarrationAfterTime();
            }
        }
        else
        {
            PlayJozicNarrationAfterTime();
        }
    }

    private void PlayJozicNarrationAfterTime()
    {
        // The timer is reset and started on the first call only, before its finished state is checked.
        if (!jozicTimerWasReset)
        {
            trigger.ResetTimer();
            trigger.ResumeTimer();
            jozicTimerWasReset = true;
        }
        // Checked on every poll after the start. The flag set next stops the narration from being
        // queued twice.
        if (trigger.Timer.FinishedWaitingTime)
        {
            jozicBackNarrationWasPlayed = true;
            RunNarration(new NarrationDefinition("woc_jozic_back").Immediately());
        }
    }

    public override void OnDestroy()
    {
        base.OnDestroy();
        Ctx.Deps.EventManager.NarrationStopped -= OnNarrationStopped;
    }

    public override SavedChapterState GetSavedState() => new AfterTryWocModeChapterState(this);

    [Serializable]
    public class AfterTryWocModeChapterState : TriggerBasedChapterState
    {
        private bool hasPlayedWocMode;
        private bool backNarrationWasPlayed;
        private bool jozicBackNarrationWasPlayed;

        private AfterTryWocModeChapterState() { }

        public AfterTryWocModeChapterState(AfterTryWocModeChapter item) : base(item)
        {
            this.hasPlayedWocMode = item.HasPlayedWocMode;
            this.backNarrationWasPlayed = item.backNarrationWasPlayed;
            this.jozicBackNarrationWasPlayed = item.jozicBackNarrationWasPlayed;
            // The trigger is stored through its own state type so the timer's progress survives
            // the save.
            this.trigger = new TimerTrigger.TimerTriggerState((TimerTrigger)item.trigger);
        }

        public override Chapter Load()
        {
            var chapt = new AfterTryWocModeChapter()
            {
                HasPlayedWocMode = this.hasPlayedWocMode,
                backNarrationWasPlayed = this.backNarrationWasPlayed,
                jozicBackNarrationWasPlayed = this.jozicBackNarrationWasPlayed
            };
            // A fallback trigger built from 10 and 5 minute spans is set only if the new chapter
            // has no trigger.
            if (chapt.trigger == null)
            {
                chapt.SetTrigger(new TimerTrigger(new Timer(TimeSpan.FromMinutes(10), TimeSpan.FromMinutes(5))));
            }
            // Runs after the flags are assigned, so the base state is applied to the fully built
            // chapter.
            LoadBase(chapt);
            return chapt;
        }

    }

}
