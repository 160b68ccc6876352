/*
 * Plays story_s7_p5 immediately on activation and registers StoryS7P6Chapter once it finishes; its
 * saved state carries nothing beyond the base narrative state.
 */
using Game.Context;
using Game.Narrations;
using UnityEngine;

namespace Game.Story.Tutorial.EventBasedChapters {
    public class StoryS7P5Chapter : NarrativeChapter {
        public override bool ShouldActivate => true;

        public override int LevelOfPriority => 0;
        
        public override void OnActivate() {
            base.OnActivate();
            RunNarration(new NarrationDefinition("story_s7_p5").Immediately());
        }

        public override void OnFinish() {
            base.OnFinish();
            // This registration, made after base.OnFinish, is the only link from this step to the
            // next; without it the chain of chapters stops here.
            Ctx.Deps.StoryController.RegisterChapter(new StoryS7P6Chapter());
        }

        public override SavedChapterState GetSavedState() => new StoryS7P5ChapterState(this);

        [System.Serializable]
        public new class StoryS7P5ChapterState : SavedNarrativeChapterState {
            private StoryS7P5ChapterState() { }

            public StoryS7P5ChapterState(StoryS7P5Chapter item) : base(item) { }
            
            public override Chapter Load() {
                StoryS7P5Chapter chapter = new StoryS7P5Chapter();
                LoadBase(chapter);
                return chapter;
            }
        }
    }
}
