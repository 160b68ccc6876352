/*
 * Reusable chapter fired by a MultipleTrackSpeedUpgradesTrigger built from a timer and the value
 * 10. Each activation plays a narration from a one-entry list and clears the trigger. The saved
 * state holds both the trigger state and the narration-list state, and Load restores them into a
 * chapter made by the private constructor.
 */
using Game.Narrations;
using Game.Story.Triggers;
using UnityEngine;

namespace Game.Story.Tutorial.EventBasedChapters {
    public class TrackSpeedUpgradedChapter : TriggerBasedChapter<object> {
        protected override bool DelayedActivationAllowed => false;
        public override bool Reusable => true;

        private readonly MultipleChapterNarrations narrations = new MultipleChapterNarrations();
        
        /// <summary>
        /// this() runs first, so the narration list is filled before SetTrigger.
        /// </summary>
        public TrackSpeedUpgradedChapter(Timer timer) : this() {
            SetTrigger(new MultipleTrackSpeedUpgradesTrigger(timer, 10));
        }

        private TrackSpeedUpgradedChapter() {
            narrations
                .WithNarration("track_speed_upgraded1");
        }

        protected override bool OnTrigger(object context) => true;

        public override void OnActivate() {
            base.OnActivate();
            RunNarration(new NarrationDefinition(narrations.GetNextRandomNarration()).Immediately());
            trigger.Clear();
        }

        public override SavedChapterState GetSavedState() => new TrackSpeedUpgradedChapterState(this);

        [System.Serializable]
        public new class TrackSpeedUpgradedChapterState : TriggerBasedChapterState {
            /// <summary>
            /// Assigned only in the item constructor; the private constructor leaves it null, which
            /// Load checks with ?.
            /// </summary>
            private readonly MultipleChapterNarrations.SavedMultipleChapterNarrationsState narrations;
            private TrackSpeedUpgradedChapterState() { }

            public TrackSpeedUpgradedChapterState(TrackSpeedUpgradedChapter item) : base(item) {
                narrations = new MultipleChapterNarrations.SavedMultipleChapterNarrationsState(item.narrations);
                trigger = new MultipleTrackSpeedUpgradesTrigger.MultipleTrackSpeedUpgradesTriggerState((MultipleTrackSpeedUpgradesTrigger)item.trigger);
            }

            public override Chapter Load() {
                TrackSpeedUpgradedChapter chapter = new TrackSpeedUpgradedChapter();
                // A null narrations state leaves the chapter's freshly built one-entry list
                // unchanged.
                narrations?.Load(chapter.narrations);
                LoadBase(chapter);
                return chapter;
            }
        }
    }
}
