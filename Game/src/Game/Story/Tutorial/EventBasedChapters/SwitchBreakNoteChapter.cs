/*
 * Reusable note chapter fired by a SwitchBreakNoteTrigger built with a click count. Each
 * activation plays switch_break_note immediately, clears the trigger and unlocks StoryRustyPlayer.
 * Delayed activation is not allowed, and the chapter registers no follow-up chapter.
 */
using Game.Achievements;
using Game.Context;
using Game.Narrations;
using Game.Story.Triggers;
using UnityEngine;

namespace Game.Story.Tutorial.EventBasedChapters {
    public class SwitchBreakNoteChapter : TriggerBasedChapter<object> {
        protected override bool DelayedActivationAllowed => false;
        /// <summary>
        /// Reusable is constant true; the story chapters instead register a new chapter when they
        /// finish.
        /// </summary>
        public override bool Reusable => true;

        public SwitchBreakNoteChapter(int numOfClicksToTrigger) {
            SetTrigger(new SwitchBreakNoteTrigger(numOfClicksToTrigger));
        }

        private SwitchBreakNoteChapter() { }

        protected override bool OnTrigger(object context) => true;

        public override void OnActivate() {
            base.OnActivate();
            RunNarration(new NarrationDefinition("switch_break_note").Immediately());
            trigger.Clear();
            // The unlock is called on every activation of this reusable chapter, not only the
            // first.
            Ctx.Deps.AchievementController.UnlockAchievement(AchievementController.AchievementIdentifier.StoryRustyPlayer);
        }

        public override SavedChapterState GetSavedState() => new SwitchBreakNoteChapterState(this);
        
        [System.Serializable]
        public new class SwitchBreakNoteChapterState : TriggerBasedChapterState {
            private SwitchBreakNoteChapterState() { }

            public SwitchBreakNoteChapterState(SwitchBreakNoteChapter item) : base(item) {
                // The trigger is saved as a SwitchBreakNoteTriggerState; the private constructor
                // that Load uses sets no trigger itself.
                trigger = new SwitchBreakNoteTrigger.SwitchBreakNoteTriggerState((SwitchBreakNoteTrigger)item.trigger);
            }
            
            public override Chapter Load() {
                SwitchBreakNoteChapter chapter = new SwitchBreakNoteChapter();
                LoadBase(chapter);
                return chapter;
            }
        }
    }
}
