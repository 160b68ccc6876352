/*
 * Waits on a CycleFinishedTrigger before playing story_s8_p1, then registers StoryS8P2Chapter when
 * done. The public constructor builds the trigger from the given timer. Load uses the private
 * constructor, and the trigger's state is saved separately in the nested state class.
 */
using System;
using Game.Context;
using Game.Narrations;
using Game.Story.Triggers;
using UnityEngine;

namespace Game.Story.Tutorial.EventBasedChapters {
    public class StoryS8P1Chapter : TriggerBasedChapter<bool> {
        public override int LevelOfPriority => 0;

        /// <summary>
        /// Delayed activation is allowed here, unlike the other trigger-based chapters in this
        /// group.
        /// </summary>
        protected override bool DelayedActivationAllowed => true;

        public StoryS8P1Chapter(Timer timer) : this() {
            SetTrigger(new CycleFinishedTrigger(1, timer));
        }

        private StoryS8P1Chapter() { }

        /// <summary>
        /// The bool context is ignored; both values return true.
        /// </summary>
        protected override bool OnTrigger(bool context) => true;


        public override void OnActivate() {
            base.OnActivate();
            RunNarration(new NarrationDefinition("story_s8_p1").Immediately());
            trigger.Clear();
        }

        public override void OnFinish() {
            base.OnFinish();
            Ctx.Deps.StoryController.RegisterChapter(new StoryS8P2Chapter());
        }

        public override SavedChapterState GetSavedState() => new StoryS8P1ChapterState(this);

        [System.Serializable]
        public new class StoryS8P1ChapterState : TriggerBasedChapterState {
            private StoryS8P1ChapterState() { }

            public StoryS8P1ChapterState(StoryS8P1Chapter item) : base(item) {
                // The trigger is saved as its own CycleFinishedTriggerState. The cast relies on
                // the trigger being the CycleFinishedTrigger that the public constructor sets.
                trigger = new CycleFinishedTrigger.CycleFinishedTriggerState((CycleFinishedTrigger)item.trigger);
            }

            public override Chapter Load() {
                StoryS8P1Chapter chapter = new StoryS8P1Chapter();
                LoadBase(chapter);
                return chapter;
            }
        }
    }
}
