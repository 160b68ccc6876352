/*
 * Plays story_s7_p8 immediately on activation and registers StoryS7P9Chapter once it finishes;
 * StoryS7P7Chapter is the step that registers this one.
 */
using Game.Context;
using Game.Narrations;
using UnityEngine;

namespace Game.Story.Tutorial.EventBasedChapters {
    public class StoryS7P8Chapter : NarrativeChapter {
        public override bool ShouldActivate => true;

        public override int LevelOfPriority => 0;

        public override void OnActivate() {
            base.OnActivate();
            RunNarration(new NarrationDefinition("story_s7_p8").Immediately());
        }

        public override void OnFinish() {
            base.OnFinish();
            Ctx.Deps.StoryController.RegisterChapter(new StoryS7P9Chapter());
        }

        public override SavedChapterState GetSavedState() => new StoryS7P8ChapterState(this);

        [System.Serializable]
        public new class StoryS7P8ChapterState : SavedNarrativeChapterState {
            private StoryS7P8ChapterState() { }

            public StoryS7P8ChapterState(StoryS7P8Chapter item) : base(item) { }
            
            /// <summary>
            /// The chapter keeps no fields of its own, so Load only constructs it and passes it to
            /// LoadBase for the base narrative state.
            /// </summary>
            public override Chapter Load() {
                StoryS7P8Chapter chapter = new StoryS7P8Chapter();
                LoadBase(chapter);
                return chapter;
            }
        }
    }
}
