/*
 * Keeps the in-game clock and its speed. FixedUpdate advances CurrentTime by the effective
 * multiplier times the frame delta and counts real play time while not paused. In endless levels
 * it also rolls fixed-length cycles, each of which plays a sound, raises an event, updates a stat
 * and autosaves. The effective multiplier is the chosen speed capped by an optional constraint, or
 * zero while stopped, paused or not loaded. ResetTime or a saved snapshot's Load must set up the
 * cycle fields before any cycle can fire, because a zero next-cycle time disables them.
 */
using System;
using Game.Context;
using Game.Controller;
using UnityEngine;
using FMODUnity;

namespace Game.Time
{
    public class TimeController : AbstractController, ITimeController
    {
        public const int PauseMultiplier = 0;
        public const int TimeNormalMultiplier = 1;

        /// <summary>
        /// Snapshot of clock and cycle state; the nullable cycle fields let Load fill in defaults
        /// when a save holds no value for them.
        /// </summary>
        [Serializable]
        public class SavedTimeController
        {
            public TimeSpan InGameTime => currentTimeOfDay;

            private readonly TimeSpan currentTimeOfDay;
            private readonly TimeSpan realPlaytime;
            private readonly TimeSpan? currentCycleStart;
            private readonly TimeSpan? firstCycleStart;
            private readonly TimeSpan? cyclePeriod;
            private readonly TimeSpan? cycleSounded;


            private SavedTimeController()
            {
            } // default constructor used for Json deserialization

            public SavedTimeController(TimeController timeController)
            {
                currentTimeOfDay = timeController.CurrentTime;
                realPlaytime = timeController.RealPlayTime;
                currentCycleStart = timeController.CurrentCycleStart;
                firstCycleStart = timeController.firstCycleStart;
                cyclePeriod = timeController.CyclePeriod;
                cycleSounded = timeController.cycleSounded;
            }

            /// <summary>
            /// Fills gaps while restoring. A missing cycle start becomes the current time floored
            /// to the hour, so 2 days 5:40 gives 2 days 5:00. A missing period keeps the
            /// controller's non-zero period or falls back to one hour. Missing first-cycle and
            /// sounded values keep what the controller already had.
            /// </summary>
            public void Load(TimeController timeController)
            {
                timeController.CurrentTime = currentTimeOfDay;
                timeController.RealPlayTime = realPlaytime;

                timeController.CurrentCycleStart =
                    currentCycleStart ?? new TimeSpan(currentTimeOfDay.Days, currentTimeOfDay.Hours, 0, 0);
                timeController.CyclePeriod = cyclePeriod ?? (timeController.CyclePeriod != TimeSpan.Zero
                    ? timeController.CyclePeriod
                    : TimeSpan.FromHours(1));
                timeController.firstCycleStart = firstCycleStart ?? timeController.firstCycleStart;
                // nextCycle is not stored; it is rebuilt from the restored start and period, e.g.
                // 5:00 plus one hour gives 6:00.
                timeController.nextCycle = timeController.CurrentCycleStart.Add(timeController.CyclePeriod);
                timeController.cycleSounded = cycleSounded ?? timeController.cycleSounded;
            }
        }

        /// <summary>
        /// The speed the player picked; code outside should read the effective speed through
        /// TimeMultiplier.
        /// </summary>
        private float timeMultiplier = TimeNormalMultiplier;

        public TimeSpan CurrentTime { get; private set; }
        public TimeSpan RealPlayTime { get; private set; }

        /// <summary>
        /// Returns the later of CurrentTime and the given time; null or an earlier time yields
        /// CurrentTime.
        /// </summary>
        public TimeSpan ClampCurrentTime(TimeSpan? notEarlierThan)
        {
            if (notEarlierThan != null && notEarlierThan > CurrentTime) return (TimeSpan)notEarlierThan;
            return CurrentTime;
        }

        public float TimeMultiplier
        {
            get
            {
                // Zero while stopped, paused, or while a present GameController reports not
                // loaded; a missing GameController counts as loaded. Otherwise it is the chosen
                // speed capped by the constraint: chosen 25 with constraint 10 gives 10, and no
                // constraint leaves 25.
                return Stopped || Paused || Deps.GameController?.Loaded == false
                    ? PauseMultiplier
                    : Math.Min(TimeSpeedConstraint ?? float.MaxValue, timeMultiplier);
            }
        }

        public float TimeDelta { get; private set; }
        public TimeSpan CyclePeriod { get; private set; }
        public TimeSpan CurrentCycleStart { get; private set; } 

