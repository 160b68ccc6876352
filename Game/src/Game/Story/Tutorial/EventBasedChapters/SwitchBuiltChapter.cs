/*
 * Fires on a TrackBuiltTrigger, plays switch_built immediately and clears the trigger. On finish
 * it destroys the trigger and registers StoryS1P2Chapter with a Timer of ten and five minutes. The
 * expiration time is overridden to 40 minutes, and delayed activation is off.
 */
using System;
using Game.Narrations;
using Game.Story.Triggers;
using UnityEngine;
using Game.Context;

namespace Game.Story.Tutorial.EventBasedChapters {
    public class SwitchBuiltChapter : TriggerBasedChapter<object> {
        protected override bool DelayedActivationAllowed => false;

        public override int LevelOfPriority => 0;

        protected override TimeSpan ExpirationTime => TimeSpan.FromMinutes(40);

        public SwitchBuiltChapter() {
            SetTrigger(new TrackBuiltTrigger());
        }

        protected override bool OnTrigger(object context) => true;

        public override void OnActivate() {
            base.OnActivate();
            RunNarration(new NarrationDefinition("switch_built").Immediately());
            trigger.Clear();
        }

        public override void OnFinish() {
            base.OnFinish();

            // On finish the trigger is destroyed, while activation only clears it.
            trigger.Destroy();
            Ctx.Deps.StoryController.RegisterChapter(new StoryS1P2Chapter(new Timer(TimeSpan.FromMinutes(10), TimeSpan.FromMinutes(5))));
        }

        public override SavedChapterState GetSavedState() => new SwitchBuiltChapterState(this);

        [System.Serializable]
        public new class SwitchBuiltChapterState : TriggerBasedChapterState {
            private SwitchBuiltChapterState() { }

            public SwitchBuiltChapterState(SwitchBuiltChapter item) : base(item) { }

            public override Chapter Load() {
                // Unlike the other trigger chapters here, Load goes through the public
                // constructor. The restored chapter therefore starts with a new TrackBuiltTrigger,
                // and this state class saves no trigger state of its own.
                SwitchBuiltChapter chapter = new SwitchBuiltChapter();
                LoadBase(chapter);
                return chapter;
            }
        }
    }
}
