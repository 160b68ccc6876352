/*
 * Reminds the player to use auto signals when a UseAutoSignalReminderTrigger fires, built from a
 * click count and a timer. It activates only while a LearnAutoSignalChapter is registered and not
 * active. UnlockAutomaticRoutingChapter registers this chapter on finish with 15 clicks.
 * Activation narrates immediately and clears the trigger. The saved state stores the trigger,
 * because Load uses the private constructor, which sets none.
 */
using Game.Context;
using Game.Narrations;
using Game.Story.Triggers;

namespace Game.Story.Tutorial.EventBasedChapters
{
    public class UseAutoSignalReminderChapter : TriggerBasedChapter<object>
    {
        protected override bool DelayedActivationAllowed => false;

        public UseAutoSignalReminderChapter(int numOfClicksToTrigger, Timer timer) : this()
        {
            SetTrigger(new UseAutoSignalReminderTrigger(numOfClicksToTrigger, timer));
        }

        private UseAutoSignalReminderChapter()
        {
        }

        protected override bool OnTrigger(object context)
        {
            // Looks up the chapter through StoryController.GetChapter.
            var chapter = Ctx.Deps.StoryController.GetChapter<LearnAutoSignalChapter>();
            // Either case, whether no LearnAutoSignalChapter is found or it is active, latches
            // CanNotBeActivatedAnymore, so the reminder stays off even if the other chapter
            // appears or becomes inactive later.
            if (chapter == null || chapter.Active)
            {
                CanNotBeActivatedAnymore = true;
            }
            return !CanNotBeActivatedAnymore;
        }

        public override void OnActivate()
        {
            base.OnActivate();
            RunNarration(new NarrationDefinition("use_auto_signal_reminder").Immediately());
            trigger.Clear();
        }

        [System.Serializable]
        public class UseAutoSignalReminderChapterState : TriggerBasedChapterState
        {
            private UseAutoSignalReminderChapterState()
            {
            }

            public UseAutoSignalReminderChapterState(UseAutoSignalReminderChapter item) : base(item)
            {
                // Keeps the trigger's state, including its timer, for Load to restore.
                trigger = new UseAutoSignalReminderTrigger.UseAutoSignalReminderTriggerState(
                    (UseAutoSignalReminderTrigger)item.trigger);
            }

            public override Chapter Load()
            {
                var chapter = new UseAutoSignalReminderChapter();
                LoadBase(chapter);
                return chapter;
            }
        }
        public override SavedChapterState GetSavedState()
        {
            return new UseAutoSignalReminderChapterState(this);
        }
    }
}
