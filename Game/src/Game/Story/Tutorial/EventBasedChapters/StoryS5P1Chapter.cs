/*
 * Plays the story_s5_p1 narration when a ContractMenuOpenedTrigger fires, then registers
 * StoryS5P2Chapter. The trigger is built from the timer passed in, and its state is saved as a
 * ContractMenuOpenedTriggerState. Delayed activation is off, and ExpirationTime is thirty minutes.
 */
using System;
using Game.Context;
using Game.Narrations;
using Game.Story.Triggers;

namespace Game.Story.Tutorial.EventBasedChapters
{
    public class StoryS5P1Chapter : TriggerBasedChapter<object>
    {
        public override int LevelOfPriority => 0;
        protected override bool DelayedActivationAllowed => false;
        protected override TimeSpan ExpirationTime => TimeSpan.FromMinutes(30);

        public StoryS5P1Chapter(Timer timer)
        {
            SetTrigger(new ContractMenuOpenedTrigger(timer));
        }

        /// <summary>
        /// Only Load uses this constructor, and it sets no trigger.
        /// </summary>
        StoryS5P1Chapter()
        {
        }
        
        /// <summary>
        /// Every firing activates the chapter; the context is not checked.
        /// </summary>
        protected override bool OnTrigger(object context)
        {
            return true;
        }

        public override void OnActivate()
        {
            base.OnActivate();

            RunNarration(new NarrationDefinition("story_s5_p1").Immediately());
            // The trigger is cleared as soon as the chapter activates.
            trigger.Clear();
        }

        public override void OnFinish()
        {
            base.OnFinish();
            
            Ctx.Deps.StoryController.RegisterChapter(new StoryS5P2Chapter());
        }

        public override SavedChapterState GetSavedState()
        {
            return new StoryS5P1ChapterState(this);
        }

        [Serializable]
        public class StoryS5P1ChapterState : TriggerBasedChapterState
        {
            StoryS5P1ChapterState()
            {
            }
            
            public StoryS5P1ChapterState(StoryS5P1Chapter item) : base(item)
            {
                // The cast throws InvalidCastException if the trigger is not a
                // ContractMenuOpenedTrigger.
                trigger = new ContractMenuOpenedTrigger.ContractMenuOpenedTriggerState((ContractMenuOpenedTrigger)item.trigger);
            }
            
            public override Chapter Load()
            {
                // The parameterless constructor is used here, so no new trigger is created.
                StoryS5P1Chapter chapter = new StoryS5P1Chapter();
                LoadBase(chapter);

                return chapter;
            }
        }
    }
}
