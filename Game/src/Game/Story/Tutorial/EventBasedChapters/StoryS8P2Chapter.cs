/*
 * Plays story_s8_p2 immediately on activation and, once finished, registers StoryS8P3Chapter;
 * StoryS8P1Chapter is the trigger-based step that registers this one.
 */
using Game.Context;
using Game.Narrations;
using UnityEngine;

namespace Game.Story.Tutorial.EventBasedChapters {
    public class StoryS8P2Chapter : NarrativeChapter {
        public override bool ShouldActivate => true;

        public override int LevelOfPriority => 0;

        public override void OnActivate() {
            base.OnActivate();
            RunNarration(new NarrationDefinition("story_s8_p2").Immediately());
        }

        public override void OnFinish() {
            base.OnFinish();
            // This registration after base.OnFinish is the chapter's only link to the next step;
            // the saved state below adds no fields.
            Ctx.Deps.StoryController.RegisterChapter(new StoryS8P3Chapter());
        }

        public override SavedChapterState GetSavedState() => new StoryS8P2ChapterState(this);

        [System.Serializable]
        public new class StoryS8P2ChapterState : SavedNarrativeChapterState {
            private StoryS8P2ChapterState() { }

            public StoryS8P2ChapterState(StoryS8P2Chapter item) : base(item) { }
            
            public override Chapter Load() {
                StoryS8P2Chapter chapter = new StoryS8P2Chapter();
                LoadBase(chapter);
                return chapter;
            }
        }
    }
}
