/*
 * Plays the story_s5_p3_c1 narration as a narrative chapter with no trigger, then registers
 * StoryS6P1Chapter. Its save state adds nothing to the base narrative state.
 */
using System;
using Game.Context;
using Game.Narrations;

namespace Game.Story.Tutorial.EventBasedChapters
{
    public class StoryS5P3C1Chapter : NarrativeChapter
    {
        public override int LevelOfPriority => 0;

        public override void OnActivate()
        {
            base.OnActivate();

            RunNarration(new NarrationDefinition("story_s5_p3_c1").Immediately());
        }

        public override void OnFinish()
        {
            base.OnFinish();
            
            // This is the same successor StoryS5P3C2Chapter registers, so both branches meet at
            // StoryS6P1Chapter. Its new Timer is built from zero and five minutes.
            Ctx.Deps.StoryController.RegisterChapter(new StoryS6P1Chapter(new Timer(TimeSpan.Zero, TimeSpan.FromMinutes(5))));
        }

        public override SavedChapterState GetSavedState()
        {
            return new StoryS5P3C1ChapterState(this);
        }

        [Serializable]
        public class StoryS5P3C1ChapterState : SavedNarrativeChapterState
        {
            StoryS5P3C1ChapterState()
            {
            }

            public StoryS5P3C1ChapterState(StoryS5P3C1Chapter item) : base(item)
            {
            }

            public override Chapter Load()
            {
                // Load rebuilds the chapter through the public default constructor and restores
                // only base state.
                StoryS5P3C1Chapter chapter = new StoryS5P3C1Chapter();
                LoadBase(chapter);

                return chapter;
            }
        }
    }
}
