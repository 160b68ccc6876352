/*
 * Plays the story_s5_p2 narration as a narrative chapter with no trigger. When it finishes, it
 * picks the next chapter from the OfferedContracts research state, so the story branches on
 * research the player has already done.
 */
using System;
using Game.Context;
using Game.Narrations;

namespace Game.Story.Tutorial.EventBasedChapters
{
    public class StoryS5P2Chapter : NarrativeChapter
    {
        public override int LevelOfPriority => 0;

        public override void OnActivate()
        {
            base.OnActivate();

            RunNarration(new NarrationDefinition("story_s5_p2").Immediately());
        }

        public override void OnFinish()
        {
            base.OnFinish();

            // Reads item 2 of the OfferedContracts research. If it is not researched, the player
            // is sent to UnlockMoreOfferedContractsChapter, otherwise straight to
            // StoryS5P3C2Chapter. StoryS5P3C1Chapter is never registered from here.
            var offeredContractsResearch = Ctx.Deps.ResearchController.GetResearchItem(ResearchController.Research.OfferedContracts, 2, true);
            if (!offeredContractsResearch.Researched)
                Ctx.Deps.StoryController.RegisterChapter(new UnlockMoreOfferedContractsChapter());
            else
                Ctx.Deps.StoryController.RegisterChapter(new StoryS5P3C2Chapter());
        }

        public override SavedChapterState GetSavedState()
        {
            return new StoryS5P2ChapterState(this);
        }

        [Serializable]
        public class StoryS5P2ChapterState : SavedNarrativeChapterState
        {
            StoryS5P2ChapterState()
            {
            }

            /// <summary>
            /// Nothing beyond the base narrative state is saved.
            /// </summary>
            public StoryS5P2ChapterState(StoryS5P2Chapter item) : base(item)
            {
            }

            public override Chapter Load()
            {
                StoryS5P2Chapter chapter = new StoryS5P2Chapter();
                LoadBase(chapter);

                return chapter;
            }
        }
    }
}
