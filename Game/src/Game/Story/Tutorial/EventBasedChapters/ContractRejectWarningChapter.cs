/*
 * Warns about rejecting an ongoing contract with an immediate narration whenever the
 * reject-warning trigger, built from the supplied timer, fires. OnTrigger accepts every firing and
 * the chapter is reusable, so the warning can repeat; each activation clears the trigger after
 * starting the narration. The saved state keeps the trigger's state. Load rebuilds the chapter
 * through the private constructor, which sets no trigger, then calls LoadBase.
 */
using System;
using Game.Narrations;
using Game.Story.Triggers;

namespace Game.Story.Tutorial.EventBasedChapters
{
    public class ContractRejectWarningChapter : TriggerBasedChapter<object>
    {
        public override bool Reusable => true;
        
        public ContractRejectWarningChapter(Timer timer) {
            SetTrigger(new ContractRejectWarningTrigger(timer));
        }

        private ContractRejectWarningChapter() { }
        protected override bool DelayedActivationAllowed => false;

        protected override bool OnTrigger(object context) {
            return true;
        }

        public override void OnActivate() {
            base.OnActivate();
            
            RunNarration(new NarrationDefinition("ongoing_contract_reject_warning").Immediately());
            trigger.Clear();
        }
        
        public override SavedChapterState GetSavedState() {
            return new ContractRejectWarningChapterState(this);
        }

        [Serializable]
        public class ContractRejectWarningChapterState : TriggerBasedChapterState
        {
            private ContractRejectWarningChapterState() {
            }

            public ContractRejectWarningChapterState(ContractRejectWarningChapter item) : base(item) {
                // Throws InvalidCastException if the chapter's trigger is not a
                // ContractRejectWarningTrigger.
                trigger = new ContractRejectWarningTrigger.ContractRejectWarningTriggerState((ContractRejectWarningTrigger)item.trigger);
            }

            public override Chapter Load() {
                var chapter = new ContractRejectWarningChapter();
                LoadBase(chapter);
                return chapter;
            }
        }
    }
}
