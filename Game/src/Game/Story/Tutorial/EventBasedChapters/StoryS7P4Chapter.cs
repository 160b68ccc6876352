/*
 * Plays the story_s7_p4 narration as soon as the chapter activates. When it finishes, the chapter
 * branches on a flag read from the current campaign level script: true registers StoryS7P5Chapter,
 * false registers StoryS7P7Chapter.
 */
using Game.Context;
using static Game.Level.Campaign;
using Game.Narrations;
using UnityEngine;

namespace Game.Story.Tutorial.EventBasedChapters {
    public class StoryS7P4Chapter : NarrativeChapter {
        public override bool ShouldActivate => true;

        public override int LevelOfPriority => 0;

        public override void OnActivate() {
            base.OnActivate();
            RunNarration(new NarrationDefinition("story_s7_p4").Immediately());
        }

        public override void OnFinish() {
            base.OnFinish();

            // The current level script must be a CampaignScript; any other type makes this cast
            // throw InvalidCastException, and then no next chapter is registered.
            if (((CampaignScript)Ctx.Deps.LevelController.CurrentLevel.LevelScript).HasPlayerGivenMilosPersonalRecords) {
                Ctx.Deps.StoryController.RegisterChapter(new StoryS7P5Chapter());
            } else {
                Ctx.Deps.StoryController.RegisterChapter(new StoryS7P7Chapter());
            }
        }

        public override SavedChapterState GetSavedState() => new StoryS7P4ChapterState(this);

        [System.Serializable]
        public new class StoryS7P4ChapterState : SavedNarrativeChapterState {
            private StoryS7P4ChapterState() { }

            public StoryS7P4ChapterState(StoryS7P4Chapter item) : base(item) { }
            
            /// <summary>
            /// The chapter has no fields of its own, so Load builds an empty chapter and hands it
            /// to LoadBase.
            /// </summary>
            public override Chapter Load() {
                StoryS7P4Chapter chapter = new StoryS7P4Chapter();
                LoadBase(chapter);
                return chapter;
            }
        }
    }
}
