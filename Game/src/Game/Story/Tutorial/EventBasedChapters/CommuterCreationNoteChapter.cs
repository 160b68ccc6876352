/*
 * Plays a commuter creation note after a set number of offered contracts have been declined, as
 * counted by the trigger that receives that number at construction. Activation runs the narration
 * immediately and clears the trigger, and finishing the chapter destroys the trigger. The saved
 * state carries the declined-contract trigger's state. Load builds the chapter through the private
 * constructor, which sets no trigger, then calls LoadBase.
 */
using System;
using Game.Narrations;
using Game.Story.Triggers;

namespace Game.Story.Tutorial.EventBasedChapters
{
    [Obsolete("Not used anymore but we might reuse it in a different way")]
    public class CommuterCreationNoteChapter : TriggerBasedChapter<object>
    {
        protected override bool DelayedActivationAllowed => false;

        protected override bool OnTrigger(object context) {
            return true;
        }

        /// <summary>
        /// The count goes to the trigger unchanged; this chapter neither checks nor stores it.
        /// </summary>
        public CommuterCreationNoteChapter(int numOfDeclinedContractsToTrigger) {
            SetTrigger(new OfferedContractDeclinedTrigger(numOfDeclinedContractsToTrigger));
        }

        private CommuterCreationNoteChapter() { }

        public override void OnActivate() {
            base.OnActivate();
            RunNarration(new NarrationDefinition("commuter_creation_note").Immediately());
            trigger.Clear();
        }
        
        public override void OnFinish() {
            base.OnFinish();
            trigger.Destroy();
        }

        public override SavedChapterState GetSavedState() {
            return new CommuterCreationNoteChapterState(this);
        }

        [Serializable]
        public class CommuterCreationNoteChapterState : TriggerBasedChapterState
        {
    
            private CommuterCreationNoteChapterState() { }

            public CommuterCreationNoteChapterState(CommuterCreationNoteChapter item) : base(item) {
                trigger = new OfferedContractDeclinedTrigger.OfferedContractDeclinedTriggerState((OfferedContractDeclinedTrigger)item.trigger);
            }

            public override Chapter Load() {
                var chapter = new CommuterCreationNoteChapter();
                LoadBase(chapter);
                return chapter;
            }

        }    
    }
}
