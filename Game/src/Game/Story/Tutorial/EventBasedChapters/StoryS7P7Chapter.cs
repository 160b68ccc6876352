/*
 * Plays story_s7_p7 immediately on activation and registers StoryS7P8Chapter when finished;
 * StoryS7P4Chapter registers this chapter when its campaign flag is false.
 */
using Game.Context;
using Game.Narrations;
using UnityEngine;

namespace Game.Story.Tutorial.EventBasedChapters {
    public class StoryS7P7Chapter : NarrativeChapter {
        public override bool ShouldActivate => true;

        public override int LevelOfPriority => 0;

        public override void OnActivate() {
            base.OnActivate();
            RunNarration(new NarrationDefinition("story_s7_p7").Immediately());
        }

        public override void OnFinish() {
            base.OnFinish();
            // Registering after base.OnFinish is the only step that moves the story on. The state
            // class below stores nothing of its own.
            Ctx.Deps.StoryController.RegisterChapter(new StoryS7P8Chapter());
        }

        public override SavedChapterState GetSavedState() => new StoryS7P7ChapterState(this);

        [System.Serializable]
        public new class StoryS7P7ChapterState : SavedNarrativeChapterState {
            private StoryS7P7ChapterState() { }

            public StoryS7P7ChapterState(StoryS7P7Chapter item) : base(item) { }
            
            public override Chapter Load() {
                StoryS7P7Chapter chapter = new StoryS7P7Chapter();
                LoadBase(chapter);
                return chapter;
            }
        }
    }
}
