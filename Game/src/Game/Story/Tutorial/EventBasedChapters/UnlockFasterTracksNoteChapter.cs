/*
 * Plays the faster-tracks note once a TimerTrigger fires and the Wallet holds at least 200000.
 * Because the money check is in OnTrigger, a firing while the balance is lower does not activate
 * the chapter. Activation narrates immediately and clears the trigger. The saved state stores the
 * TimerTrigger's own state.
 */
using Game.Context;
using Game.Narrations;
using Game.Story.Triggers;

namespace Game.Story.Tutorial.EventBasedChapters
{
    /// <summary>
    /// Introduce Faster Tracks lab, when player has 200 000 money in the Wallet
    /// </summary>
    public class UnlockFasterTracksNoteChapter : TriggerBasedChapter<object>
    {
        protected override bool DelayedActivationAllowed => false;

        protected override bool OnTrigger(object context)
        {
            // The bound is inclusive: 200000 passes, 199999 does not.
            return Ctx.Deps.GameControllers.Wallet.MoneyAmount >= 200000;
        }

        public UnlockFasterTracksNoteChapter(Timer timer = null)
        {
            // timer may be null; it is handed to TimerTrigger unchanged.
            SetTrigger(new TimerTrigger(timer));
        }

        public override void OnActivate()
        {
            base.OnActivate();
            RunNarration(new NarrationDefinition("unlock_faster_tracks_note").Immediately());
            trigger.Clear();
        }

        [System.Serializable]
        public class UnlockFasterTracksNoteState : TriggerBasedChapterState
        {
            private UnlockFasterTracksNoteState()
            {
            }

            public UnlockFasterTracksNoteState(UnlockFasterTracksNoteChapter item) : base(item)
            {
                trigger = new TimerTrigger.TimerTriggerState((TimerTrigger)item.trigger);
            }

            public override Chapter Load()
            {
                // Called with no timer argument, so the TimerTrigger it creates gets a null Timer
                // before LoadBase runs.
                var chapter = new UnlockFasterTracksNoteChapter();
                LoadBase(chapter);
                return chapter;
            }
        }
        public override SavedChapterState GetSavedState()
        {
            return new UnlockFasterTracksNoteState(this);
        }
    }
}
