/*
 * Holds the shared state of a story chapter trigger: a flag set when its event fires, the context
 * value that came with it, and an optional Timer that can hold back activation. Subclasses call
 * OnEventTriggered from their event handlers. CanBeActivated then turns true only once the flag is
 * set and the timer, if there is one, allows it. OnFixedUpdateCall advances the timer each tick
 * and holds it back while a chapter is active. The nested SavedTriggerState captures the flag and
 * timer for MessagePack, and LoadBase writes them back into a newly built trigger.
 */
using System;
using Game.Context;
using MessagePack;

namespace Game.Story.Triggers
{
    public abstract class AbstractChapterTrigger<T>
    {
        /// <summary>
        /// Last value passed to OnEventTriggered, or default(T) if the trigger never fired or fired
        /// without an argument. Clear does not reset it, so it keeps the old value after the flag
        /// is cleared.
        /// </summary>
        public T Context { get; protected set; }
        /// <summary>
        /// Set only by OnEventTriggered. It is cleared by Clear or overwritten by LoadBase.
        /// </summary>
        private bool triggered;
        /// <summary>
        /// A null Timer means no time gating. Every timer helper below tolerates null except
        /// AdjustTimer.
        /// </summary>
        public Timer Timer { get; private set; }

        /// <summary>
        /// Both conditions must hold. A trigger without a Timer can activate as soon as it fires;
        /// one with a Timer also waits for Timer.ShouldActivate.
        /// </summary>
        public bool CanBeActivated => TimerAllowsActivation() && HasBeenTriggered();
        /// <summary>
        /// The setter is protected, so only subclasses can set it. This class never reads it.
        /// </summary>
        public bool CanNotBeActivatedAnymore { get; protected set; }
        
        protected AbstractChapterTrigger(Timer timer = null)
        {
            Timer = timer;
        }

        /// <summary>
        /// A later event overwrites Context. The flag stays true until Clear is called.
        /// </summary>
        protected void OnEventTriggered(T context = default)
        {
            Context = context;
            triggered = true;
        }

        public bool HasBeenTriggered()
        {
            return triggered;
        }

        public bool TimerAllowsActivation()
        {
            // A null Timer yields true, so time never blocks an untimed trigger.
            return Timer?.ShouldActivate ?? true;
        }

        public virtual void OnFixedUpdateCall()
        {
            // Without a Timer there is nothing to advance, so the method does nothing.
            if (Timer == null)
            {
                return;
            }
            
            // While any chapter is active, the timer's between-chapters wait is reset on every
            // tick. It is resumed only when no chapter is active, and both branches then reach
            // Update.
            if (Ctx.Deps.StoryController.ActiveChapter != null)
            {
                Timer.ResetWaitingTimeBetweenChapters();
            }
            else
            {
                Timer.Resume();
            }
            Timer.Update();
        }

        public void ResumeTimer()
        {
            Timer?.Resume();
        }
        
        /// <summary>
        /// Requires a Timer: with no null check, a trigger built without one throws
        /// NullReferenceException here.
        /// </summary>
        public void AdjustTimer(TimeSpan timeToWait, TimeSpan timeToWaitAfterPreviousChapter)
        {
            Timer.Adjust(timeToWait, timeToWaitAfterPreviousChapter);
        }

        public void PauseTimer()
        {
            Timer?.Pause();
        }

        public void ResetTimer()
        {
            Timer?.Reset();
        }

        /// <summary>
        /// Clears the flag so CanBeActivated stays false until the next event, and pauses the timer
        /// if there is one. Context is left unchanged.
        /// </summary>
        public void Clear()
        {
            triggered = false;
            Timer?.Pause();
        }

        /// <summary>
        /// Empty by default. The train chapters in this document call it from OnFinish, and a
        /// subclass can override it to undo its own setup.
        /// </summary>
        public virtual void Destroy()
        {
        }