        /// <summary>
        /// One-based number of the current cycle, or 0 while the period is zero. With the first
        /// cycle at 6:00 and a one-hour period, a cycle start of 9:00 gives ceil(3)+1 = 4. Before
        /// the first cycle, a start of 5:00 gives ceil(-1)+1 = 0.
        /// </summary>
        public int CurrentCycleOrdinal
        {
            get
            {
                if (CyclePeriod.TotalMilliseconds != 0)
                {
                    var totalMilliseconds = (CurrentCycleStart - firstCycleStart).TotalMilliseconds;
                    return (int)Math.Ceiling(totalMilliseconds /
                                             CyclePeriod.TotalMilliseconds) + 1;
                }
                else
                {
                    return 0;
                }
            }
        }

        public bool Paused { get; set; } = false;
        public bool Stopped
        {
            // The setter stores only the internal flag. The getter also reports stopped in editor
            // mode and while the focus view stops time. Once game controllers exist, it also
            // reports stopped while the menu disables camera controls or a fullscreen panel is
            // open. So setting false need not read back false.
            get => stopped || Deps.CurrentMode == GameMode.Editor ||
                   Deps.FocusViewController.IsFocusViewStoppingTime() ||
                   Deps.GameControllers != null &&
                   (Deps.MenuController.DisableCameraControls || Deps.UI.FullscreenPanelController.FullscreenPanelActive);
            set => stopped = value;
        }

        /// <summary>
        /// Only the flag set through Stopped, without the other conditions the Stopped getter adds.
        /// </summary>
        public bool StoppedInternal => stopped;

        private bool stopped = false;

        public int? TimeSpeedConstraint
        {
            get => timeSpeedConstraint;
            set => timeSpeedConstraint = value;
        }

        private int? timeSpeedConstraint;

        public FMODUnity.EventReference CycleSoonSound;
        public FMODUnity.EventReference CycleSound;

        private TimeSpan cycleSounded;

        public GameController GameController;

        /// <summary>
        /// Shared by all instances and overwritten from player settings on each settings change;
        /// CycleThroughTime and the speed methods read these.
        /// </summary>
        public static float Time2Multiplier = 3f;
        public static float Time3Multiplier = 10f;
        public static float Time4Multiplier = 25f;


        private float previousMultiplier;


        //time to start the first cycle
        private TimeSpan firstCycleStart;

        //the time at which the next cycle will start
        private TimeSpan nextCycle;

        protected override void Awake()
        {
            base.Awake();
            // SettingChanged runs once right away so the speed table matches the settings before
            // any speed is chosen.
            Deps.EventManager.SettingsChanged += SettingChanged;
            SettingChanged();
        }

        private void OnDestroy()
        {
            Deps.EventManager.SettingsChanged -= SettingChanged;
        }

        /// <summary>
        /// Only the speed table is refreshed; a chosen speed already in timeMultiplier keeps its
        /// old value.
        /// </summary>
        private void SettingChanged()
        {
            Time2Multiplier = PlayerSettings.GetTimeSpeed2Multiplier();
            Time3Multiplier = PlayerSettings.GetTimeSpeed3Multiplier();
            Time4Multiplier = PlayerSettings.GetTimeSpeed4Multiplier();
        }

