/*
 * Second step of the S7 sequence. Its trigger is an AutoSignalBuiltTrigger for SemaphoreType.Auto,
 * it has a 30-minute ExpirationTime, and its activation cannot be delayed. On activation it lowers
 * the music intensity to 0.1, tweens it up to 5 over 16 seconds, runs story_s7_p2 and clears the
 * trigger. When it finishes it registers StoryS7P3Chapter.
 */
using System;
using DG.Tweening;
using Game.Context;
using Game.Level;
using Game.Narrations;
using Game.Story;
using Game.Story.Triggers;
using Game.Railroad;
using static Game.Railroad.Semaphore;
using UnityEngine;

namespace Game.Story.Tutorial.EventBasedChapters
{
    public class StoryS7P2Chapter : TriggerBasedChapter<object>
    {
        public override int LevelOfPriority => 0;

        protected override bool DelayedActivationAllowed => false;

        protected override TimeSpan ExpirationTime => TimeSpan.FromMinutes(30);

        /// <summary>
        /// This constructor is public and takes no parameters, and Load uses it too. So a loaded
        /// chapter gets a new trigger before LoadBase runs.
        /// </summary>
        public StoryS7P2Chapter() {
            SetTrigger(new AutoSignalBuiltTrigger(SemaphoreType.Auto));
        }

        protected override bool OnTrigger(object context) {
            return true;
        }

        public override void OnActivate() {
            base.OnActivate();
            
            Ctx.Deps.MusicController.EnsurePlaying();
            // The 0.1 reset gives the tween a fixed starting value. Intensity then rises from 0.1
            // to 5 over 16 seconds.
            Ctx.Deps.MusicController.SetIntensityOverride(0.1f);
            
            DOTween.To(
                () => Ctx.Deps.MusicController.Intensity,
                value => Ctx.Deps.MusicController.SetIntensityOverride(value),
                5f,
                16f
            ).Play();

            RunNarration(new NarrationDefinition("story_s7_p2").Immediately());
            trigger.Clear();
        }

        public override void OnFinish() {
            base.OnFinish();
            // StoryS7P3Chapter takes no trigger or timer and is created with its parameterless
            // constructor.
            Ctx.Deps.StoryController.RegisterChapter(new StoryS7P3Chapter());
        }

        #region Saving-Loading logic

        public override Chapter.SavedChapterState GetSavedState() {
            return new StoryS7P2ChapterState(this);
        }

        [Serializable]
        public class StoryS7P2ChapterState : TriggerBasedChapterState {

            // serialization
            private StoryS7P2ChapterState() : base() { }

            public StoryS7P2ChapterState(StoryS7P2Chapter item) : base(item) {
                // This cast requires the trigger set in the constructor to still be an
                // AutoSignalBuiltTrigger.
                trigger = new AutoSignalBuiltTrigger.AutoSignalBuiltTriggerState((AutoSignalBuiltTrigger) item.trigger);
            }

            public override Chapter Load() {
                var chapter = new StoryS7P2Chapter();

                LoadBase(chapter);

                return chapter;
            }
        }
        #endregion
    }
}
