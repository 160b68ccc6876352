/*
 * Narrates a late schedule finish, up to twice. A TrainScheduleFinishedTrigger supplies a bool
 * context that OnTrigger passes straight through, so only true activates. numOfTimesPlayed counts
 * activations, and Reusable turns false once it reaches NumOfReuseTimes. The public constructor
 * chains to the private one, which sets up two random narrations, and then attaches the timed
 * trigger. Load uses the private constructor, restores the count through an object initializer,
 * and the saved trigger state is stored separately.
 */
using Game.Context;
using Game.Narrations;
using Game.Story.Triggers;

namespace Game.Story.Tutorial.EventBasedChapters
{
    /// <summary>
    /// Narrate when train finishes schedule stop late, at most twice
    /// </summary>
    public class TrainPenaltyChapter : TriggerBasedChapter<bool>
    {
        private const int NumOfReuseTimes = 2;
        private int numOfTimesPlayed;
        protected override bool DelayedActivationAllowed => false;
        /// <summary>
        /// With NumOfReuseTimes = 2, after the first play 1 &lt; 2 keeps Reusable true; after the
        /// second play 2 &lt; 2 makes it false.
        /// </summary>
        public override bool Reusable => numOfTimesPlayed < NumOfReuseTimes;

        /// <summary>
        /// this() runs first, so the narrations exist before the trigger is attached.
        /// </summary>
        public TrainPenaltyChapter(Timer timer) : this()
        {
            SetTrigger(new TrainScheduleFinishedTrigger(timer));
        }

        private readonly MultipleChapterNarrations narrations = new MultipleChapterNarrations();

        private TrainPenaltyChapter()
        {
            narrations.WithNarration("train_late_no_points1", false)
                .WithNarration("train_late_no_points2", false);
        }

        protected override bool OnTrigger(bool context)
        {
            // A false context, or a default false, never activates the chapter.
            return context;
        }

        public override void OnActivate()
        {
            base.OnActivate();
            // Counted per activation, which is what Reusable compares against the limit.
            numOfTimesPlayed++;
            RunNarration(new NarrationDefinition(narrations.GetNextRandomNarration()).Immediately());
            trigger.Clear();
        }

        [System.Serializable]
        public class TrainPenaltyChapterState : TriggerBasedChapterState
        {
            private int numOfTimesPlayed;

            private TrainPenaltyChapterState()
            {
            }

            public TrainPenaltyChapterState(TrainPenaltyChapter item) : base(item)
            {
                numOfTimesPlayed = item.numOfTimesPlayed;
                // Load goes through the private constructor, which attaches no trigger, so this
                // saved trigger state, including its timer, is the only trigger data kept.
                trigger = new TrainScheduleFinishedTrigger.TrainScheduleFinishedTriggerState(
                    (TrainScheduleFinishedTrigger)item.trigger);
            }

            public override Chapter Load()
            {
                // The object initializer restores the play count, so the two-play limit survives
                // save and load.
                var chapter = new TrainPenaltyChapter
                {
                    numOfTimesPlayed = numOfTimesPlayed
                };
                LoadBase(chapter);
                return chapter;
            }
        }
        public override SavedChapterState GetSavedState()
        {
            return new TrainPenaltyChapterState(this);
        }
    }
}
