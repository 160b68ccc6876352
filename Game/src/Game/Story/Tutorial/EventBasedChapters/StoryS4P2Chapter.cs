/*
 * Plays the story_s4_p2 narration when a CycleFinishedTrigger built from a count of 1 and the
 * timer passed in fires, then registers StoryS4P3Chapter. The trigger state is saved as a
 * CycleFinishedTriggerState, and Load rebuilds the chapter through the parameterless constructor.
 */
using System;
using Game.Context;
using Game.Narrations;
using Game.Story.Triggers;

namespace Game.Story.Tutorial.EventBasedChapters
{
    public class StoryS4P2Chapter : TriggerBasedChapter<bool>
    {
        protected override bool DelayedActivationAllowed => true;
        public override int LevelOfPriority => 0;
        
        public StoryS4P2Chapter(Timer timer) : this()
        {
            SetTrigger(new CycleFinishedTrigger(1, timer));
        }
        
        StoryS4P2Chapter()
        {
        }

        /// <summary>
        /// Every firing activates the chapter; the bool context is not checked.
        /// </summary>
        protected override bool OnTrigger(bool context)
        {
            return true;
        }

        public override void OnActivate()
        {
            base.OnActivate();

            RunNarration(new NarrationDefinition("story_s4_p2").Immediately());
            // The trigger is cleared as soon as the chapter activates.
            trigger.Clear();
        }

        public override void OnFinish()
        {
            base.OnFinish();
            
            // Unlike the other successors in this chain, StoryS4P3Chapter takes no timer; its
            // constructor sets its own trigger.
            Ctx.Deps.StoryController.RegisterChapter(new StoryS4P3Chapter());
        }

        public override SavedChapterState GetSavedState()
        {
            return new StoryS4P2ChapterState(this);
        }

        [Serializable]
        public class StoryS4P2ChapterState : TriggerBasedChapterState
        {
            StoryS4P2ChapterState()
            {
            }
            
            public StoryS4P2ChapterState(StoryS4P2Chapter item) : base(item)
            {
                // The cast throws InvalidCastException if the trigger is not a
                // CycleFinishedTrigger.
                trigger = new CycleFinishedTrigger.CycleFinishedTriggerState((CycleFinishedTrigger)item.trigger);
            }
            
            public override Chapter Load()
            {
                // Unlike the public constructor, this one sets no trigger.
                StoryS4P2Chapter chapter = new StoryS4P2Chapter();
                LoadBase(chapter);

                return chapter;
            }
        }
    }
}
