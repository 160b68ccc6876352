/*
 * Plays story_s8_p4 immediately on activation and registers StoryS8P5Chapter once it finishes; the
 * chain continues from StoryS8P3Chapter.
 */
using Game.Context;
using Game.Narrations;
using UnityEngine;

namespace Game.Story.Tutorial.EventBasedChapters {
    public class StoryS8P4Chapter : NarrativeChapter {
        public override bool ShouldActivate => true;

        public override int LevelOfPriority => 0;

        public override void OnActivate() {
            base.OnActivate();
            RunNarration(new NarrationDefinition("story_s8_p4").Immediately());
        }

        public override void OnFinish() {
            base.OnFinish();
            // Runs after base.OnFinish; if this line were removed, the story would stop at this
            // chapter.
            Ctx.Deps.StoryController.RegisterChapter(new StoryS8P5Chapter());
        }

        public override SavedChapterState GetSavedState() => new StoryS8P4ChapterState(this);

        [System.Serializable]
        public new class StoryS8P4ChapterState : SavedNarrativeChapterState {
            private StoryS8P4ChapterState() { }

            public StoryS8P4ChapterState(StoryS8P4Chapter item) : base(item) { }
            
            /// <summary>
            /// There are no chapter fields to copy, so the state only needs LoadBase for the
            /// inherited narrative state.
            /// </summary>
            public override Chapter Load() {
                StoryS8P4Chapter chapter = new StoryS8P4Chapter();
                LoadBase(chapter);
                return chapter;
            }
        }
    }
}
