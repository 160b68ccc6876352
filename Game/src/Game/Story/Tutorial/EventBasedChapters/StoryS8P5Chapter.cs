/*
 * Starts the full-trains illustration on activation instead of a narration. ContinueStory plays
 * story_s8_p5 when some other code calls it. The chapter counts as finished only after the base
 * conditions hold and IllustrationEnded has been called, and then it registers
 * RushHourTrialChapter.
 */
using Game.Context;
using Game.Narrations;
using UnityEngine;

namespace Game.Story.Tutorial.EventBasedChapters {
    public class StoryS8P5Chapter : NarrativeChapter {
        /// <summary>
        /// Saved in the state, so after a reload that follows the illustration's end the chapter
        /// does not wait for it again.
        /// </summary>
        private bool illustrationEnded;

        public override bool ShouldActivate => true;
        
        public override int LevelOfPriority => 0;

        public override void OnActivate() {
            base.OnActivate();
            Ctx.Deps.IllustrationController.StartFullTrainsIllustration();
        }

        public void ContinueStory() {
            RunNarration(new NarrationDefinition("story_s8_p5").Immediately());
        }

        public void IllustrationEnded() {
            illustrationEnded = true;
        }

        public override bool IsFinished() {
            // Example: if the base check passes but IllustrationEnded has not been called, this
            // returns false.
            return base.IsFinished() && illustrationEnded;
        }

        public override void OnFinish() {
            base.OnFinish();
            Ctx.Deps.StoryController.RegisterChapter(new RushHourTrialChapter());
        }

        public override SavedChapterState GetSavedState() => new StoryS8P5ChapterState(this);
        
        [System.Serializable]
        public new class StoryS8P5ChapterState : SavedNarrativeChapterState {
            private bool illustrationEnded;

            private StoryS8P5ChapterState() { }

            public StoryS8P5ChapterState(StoryS8P5Chapter item) : base(item) {
                illustrationEnded = item.illustrationEnded;
            }

            public override Chapter Load() {
                StoryS8P5Chapter chapter = new StoryS8P5Chapter();
                // Set before LoadBase, so the restored chapter keeps the illustration flag.
                chapter.illustrationEnded = illustrationEnded;
                LoadBase(chapter);
                return chapter;
            }
        }
    }
}
