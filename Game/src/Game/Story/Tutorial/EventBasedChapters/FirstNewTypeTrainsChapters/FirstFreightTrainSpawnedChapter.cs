/*
 * A tutorial chapter that plays the freight_train_note narration once a FirstFreightTrainTrigger
 * reports a train. OnTrigger accepts only a non-null train. Activation runs the narration at once
 * and clears the trigger, and finishing destroys the trigger. The nested state class rebuilds the
 * chapter through its public constructor, which creates a new trigger, and then applies the saved
 * chapter state with LoadBase.
 */
using Game.Narrations;
using Game.Story.Triggers;
using Game.Story.Triggers.FirstTypeTrainTriggers;

namespace Game.Story.Tutorial.EventBasedChapters.FirstNewTypeTrainsChapters
{
    public class FirstFreightTrainSpawnedChapter : TriggerBasedChapter<Game.Train.Train>
    {
        protected override bool DelayedActivationAllowed => false;

        public FirstFreightTrainSpawnedChapter()
        {
            SetTrigger(new FirstFreightTrainTrigger());
        }

        protected override bool OnTrigger(Game.Train.Train context)
        {
            // A null train is rejected, so a trigger firing without a context does not count.
            return context != null;
        }

        public override void OnActivate()
        {
            base.OnActivate();
            RunNarration(new NarrationDefinition("freight_train_note").Immediately());
            // Clears the triggered flag and pauses the trigger's timer, if it has one.
            trigger.Clear();
        }

        public override void OnFinish()
        {
            base.OnFinish();
            // Destroy is empty in AbstractChapterTrigger, so this call only does work if
            // FirstFreightTrainTrigger overrides it.
            trigger.Destroy();
        }

        [System.Serializable]
        public class FirstFreightTrainSpawnedChapterState : TriggerBasedChapterState
        {
            private FirstFreightTrainSpawnedChapterState()
            {
            }

            public FirstFreightTrainSpawnedChapterState(FirstFreightTrainSpawnedChapter item) : base(item)
            {
            }

            public override Chapter Load()
            {
                // The public constructor attaches a new FirstFreightTrainTrigger before LoadBase
                // applies the saved chapter fields.
                var chapter = new FirstFreightTrainSpawnedChapter();
                LoadBase(chapter);
                return chapter;
            }
        }
        public override SavedChapterState GetSavedState()
        {
            return new FirstFreightTrainSpawnedChapterState(this);
        }
    }
}
