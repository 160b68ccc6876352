/*
 * Narrates a train crash each time a TrainCrashedTrigger fires, choosing between two narrations
 * with GetNextRandomNarration. OnTrigger accepts every context, Reusable is always true and
 * IsFinished always returns false, so the chapter never reports completion. The trigger is cleared
 * on each activation so that the next crash can fire it again. LevelOfPriority is -1. Saving keeps
 * only base chapter state; the narrations are rebuilt by the constructor on load.
 */
using Game.Context;
using Game.Narrations;
using Game.Story.Triggers;

namespace Game.Story.Tutorial.EventBasedChapters
{
    /// <summary>
    /// Narrate when train crashes
    /// </summary>
    public class TrainCrashedNoteChapter : TriggerBasedChapter<object>
    {
        protected override bool DelayedActivationAllowed => false;
        public override int LevelOfPriority => -1;
        public override bool Reusable => true;

        private readonly MultipleChapterNarrations narrations = new MultipleChapterNarrations();

        public TrainCrashedNoteChapter()
        {
            SetTrigger(new TrainCrashedTrigger());
            // Registers the two crash narrations, each with false as the second argument, for
            // GetNextRandomNarration to pick from.
            narrations.WithNarration("train_crashed_note1", false)
                .WithNarration("train_crashed_note2", false);
        }

        protected override bool OnTrigger(object context)
        {
            // Any crash context is accepted, including null.
            return true;
        }

        public override void OnActivate()
        {
            base.OnActivate();
            RunNarration(new NarrationDefinition(narrations.GetNextRandomNarration()).Immediately());
            // Clearing resets the flag, so the next crash must fire the trigger again before
            // another activation.
            trigger.Clear();
        }

        public override bool IsFinished()
        {
            // Never true, so this chapter does not finish the way one-time chapters do.
            return false;
        }

        [System.Serializable]
        public class TrainCrashedNoteChapterState : TriggerBasedChapterState
        {
            private TrainCrashedNoteChapterState()
            {
            }

            public TrainCrashedNoteChapterState(TrainCrashedNoteChapter item) : base(item)
            {
            }

            public override Chapter Load()
            {
                // The narration picker is rebuilt by the constructor rather than loaded, because
                // this state class does not store it.
                var chapter = new TrainCrashedNoteChapter();
                LoadBase(chapter);
                return chapter;
            }
        }
        public override SavedChapterState GetSavedState()
        {
            return new TrainCrashedNoteChapterState(this);
        }
    }
}
