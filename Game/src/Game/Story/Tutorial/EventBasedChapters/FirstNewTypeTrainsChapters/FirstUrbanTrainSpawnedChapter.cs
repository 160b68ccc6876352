/*
 * A tutorial chapter that narrates urban_train_note when a FirstUrbanTrainTrigger fires with a
 * non-null train. Activation runs the narration immediately and clears the trigger. Finishing
 * calls the trigger's Destroy hook. The state class saves only the base chapter state. Load uses
 * the public constructor, so the trigger is recreated, and then calls LoadBase.
 */
using Game.Narrations;
using Game.Story.Triggers;
using Game.Story.Triggers.FirstTypeTrainTriggers;

namespace Game.Story.Tutorial.EventBasedChapters.FirstNewTypeTrainsChapters
{
    public class FirstUrbanTrainSpawnedChapter : TriggerBasedChapter<Game.Train.Train>
    {
        protected override bool DelayedActivationAllowed => false;

        public FirstUrbanTrainSpawnedChapter()
        {
            SetTrigger(new FirstUrbanTrainTrigger());
        }

        protected override bool OnTrigger(Game.Train.Train context)
        {
            // A null train never activates the note.
            return context != null;
        }

        public override void OnActivate()
        {
            base.OnActivate();
            RunNarration(new NarrationDefinition("urban_train_note").Immediately());
            // Clears the trigger's flag and pauses its timer, if it has one.
            trigger.Clear();
        }
        
        public override void OnFinish()
        {
            base.OnFinish();
            // Destroy is an empty virtual in AbstractChapterTrigger unless FirstUrbanTrainTrigger
            // overrides it.
            trigger.Destroy();
        }

        [System.Serializable]
        public class FirstUrbanTrainSpawnedChapterState : TriggerBasedChapterState
        {
            private FirstUrbanTrainSpawnedChapterState()
            {
            }

            public FirstUrbanTrainSpawnedChapterState(FirstUrbanTrainSpawnedChapter item) : base(item)
            {
            }

            public override Chapter Load()
            {
                // A new FirstUrbanTrainTrigger comes from the constructor; the saved state
                // supplies only the chapter fields.
                var chapter = new FirstUrbanTrainSpawnedChapter();
                LoadBase(chapter);
                return chapter;
            }
        }
        public override SavedChapterState GetSavedState()
        {
            return new FirstUrbanTrainSpawnedChapterState(this);
        }
    }
}