        protected override void FixedUpdate()
        {
            base.FixedUpdate();
            // Computed before the stop checks, so while stopped or not loaded TimeDelta becomes
            // zero instead of keeping the last tick's value.
            TimeDelta = TimeMultiplier * UnityEngine.Time.deltaTime;

            if (Stopped)
            {
                return;
            }

            if (Deps.GameController?.Loaded == false)
            {
                return;
            }

            // Real play time follows unscaled frame time and skips paused spans; the game clock
            // follows TimeDelta.
            if (!Paused)
            {
                RealPlayTime += TimeSpan.FromSeconds(UnityEngine.Time.deltaTime);
            }

            CurrentTime += TimeSpan.FromSeconds(TimeDelta);

            // Cycles run only in endless levels and once nextCycle is set. The strict comparison
            // fires on the first tick past the boundary, and one tick advances at most one cycle.
            if (Ctx.Deps.LevelController.CurrentLevel?.LevelDefinition?.Endless == true &&
                !nextCycle.Equals(TimeSpan.Zero) &&
                CurrentTime > nextCycle)
            {
                // Reaching the first cycle start, which happens when ResetTime began between
                // hours, is silent; later boundaries play the cycle sound.
                if (nextCycle != firstCycleStart)
                {
                    RuntimeManager.PlayOneShot(CycleSound);
                }

                // Moved before the stat update. With the first cycle at 6:00 and a one-hour
                // period, crossing 7:00 gives ordinal 2 and records 1 finished cycle.
                CurrentCycleStart = nextCycle;
                nextCycle += CyclePeriod;

                Deps.EventManager.TriggerTimeCycleFinished();
                if (Deps.LevelController.CurrentLevel.LevelDefinition.LevelCategory == Level.LevelCategory.Endless)
                {
                    Ctx.Deps.AchievementController.UpdateStat(Achievements.AchievementController.StatIdentifier
                        .StatFinishEndlessCycles, Achievements.IntStatVal.Of(CurrentCycleOrdinal - 1));
                }

                Deps.GameController.CycleAutoSave();
            }
        }
        /// <summary>
        /// Starts a fresh clock. An initial time on an exact hour starts the first cycle there.
        /// Otherwise the first cycle begins one period after the hour floor: 5:30 with a one-hour
        /// period gives a first cycle and nextCycle of 6:00, while CurrentCycleStart stays 5:00.
        /// </summary>
        public void ResetTime(TimeSpan initialTime, TimeSpan cyclePeriod)
        {
            Stopped = false;
            RealPlayTime = TimeSpan.Zero;
            CurrentTime = initialTime;
            CyclePeriod = cyclePeriod;
            CurrentCycleStart = new TimeSpan(CurrentTime.Days, CurrentTime.Hours, 0, 0);
            if (CurrentCycleStart == initialTime)
            {
                firstCycleStart = CurrentCycleStart;
                nextCycle = CurrentCycleStart + CyclePeriod;
            }
            else
            {
                firstCycleStart = CurrentCycleStart + CyclePeriod;
                nextCycle = firstCycleStart;
            }
        }

        public void ResetPlayTime()
        {
            RealPlayTime = TimeSpan.Zero;
        }

        public void SetTime(TimeSpan start)
        {
            // Moves only the clock; cycle start and nextCycle keep their values.
            CurrentTime = start;
        }

        public void SetCyclePeriod(TimeSpan period)
        {
            // nextCycle keeps its value; the new period applies from the next boundary on.
            CyclePeriod = period;
        }

        /**
         * Returns true if the time in game is running
         */
        public bool IsTimeRunning()
        {
            return TimeMultiplier > 0;
        }

        /**
         * Used to toggle b/w timezero and nomal time
         */
        public void ToggleTimeZero()
        {
            // Restores the speed saved by the last TimeZero call that got past its guard.
            if (timeMultiplier == PauseMultiplier)
            {
                timeMultiplier = previousMultiplier;
            }
            else
            {
                TimeZero();
            }
        }

        /**
         * Steps for cycling through the game speed
         * 
         * direction - forward(1) or reverse(-1)
         */
        public void CycleThroughTime(int direction)
        {
            // Only 1 and -1 are accepted; any other value throws.
            if (direction != -1 && direction != 1)
            {
                throw new NotImplementedException("Received invalid direction");
            }

            // Forward runs pause, normal, 2, 3, 4 and then back to pause. A chosen speed matching
            // none of these, e.g. after the speeds were changed in settings, also goes to pause.
            // No speed event is raised.
            if (direction > 0)
            {
                if (timeMultiplier == PauseMultiplier)
                {
                    timeMultiplier = TimeNormalMultiplier;
                }
                else if (timeMultiplier == TimeNormalMultiplier)
                {
                    timeMultiplier = Time2Multiplier;
                }
                else if (timeMultiplier == Time2Multiplier)
                {
                    timeMultiplier = Time3Multiplier;
                }
                else if (timeMultiplier == Time3Multiplier)
                {
                    timeMultiplier = Time4Multiplier;
                }
                else
                {
                    TimeZero();
                }
            }
            else
            {
                // Backward runs 4, 3, 2, normal; pause wraps around to speed 4, while normal and
                // unmatched values go to pause.
                if (timeMultiplier == Time2Multiplier)
                {
                    timeMultiplier = TimeNormalMultiplier;
                }
                else if (timeMultiplier == Time3Multiplier)
                {
                    timeMultiplier = Time2Multiplier;
                }
                else if (timeMultiplier == Time4Multiplier)
                {
                    timeMultiplier = Time3Multiplier;
                }
                else if (timeMultiplier == PauseMultiplier)
                {
                    timeMultiplier = Time4Multiplier;
                }
                else
                {
                    TimeZero();
                }
            }
        }

