/*
 * Plays the story_s4_p3 narration once an OnPlatformBoughtTrigger fires, then registers
 * StoryS4P4Chapter with a three-second Timer. Delayed activation is off, and the chapter sets a
 * thirty-minute ExpirationTime.
 */
using System;
using Game.Context;
using Game.Narrations;
using Game.Story.Triggers;

namespace Game.Story.Tutorial.EventBasedChapters
{
    public class StoryS4P3Chapter : TriggerBasedChapter<object>
    {
        protected override bool DelayedActivationAllowed => false;
        public override int LevelOfPriority => 0;
        protected override TimeSpan ExpirationTime => TimeSpan.FromMinutes(30);

        public StoryS4P3Chapter()
        {
            // This is the only constructor, so Load also ends up here and gets a new
            // OnPlatformBoughtTrigger.
            SetTrigger(new OnPlatformBoughtTrigger());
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

            RunNarration(new NarrationDefinition("story_s4_p3").Immediately());
            // The trigger is cleared as soon as the chapter activates.
            trigger.Clear();
        }

        public override void OnFinish()
        {
            base.OnFinish();
            
            Ctx.Deps.StoryController.RegisterChapter(new StoryS4P4Chapter(new Timer(TimeSpan.FromSeconds(3))));
        }

        public override SavedChapterState GetSavedState()
        {
            return new StoryS4P3ChapterState(this);
        }

        [Serializable]
        public class StoryS4P3ChapterState : TriggerBasedChapterState
        {
            StoryS4P3ChapterState()
            {
            }
            
            /// <summary>
            /// Unlike the other trigger chapters here, this state saves no trigger state of its
            /// own.
            /// </summary>
            public StoryS4P3ChapterState(StoryS4P3Chapter item) : base(item)
            {
            }
            
            public override Chapter Load()
            {
                // The public constructor runs here, so the loaded chapter starts with a new
                // trigger.
                StoryS4P3Chapter chapter = new StoryS4P3Chapter();
                LoadBase(chapter);

                return chapter;
            }
        }
    }
}
