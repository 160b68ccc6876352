/*
 * Plays the story_s6_p1 narration when a CycleFinishedTrigger built from a count of 1 and the
 * timer passed in fires, then registers StoryS6P2Chapter with a new Timer built from zero and five
 * minutes. Delayed activation is allowed, and the trigger state is saved as a
 * CycleFinishedTriggerState.
 */
using System;
using Game.Context;
using Game.Narrations;
using Game.Story.Triggers;

namespace Game.Story.Tutorial.EventBasedChapters
{
    public class StoryS6P1Chapter : TriggerBasedChapter<bool>
    {
        public override int LevelOfPriority => 0;
        protected override bool DelayedActivationAllowed => true;

        public StoryS6P1Chapter(Timer timer) : this()
        {
            SetTrigger(new CycleFinishedTrigger(1, timer));
        }
        
        /// <summary>
        /// Unlike the public constructor, this one sets no trigger; only Load uses it.
        /// </summary>
        StoryS6P1Chapter()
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

            RunNarration(new NarrationDefinition("story_s6_p1").Immediately());
            // The trigger is cleared as soon as the chapter activates.
            trigger.Clear();
        }
        
        public override void OnFinish()
        {
            base.OnFinish();
            
            Ctx.Deps.StoryController.RegisterChapter(new StoryS6P2Chapter(new Timer(TimeSpan.Zero, TimeSpan.FromMinutes(5))));
        }

        public override SavedChapterState GetSavedState()
        {
            return new StoryS6P1ChapterState(this);
        }

        [Serializable]
        public class StoryS6P1ChapterState : TriggerBasedChapterState
        {
            StoryS6P1ChapterState()
            {
            }
            
            public StoryS6P1ChapterState(StoryS6P1Chapter item) : base(item)
            {
                // The cast throws InvalidCastException if the trigger is not a
                // CycleFinishedTrigger.
                trigger = new CycleFinishedTrigger.CycleFinishedTriggerState((CycleFinishedTrigger)item.trigger);
            }
            
            public override Chapter Load()
            {
                StoryS6P1Chapter chapter = new StoryS6P1Chapter();
                LoadBase(chapter);

                return chapter;
            }
        }
    }
}
