/*
 * Fourth step of the S6 sequence. The chapter runs on a TimerTrigger, plays story_s6_p4, and then
 * registers StoryS7P1Chapter. Its activation cannot be delayed. Both on activation and when loaded
 * as active, it unpauses time, sets TimeSpeedConstraint to 0, and makes sure the blackout overlay
 * is showing.
 */
using System;
using Game.Context;
using Game.Narrations;
using Game.Story;
using Game.Story.Triggers;

namespace Game.Story.Tutorial.EventBasedChapters
{
    public class StoryS6P4Chapter : TriggerBasedChapter<object>
    {
        public override int LevelOfPriority => 0;

        protected override bool DelayedActivationAllowed => false;

        public StoryS6P4Chapter(Timer timer) {
            SetTrigger(new TimerTrigger(timer));
        }

        // serialization
        private StoryS6P4Chapter() {}

        /// <summary>
        /// The context object is ignored, and any call returns true.
        /// </summary>
        protected override bool OnTrigger(object context) {
            return true;
        }

        protected override void AfterActivationOrLoadAsActive() {
            base.AfterActivationOrLoadAsActive();
            Ctx.Deps.GameControllers.TimeController.PauseTime(false);
            Ctx.Deps.GameControllers.TimeController.TimeSpeedConstraint = 0;
            // The overlay is shown only if it is not already up, so a load where it is already
            // visible does not call ShowBlackoutOverlay again. The argument here is 0, where
            // StoryS6P3Chapter passes 1.2.
            if (!Ctx.Deps.OverlayController.IsBlackoutOverlayShown()) {
                Ctx.Deps.OverlayController.ShowBlackoutOverlay(0);
            }
        }

        public override void OnActivate() {
            base.OnActivate();
            RunNarration(new NarrationDefinition("story_s6_p4").Immediately());
            
            // The same call is also made in AfterActivationOrLoadAsActive.
            Ctx.Deps.GameControllers.TimeController.PauseTime(false);
            
            trigger.Clear();
        }

        public override void OnFinish() {
            base.OnFinish();
            // Both TimeSpan arguments are default, which is TimeSpan.Zero.
            Ctx.Deps.StoryController.RegisterChapter(new StoryS7P1Chapter(new Timer(default, default)));
        }

        #region Saving-Loading logic

        public override Chapter.SavedChapterState GetSavedState() {
            return new StoryS6P4ChapterState(this);
        }

        [Serializable]
        public class StoryS6P4ChapterState : TriggerBasedChapterState {

            // serialization
            private StoryS6P4ChapterState() : base() { }

            public StoryS6P4ChapterState(StoryS6P4Chapter item) : base(item) {
                // This cast requires the trigger set in the public constructor to be a
                // TimerTrigger.
                trigger = new TimerTrigger.TimerTriggerState((TimerTrigger) item.trigger);
            }

            public override Chapter Load() {
                var chapter = new StoryS6P4Chapter();

                LoadBase(chapter);

                return chapter;
            }
        }
        #endregion
    }
}
