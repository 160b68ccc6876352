/*
 * A repeating note that introduces coach-yard stabling research. A TimerTrigger starts it, and
 * OnTrigger blocks it for good once RegCoachYardStabling is researched. Each activation narrates,
 * clears the trigger, resets its timer and adjusts it, so the note can come again later while
 * Reusable stays true. Marked Obsolete. Load uses the private constructor, which attaches no
 * trigger, so the saved TimerTriggerState carries the trigger.
 */
using System;
using Game.Context;
using Game.Narrations;
using Game.Story.Triggers;

namespace Game.Story.Tutorial.EventBasedChapters
{
    /// <summary>
    /// Introduce CY stabling research
    /// </summary>
    // This item is now obsolete.
    [Obsolete("Not valid in update 12, as the CY will be used differently")]
    public class UnlockCoachYardNoteChapter : TriggerBasedChapter<object>
    {
        protected override bool DelayedActivationAllowed => false;
        public override int LevelOfPriority => 0;
        
        public override bool Reusable => true;

        public UnlockCoachYardNoteChapter(Timer timer)
        {
            SetTrigger(new TimerTrigger(timer));
        }

        private UnlockCoachYardNoteChapter()
        {
        }

        protected override bool OnTrigger(object context)
        {
            // Finding the research latches CanNotBeActivatedAnymore, so all later checks return
            // false.
            if (Ctx.Deps.ResearchController.HasResearched(ResearchController.Research.RegCoachYardStabling))
            {
                CanNotBeActivatedAnymore = true;
            }

            return !CanNotBeActivatedAnymore;
        }

        public override void OnActivate()
        {
            base.OnActivate();
            RunNarration(new NarrationDefinition("unlock_cy_note").Immediately());
            trigger.Clear();
            // Reset comes before Adjust so the new waits start from a fresh timer.
            trigger.ResetTimer();
            // Sets timeToWait to 150 minutes and timeToWaitAfterPreviousChapter to 5 minutes for
            // the next repeat.
            trigger.AdjustTimer(TimeSpan.FromMinutes(150), TimeSpan.FromMinutes(5));
        }
        [System.Serializable]
        public class UnlockCoachYardNoteChapterState : TriggerBasedChapterState
        {
            private UnlockCoachYardNoteChapterState()
            {
            }

            public UnlockCoachYardNoteChapterState(UnlockCoachYardNoteChapter item) : base(item)
            {
                // Needed because Load goes through the private constructor, which sets no trigger.
                trigger = new TimerTrigger.TimerTriggerState((TimerTrigger)item.trigger);
            }

            public override Chapter Load()
            {
                var chapter = new UnlockCoachYardNoteChapter();
                LoadBase(chapter);
                return chapter;
            }
        }
        public override SavedChapterState GetSavedState()
        {
            return new UnlockCoachYardNoteChapterState(this);
        }
    }
}
