using System;

namespace Game.Time
{
    /// <summary>
    /// Two clocks are exposed: CurrentTime for game time and RealPlayTime, which has its own reset
    /// in ResetPlayTime.
    /// </summary>
    public interface ITimeController
    {
        /// <summary>
        /// This MUST increase monotonically during cycling (there is no player control)
        /// </summary>
        public TimeSpan CurrentTime { get; }
        public TimeSpan RealPlayTime { get; }

        /// <summary>
        /// The later of the given time and the current game time; null means the current time.
        /// </summary>
        TimeSpan ClampCurrentTime(TimeSpan? notEarlierThan);
        
        public int CurrentCycleOrdinal { get; }
        
        public float TimeMultiplier { get; }
        
        public float TimeDelta { get; }
        
        public bool Paused { get; }

        /// <summary>
        /// True when the timer is reset to zero. Becomes false only after any manual time to change
        /// </summary>
        public bool Stopped { get; set; }
        
        public TimeSpan CyclePeriod { get; }
        
        public TimeSpan CurrentCycleStart { get; }
        
        public void ResetTime(TimeSpan initialTime, TimeSpan cyclePeriod);
        
        public void ResetPlayTime();

        public void SetTime(TimeSpan start);

        public void SetCyclePeriod(TimeSpan period);

        public bool IsTimeRunning();
        
        /// <summary>
        /// Nullable, so anyone reading this must handle the null case as well as a value.
        /// </summary>
        public int? TimeSpeedConstraint { get; set; }
        
        public bool StoppedInternal { get; }
        
        public void ToggleTimeZero();

        public void TimeZero();

        public void TimeNormal();

        public void Time5();

        public void Time15();

        public void Time25();

        /// <summary>
        /// withoutNotify defaults to false, so a bare PauseTime() takes the notifying path.
        /// </summary>
        public void PauseTime(bool withoutNotify = false);

        public void ResumeTime();

        public void Clear();

        public void CycleThroughTime(int direction);

        public float CalculateTimeDelta();

        public void SetTimeDelta(float timeDelta);

        public void SetMultiplier(float multiplier);
    }
}
