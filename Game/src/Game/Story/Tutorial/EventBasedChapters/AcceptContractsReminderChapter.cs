/*
 * Shows a reminder narration about accepting contracts when a timer trigger fires, and can show it
 * again on later firings because the chapter is reusable. Each accepted contract restarts the
 * countdown through the event subscription made in the constructor and removed in OnDestroy, so
 * the hint comes only after a stretch without acceptances. The saved state keeps the timer
 * trigger's state. Loading builds the chapter with a null timer and then calls LoadBase.
 */
using System;
using Game.Context;
using Game.Contract;
using Game.Narrations;
using Game.Story.Triggers;

namespace Game.Story.Tutorial.EventBasedChapters
{
    public class AcceptContractsReminderChapter : TriggerBasedChapter<object>
    {
        protected override bool DelayedActivationAllowed => false;

        public override bool Reusable => true;

        protected override bool OnTrigger(object context) {
            return true;
        }

        /// <summary>
        /// Load calls this with no argument, so a restored chapter passes a null timer here and
        /// also subscribes to ContractAccepted again.
        /// </summary>
        public AcceptContractsReminderChapter(Timer timer = null) {
            SetTrigger(new TimerTrigger(timer));
            Ctx.Deps.EventManager.ContractAccepted += OnContractAccepted;
        }


        private void OnContractAccepted(Contract.Contract contract) {
            trigger.ResetTimer();
        }

        public override void OnActivate() {
            base.OnActivate();
            RunNarration(new NarrationDefinition("accept_contracts_points_hint").Immediately());
            // Clearing and then restarting the timer makes the next reminder wait a full interval
            // after this one.
            trigger.Clear();
            trigger.ResetTimer();
        }

        public override void OnDestroy() {
            base.OnDestroy();
            Ctx.Deps.EventManager.ContractAccepted -= OnContractAccepted;
        }

        public override SavedChapterState GetSavedState() {
            return new AcceptContractsReminderChapterState(this);
        }

        [Serializable]
        public class AcceptContractsReminderChapterState : TriggerBasedChapterState
        {
    
            private AcceptContractsReminderChapterState() { }

            public AcceptContractsReminderChapterState(AcceptContractsReminderChapter item) : base(item) {
                trigger = new TimerTrigger.TimerTriggerState((TimerTrigger)item.trigger);
            }

            public override Chapter Load() {
                var chapter = new AcceptContractsReminderChapter();
                LoadBase(chapter);
                return chapter;
            }

        }    
    }
}
