/*
 * Chapters that activate from a trigger with a context of type T. ShouldActivate requires the
 * trigger to allow activation, or ExpirationTime to have passed since registration, and then
 * leaves the decision to the subclass's OnTrigger. Unless DelayedActivationAllowed, the trigger is
 * cleared while another chapter is active, or when it has fired before its timer allows. Reusable
 * chapters keep their trigger after finishing and only have its timer reset.
 */
using System;
using Game.Context;
using Game.Story.Triggers;

namespace Game.Story
{
    public abstract class TriggerBasedChapter<T> : NarrativeChapter
    {
        protected AbstractChapterTrigger<T> trigger;
        private TimeSpan registrationTime;
        protected abstract bool DelayedActivationAllowed { get; }
        protected abstract bool OnTrigger(T context);
        protected virtual TimeSpan ExpirationTime => TimeSpan.MaxValue;
        /// <summary>
        /// With the default ExpirationTime of TimeSpan.MaxValue this is never true in practice.
        /// </summary>
        private bool TimedOut => Ctx.Deps.GameControllers.TimeController.CurrentTime.Subtract(registrationTime) >= ExpirationTime;

        public override bool ShouldActivate
        {
            get
            {
                if (trigger == null) { return false; }
                if (trigger.CanNotBeActivatedAnymore)
                {
                    // Setting the flag here lets StoryController unregister the chapter on a later
                    // tick when no chapter is active.
                    CanNotBeActivatedAnymore = true;
                }
                return (trigger.CanBeActivated || TimedOut) && OnTrigger(trigger.Context);
            }
        }

        protected void SetTrigger(AbstractChapterTrigger<T> trigger)
        {
            this.trigger = trigger;
        }


        public override void OnAnotherActiveChapterUpdate(Chapter activeChapter)
        {
            if (DelayedActivationAllowed)
            {
                return;
            }
            
            trigger?.Clear();
        }


        public override void OnRegister()
        {
            base.OnRegister();
            // Zero means unset, so a registration time restored by LoadBase before registration is
            // kept.
            if (registrationTime == TimeSpan.Zero)
            {
                registrationTime = Ctx.Deps.GameControllers.TimeController.CurrentTime;
            }
        }

        public override void OnFixedUpdateCall()
        {
            base.OnFixedUpdateCall();
            if (trigger == null) return;

            if (trigger.HasBeenTriggered() && !trigger.TimerAllowsActivation() && !DelayedActivationAllowed)
            {
                trigger.Clear(); //restart the trigger if it is still in progress, but waiting time was not yet met
            }
            trigger.OnFixedUpdateCall();
        }

        public override void OnFinish()
        {
            base.OnFinish();
            if (Reusable)
            {
                trigger?.ResetTimer();
            }
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            // Reusable chapters keep their trigger even when StoryController.Clear calls OnDestroy
            // on them.
            if (Reusable == false)
            {
                trigger?.Destroy();
                trigger = null;
            }
        }

        [Serializable]
        public abstract class TriggerBasedChapterState : SavedNarrativeChapterState
        {
            protected TriggerBasedChapterState()
            {

            }
            protected TriggerBasedChapterState(TriggerBasedChapter<T> item) : base(item)
            {
                registrationTime = item.registrationTime;
            }
            protected void LoadBase(TriggerBasedChapter<T> item)
            {
                // When the saved state holds no trigger, the item's trigger is left unchanged.
                if (trigger != null)
                {
                    item.trigger = trigger.Load();
                }
                item.registrationTime = registrationTime;
                base.LoadBase(item);
            }
            protected AbstractChapterTrigger<T>.SavedTriggerState trigger;
            protected TimeSpan registrationTime;
        }


    }

}
