/*
 * Gives a points hint about a rejected contract as an immediate narration whenever the
 * rejected-hint trigger, built from the supplied timer, fires. Every firing is accepted and the
 * chapter is reusable, so the hint can repeat; activation clears the trigger after starting the
 * narration. The saved state holds the trigger's state. Load creates the chapter with the private
 * constructor, which sets no trigger, and then calls LoadBase.
 */
using System;
using Game.Narrations;
using Game.Story.Triggers;

namespace Game.Story.Tutorial.EventBasedChapters
{
    public class ContractRejectedHintChapter : TriggerBasedChapter<object>
    {
        public override bool Reusable => true;
        protected override bool DelayedActivationAllowed => false;

        public ContractRejectedHintChapter(Timer timer) {
            SetTrigger(new ContractRejectedHintTrigger(timer));
        }

        /// <summary>
        /// Only Load calls this constructor.
        /// </summary>
        private ContractRejectedHintChapter() { }

        protected override bool OnTrigger(object context) {
            return true;
        }

        public override void OnActivate() {
            base.OnActivate();
            
            RunNarration(new NarrationDefinition("contract_rejected_points_hint").Immediately());
            trigger.Clear();
        }
        
        public override SavedChapterState GetSavedState() {
            return new ContractRejectedHintChapterState(this);
        }
        
        [Serializable]
        public class ContractRejectedHintChapterState : TriggerBasedChapterState
        {
            private ContractRejectedHintChapterState() {
            }

            public ContractRejectedHintChapterState(ContractRejectedHintChapter item) : base(item) {
                trigger = new ContractRejectedHintTrigger.ContractRejectedHintTriggerState((ContractRejectedHintTrigger)item.trigger);
            }

            public override Chapter Load() {
                var chapter = new ContractRejectedHintChapter();
                LoadBase(chapter);
                return chapter;
            }
        }
    }
}
