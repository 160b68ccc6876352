/*
 * Third step of the S6 sequence, split into two narrations. On activation it plays story_s6_p3_1
 * and ramps up the music intensity. A NarrationStopped handler, added in
 * AfterActivationOrLoadAsActive and removed in OnDestroy, waits for that voiceover to stop, then
 * puts up the blackout overlay and runs story_s6_p3_2. hasFadedIn records that the overlay step
 * has happened, so a load can apply it again. When the chapter finishes it registers
 * StoryS6P4Chapter with a two-second timer.
 */
using System;
using Castle.Core.Internal;
using DG.Tweening;
using Game.Context;
using Game.Narrations;
using Game.Story;
using Game.Story.Triggers;
using UnityEngine;
using UnityEngine.Video;

namespace Game.Story.Tutorial.EventBasedChapters
{
    public class StoryS6P3Chapter : TriggerBasedChapter<bool>
    {
        /// <summary>
        /// Only ShowBlackoutOverlay sets this, and the save state carries it. When true, the
        /// overlay and time settings are applied again on load.
        /// </summary>
        private bool hasFadedIn;

        public override int LevelOfPriority => 0;

        protected override bool DelayedActivationAllowed => true;

        public StoryS6P3Chapter(Timer timer) : this() {
            SetTrigger(new CycleFinishedTrigger(1, timer));
        }

        // serialization
        private StoryS6P3Chapter() : base() {}

        protected override bool OnTrigger(bool context) {
            return true;
        }

        protected override void AfterActivationOrLoadAsActive() {
            base.AfterActivationOrLoadAsActive();

            Ctx.Deps.EventManager.NarrationStopped += OnNarrationStopped;
        }

        public override void OnActivate() {
            base.OnActivate();
            // This narration is started with NarrationController.Play rather than RunNarration.
            // The chain continues only through OnNarrationStopped matching this voiceover name.
            Ctx.Deps.NarrationController.Play(new NarrationDefinition("story_s6_p3_1").Immediately());
            
            Ctx.Deps.MusicController.EnsurePlaying();
            // Setting intensity to 0.1 first fixes where the tween starts. The tween reads the
            // current value and then climbs to 5 over 16 seconds, so it runs from 0.1 at the start
            // to 5 at the end.
            Ctx.Deps.MusicController.SetIntensityOverride(0.1f);
            
            DOTween.To(
                () => Ctx.Deps.MusicController.Intensity,
                value => Ctx.Deps.MusicController.SetIntensityOverride(value),
                5f,
                16f
            ).Play();
            
            trigger.Clear();
        }

        public override void OnFinish() {
            base.OnFinish();
            Ctx.Deps.StoryController.RegisterChapter(new StoryS6P4Chapter(new Timer(TimeSpan.FromSeconds(2), default)));
        }

        public override void OnDestroy() {
            base.OnDestroy();
            Ctx.Deps.EventManager.NarrationStopped -= OnNarrationStopped;
        }

        private void OnNarrationStopped(Narration narration) {
            // Every stopped narration reaches this handler, and all but story_s6_p3_1 are ignored.
            // So when story_s6_p3_2 stops, it does not start again.
            if(!narration.Voiceover.Equals("story_s6_p3_1")) { return; }
            ShowBlackoutOverlay();
            RunNarration(new NarrationDefinition("story_s6_p3_2").Immediately());
        }
        
        private void ShowBlackoutOverlay() {
            // Time is set back to normal and TimeSpeedConstraint is set to 1 along with the
            // overlay. Load calls this method again, so these settings return after a save.
            Ctx.Deps.GameControllers.TimeController.TimeNormal();
            Ctx.Deps.GameControllers.TimeController.TimeSpeedConstraint = 1;
            Ctx.Deps.OverlayController.ShowBlackoutOverlay(1.2f);
            hasFadedIn = true;
        }

        #region Saving-Loading logic

        public override Chapter.SavedChapterState GetSavedState() {
            return new StoryS6P3ChapterState(this);
        }

        [Serializable]
        public class StoryS6P3ChapterState : TriggerBasedChapterState {

            private bool hasFadedIn;

            // serialization
            private StoryS6P3ChapterState() : base() { }

            public StoryS6P3ChapterState(StoryS6P3Chapter item) : base(item) {
                hasFadedIn = item.hasFadedIn;
                trigger = new CycleFinishedTrigger.CycleFinishedTriggerState((CycleFinishedTrigger) item.trigger);
            }

            public override Chapter Load() {
                var chapter = new StoryS6P3Chapter() {
                    hasFadedIn = hasFadedIn
                };

                // The overlay and time settings are not saved themselves, only the flag is. They
                // are rebuilt here before LoadBase runs.
                if (hasFadedIn) {
                    chapter.ShowBlackoutOverlay();
                }

                LoadBase(chapter);

                return chapter;
            }
        }
        #endregion

    }
}
