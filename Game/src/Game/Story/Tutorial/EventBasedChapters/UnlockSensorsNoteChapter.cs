/*
 * Plays the unlock_sensors_note narration when an AutoSignalClickedTrigger fires; the trigger is
 * built from a click count and a timer. OnTrigger accepts every context, and activation clears the
 * trigger. The public constructor chains to an empty private one and then attaches the trigger.
 * Load uses only the private constructor, so the trigger's own saved state is stored alongside the
 * chapter state.
 */
using Game.Context;
using Game.Narrations;
using Game.Story.Triggers;

namespace Game.Story.Tutorial.EventBasedChapters
{
    public class UnlockSensorsNoteChapter : TriggerBasedChapter<object>
    {
        protected override bool DelayedActivationAllowed => false;

        public UnlockSensorsNoteChapter(int numOfClicksToTrigger, Timer timer) : this()
        {
            SetTrigger(new AutoSignalClickedTrigger(numOfClicksToTrigger, timer));
        }

        private UnlockSensorsNoteChapter()
        {
        }

        protected override bool OnTrigger(object context)
        {
            // No extra condition; the trigger's click count and timer decide when this can
            // activate.
            return true;
        }

        public override void OnActivate()
        {
            base.OnActivate();
            RunNarration(new NarrationDefinition("unlock_sensors_note").Immediately());
            trigger.Clear();
        }

        [System.Serializable]
        public class UnlockSensorsNoteChapterState : TriggerBasedChapterState
        {
            private UnlockSensorsNoteChapterState()
            {
            }

            public UnlockSensorsNoteChapterState(UnlockSensorsNoteChapter item) : base(item)
            {
                // Saved because the private constructor used by Load attaches no trigger.
                trigger = new AutoSignalClickedTrigger.AutoSignalClickedTriggerState(
                    (AutoSignalClickedTrigger)item.trigger);
            }

            public override Chapter Load()
            {
                // Starts with no trigger; LoadBase runs next with the saved state.
                var chapter = new UnlockSensorsNoteChapter();
                LoadBase(chapter);
                return chapter;
            }
        }
        public override SavedChapterState GetSavedState()
        {
            return new UnlockSensorsNoteChapterState(this);
        }
    }
}
