/*
 * Plays story_s7_p9 immediately on activation and, when finished, registers StoryS7P10Chapter as
 * the following step.
 */
using Game.Context;
using Game.Narrations;
using UnityEngine;

namespace Game.Story.Tutorial.EventBasedChapters {
    public class StoryS7P9Chapter : NarrativeChapter {
        /// <summary>
        /// ShouldActivate is fixed to true, so this class itself never holds back activation after
        /// registration.
        /// </summary>
        public override bool ShouldActivate => true;

        public override int LevelOfPriority => 0;

        public override void OnActivate() {
            base.OnActivate();
            RunNarration(new NarrationDefinition("story_s7_p9").Immediately());
        }

        public override void OnFinish() {
            base.OnFinish();
            Ctx.Deps.StoryController.RegisterChapter(new StoryS7P10Chapter());
        }

        public override SavedChapterState GetSavedState() => new StoryS7P9ChapterState(this);

        [System.Serializable]
        public new class StoryS7P9ChapterState : SavedNarrativeChapterState {
            private StoryS7P9ChapterState() { }

            public StoryS7P9ChapterState(StoryS7P9Chapter item) : base(item) { }
            
            /// <summary>
            /// Only the base narrative state is saved, so Load constructs the chapter and defers
            /// everything else to LoadBase.
            /// </summary>
            public override Chapter Load() {
                StoryS7P9Chapter chapter = new StoryS7P9Chapter();
                LoadBase(chapter);
                return chapter;
            }
        }
    }
}