        /// <summary>
        /// MessagePack writes each Union key into saved data to pick the subclass, so an existing
        /// key must keep its type or old saves will load as the wrong state class.
        /// </summary>
        [System.Serializable]
        [MessagePack.Union(0, typeof(AutoSignalBuiltTrigger.AutoSignalBuiltTriggerState))]
        [MessagePack.Union(1, typeof(AutoSignalClickedTrigger.AutoSignalClickedTriggerState))]
        [MessagePack.Union(3, typeof(ContractAcceptedHintTrigger.ContractAcceptedHintTriggerState))]
        [MessagePack.Union(4, typeof(ContractMenuOpenedTrigger.ContractMenuOpenedTriggerState))]
        [MessagePack.Union(5, typeof(ContractRejectWarningTrigger.ContractRejectWarningTriggerState))]
        [MessagePack.Union(6, typeof(CycleFinishedTrigger.CycleFinishedTriggerState))]
        [MessagePack.Union(7, typeof(LearnAutoSignalTrigger.LearnAutoSignalTriggerState))]
        [MessagePack.Union(8, typeof(MultipleTrackSpeedUpgradesTrigger.MultipleTrackSpeedUpgradesTriggerState))]
        [MessagePack.Union(9, typeof(OfferedContractDeclinedTrigger.OfferedContractDeclinedTriggerState))]
        [MessagePack.Union(10, typeof(RoutingQueueTrigger.RoutingQueueTriggerState))]
        [MessagePack.Union(11, typeof(StoryS3P1Trigger.StoryS3P1TriggerState))]
        [MessagePack.Union(12, typeof(SwitchBreakNoteTrigger.SwitchBreakNoteTriggerState))]      
        [MessagePack.Union(13, typeof(SystemUpgradeUnlockedTrigger.SystemUpgradeUnlockedTriggerState))]          
        [MessagePack.Union(14, typeof(TimerTrigger.TimerTriggerState))]
        [MessagePack.Union(16, typeof(TrainNotMovingTooLongTrigger.TrainNotMovingTooLongTriggerState))]
        [MessagePack.Union(17, typeof(TrainScheduleFinishedTrigger.TrainScheduleFinishedTriggerState))]
        [MessagePack.Union(18, typeof(TrainWaitingToSpawnTooLongTrigger.TrainWaitingToSpawnTooLongTriggerState))]
        [MessagePack.Union(19, typeof(TunnelBuiltTrigger.TunnelBuiltTriggerState))]
        [MessagePack.Union(20, typeof(UnlockAutomaticRoutingTrigger.UnlockAutomaticRoutingTriggerState))]
        [MessagePack.Union(21, typeof(UseAutoSignalReminderTrigger.UseAutoSignalReminderTriggerState))]
        [MessagePack.Union(22, typeof(TierReachedHintTrigger.TierReachedHintTriggerState))]
        [MessagePack.Union(23, typeof(ContractRejectedHintTrigger.ContractRejectedHintTriggerState))]
        [MessagePack.Union(24, typeof(RedContractsHintTrigger.RedContractsHintTriggerState))]
        [MessagePack.Union(25, typeof(RedCategoryHintTrigger.RedCategoryHintTriggerState))]
        [MessagePack.Union(26, typeof(BuildDispatcherOfficeHintTrigger.BuildDispatcherOfficeHintTriggerState))]
        public abstract
            class SavedTriggerState
        {
            protected bool triggered;

            // Stays null when the trigger had no Timer, and LoadBase turns that back into a null
            // Timer.
            protected Timer.SavedTimerState Timer;
            protected SavedTriggerState()
            {
            }

            // Snapshots only the flag and the timer. Context is not saved, so a loaded trigger
            // starts with default(T) as its Context.
            protected SavedTriggerState(AbstractChapterTrigger<T> item)
            {
                triggered = item.triggered;
                if (item.Timer != null)
                {
                    Timer = new Timer.SavedTimerState(item.Timer);
                }
            }


            // Each subclass builds its concrete trigger here. The base fields are restored only if
            // it also calls LoadBase.
            public abstract AbstractChapterTrigger<T> Load();

            public void LoadBase(AbstractChapterTrigger<T> item)
            {
                // Overwrites the flag and replaces any Timer the trigger's constructor created
                // with the saved one, or with null.
                item.triggered = triggered;
                item.Timer = Timer?.Load();
            }
        }
    }
}
