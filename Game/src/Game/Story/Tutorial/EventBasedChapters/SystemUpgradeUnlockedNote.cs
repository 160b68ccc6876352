/*
 * Reusable note chapter fired by a SystemUpgradeUnlockedTrigger built from a timer. Each
 * activation plays one of six system_upgrade_unlocked_note keys, picked by
 * MultipleChapterNarrations.GetNextRandomNarration, then clears the trigger. It registers no next
 * chapter, and its saved state keeps only the trigger.
 */
using Game.Narrations;
using Game.Story.Triggers;
using UnityEngine;

namespace Game.Story.Tutorial.EventBasedChapters {
    public class SystemUpgradeUnlockedNote : TriggerBasedChapter<object> {
        protected override bool DelayedActivationAllowed => false;
        public override bool Reusable => true;

        /// <summary>
        /// This list is readonly and filled by the private constructor; both the public constructor
        /// and Load pass through that constructor.
        /// </summary>
        private readonly MultipleChapterNarrations narrations = new MultipleChapterNarrations();
        
        /// <summary>
        /// this() runs first, so the six narrations are in place before the trigger is set.
        /// </summary>
        public SystemUpgradeUnlockedNote(Timer timer) : this() {
            SetTrigger(new SystemUpgradeUnlockedTrigger(timer));
        }
        
        private SystemUpgradeUnlockedNote() {
            narrations
                .WithNarration("system_upgrade_unlocked_note1")
                .WithNarration("system_upgrade_unlocked_note2")
                .WithNarration("system_upgrade_unlocked_note3")
                .WithNarration("system_upgrade_unlocked_note4")
                .WithNarration("system_upgrade_unlocked_note5")
                .WithNarration("system_upgrade_unlocked_note6");
        }

        protected override bool OnTrigger(object context) => true;

        public override void OnActivate() {
            base.OnActivate();
            // Which of the six keys plays is decided inside MultipleChapterNarrations; the chapter
            // only wraps the key in an immediate NarrationDefinition.
            RunNarration(new NarrationDefinition(narrations.GetNextRandomNarration()).Immediately());
            trigger.Clear();
        }

        public override SavedChapterState GetSavedState() => new SystemUpgradeUnlockedNoteState(this);
        
        [System.Serializable]
        public new class SystemUpgradeUnlockedNoteState : TriggerBasedChapterState {
            private SystemUpgradeUnlockedNoteState() { }

            public SystemUpgradeUnlockedNoteState(SystemUpgradeUnlockedNote item) : base(item) {
                // Only the trigger is saved here. Nothing of the narration object is stored; on
                // Load the private constructor rebuilds the six-entry list.
                trigger = new SystemUpgradeUnlockedTrigger.SystemUpgradeUnlockedTriggerState((SystemUpgradeUnlockedTrigger)item.trigger);
            }
            
            public override Chapter Load() {
                SystemUpgradeUnlockedNote chapter = new SystemUpgradeUnlockedNote();
                LoadBase(chapter);
                return chapter;
            }
        }
    }
}
