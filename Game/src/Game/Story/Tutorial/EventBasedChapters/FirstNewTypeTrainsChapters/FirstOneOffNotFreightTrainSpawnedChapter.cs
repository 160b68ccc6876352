/*
 * A tutorial chapter that would play one_off_train_note once a FirstOneOffNotFreightTrainTrigger
 * reports a non-null train. Its Obsolete attribute states that this never triggers. It follows the
 * same pattern as the other first-train chapters: immediate narration and a trigger Clear on
 * activation, then a trigger Destroy on finish. Saving keeps only the base chapter state. Load
 * rebuilds the chapter, including a new trigger, through the public constructor and applies
 * LoadBase.
 */
using System;
using Game.Narrations;
using Game.Story.Triggers;
using Game.Story.Triggers.FirstTypeTrainTriggers;

namespace Game.Story.Tutorial.EventBasedChapters.FirstNewTypeTrainsChapters
{
    [Obsolete("There are no one-off IC trains anymore, never triggered")]
    public class FirstOneOffNotFreightTrainSpawnedChapter : TriggerBasedChapter<Game.Train.Train>
    {
        protected override bool DelayedActivationAllowed => false;

        public FirstOneOffNotFreightTrainSpawnedChapter()
        {
            SetTrigger(new FirstOneOffNotFreightTrainTrigger());
        }

        protected override bool OnTrigger(Game.Train.Train context)
        {
            // Only a non-null train can activate the chapter.
            return context != null;
        }

        public override void OnActivate()
        {
            base.OnActivate();
            RunNarration(new NarrationDefinition("one_off_train_note").Immediately());
            // Drops the trigger's flag and pauses its timer, if any.
            trigger.Clear();
        }
        
        public override void OnFinish()
        {
            base.OnFinish();
            // The base Destroy is empty, so this only matters if the trigger type overrides it.
            trigger.Destroy();
        }

        [System.Serializable]
        public class FirstOneOffNotFreightTrainSpawnedChapterState : TriggerBasedChapterState
        {
            private FirstOneOffNotFreightTrainSpawnedChapterState()
            {
            }

            public FirstOneOffNotFreightTrainSpawnedChapterState(FirstOneOffNotFreightTrainSpawnedChapter item) : base(
                item)
            {
            }

            public override Chapter Load()
            {
                // The public constructor attaches a new trigger before LoadBase restores the saved
                // chapter fields.
                var chapter = new FirstOneOffNotFreightTrainSpawnedChapter();
                LoadBase(chapter);
                return chapter;
            }
        }
        public override SavedChapterState GetSavedState()
        {
            return new FirstOneOffNotFreightTrainSpawnedChapterState(this);
        }
    }
}
