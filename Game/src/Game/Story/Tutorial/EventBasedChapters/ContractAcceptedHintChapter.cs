/*
 * Plays a hint each time the contract-accepted trigger fires, drawing from four narration keys
 * held in a MultipleChapterNarrations set. The first activation always plays the contract tier
 * hint and marks it as played in that set. Later activations ask the set for a random next
 * narration. numOfTimesPlayed counts activations and caps reuse at the set's narration count. The
 * saved state copies both counters, the narration set and the trigger state, and Load puts them
 * back onto a chapter built by the private constructor.
 */
using System;
using Game.Narrations;
using Game.Story.Triggers;

namespace Game.Story.Tutorial.EventBasedChapters
{
    public class ContractAcceptedHintChapter : TriggerBasedChapter<object>
    {
        protected override bool DelayedActivationAllowed => false;

        private int numOfTimesPlayed;
        private bool contractTierHintPlayed;
        private readonly MultipleChapterNarrations narrations = new MultipleChapterNarrations();

        /// <summary>
        /// The count rises on each activation. With a narration count of four, the chapter stays
        /// reusable through four activations; after the fourth, 4 &lt; 4 is false.
        /// </summary>
        public override bool Reusable => numOfTimesPlayed < narrations.NarrationsCount;

        /// <summary>
        /// Chains to the private constructor first, so the narration keys are registered before the
        /// trigger is set.
        /// </summary>
        public ContractAcceptedHintChapter(Timer timer) : this() {
            SetTrigger(new ContractAcceptedHintTrigger(timer));
        }

        private ContractAcceptedHintChapter() {
            narrations
                .WithNarration("contract_accepted_hint4")
                .WithNarration("contract_accepted_hint1")
                .WithNarration("contract_accepted_hint2")
                .WithNarration("contract_accepted_hint3");
        }

        protected override bool OnTrigger(object context) {
            return true;
        }

        public override void OnActivate() {
            base.OnActivate();
            numOfTimesPlayed++;
            
            if (!contractTierHintPlayed) {
                contractTierHintPlayed = true;
                RunNarration(new NarrationDefinition("contract_accepted_hint4").Immediately());
                narrations.MarkNarrationAsPlayed("contract_accepted_hint4");
            } else {
                RunNarration(new NarrationDefinition(narrations.GetNextRandomNarration()).Immediately());
            }
            
            trigger.Clear();
        }
        
        public override SavedChapterState GetSavedState() {
            return new ContractAcceptedHintChapterState(this);
        }

        [Serializable]
        public class ContractAcceptedHintChapterState : TriggerBasedChapterState
        {
            private MultipleChapterNarrations.SavedMultipleChapterNarrationsState narrations;
            private int numOfTimesPlayed;
            private bool contractTierHintPlayed;
            
            private ContractAcceptedHintChapterState() { }

            public ContractAcceptedHintChapterState(ContractAcceptedHintChapter item) : base(item)
            {
                narrations = new MultipleChapterNarrations.SavedMultipleChapterNarrationsState(item.narrations);

                numOfTimesPlayed = item.numOfTimesPlayed;
                contractTierHintPlayed = item.contractTierHintPlayed;
                trigger = new ContractAcceptedHintTrigger.ContractAcceptedHintTriggerState((ContractAcceptedHintTrigger)item.trigger);
            }

            public override Chapter Load() {
                var chapter = new ContractAcceptedHintChapter {
                    numOfTimesPlayed = numOfTimesPlayed,
                    contractTierHintPlayed = contractTierHintPlayed,
                };
                // The null check lets a saved state without narrations load; the chapter then
                // keeps the set its constructor filled.
                narrations?.Load(chapter.narrations);
                LoadBase(chapter);
                return chapter;
            }
        }
    }
}
