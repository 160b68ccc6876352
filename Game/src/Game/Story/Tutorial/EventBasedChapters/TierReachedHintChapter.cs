/*
 * Hint chapter fired by a TierReachedHintTrigger built from a timer. On activation it plays a
 * narration drawn from a one-entry list and clears the trigger. It stays reusable only while the
 * Red research tier is below its maximum, and its saved state keeps both the trigger and the
 * narration-list state.
 */
using Game.Context;
using Game.Narrations;
using Game.Story.Triggers;
using UnityEngine;

namespace Game.Story.Tutorial.EventBasedChapters {
    public class TierReachedHintChapter : TriggerBasedChapter<object> {
        protected override bool DelayedActivationAllowed => false;
        /// <summary>
        /// Evaluated on every access. Example: at Red tier 2 with a maximum of 4 this is true; once
        /// the current tier reaches 4 it becomes false.
        /// </summary>
        public override bool Reusable => Ctx.Deps.ResearchController.GetCurrentTier(ResearchController.ResearchType.Red) < Ctx.Deps.ResearchController.GetTierMaximum(ResearchController.ResearchType.Red);

        private readonly MultipleChapterNarrations newTierNarrations = new MultipleChapterNarrations();
        
        public TierReachedHintChapter(Timer timer) : this() {
            SetTrigger(new TierReachedHintTrigger(timer));
        }

        private TierReachedHintChapter() {
            newTierNarrations
                .WithNarration("tier_unlocked_hint1");
        }

        protected override bool OnTrigger(object context) => true;

        public override void OnActivate() {
            base.OnActivate();
            RunNarration(new NarrationDefinition(newTierNarrations.GetNextRandomNarration()).Immediately());
            trigger.Clear();
        }
        
        public override SavedChapterState GetSavedState() => new TierReachedHintChapterState(this);

        [System.Serializable]
        public new class TierReachedHintChapterState : TriggerBasedChapterState {
            private MultipleChapterNarrations.SavedMultipleChapterNarrationsState narrations;
            
            private TierReachedHintChapterState() { }

            public TierReachedHintChapterState(TierReachedHintChapter item) : base(item) {
                // The narration list's state is saved next to the trigger, so both can be restored
                // on Load.
                narrations = new MultipleChapterNarrations.SavedMultipleChapterNarrationsState(item.newTierNarrations);
                trigger = new TierReachedHintTrigger.TierReachedHintTriggerState((TierReachedHintTrigger)item.trigger);
            }

            public override Chapter Load() {
                TierReachedHintChapter chapter = new TierReachedHintChapter();
                // A null narrations field skips the load, and the chapter keeps the list its
                // constructor built.
                narrations?.Load(chapter.newTierNarrations);
                LoadBase(chapter);
                return chapter;
            }
        }
    }
}
