/*
 * Second step of the S6 story sequence. The chapter waits on a CycleFinishedTrigger, plays the
 * story_s6_p2 narration when activated, and registers StoryS6P3Chapter when it finishes. The
 * nested state class copies the trigger into its own state, so a saved game can rebuild the
 * chapter through the private constructor.
 */
using System;
using Castle.Core.Internal;
using Game.Context;
using Game.Narrations;
using Game.Story;
using Game.Story.Triggers;

namespace Game.Story.Tutorial.EventBasedChapters
{
    public class StoryS6P2Chapter : TriggerBasedChapter<bool>
    {
        public override int LevelOfPriority => 0;

        protected override bool DelayedActivationAllowed => true;

        public StoryS6P2Chapter(Timer timer) : this() {
            // The count 1 and the supplied timer go into a CycleFinishedTrigger. The save state
            // below casts the trigger back to that type, so the constructor and the state must
            // stay in step.
            SetTrigger(new CycleFinishedTrigger(1, timer));
        }

        // serialization
        private StoryS6P2Chapter() : base() {}

        /// <summary>
        /// The context value is ignored, and every call returns true.
        /// </summary>
        protected override bool OnTrigger(bool context) {
            return true;
        }

        public override void OnActivate() {
            base.OnActivate();

            RunNarration(new NarrationDefinition("story_s6_p2").Immediately());
            trigger.Clear();
        }

        public override void OnFinish() {
            base.OnFinish();
            // The next chapter gets a new Timer built from zero and five minutes. That timer is
            // created here and is not carried over from this chapter.
            Ctx.Deps.StoryController.RegisterChapter(new StoryS6P3Chapter(new Timer(TimeSpan.Zero, TimeSpan.FromMinutes(5))));
        }

        #region Saving-Loading logic

        public override Chapter.SavedChapterState GetSavedState() {
            return new StoryS6P2ChapterState(this);
        }

        [Serializable]
        public class StoryS6P2ChapterState : TriggerBasedChapterState {

            // serialization
            private StoryS6P2ChapterState() : base() { }

            public StoryS6P2ChapterState(StoryS6P2Chapter item) : base(item) {
                trigger = new CycleFinishedTrigger.CycleFinishedTriggerState((CycleFinishedTrigger) item.trigger);
            }

            public override Chapter Load() {
                // The private constructor sets no trigger. LoadBase is then called on this bare
                // chapter.
                var chapter = new StoryS6P2Chapter();

                LoadBase(chapter);

                return chapter;
            }
        }
        #endregion
    }
}
