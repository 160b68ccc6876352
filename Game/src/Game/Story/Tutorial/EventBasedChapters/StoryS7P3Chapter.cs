/*
 * Third step of the S7 sequence. It is a narrative chapter whose ShouldActivate is always true,
 * and this class sets no trigger. It runs story_s7_p3 on activation and registers StoryS7P4Chapter
 * when it finishes. Its save state adds nothing to SavedNarrativeChapterState.
 */
using System;
using Game.Context;
using Game.Narrations;
using Game.Story;

namespace Game.Story.Tutorial.EventBasedChapters
{
    public class StoryS7P3Chapter : NarrativeChapter
    {
        public override bool ShouldActivate => true;
        public override int LevelOfPriority => 0;
        
        public override void OnActivate() {
            base.OnActivate();
            RunNarration(new NarrationDefinition("story_s7_p3").Immediately());
        }

        public override void OnFinish() {
            base.OnFinish();
            // StoryS7P4Chapter is registered without arguments, the same way StoryS7P2Chapter
            // registers this chapter.
            Ctx.Deps.StoryController.RegisterChapter(new StoryS7P4Chapter());
        }

        #region Saving-Loading logic

        public override Chapter.SavedChapterState GetSavedState() {
            return new StoryS7P3ChapterState(this);
        }

        [Serializable]
        public class StoryS7P3ChapterState : SavedNarrativeChapterState {

            // serialization
            private StoryS7P3ChapterState() : base() { }

            /// <summary>
            /// This state has no fields of its own, so all that is saved comes from the base state.
            /// </summary>
            public StoryS7P3ChapterState(StoryS7P3Chapter item) : base(item) {
            }

            public override Chapter Load() {
                var chapter = new StoryS7P3Chapter();

                LoadBase(chapter);

                return chapter;
            }
        }
        #endregion
    }
}
