/*
 * Plays a one-time-train reminder narration when the chapter is activated, then clears its timer
 * trigger. OnTrigger returns false for every context, and the chapter reports itself reusable with
 * priority zero. The saved state stores the timer trigger's state. Load rebuilds the chapter
 * through the private constructor, which sets no trigger, before calling LoadBase.
 */
using System;
using Game.Narrations;
using Game.Story.Triggers;

namespace Game.Story.Tutorial.EventBasedChapters
{
    [Obsolete("Not used after removing the red points from the basic track required point to unlock")]
    public class AcceptOneTimeTrainRemindingChapter : TriggerBasedChapter<object>
    {
        protected override bool DelayedActivationAllowed => false;

        public override int LevelOfPriority => 0;

        public override bool Reusable => true;

        public AcceptOneTimeTrainRemindingChapter(Timer timer) {
            SetTrigger(new TimerTrigger(timer));
        }

        /// <summary>
        /// Only Load uses this constructor; the trigger state it needs sits in the saved state
        /// passed on through LoadBase.
        /// </summary>
        private AcceptOneTimeTrainRemindingChapter() { }

        protected override bool OnTrigger(object context) {
            return false;
        }

        public override void OnActivate() {
            base.OnActivate();

            RunNarration(new NarrationDefinition("accept_one_time_train_reminder").Immediately());
            trigger.Clear();
        }

        public override SavedChapterState GetSavedState() {
            return new AcceptOneTimeTrainRemindingChapterState(this);
        }

        [Serializable]
        public class AcceptOneTimeTrainRemindingChapterState : TriggerBasedChapterState
        {
    
            private AcceptOneTimeTrainRemindingChapterState() { }

            public AcceptOneTimeTrainRemindingChapterState(AcceptOneTimeTrainRemindingChapter item) : base(item) {
                trigger = new TimerTrigger.TimerTriggerState((TimerTrigger)item.trigger);
            }

            public override Chapter Load() {
                var chapter = new AcceptOneTimeTrainRemindingChapter();
                LoadBase(chapter);
                return chapter;
            }

        }    
    }
}
