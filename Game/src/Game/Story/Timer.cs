/*
 * Decides when something may activate, using game time from the TimeController. The first unpaused
 * Update records a start time and fixes an activation time from the configured wait plus the wait
 * after the previous chapter, and ShouldActivate compares the current time with it. Pausing blocks
 * activation but does not move the activation time. Reset clears the schedule so that the next
 * Update starts over.
 */
using System;
using Game.Context;

namespace Game.Story
{
    public class Timer
    {
        private TimeSpan? timeToActivate;
        private TimeSpan timeToWait;
        private TimeSpan timeToWaitAfterPreviousChapter;
        private TimeSpan timeWaited;
        private TimeSpan timeWhenStartedWaiting;

        private bool isPaused = false;

        /// <summary>
        /// With both waits zero the timer is ready at once, even when paused or never updated.
        /// </summary>
        public bool ShouldActivate =>
            (timeToWait == TimeSpan.Zero && timeToWaitAfterPreviousChapter == TimeSpan.Zero) ||
            (FinishedWaitingTime && !isPaused);

        /// <summary>
        /// Before the first unpaused Update timeToActivate is null, and a comparison with null
        /// gives false.
        /// </summary>
        public bool FinishedWaitingTime => Ctx.Deps.GameControllers.TimeController.CurrentTime >= timeToActivate;

        public Timer(TimeSpan timeToWait = default, TimeSpan timeToWaitAfterPreviousChapter = default)
        {
            this.timeToWait = timeToWait;
            this.timeToWaitAfterPreviousChapter = timeToWaitAfterPreviousChapter;
        }

        public void Update()
        {
            if (isPaused)
            {
                // A start time of TimeSpan.Zero means waiting has not started.
                if (timeWhenStartedWaiting != TimeSpan.Zero)
                {
                    timeWaited = Ctx.Deps.GameControllers.TimeController.CurrentTime.Subtract(timeWhenStartedWaiting);
                }
                return;
            }

            if (timeWhenStartedWaiting == TimeSpan.Zero)
            {
                timeWhenStartedWaiting = Ctx.Deps.GameControllers.TimeController.CurrentTime;
            }
            if (timeToActivate != null)
            {
                return;
            }

            timeWaited = Ctx.Deps.GameControllers.TimeController.CurrentTime.Subtract(timeWhenStartedWaiting);
            // Example: a wait of 5 minutes and an after-previous wait of 2; with a start restored
            // at 9:58 and the time now 10:00, 2 minutes have passed, so activation is 10:00 + 5 −
            // 2 + 2 = 10:05. A fresh start gives 10:07.
            timeToActivate = Ctx.Deps.GameControllers.TimeController.CurrentTime.Subtract(timeWhenStartedWaiting) >= timeToWait ? 
                Ctx.Deps.GameControllers.TimeController.CurrentTime.Add(timeToWaitAfterPreviousChapter) :
                Ctx.Deps.GameControllers.TimeController.CurrentTime.Add(timeToWait).Subtract(timeWaited).Add(timeToWaitAfterPreviousChapter);

        }

        public void Adjust(TimeSpan timeToWait, TimeSpan timeToWaitAfterPreviousChapter)
        {
            this.timeToWait = timeToWait;
            this.timeToWaitAfterPreviousChapter = timeToWaitAfterPreviousChapter;
        }

        public void ResetWaitingTimeBetweenChapters()
        {
            // Keeps at least the after-previous gap before activation: with activation at 10:07,
            // the time now 10:06 and a 2-minute gap, 1 minute is left, so activation moves to
            // 10:08.
            if (timeToActivate == null || timeToWaitAfterPreviousChapter == TimeSpan.Zero) 
            {
                return;
            }
            TimeSpan timeLeft = timeToActivate.Value.Subtract(Ctx.Deps.GameControllers.TimeController.CurrentTime);

            if(timeLeft >= timeToWaitAfterPreviousChapter) { return; }
            timeToActivate = timeToActivate.Value.Add(timeToWaitAfterPreviousChapter.Subtract(timeLeft));
        }

        public void Resume()
        {
            isPaused = false;
        }
        public void Pause()
        {
            isPaused = true;
        }

        /// <summary>
        /// Durations and the paused flag are kept.
        /// </summary>
        public void Reset()
        {
            timeToActivate = null;
            timeWaited = TimeSpan.Zero;
            timeWhenStartedWaiting = TimeSpan.Zero;
        }

        public SavedTimerState GetSavedState()
        {
            return new SavedTimerState(this);
        }

        [Serializable]
        public class SavedTimerState
        {
            private SavedTimerState() { }
            public SavedTimerState(Timer item)
            {
                timeToWait = item.timeToWait;
                timeToWaitAfterPreviousChapter = item.timeToWaitAfterPreviousChapter;
                timeWhenStartedWaiting = item.timeWhenStartedWaiting;
                isPaused = item.isPaused;
            }

            /// <summary>
            /// timeToActivate is not saved, so the first Update after loading works it out again
            /// from the restored start time.
            /// </summary>
            public Timer Load() => new Timer(timeToWait, timeToWaitAfterPreviousChapter) { timeWhenStartedWaiting = timeWhenStartedWaiting, isPaused = isPaused };
            
            private TimeSpan timeToWait;
            private  TimeSpan timeToWaitAfterPreviousChapter;
            private  TimeSpan timeWhenStartedWaiting;

            private  bool isPaused;
        }

    }
}
