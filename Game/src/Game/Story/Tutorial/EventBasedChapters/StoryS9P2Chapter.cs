/*
 * On activation, plays story_s9_p2 immediately, fades out the blackout overlay and starts the
 * ending illustration. On finish it unlocks StoryReplacement and registers no next chapter; on
 * destruction it clears the story controller once.
 */
using Game.Context;
using Game.Narrations;
using Game.Achievements;
using UnityEngine;

namespace Game.Story.Tutorial.EventBasedChapters {
    public class StoryS9P2Chapter : NarrativeChapter {
        private bool hasClearedChapters;

        public override bool ShouldActivate => true;
        
        public override int LevelOfPriority => 0;

        public override void OnActivate() {
            base.OnActivate();
            RunNarration(new NarrationDefinition("story_s9_p2").Immediately());
            // 1 / 2f is float division and gives 0.5; written as 1 / 2 it would be the integer 0.
            Ctx.Deps.OverlayController.HideBlackoutOverlay(1 / 2f);
            Ctx.Deps.IllustrationController.StartJozicEndIllustration();
        }

        public override void OnFinish() {
            // The achievement is unlocked before base.OnFinish, the reverse of the order the other
            // chapters use.
            Ctx.Deps.AchievementController.UnlockAchievement(AchievementController.AchievementIdentifier.StoryReplacement);
            base.OnFinish();
        }

        public override void OnDestroy() {
            base.OnDestroy();
            if (hasClearedChapters) {
                // handle weird double destroy fiasco
                return;
            }
            
            // Set before Clear so that a repeated OnDestroy returns early and
            // StoryController.Clear runs once per instance. The flag is not saved, so a loaded
            // chapter starts with it false.
            hasClearedChapters = true;
            Ctx.Deps.StoryController.Clear();
        }

        public override SavedChapterState GetSavedState() => new StoryS9P2ChapterState(this);

        [System.Serializable]
        public new class StoryS9P2ChapterState : SavedNarrativeChapterState {
            private StoryS9P2ChapterState() { }

            public StoryS9P2ChapterState(StoryS9P2Chapter item) : base(item) { }
            
            public override Chapter Load() {
                StoryS9P2Chapter chapter = new StoryS9P2Chapter();
                LoadBase(chapter);
                return chapter;
            }
        }
    }
}
