/*
 * Plays the story_s4_p1 narration when a CycleFinishedTrigger fires, then registers
 * StoryS4P2Chapter. The trigger is built from a count of 1 and the timer passed in, and the nested
 * state class saves its state as a CycleFinishedTriggerState.
 */
using System;
using Game.Context;
using Game.Narrations;
using Game.Story.Triggers;

namespace Game.Story.Tutorial.EventBasedChapters
{
    public class StoryS4P1Chapter : TriggerBasedChapter<bool>
    {
        protected override bool DelayedActivationAllowed => true;
        public override int LevelOfPriority => 0;

        public StoryS4P1Chapter(Timer timer) : this()
        {
            SetTrigger(new CycleFinishedTrigger(1, timer));
        }
        
        StoryS4P1Chapter()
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

            RunNarration(new NarrationDefinition("story_s4_p1").Immediately());
            // The trigger is cleared as soon as the chapter activates.
            trigger.Clear();
        }

        public override void OnFinish()
        {
            base.OnFinish();
            
            // The next chapter gets a new Timer built from zero and five minutes.
            Ctx.Deps.StoryController.RegisterChapter(new StoryS4P2Chapter(new Timer(TimeSpan.Zero, TimeSpan.FromMinutes(5))));
        }

        public override SavedChapterState GetSavedState()
        {
            return new StoryS4P1ChapterState(this);
        }

        [Serializable]
        public class StoryS4P1ChapterState : TriggerBasedChapterState
        {
            StoryS4P1ChapterState()
            {
            }
            
            public StoryS4P1ChapterState(StoryS4P1Chapter item) : base(item)
            {
                // The cast throws InvalidCastException if the trigger is not a
                // CycleFinishedTrigger.
                trigger = new CycleFinishedTrigger.CycleFinishedTriggerState((CycleFinishedTrigger)item.trigger);
            }
            
            public override Chapter Load()
            {
                // Unlike the public constructor, this one sets no trigger.
                StoryS4P1Chapter chapter = new StoryS4P1Chapter();
                LoadBase(chapter);

                return chapter;
            }
        }
    }
}