        /**
         * Stop the time in game
         */
        public void TimeZero()
        {
            // While paused in a loaded game the chosen speed is left as is, so the value saved for
            // ToggleTimeZero is not overwritten.
            if (Paused && Deps.GameController.Loaded)
            {
                return;
            }
            
            previousMultiplier = timeMultiplier;
            timeMultiplier = PauseMultiplier;
        }

        /**
         * Run the time in game at default speed
         */
        public void TimeNormal()
        {
            if (Paused && Deps.GameController.Loaded)
            {
                return;
            }

            timeMultiplier = TimeNormalMultiplier;
            Deps.EventManager.TriggerTimeSpeedChanged((int)Constants.Enums.GameSpeed.Normal, TimeNormalMultiplier);
        }

        /**
         * Increase the run speed of time
         */
        public void Time5()
        {
            // Unlike TimeZero and TimeNormal, the faster speeds are refused whenever paused,
            // whether loaded or not.
            if (Paused)
            {
                return;
            }

            timeMultiplier = Time2Multiplier;
            Deps.EventManager.TriggerTimeSpeedChanged((int)Constants.Enums.GameSpeed.Fast, Time2Multiplier);
        }

        public void Time15()
        {
            if (Paused)
            {
                return;
            }

            timeMultiplier = Time3Multiplier;
            Deps.EventManager.TriggerTimeSpeedChanged((int)Constants.Enums.GameSpeed.TooFast, Time3Multiplier);
        }
        
        public void Time25()
        {
            if (Paused)
            {
                return;
            }

            timeMultiplier = Time4Multiplier;
            Deps.EventManager.TriggerTimeSpeedChanged((int)Constants.Enums.GameSpeed.SuperFast, Time4Multiplier);
        }

        /// <summary>
        /// Stops time even if it is already stopped
        /// Used by lower level controllers to stop time when higher levels have stopped it
        /// </summary>
        /// <param name="withoutNotify"> correlates to the not notify variable in TriggerTimeSpeedChanger</param>
        public void PauseTime(bool withoutNotify = false)
        {
            Paused = true;
            // Passes the pause constant where the other speed methods pass a GameSpeed value.
            if(!withoutNotify)
                Deps.EventManager.TriggerTimeSpeedChanged(PauseMultiplier ,0f);
        }

        /// <summary>
        /// Resumes time even if it was not already stopped
        /// Used by lower level controllers to resumes time when higher levels has resumes it
        /// </summary>
        public void ResumeTime(){
            // The chosen speed was never changed by PauseTime, so the effective speed returns to
            // it; no event is raised.
            Paused = false; 
        }

        public void Clear()
        {
            // Clears only the internal stop flag; TimeNormal then does nothing if the game is
            // paused and loaded.
            Stopped = false;
            TimeSpeedConstraint = null;
            TimeNormal();
        }

        public float CalculateTimeDelta()
        {
            // Same formula FixedUpdate uses, without storing it; a value given to SetTimeDelta
            // lasts only until the next FixedUpdate overwrites it.
            return TimeMultiplier * UnityEngine.Time.deltaTime;
        }

        public void SetTimeDelta(float timeDelta)
        {
            TimeDelta = timeDelta;
        }

        public void SetMultiplier(float multiplier)
        {
            // Sets the chosen speed directly, with no pause guard, no event and no change to
            // previousMultiplier.
            timeMultiplier = multiplier;
        }

        /// <summary>
        /// Rounds base plus offset up to a whole minute. 1:02:30 gives 1:03:00, and 0:59:10 gives
        /// 1:00:00 because the TimeSpan constructor carries 60 minutes into the hour. An exact
        /// positive minute comes back unchanged.
        /// </summary>
        public static TimeSpan CeilToNextMinute(TimeSpan baze, TimeSpan offset = default)
        {
            TimeSpan timeSpan = baze + offset;

            if (timeSpan >= TimeSpan.Zero)
            {
                if (timeSpan.Seconds == 0 && timeSpan.Milliseconds == 0)
                    return timeSpan;

                return new TimeSpan(timeSpan.Days, timeSpan.Hours, timeSpan.Minutes + 1, 0);
            }

            if (timeSpan.Seconds == 0 && timeSpan.Milliseconds == 0)
                return new TimeSpan(timeSpan.Days, timeSpan.Hours, timeSpan.Minutes + 1, 0);

            // In a negative span every component is negative, so dropping the seconds moves toward
            // zero, that is up: -1:30 gives -1:00.
            return new TimeSpan(timeSpan.Days, timeSpan.Hours, timeSpan.Minutes, 0);
        }
    }
}
