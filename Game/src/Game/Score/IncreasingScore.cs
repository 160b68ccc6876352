/*
 * Keeps a running score for a level, with a log of the deductions behind it, and caches
 * leaderboard benchmarks for rush-hour and economy levels. Enable subscribes handlers to train,
 * signal and switch events. The penalty handlers turn an event into a negative AddScore call with
 * a floating message, while station arrivals add up to BaseStopScore per stop, less delay and
 * platform deductions. Disable removes those handlers. SetLeaderboardLevel, also run on
 * LevelStarted, loads the stored own best and, asynchronously, the Steam friends and global
 * entries that the benchmark getters read, with overrides first. SubmitScore and SubmitLocalScore
 * store results and set the flags RecordCreated reports.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Cinemachine;
using Steamworks.Data;
using Game.Board;
using Game.Controller;
using Game.Hud;
using Game.Level;
using Game.Railroad;
using Game.Schedule;
using Game.Steam;
using Game.Train;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;
using Utils;

namespace Game.Score
{
    using Time = UnityEngine.Time;

    /// <summary>
    /// Score is a plain int that penalties can push below zero; nothing here clamps the running
    /// total, and only the award for a single stop is clamped at zero.
    /// </summary>
    public class IncreasingScore : AbstractController
    {
        /// <summary>
        /// AddScore, UpdateScore and SavedScore.Load append entries to this list. Outside code gets
        /// copies through PenalizationLog, so it cannot alter the list itself.
        /// </summary>
        private List<PenalizationLogEntry> penalizationLog = new List<PenalizationLogEntry>();

        public int Score { get; private set; }

        /// <summary>
        /// Snapshot of score, stop count and penalty log for saving and restoring a game. The
        /// constructor takes the log through PenalizationLog, so later penalties do not reach the
        /// snapshot.
        /// </summary>
        [Serializable]
        public class SavedScore
        {
            private SavedScore()
            {
            }

            public SavedScore(IncreasingScore increasingScore)
            {
                score = increasingScore.Score;
                stopCount = increasingScore.stopCount;
                penalizationLogEntries = increasingScore.PenalizationLog;
            }

            private readonly int score;
            private readonly int stopCount;
            private readonly List<PenalizationLogEntry> penalizationLogEntries;

            /// <summary>
            /// Overwrites the target's score and stop count and replaces its log with the saved
            /// entries. A null saved list leaves the log empty instead of throwing.
            /// </summary>
            public void Load(IncreasingScore increasingScore)
            {
                increasingScore.Score = score;
                increasingScore.stopCount = stopCount;
                increasingScore.ClearPenalizationLog();

                if (penalizationLogEntries != null)
                {
                    increasingScore.penalizationLog.AddRange(penalizationLogEntries);
                }
            }
        }
        
        /// <summary>
        /// Best economy result, stored as JSON in PlayerPrefs. The fields are public because
        /// JsonUtility serializes public fields, and FetchOwnBestGame reads the traffic counts back
        /// from it.
        /// </summary>
        [Serializable]
        public class SavedEndlessScore
        {
            public int Score;
            public int GreenTrafficCount;
            public int RedTrafficCount;

            SavedEndlessScore()
            {
            }

            public SavedEndlessScore(int score, int greenTraffic, int redTraffic)
            {
                Score = score;
                GreenTrafficCount = greenTraffic;
                RedTrafficCount = redTraffic;
            }
        }
        
        /// <summary>
        /// Stops Enable from subscribing twice, and makes OnTrainArrivedToStation ignore arrivals
        /// while scoring is off.
        /// </summary>
        public bool ScoringEnabled = false;

        // general penalties
        private const int BaseStopScore = 10;
        /// <summary>
        /// Each late minute costs this much out of BaseStopScore, so a stop 5 or more minutes late
        /// earns nothing: 10 - 5 * 2 = 0.
        /// </summary>
        private const int StopDelayPenalty = 2;
        /// <summary>
        /// Taken in TrainStoppedAtSignal when a train that was moving comes to a stop at a signal.
        /// </summary>
        private const int StopAtSignalPenalty = 2;
        /// <summary>
        /// Taken when a train newly gains a semaphore stop reason, as checked in
        /// TrainStopReasonsChanged and TryAddBrakeAtSignalPenalty.
        /// </summary>
        private const int BrakeAtSignalPenalty = 1;
        /// <summary>
        /// Taken once per RunThrough event, with the message shown at the switch.
        /// </summary>
        private const int RunThroughPenalty = 1;
        /// <summary>
        /// Taken once per OccupiedSegmentEntered event, with the message shown above the train.
        /// </summary>
        private const int InvalidPathPenalty = 2;
        /// <summary>
        /// Subtracted from a stop's award when the platform differs from the scheduled one; see
        /// ComputeBadPlatformPenalty.
        /// </summary>
        private const int BadPlatformPenalty = 1;
        private const int StopMissedPenalty = 10;

        [Header("Localizations")]
        [SerializeField] private Utils.CachedLocalizedString lsDelay;
        [SerializeField] private Utils.CachedLocalizedString lsBadPlatform;
        [SerializeField] private Utils.CachedLocalizedString lsStopAtSignal;
        [SerializeField] private Utils.CachedLocalizedString lsBrakeAtSignal;
        [SerializeField] private Utils.CachedLocalizedString lsRunThrough;
        [SerializeField] private Utils.CachedLocalizedString lsInvalidPath;
        
        [Space]
        [SerializeField] private Utils.CachedLocalizedString lsBenchmarkGlobal;
        [SerializeField] private Utils.CachedLocalizedString lsBenchmarkFriends;
        [SerializeField] private Utils.CachedLocalizedString lsBenchmarkPersonal;

        /// <summary>
        /// Maximum score, passed in by Enable and shown on the victory screen next to the score
        /// reached.
        /// </summary>
        private int perfectScore;
        /// <summary>
        /// Counts scored station stops. Enable resets it and SavedScore carries it.
        /// </summary>
        private int stopCount;

        /// <summary>
        /// When any of these is true, RecordCreated returns false and neither SubmitScore nor the
        /// SubmitLocalScore overloads store anything.
        /// </summary>
        private bool scoreSubmissionDisabled => Deps.GameControllers.Wallet.HasCheated
                                                || Deps.LevelController.StartSettings.InfiniteMoney
                                                || Deps.LevelController.StartSettings.AllTiersUnlocked
                                                || Deps.LevelController.StartSettings.AllUpgradesUnlocked;
        
        /// <summary>
        /// Restores the benchmark domain saved in player settings through the property setter,
        /// which writes back only when the value differs from the field. LevelStarted is the one
        /// subscription that lasts for the component's lifetime; OnDestroy removes it.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            CurrentBenchmarkDomain = PlayerSettings.GetBenchmarkReference();
            Deps.EventManager.StartListening(Deps.EventManager.LevelStarted, OnLevelStarted);
        }

        /// <summary>
        /// Sets a starting score and empties the log. stopCount and the event subscriptions are
        /// left untouched.
        /// </summary>
        public void InitScore(int score)
        {
            this.Score = score;
            ClearPenalizationLog();
        }

        /// <summary>
        /// perfectScore and stopCount reset on every call, but handlers are attached only when
        /// scoring was off, so repeated Enable calls do not receive the same event twice.
        /// </summary>
        public void Enable(int perfectScore)
        {
            this.perfectScore = perfectScore;
            stopCount = 0;
            
            if (ScoringEnabled)
            {
                return;
            }

            ScoringEnabled = true;

            Deps.EventManager.TrainArrivedToStation += OnTrainArrivedToStation;
            Deps.EventManager.TrainStoppedAtSignal += TrainStoppedAtSignal;
            Deps.EventManager.TrainStopReasonsChanged += TrainStopReasonsChanged;
            Deps.EventManager.StartListening(Deps.EventManager.RunThrough, RunThrough);
            Deps.EventManager.StartListening(Deps.EventManager.OccupiedSegmentEntered, OccupiedSegmentEntered);
            lsInvalidPath.GetLocalizedString(); // Prefetch
            lsDelay.GetLocalizedString();
            lsBadPlatform.GetLocalizedString();
            lsStopAtSignal.GetLocalizedString();
            lsBrakeAtSignal.GetLocalizedString();
            lsRunThrough.GetLocalizedString();
        }

        /// <summary>
        /// Removing a handler that was never added has no effect on a C# event, so calling Disable
        /// while already disabled changes nothing for the three delegate events.
        /// </summary>
        public void Disable()
        {
            ScoringEnabled = false;
            Deps.EventManager.TrainArrivedToStation -= OnTrainArrivedToStation;
            Deps.EventManager.TrainStoppedAtSignal -= TrainStoppedAtSignal;
            Deps.EventManager.TrainStopReasonsChanged -= TrainStopReasonsChanged;
            Deps.EventManager.StopListening(Deps.EventManager.RunThrough, RunThrough);
            Deps.EventManager.StopListening(Deps.EventManager.OccupiedSegmentEntered, OccupiedSegmentEntered);
        }

        /// <summary>
        /// Only LevelStarted is removed here; Disable removes the scoring handlers.
        /// </summary>
        private void OnDestroy()
        {
            Deps.EventManager.StopListening(Deps.EventManager.LevelStarted, OnLevelStarted);
        }

        /// <summary>
        /// args[0] must be the started Level. Its definition starts leaderboard loading for
        /// RushHour and Economy levels.
        /// </summary>
        private void OnLevelStarted(object[] args)
        {
            var level = (Level.Level)args[0];
            SetLeaderboardLevel(level.LevelDefinition);
        }

        /// <summary>
        /// Resets the score and all cached benchmark data, including overrides and the submission
        /// result. loadedLeaderboardLevel becomes null, so the benchmark getters need
        /// SetLeaderboardLevel again before use. loadedLeaderboard, any running load, and stopCount
        /// are kept.
        /// </summary>
        public void Clear()
        {
            this.Score = 0;
            ClearPenalizationLog();
            loadedLeaderboardLevel = null;
            loadedLeaderboardDiscriminator = string.Empty;
            rushHourOwnRecord = null;
            rushHourFriendsBenchmark = null;
            rushHourFriendsBenchmarkOverride = null;
            rushHourGlobalBenchmark = null;
            rushHourGlobalBenchmarkOverride = null;
            endlessOwnRecord = null;
            endlessFriendsBenchmark = null;
            endlessFriendsBenchmarkOverride = null;
            endlessGlobalBenchmark = null;
            endlessGlobalBenchmarkOverride = null;
            submitScoreToLeaderboardResult = null;
            ownScoreUpdated = false;
        }

        public void ClearPenalizationLog()
        {
            penalizationLog.Clear();
        }

        /// <summary>
        /// With a current level, the completion event fires and the score is stored under a null
        /// discriminator before the level is flagged finished. The dialog is shown even without a
        /// current level.
        /// </summary>
        public void ShowVictoryScreen()
        {
            if (Deps.LevelController.CurrentLevel != null)
            {
                Deps.EventManager.TriggerEvent(Deps.EventManager.LevelCompleted, Deps.LevelController.CurrentLevel);
                LevelDefinition levelDefinition = Deps.LevelController.CurrentLevel.LevelDefinition;
                StorageController.SubmitScore(levelDefinition, null, Score);
                Deps.StorageController.FlagFinished(levelDefinition, null);

            }

            var ts = ModalDialogUiController.CreateCustom<VictoryScreenTimetable>();
            // The null-conditional skips Show when no dialog was created; the log passed in is a
            // copy.
            ts?.Show(Score, perfectScore, PenalizationLog);
        }

        /// <summary>
        /// Returns a new list on every read, so callers iterate a snapshot and cannot change the
        /// internal log.
        /// </summary>
        public List<PenalizationLogEntry> PenalizationLog => new List<PenalizationLogEntry>(this.penalizationLog);

        /// <summary>
        /// Expects the train in arg[0] and a Semaphore in arg[1], whose FriendlyName goes into the
        /// log entry; shorter argument arrays are ignored.
        /// </summary>
        private void OccupiedSegmentEntered(object[] arg)
        {
            if (arg.Length < 2)
            {
                return;
            }

            Train.Train collidingTrain = (Train.Train)arg[0];
            Semaphore occupiedBy = (Semaphore)arg[1];
            string message = $"-{InvalidPathPenalty} <size=80%>({lsInvalidPath.GetLocalizedString()})</size>";
            var localizedString = lsInvalidPath.GetLocalizedString();
            AddScore(collidingTrain, -InvalidPathPenalty, message,
                ScrollText.Type.Alert, localizedString, occupiedBy.FriendlyName);
        }

        /// <summary>
        /// No penalty for trains exempt from braking penalties, trains that finished their
        /// schedule, stops that are also station stops, or trains that were not moving before;
        /// otherwise 2 points are taken.
        /// </summary>
        private void TrainStoppedAtSignal(Train.Train train, Semaphore stoppedAt, bool movedBefore)
        {
            if (train == null || train.NoBrakingPenalization || train.FinishedSchedule ||
                train.StopReasons.Contains(StopReason.Station) || !movedBefore)
            {
                return;
            }

            string message = $"-{StopAtSignalPenalty} <size=80%>({lsStopAtSignal.GetLocalizedString()})</size>";
            var localizedString = lsStopAtSignal.GetLocalizedString();
            AddScore(train, -StopAtSignalPenalty, message, ScrollText.Type.Alert, localizedString, stoppedAt.FriendlyName);
        }

        /// <summary>
        /// args[0] is the switch and args[1] the train. A null switch means no penalty.
        /// </summary>
        private void RunThrough(object[] args)
        {
            Switch aSwitch = (Switch)args[0];
            Train.Train train = ((Train.Train)args[1]);

            if (aSwitch == null)
            {
                return;
            }

            string message = $"-{RunThroughPenalty} <size=80%>({lsRunThrough.GetLocalizedString()})</size>";
            var localizedString = lsRunThrough.GetLocalizedString();
            AddScore(aSwitch, train, -RunThroughPenalty, message, ScrollText.Type.Alert, localizedString);
        }

        /// <summary>
        /// Fires only when the Semaphore reason is newly added, not when it was already present,
        /// and not when the train waits at the same signal as before. Example: reasons go from {}
        /// to {Semaphore} at a new signal for a non-exempt train, so TryAddBrakeAtSignalPenalty
        /// runs.
        /// </summary>
        private void TrainStopReasonsChanged(Train.Train train, ISet<StopReason> oldStopReason, bool sameSignalAsBefore)
        {
            // stop reason semaphore => another reason
            if (oldStopReason.Contains(StopReason.Semaphore))
            {
                return;
            }

            if (!train.StopReasons.Contains(StopReason.Semaphore))
            {
                return;
            }

            if (sameSignalAsBefore)
            {
                return;
            }

            if (train == null || train.NoBrakingPenalization || train.FinishedSchedule ||
                train.StopReasons.Contains(StopReason.Station))
            {
                return;
            }

            // StoppingAt is the semaphore passed on. The penalty may still be put off by one
            // physics step.
            TryAddBrakeAtSignalPenalty(train, train.StoppingAt);
        }

        /// <summary>
        /// With auto routes queued at the semaphore, the decision waits for SingleFrameStopCheck,
        /// which calls back with singleFrameStopChecked set to true to skip this branch. Without a
        /// queue, the 1-point penalty applies at once.
        /// </summary>
        private void TryAddBrakeAtSignalPenalty(Train.Train train, Semaphore semaphore, bool singleFrameStopChecked = false)
        {
            if (!singleFrameStopChecked && semaphore.AutoRouteQueue.Count > 0)
            {
                StartCoroutine(SingleFrameStopCheck(train, semaphore));
                return;
            }

            string message = $"-{BrakeAtSignalPenalty} <size=80%>({lsBrakeAtSignal.GetLocalizedString()})</size>";
            var localizedString = lsBrakeAtSignal.GetLocalizedString();
            AddScore(train, -BrakeAtSignalPenalty, message, ScrollText.Type.Warning, localizedString, semaphore.FriendlyName);
        }

        private IEnumerator SingleFrameStopCheck(Train.Train train, Semaphore semaphore)
        {
            // check that the signal does not immediatelly stop the train - that would mean the train "does not brake at all"
            yield return new WaitForFixedUpdate();

            // if the train does not have semaphore stop reason anymore, end
            if (!train.StopReasons.Contains(StopReason.Semaphore))
            {
                yield break;
            }

            // signal allowed the train, it was a single frame "stop"
            if (semaphore.AllocationState == Node.State.Allocated)
            {
                yield break;
            }

            // add the penalty anyways
            TryAddBrakeAtSignalPenalty(train, semaphore, true);
        }


        /// <summary>
        /// Node variant: the message appears at the node's board position and the node's
        /// FriendlyName becomes the log detail.
        /// </summary>
        private void AddScore(Node node, Train.Train train, int score, string message, ScrollText.Type type, string penalizationType)
        {
            StartCoroutine(NewMessage(node, message, type));
            AddScore(score, penalizationType, train, node.FriendlyName);
        }

        /// <summary>
        /// Train variant: the message appears at the centre of the train's board bounds, and the
        /// caller supplies the log detail.
        /// </summary>
        private void AddScore(Train.Train train, int score, string message, ScrollText.Type type, string penalizationType, string additionalInfo)
        {
            StartCoroutine(NewMessage(train.BoardTrain.GetBounds().center, message, type));
            AddScore(score, penalizationType, train, additionalInfo);
        }

        /// <summary>
        /// Shared core of both overloads. It changes Score by the signed amount and logs it with
        /// the game time and the train's reporting number; callers pass negative values for
        /// penalties.
        /// </summary>
        private void AddScore(int score, string penalizationType, Train.Train train, string additionalInfo = null)
        {
            Score += score;
            PenalizationLogEntry penalizationLogEntry = new PenalizationLogEntry(penalizationType,
                Deps.GameControllers.TimeController.CurrentTime, train.ReportingNumber, score, additionalInfo);
            penalizationLog.Add(penalizationLogEntry);
        }

        /// <summary>
        /// Arrivals count only while scoring is enabled, for non-prototype trains with a scheduled
        /// visit. The actual visit is read from train.LastVisited.
        /// </summary>
        private void OnTrainArrivedToStation(Train.Train train, StationVisit scheduledVisit)
        {
            if (!ScoringEnabled)
            {
                return;
            }

            if (train.IsPrototype)
            {
                return;
            }

            if (scheduledVisit == null)
            {
                return;
            }

            // Runs as a coroutine so the delay text can be awaited before the entry is logged.
            StartCoroutine(UpdateScore(train, train.LastVisited, scheduledVisit));
        }

        /// <summary>
        /// Award for one stop: 10 minus 2 per late minute, clamped at 0, then minus 1 for a wrong
        /// platform and clamped again. Example: 3 minutes late at the wrong platform gives 10 - 6 =
        /// 4, then 3, with a message of "+3" followed by both texts.
        /// </summary>
        private IEnumerator UpdateScore(Train.Train train, StationVisit actualStop, StationVisit scheduledStop)
        {
            int stopScore = ComputeStopScore(train, actualStop, scheduledStop);
            string addition = "";
            // An award below the base means the train was late, so it loses its on-time flag and a
            // delay entry is logged.
            if (stopScore < BaseStopScore)
            {
                train.AllVisitsOnTime = false;
                string delay = "";
                // The callback stores the localized delay text for both the log entry and the
                // message suffix, with the late-minute count as the format argument.
                lsDelay.FillLocalizedStringOnce(s=>
                {
                    delay = s ?? "";
                    addition = delay;
                }, MinutesDifference(train, actualStop, scheduledStop));
                // Waits for the text, so delay holds the callback's result when the entry is
                // built.
                yield return lsDelay.WaitForString();
                penalizationLog.Add(new PenalizationLogEntry(delay, Deps.GameControllers.TimeController.CurrentTime, train.ReportingNumber,
                    -MinutesDifference(train, actualStop, scheduledStop) * StopDelayPenalty, actualStop.Station.LocalizedName));
                lsDelay.ClearCache();
            }

            var platformPenalty = ComputeBadPlatformPenalty(actualStop, scheduledStop);
            if (platformPenalty > 0)
            {
                // This runs after the delay clamp, so a stop 5 or more minutes late at the wrong
                // platform drops to -1 here, and Math.Max below raises it back to 0.
                stopScore -= platformPenalty;
                // Joins the platform text to an existing delay text with a comma.
                if (!String.IsNullOrEmpty(addition))
                {
                    addition += ", ";
                }

                var localizedString = lsBadPlatform.GetLocalizedString() ?? "";
                addition += localizedString;
                penalizationLog.Add(new PenalizationLogEntry(localizedString,
                    Deps.GameControllers.TimeController.CurrentTime, train.ReportingNumber,
                    -BadPlatformPenalty, actualStop.Station.LocalizedName));
            }

            stopScore = Math.Max(0, stopScore);

            string message;
            ScrollText.Type type;
            // With no deductions, the message is positive and shows the plain award.
            if (String.IsNullOrEmpty(addition))
            {
                type = ScrollText.Type.Positive;
                message = $"+{stopScore}";
            }
            else
            {
                // With deductions, awards under 5 (BaseStopScore / 2) get the Warning style and
                // awards of 5 to 9 get Alert. Example: 1 minute late gives 8, Alert; 3 minutes
                // late gives 4, Warning.
                type = stopScore < BaseStopScore / 2 ? ScrollText.Type.Warning : ScrollText.Type.Alert;
                message = $"+{stopScore} <size=80%>({addition})</size>";
            }

            // Score is raised only after the message coroutine has yielded a frame, so it lags the
            // floating text by one frame.
            yield return NewMessage(actualStop.Platform.PlatformConnection, message, type);
            Score += stopScore;

            stopCount++;
        }

        /// <summary>
        /// No penalty when the schedule names no platform, the platforms match by name, or the
        /// visit is non-stop or a terminus.
        /// </summary>
        private static int ComputeBadPlatformPenalty(StationVisit actualStop, StationVisit scheduledStop)
        {
            if (scheduledStop.Platform == null
                || actualStop.Platform.PlatformConnection.EqualsByName(scheduledStop.Platform.PlatformConnection)
                || scheduledStop.NonStop || scheduledStop.Terminus)
            {
                return 0;
            }

            return BadPlatformPenalty;
        }

        /// <summary>
        /// Whole late minutes, truncated by the int cast and floored at 0, so early arrivals cost
        /// nothing. Example: 2.9 minutes late gives 2, and 1 minute early gives 0.
        /// </summary>
        static int MinutesDifference(Train.Train train, StationVisit actualStop, StationVisit scheduledStop)
        {
            TimeSpan scheduledTime = scheduledStop.From;
            // A visit after midnight has a smaller time of day than the visits before it, so a day
            // is added before the actual arrival is compared. Example: scheduled 00:10 after a
            // 23:50 stop becomes 1.00:10.
            if (StopOverMidnight(train, scheduledStop))
            {
                scheduledTime += TimeSpan.FromDays(1);
            }

            int minutesLate = (int) actualStop.From.Subtract(scheduledTime).TotalMinutes;
            minutesLate = minutesLate <= 0 ? 0 : minutesLate;

            return minutesLate;
        }


        /// <summary>
        /// Walks the scheduled visits in order up to the given one and reports true if any From
        /// time drops below the one before it. Example: 23:40, 23:55, 00:05; looking up the 00:05
        /// visit finds 00:05 &lt; 23:55 and returns true.
        /// </summary>
        private static bool StopOverMidnight(Train.Train train, StationVisit scheduledVisit)
        {
            StationVisit lastVisit = train.FirstScheduled;

            if (lastVisit == scheduledVisit)
            {
                // the first stop can not (by definition) be over midnight
                return false;
            }

            // The drop test runs before the equality test, so a drop at the target visit itself
            // counts. A drop after the target is never reached, because the loop breaks there.
            foreach (StationVisit stationVisit in train.ScheduledVisits.Skip(1))
            {
                if (stationVisit.From < lastVisit.From)
                {
                    // stop goes over midnight - midnight must have happened in between these two
                    return true;
                }

                if (stationVisit == scheduledVisit)
                {
                    break;
                }
                else
                {
                    lastVisit = stationVisit;
                }
            }

            // Reached when no drop occurs before the target, or when the target is not in
            // ScheduledVisits and the whole list never drops.
            return false;
        }


        /// <summary>
        /// Base award minus the delay deduction, never below 0. UpdateScore applies the platform
        /// penalty separately.
        /// </summary>
        private static int ComputeStopScore(Train.Train train, StationVisit actualStop, StationVisit scheduledStop)
        {
            int stopScore = BaseStopScore;
            stopScore -= MinutesDifference(train, actualStop, scheduledStop) * StopDelayPenalty;
            return stopScore > 0 ? stopScore : 0;
        }

        private IEnumerator NewMessage(Node targetNode, string message, ScrollText.Type type = ScrollText.Type.Default)
        {
            yield return NewMessage(targetNode.BoardNode.Position, message, type);
        }

        /// <summary>
        /// Shows the floating text at once, then yields one frame, so callers that yield on it
        /// resume a frame later.
        /// </summary>
        private IEnumerator NewMessage(Vector3 position, string message,
            ScrollText.Type type = ScrollText.Type.Default)
        {
            const int MessageCameraOffset = 7;

            ScrollText.ShowText(message, position, type, true, MessageCameraOffset);
            yield return null;
        }

        /// <summary>
        /// Only RushHour and Economy levels load anything; other models return at once. The string
        /// "default" is a marker replaced by the discriminator derived from the current start
        /// settings, so any other value, null included, is used as given.
        /// </summary>
        public void SetLeaderboardLevel(LevelDefinition levelDefinition, string discriminator = "default",
            bool forceUpdate = false)
        {
            if (levelDefinition.ScoringModel != ScoringModel.RushHour
                && levelDefinition.ScoringModel != ScoringModel.Economy)
            {
                return;
            }

            if (discriminator == "default")
            {
                discriminator = Deps.StorageController.LevelDiscriminator(Deps.LevelController.StartSettings);
            }

            // Skips reloading when the same level and discriminator already have a leaderboard
            // that was loaded less than 300 seconds ago, unless forceUpdate is set.
            if (!forceUpdate
                && loadedLeaderboardLevel == levelDefinition
                && loadedLeaderboardDiscriminator == discriminator
                && loadedLeaderboard.HasValue
                && !loadedLeaderboardNeedsUpdate)
            {
                return;
            }

            // A finished earlier load is disposed and dropped. An unfinished one stays, so
            // WaitOnLeaderboard can wait for it.
            if (leaderboardLoadingOperation != null
                && leaderboardLoadingOperation.Status is TaskStatus.RanToCompletion or TaskStatus.Faulted
                    or TaskStatus.Canceled)
            {
                leaderboardLoadingOperation.Dispose();
                leaderboardLoadingOperation = null;
            }

            // Set before the fetches, so the getters and WaitOnLeaderboard already compare against
            // the new level.
            loadedLeaderboardLevel = levelDefinition;
            loadedLeaderboardDiscriminator = discriminator;

            // FetchOwnBestGame runs synchronously from local data. FetchLeaderboardBenchmarks is
            // async void and hands control back at its first await that does not finish at once,
            // so the friends and global benchmarks arrive later.
            FetchOwnBestGame(levelDefinition, discriminator);
            FetchLeaderboardBenchmarks(levelDefinition, discriminator);
        }

        /// <summary>
        /// Loads the leaderboard, then fetches the friends and then the global benchmark for the
        /// level's model, and clears the other model's fetched benchmarks and overrides. If no
        /// leaderboard comes back, all fields stay as they were.
        /// </summary>
        private async void FetchLeaderboardBenchmarks(LevelDefinition levelDefinition, string discriminator)
        {
            await WaitOnLeaderboard();

            await LoadLeaderboard(levelDefinition, discriminator);

            if (!loadedLeaderboard.HasValue)
            {
                return;
            }

            Debug.Log("Leaderboard found " + loadedLeaderboard.Value.Name);

            switch (levelDefinition.ScoringModel)
            {
                case ScoringModel.Economy:
                    // The bool argument selects friends (true) or global (false), as the log
                    // labels show.
                    endlessFriendsBenchmark = await Deps.SteamController.FetchEndlessBenchmark(loadedLeaderboard.Value, true);
                    LogFetchedRecord("friends", levelDefinition, discriminator, endlessFriendsBenchmark);
                    endlessGlobalBenchmark = await Deps.SteamController.FetchEndlessBenchmark(loadedLeaderboard.Value, false);
                    LogFetchedRecord("global", levelDefinition, discriminator, endlessGlobalBenchmark);
                    rushHourGlobalBenchmarkOverride = rushHourFriendsBenchmarkOverride =
                        rushHourGlobalBenchmark =
                            rushHourFriendsBenchmark = null;
                    break;
                case ScoringModel.RushHour:
                    rushHourFriendsBenchmark = await Deps.SteamController.FetchRushHourBenchmark(loadedLeaderboard.Value,
                        true);
                    LogFetchedRecord("friends", levelDefinition, discriminator, rushHourFriendsBenchmark);
                    rushHourGlobalBenchmark = await Deps.SteamController.FetchRushHourBenchmark(loadedLeaderboard.Value,
                        false);
                    LogFetchedRecord("global", levelDefinition, discriminator, rushHourGlobalBenchmark);
                    endlessGlobalBenchmarkOverride = endlessFriendsBenchmarkOverride =
                        endlessGlobalBenchmark =
                            endlessFriendsBenchmark = null;
                    break;
                default:
                    throw new NotImplementedException("No leaderboard for " + levelDefinition.ScoringModel);
            }
        }

        /// <summary>
        /// Builds the player's own record from local data: the score from StorageController and,
        /// for economy, the traffic counts from the PlayerPrefs JSON. The other model's own record
        /// is cleared.
        /// </summary>
        private void FetchOwnBestGame(LevelDefinition levelDefinition, string discriminator)
        {
            switch (levelDefinition.ScoringModel)
            {
                case ScoringModel.Economy:
                    int greenTraffic = 0;
                    int redTraffic = 0;
                    var endlessScoreJson = PlayerPrefs.GetString(GetEndlessScoreKey(levelDefinition.Uuid, discriminator));
                    if (endlessScoreJson != null)
                    {
                        // A null parse result leaves both traffic counts at 0.
                        var savedScore = JsonUtility.FromJson<SavedEndlessScore>(endlessScoreJson);
                        if (savedScore != null)
                        {
                            greenTraffic = savedScore.GreenTrafficCount;
                            redTraffic = savedScore.RedTrafficCount;
                        }
                    }

                    endlessOwnRecord = new Steam.ISteamController.EndlessLeaderboardEntry(null,
                        1,
                        Deps.StorageController.GetScore(levelDefinition, discriminator),
                        1,
                        greenTraffic, redTraffic);
                    LogFetchedRecord("own", levelDefinition, discriminator, endlessOwnRecord);
                    rushHourOwnRecord = null;
                    break;
                case ScoringModel.RushHour:
                    // savedWavesScore may be null, which leaves WavesDuration null in the record.
                    var savedWavesScore = Deps.WavesScore.GetSavedWavesScore(levelDefinition, discriminator);
                    rushHourOwnRecord = new Steam.ISteamController.RushHourLeaderboardEntry(null,
                        1,
                        Deps.StorageController.GetScore(levelDefinition, discriminator),
                        null,
                        savedWavesScore?.WavesDuration,
                        1);
                    LogFetchedRecord("own", levelDefinition, discriminator, rushHourOwnRecord);
                    endlessOwnRecord = null;
                    break;
                default:
                    throw new NotImplementedException("No leaderboard for " + levelDefinition.ScoringModel);
            }
       }

        /// <summary>
        /// Requires loadedLeaderboardLevel to be set. Overrides come before fetched friends and
        /// global entries. A negative own economy score is returned as null; for example, -1 gives
        /// null. CurrentGame throws.
        /// </summary>
        public int? GetBenchmarkScore(BenchmarkDomain domain)
        {
            return (loadedLeaderboardLevel.ScoringModel switch
            {
                ScoringModel.RushHour => domain switch
                {
                    BenchmarkDomain.OwnBestGame => rushHourOwnRecord?.Score,
                    BenchmarkDomain.Friends => (rushHourFriendsBenchmarkOverride ?? rushHourFriendsBenchmark)?.Score,
                    BenchmarkDomain.Global => (rushHourGlobalBenchmarkOverride ?? rushHourGlobalBenchmark)?.Score,
                    _ => throw new ArgumentOutOfRangeException(nameof(domain), domain, null)
                },
                ScoringModel.Economy => domain switch
                {
                    BenchmarkDomain.OwnBestGame => endlessOwnRecord?.Score is < 0 ? null : endlessOwnRecord?.Score,
                    BenchmarkDomain.Friends => (endlessFriendsBenchmarkOverride ?? endlessFriendsBenchmark)?.Score,
                    BenchmarkDomain.Global => (endlessGlobalBenchmarkOverride ?? endlessGlobalBenchmark)?.Score,
                    _ => throw new ArgumentOutOfRangeException(nameof(domain), domain, null)
                },
                _ => throw new NotImplementedException("Given scoring model has no benchmarks")
            });
        }

        /// <summary>
        /// Uses the same selection as GetBenchmarkScore, override first, but returns the entry's
        /// user name or null.
        /// </summary>
        public string GetBenchmarkScoreHolder(BenchmarkDomain domain)
        {
            return loadedLeaderboardLevel.ScoringModel switch
            {
                ScoringModel.RushHour => domain switch
                {
                    BenchmarkDomain.OwnBestGame => rushHourOwnRecord?.User?.Name,
                    BenchmarkDomain.Friends => (rushHourFriendsBenchmarkOverride ?? rushHourFriendsBenchmark)?.User?.Name,
                    BenchmarkDomain.Global => (rushHourGlobalBenchmarkOverride ?? rushHourGlobalBenchmark)?.User?.Name,
                    _ => throw new ArgumentOutOfRangeException(nameof(domain), domain, null)
                },
                ScoringModel.Economy => domain switch
                {
                    BenchmarkDomain.OwnBestGame => endlessOwnRecord?.User?.Name,
                    BenchmarkDomain.Friends => (endlessFriendsBenchmarkOverride ?? endlessFriendsBenchmark)?.User?.Name,
                    BenchmarkDomain.Global => (endlessGlobalBenchmarkOverride ?? endlessGlobalBenchmark)?.User?.Name,
                    _ => throw new ArgumentOutOfRangeException(nameof(domain), domain, null)
                },
                _ => throw new NotImplementedException("Given scoring model has no benchmarks")
            };
        }

        /// <summary>
        /// Returns null when no level is set or Steam has no entry for the player, and the string
        /// "error" when no leaderboard could be loaded. The range 0 to 0 around the user asks for
        /// the player's own entry, whose global rank is turned into a percentile of the entry
        /// count.
        /// </summary>
        public async Task<string> GetPlayerGlobalPercentile()
        {
            if (loadedLeaderboardLevel == null)
            {
                Debug.LogError("No level set for leaderboard");
                return null;
            }

            // Waits for a pending load first and loads only if nothing is cached.
            await WaitOnLeaderboard();

            if (!loadedLeaderboard.HasValue)
            {
                await LoadLeaderboard(loadedLeaderboardLevel, loadedLeaderboardDiscriminator);
            }

            if (!loadedLeaderboard.HasValue)
            {
                return "error";
            }
            
            Debug.Log($"Percentile for: {loadedLeaderboard.Value.Name} (shown map: {loadedLeaderboardLevel.Uuid})");

            switch (loadedLeaderboardLevel.ScoringModel)
            {
                case ScoringModel.RushHour:
                    var rushHourUserRecord =
                        (await Deps.SteamController.FetchRushHourGlobalLeaderboardAroundUser(loadedLeaderboard.Value, 0, 0))
                        ?.FirstOrDefault();
                    if (rushHourUserRecord == null)
                    {
                        return null;
                    }

                    return Utils.StringUtils.Percentile(rushHourUserRecord.GlobalRank,
                        loadedLeaderboard.Value.EntryCount);
                case ScoringModel.Economy:
                    var endlessUserRecord =
                        (await Deps.SteamController.FetchEndlessGlobalLeaderboardAroundUser(loadedLeaderboard.Value, 0, 0))
                        ?.FirstOrDefault();
                    if (endlessUserRecord == null)
                    {
                        return null;
                    }
                    return Utils.StringUtils.Percentile(endlessUserRecord.GlobalRank,
                        loadedLeaderboard.Value.EntryCount);
                default:
                    throw new NotImplementedException("No leaderboard for given scoring model " +
                                                      loadedLeaderboardLevel.ScoringModel);
            }
        }

        /// <summary>
        /// Steam computes where currentScore would place, and that rank is taken as a percentile of
        /// the entry count. Both models share this path; null means no level or no leaderboard.
        /// </summary>
        public async Task<string> GetPlayerCurrentScorePercentile(int currentScore)
        {
            if (loadedLeaderboardLevel == null)
            {
                Debug.LogError("No level set for leaderboard");
                return null;
            }

            await WaitOnLeaderboard();

            if (!loadedLeaderboard.HasValue)
            {
                await LoadLeaderboard(loadedLeaderboardLevel, loadedLeaderboardDiscriminator);
            }

            if (!loadedLeaderboard.HasValue)
            {
                return null;
            }

            switch (loadedLeaderboardLevel.ScoringModel)
            {
                case ScoringModel.RushHour:
                case ScoringModel.Economy:
                    var rank = await Deps.SteamController.FetchHypotheticalRank(loadedLeaderboard.Value, currentScore);
                    return Utils.StringUtils.Percentile(rank, loadedLeaderboard.Value.EntryCount);
                default:
                    throw new NotImplementedException("No leaderboard for given scoring model " +
                                                      loadedLeaderboardLevel.ScoringModel);
            }
        }

        /// <summary>
        /// Reads the rush-hour records whatever model is loaded. After an economy level loads,
        /// these fields are null, so the result is null. CurrentGame throws.
        /// </summary>
        public List<TimeSpan> GetBenchmarkWavesDurations(BenchmarkDomain domain)
        {
            return domain switch
            {
                BenchmarkDomain.OwnBestGame => rushHourOwnRecord?.WavesDuration,
                BenchmarkDomain.Friends => (rushHourFriendsBenchmarkOverride ?? rushHourFriendsBenchmark)?.WavesDuration,
                BenchmarkDomain.Global => (rushHourGlobalBenchmarkOverride ?? rushHourGlobalBenchmark)?.WavesDuration,
                _ => throw new NotImplementedException()
            };
        }

        /// <summary>
        /// Key for the stored economy best. Example: uuid "abc" with discriminator "x" gives
        /// endlessScore_abc-x; a null discriminator drops the suffix.
        /// </summary>
        private static string GetEndlessScoreKey(string uuid, string discriminator)
        {
            var key = "endlessScore_" + uuid;
            if (discriminator != null)
            {
                key += "-" + discriminator;
            }

            return key;
        }
        
        /// <summary>
        /// Key under which SubmitLocalScore stores the last contest participation for a level.
        /// </summary>
        private static string GetLastContestKey(string uuid)
        {
            return "lastContest_" + uuid;
        }
        
        /// <summary>
        /// Only Friends and Global can be overridden, and other domains throw. When no level is
        /// loaded, the method returns false before that check.
        /// </summary>
        public bool IsBenchmarkOverriden(BenchmarkDomain domain)
        {
            if (loadedLeaderboardLevel == null)
            {
                return false;
            }

            return loadedLeaderboardLevel.ScoringModel switch
            {
                ScoringModel.RushHour => domain switch
                {
                    BenchmarkDomain.Friends => rushHourFriendsBenchmarkOverride != null,
                    BenchmarkDomain.Global => rushHourGlobalBenchmarkOverride != null,
                    _ => throw new ArgumentException($"Can not override benchmark domain {domain}")
                },
                ScoringModel.Economy => domain switch
                {
                    BenchmarkDomain.Friends => endlessFriendsBenchmarkOverride != null,
                    BenchmarkDomain.Global => endlessGlobalBenchmarkOverride != null,
                    _ => throw new ArgumentException($"Can not override benchmark domain {domain}")
                },
                _ => throw new NotImplementedException("Given scoring model has no benchmarks")
            };
        }

        /// <summary>
        /// Rush-hour overload. The entry replaces the fetched friends or global benchmark in the
        /// getters until it is reset, until Clear, or until benchmarks are fetched for an economy
        /// level.
        /// </summary>
        public void SetBenchmarkOverride(
            BenchmarkDomain domain,
            Steam.ISteamController.RushHourLeaderboardEntry leaderboardEntry)
        {
            switch (domain)
            {
                case BenchmarkDomain.Friends:
                    rushHourFriendsBenchmarkOverride = leaderboardEntry;
                    break;
                case BenchmarkDomain.Global:
                    rushHourGlobalBenchmarkOverride = leaderboardEntry;
                    break;
                default:
                    throw new ArgumentException($"Can not override benchmark domain {domain}");
            }

            // Raised after the override is stored, so listeners learn that the benchmark changed.
            Deps.EventManager.TriggerBenchmarkOverrideSet();
        }

        /// <summary>
        /// Economy overload. The override is cleared when benchmarks are fetched for a rush-hour
        /// level.
        /// </summary>
        public void SetBenchmarkOverride(
            BenchmarkDomain domain,
            Steam.ISteamController.EndlessLeaderboardEntry leaderboardEntry)
        {
            switch (domain)
            {
                case BenchmarkDomain.Friends:
                    endlessFriendsBenchmarkOverride = leaderboardEntry;
                    break;
                case BenchmarkDomain.Global:
                    endlessGlobalBenchmarkOverride = leaderboardEntry;
                    break;
                default:
                    throw new ArgumentException($"Can not override benchmark domain {domain}");
            }

            Deps.EventManager.TriggerBenchmarkOverrideSet();
        }

        /// <summary>
        /// Clears the domain's override for both models at once. The event fires even when nothing
        /// was set.
        /// </summary>
        public void ResetBenchmarkOverride(BenchmarkDomain domain)
        {
            switch (domain)
            {
                case BenchmarkDomain.Friends:
                    rushHourFriendsBenchmarkOverride = null;
                    endlessFriendsBenchmarkOverride = null;
                    break;
                case BenchmarkDomain.Global:
                    rushHourGlobalBenchmarkOverride = null;
                    endlessGlobalBenchmarkOverride = null;
                    break;
                default:
                    throw new ArgumentException($"Can not override benchmark domain {domain}");
            }

            Deps.EventManager.TriggerBenchmarkOverrideSet();
        }

        /// <summary>
        /// An overridden domain is labelled with the override holder's name instead of the generic
        /// text. Other domains reach the default branch and throw, and that message reads
        /// loadedLeaderboardLevel.
        /// </summary>
        public string GetBenchmarkLabel(BenchmarkDomain domain)
        {
            switch (domain)
            {
                case BenchmarkDomain.OwnBestGame:
                    return lsBenchmarkPersonal.GetLocalizedString();
                case BenchmarkDomain.Friends:
                    if (IsBenchmarkOverriden(BenchmarkDomain.Friends))
                    {
                        return GetBenchmarkScoreHolder(BenchmarkDomain.Friends);
                    }

                    return lsBenchmarkFriends.GetLocalizedString();
                case BenchmarkDomain.Global:
                    if (IsBenchmarkOverriden(BenchmarkDomain.Global))
                    {
                        return GetBenchmarkScoreHolder(BenchmarkDomain.Global);
                    }

                    return lsBenchmarkGlobal.GetLocalizedString();
                default:
                    throw new NotImplementedException(
                        $"No label possible for {domain} in scoringModel {loadedLeaderboardLevel.ScoringModel}");
            }
        }
        
        /// <summary>
        /// CurrentGame is the first member, so it is the default value of currentBenchmarkDomain.
        /// </summary>
        public enum BenchmarkDomain { CurrentGame, OwnBestGame, Friends, Global }

        public const int TimetableStar1Percentage = 70;
        public const int TimetableStar2Percentage = 90;
        public const int TimetableStar3Percentage = 100;
        public const int WavesCompletedForStar1 = 3;
        public const int WavesCompletedForStar2 = 6;
        public const int WavesCompletedForStar3 = 10;

        private BenchmarkDomain currentBenchmarkDomain;
        /// <summary>
        /// A new value is also saved to player settings; assigning the same value skips the save.
        /// </summary>
        public BenchmarkDomain CurrentBenchmarkDomain
        {
            get => currentBenchmarkDomain;
            set
            {
                if (currentBenchmarkDomain == value)
                {
                    return;
                }
                
                currentBenchmarkDomain = value;
                PlayerSettings.SetBenchmarkReference(currentBenchmarkDomain);
            }
        }

        /// <summary>
        /// Level and discriminator the cached benchmarks belong to. SetLeaderboardLevel sets them
        /// before its fetches finish.
        /// </summary>
        private LevelDefinition loadedLeaderboardLevel;
        private string loadedLeaderboardDiscriminator;
        /// <summary>
        /// Last leaderboard from LoadLeaderboard, or null when that load failed or timed out.
        /// </summary>
        private Leaderboard? loadedLeaderboard;
        /// <summary>
        /// Holds the task while LoadLeaderboard runs and is nulled when it ends. WaitOnLeaderboard
        /// polls it.
        /// </summary>
        private Task<Leaderboard?> leaderboardLoadingOperation;
        /// <summary>
        /// Time.time, in seconds, when the last load started.
        /// </summary>
        private float loadedLeaderboardAge;
        /// <summary>
        /// True once more than 300 seconds have passed since the load started. Example: loaded at
        /// 100 s, stale after 400 s.
        /// </summary>
        private bool loadedLeaderboardNeedsUpdate => (Time.time - loadedLeaderboardAge > 300f);
        /// <summary>
        /// Own, fetched and override entries per model. Loading a level nulls the other model's
        /// fields.
        /// </summary>
        private Steam.ISteamController.RushHourLeaderboardEntry rushHourOwnRecord;
        private Steam.ISteamController.RushHourLeaderboardEntry rushHourFriendsBenchmark;
        private Steam.ISteamController.RushHourLeaderboardEntry rushHourFriendsBenchmarkOverride;
        private Steam.ISteamController.RushHourLeaderboardEntry rushHourGlobalBenchmark;
        private Steam.ISteamController.RushHourLeaderboardEntry rushHourGlobalBenchmarkOverride;
        private Steam.ISteamController.EndlessLeaderboardEntry endlessOwnRecord;
        private Steam.ISteamController.EndlessLeaderboardEntry endlessFriendsBenchmark;
        private Steam.ISteamController.EndlessLeaderboardEntry endlessFriendsBenchmarkOverride;
        private Steam.ISteamController.EndlessLeaderboardEntry endlessGlobalBenchmark;
        private Steam.ISteamController.EndlessLeaderboardEntry endlessGlobalBenchmarkOverride;
        /// <summary>
        /// Result of the last Steam submission, set by SubmitScore. LeaderboardScoreUpdated is true
        /// only when Steam reports that the score changed.
        /// </summary>
        private LeaderboardUpdate? submitScoreToLeaderboardResult;
        private bool LeaderboardScoreUpdated => submitScoreToLeaderboardResult is { Changed: true };
        /// <summary>
        /// Set when storage accepts a local submission; Clear resets it.
        /// </summary>
        private bool ownScoreUpdated;

        /// <summary>
        /// Returns false when submissions are disabled. Own best counts after an accepted local
        /// submit. Friends needs a changed Steam score above the fetched friends benchmark,
        /// ignoring overrides, or no benchmark at all. Global needs rank 1 after the update.
        /// Requires loadedLeaderboardLevel.
        /// </summary>
        public bool RecordCreated(BenchmarkDomain domain)
        {
            if (scoreSubmissionDisabled)
            {
                return false;
            }
            
            return loadedLeaderboardLevel.ScoringModel switch
            {
                ScoringModel.RushHour => domain switch
                {
                    BenchmarkDomain.OwnBestGame => ownScoreUpdated,
                    BenchmarkDomain.Friends => LeaderboardScoreUpdated && (
                        rushHourFriendsBenchmark == null ||
                        submitScoreToLeaderboardResult.Value.Score > rushHourFriendsBenchmark.Score),
                    BenchmarkDomain.Global => LeaderboardScoreUpdated && submitScoreToLeaderboardResult.Value.NewGlobalRank == 1,
                    _ => throw new ArgumentOutOfRangeException(nameof(domain), domain, null)
                },
                ScoringModel.Economy => domain switch
                {
                    BenchmarkDomain.OwnBestGame => ownScoreUpdated,
                    BenchmarkDomain.Friends => LeaderboardScoreUpdated && (
                        endlessFriendsBenchmark == null ||
                        submitScoreToLeaderboardResult.Value.Score > endlessFriendsBenchmark.Score),
                    BenchmarkDomain.Global => LeaderboardScoreUpdated && submitScoreToLeaderboardResult.Value.NewGlobalRank == 1,
                    _ => throw new ArgumentOutOfRangeException(nameof(domain), domain, null)
                },
                _ => throw new NotImplementedException("Given scoring model has no benchmarks")
            };
        }

        /// <summary>
        /// async void, so submitScoreToLeaderboardResult is set only after the awaited Steam calls
        /// finish, after this method has already returned to its caller. Rush hour hands submission
        /// to WavesScore; models other than Economy and RushHour do nothing.
        /// </summary>
        public async void SubmitScore(LevelDefinition levelDefinition, string discriminator)
        {
            if (scoreSubmissionDisabled)
            {
                return;
            }

            switch (levelDefinition.ScoringModel)
            {
                case ScoringModel.Economy:
                    // Economy scores come from the live wallet, so the level must be the one being
                    // played.
                    if (levelDefinition.Uuid != Deps.LevelController.CurrentLevel?.LevelDefinition.Uuid)
                    {
                        Debug.LogError("Leaderboard level does not match requested level");
                        return;
                    }
                    
                    int score = Deps.GameControllers.Wallet.CurrentCycleBalance.ScorePoints;
                    // Missing traffic counts are stored as 0.
                    int greenTraffic = Deps.GameControllers.Wallet.CurrentCycleBalance.PrimaryPoints ?? 0;
                    int redTraffic = Deps.GameControllers.Wallet.CurrentCycleBalance.SecondaryPoints ?? 0;

                    if (PlayerSettings.GetLeaderboardSubmissionEnabled())
                    {
                        var leaderboard =
                            await Deps.SteamController.GetLeaderboard(levelDefinition, discriminator);
                        if (!leaderboard.HasValue)
                        {
                            Debug.Log("Leaderboard not returned for " + levelDefinition.Uuid);
                        }
                        else
                        {
                            Debug.Log("Leaderboard found " + leaderboard.Value.Name);
                            submitScoreToLeaderboardResult =
                                await Deps.SteamController.SubmitEndlessScore(leaderboard.Value, score, greenTraffic,
                                    redTraffic);
                        }
                    }

                    // Runs even when Steam submission is off or no leaderboard was found, so the
                    // local best is kept either way.
                    SubmitLocalScore(levelDefinition, discriminator, score, greenTraffic, redTraffic);
                    break;
                case ScoringModel.RushHour:
                    var _eventResult = await Deps.WavesScore.SubmitScore(levelDefinition, discriminator);
                    submitScoreToLeaderboardResult = _eventResult;
                    break;
            }
        }

        /// <summary>
        /// Rush-hour local store. It stops when storage returns false, so the waves data and
        /// ownScoreUpdated change only for accepted scores.
        /// </summary>
        public void SubmitLocalScore(LevelDefinition levelDefinition, string discriminator, int score, IEnumerable<TimeSpan> wavesDuration)
        {
            if (scoreSubmissionDisabled)
            {
                return;
            }

            if (!StorageController.SubmitScore(levelDefinition, discriminator, score))
            {
                return;
            }
            
            Deps.WavesScore.SubmitLocalScore(levelDefinition, discriminator, score, wavesDuration);
                
            ownScoreUpdated = true;
        }
        
        /// <summary>
        /// Economy local store. Once storage accepts the score, it writes the score and traffic
        /// counts as JSON under the endless key that FetchOwnBestGame reads. It also records
        /// contest participation with the current local time when the run is a contest and
        /// leaderboard submission is enabled.
        /// </summary>
        public void SubmitLocalScore(LevelDefinition levelDefinition, string discriminator, int score, int greenTrafficCount, int redTrafficCount)
        {
            if (scoreSubmissionDisabled)
            {
                return;
            }

            if (!StorageController.SubmitScore(levelDefinition, discriminator, score))
            {
                return;
            }
                            
            var endlessScoreJson = JsonUtility.ToJson(
                new SavedEndlessScore(score, greenTrafficCount, redTrafficCount));
            PlayerPrefs.SetString(GetEndlessScoreKey(levelDefinition.Uuid, discriminator), endlessScoreJson);
            
            if (Deps.LevelController.StartSettings.ContestParticipation && PlayerSettings.GetLeaderboardSubmissionEnabled())
            {
                string key = GetLastContestKey(levelDefinition.Uuid);
                string json = JsonUtility.ToJson(
                    new IWavesScore.SavedContestParticipation(discriminator, DateTime.Now));
                PlayerPrefs.SetString(key, json);
            }

            ownScoreUpdated = true;
        }

        /// <summary>
        /// The age is stamped when loading starts, not when it ends. After a timeout no leaderboard
        /// is taken from the unfinished task.
        /// </summary>
        private async Task LoadLeaderboard(LevelDefinition levelDefinition, string discriminator)
        {
            // Stored in the field so that WaitOnLeaderboard, running in another async call, can
            // poll the load.
            leaderboardLoadingOperation = Deps.SteamController.GetLeaderboard(levelDefinition, discriminator);
            loadedLeaderboardAge = Time.time;

            // A null task skips the wait and leaves loadedLeaderboard null.
            if (leaderboardLoadingOperation != null)
            {
                var leaderboardWaiter = new WaitUntilWithTimeout(() =>
                    leaderboardLoadingOperation != null && leaderboardLoadingOperation.IsCompleted);
                await leaderboardWaiter;
                if (leaderboardWaiter.TimedOut)
                {
                    Debug.LogWarning("Waiting for leaderboard timed out");
                }
            }

            // Result is read only from a task that ran to completion, so a faulted or cancelled
            // load gives null instead of throwing.
            loadedLeaderboard = leaderboardLoadingOperation is { Status: TaskStatus.RanToCompletion }
                ? leaderboardLoadingOperation.Result
                : null;
            // Clearing the field tells WaitOnLeaderboard's conditions that the load is over.
            leaderboardLoadingOperation = null;
            if (!loadedLeaderboard.HasValue)
            {
                Debug.LogWarning($"Leaderboard not returned for {levelDefinition.Uuid}");
            }
        }

        /// <summary>
        /// Waits, with a timeout, for a running load to finish. Then, if a task is still referenced
        /// and the loaded leaderboard's name differs from the level's Uuid, it waits until they
        /// match. A timeout only logs a warning, and callers go on with whatever is cached.
        /// </summary>
        private async Task WaitOnLeaderboard()
        {
            if (leaderboardLoadingOperation != null
                && leaderboardLoadingOperation.Status != TaskStatus.WaitingForActivation
                && !leaderboardLoadingOperation.IsCompleted)
            {
                Debug.LogWarning("Still loading leaderboard");
                var leaderboardWaiter =
                    new WaitUntilWithTimeout(() =>
                        leaderboardLoadingOperation == null || leaderboardLoadingOperation.IsCompleted);
                await leaderboardWaiter;
                if (leaderboardWaiter.TimedOut)
                {
                    Debug.LogWarning("Waiting for leaderboard timed out");
                }
            }

            // Needs loadedLeaderboardLevel to be set, since its Uuid is compared with the
            // leaderboard name.
            if (leaderboardLoadingOperation != null
                && loadedLeaderboard.HasValue
                && loadedLeaderboard.Value.Name != loadedLeaderboardLevel.Uuid)
            {
                Debug.LogWarning("Different leaderboard loaded");
                var leaderboardWaiter =
                    new WaitUntilWithTimeout(() => leaderboardLoadingOperation == null
                                                   || (leaderboardLoadingOperation.IsCompleted
                                                       && loadedLeaderboard.HasValue
                                                       && loadedLeaderboard.Value.Name ==
                                                       loadedLeaderboardLevel.Uuid));
                await leaderboardWaiter;
                if (leaderboardWaiter.TimedOut)
                {
                    Debug.LogWarning("Waiting for leaderboard timed out");
                }
            }
        }

        /// <summary>
        /// Logs a fetched rush-hour record with its wave durations, or notes that none was found.
        /// </summary>
        private void LogFetchedRecord(string domain,
            LevelDefinition levelDefinition,
            string discriminator,
            Steam.ISteamController.RushHourLeaderboardEntry record)
        {
            if (record == null)
            {
                Debug.Log("Fetching " + domain + " record for " + levelDefinition?.Name + "#" + discriminator +
                          " did not find anything");
                return;
            }

            var wavesStr = record.WavesDuration != null
                ? String.Join(", ", record.WavesDuration)
                : "";
            Debug.Log(
                $"Fetched {domain} record for {levelDefinition?.Name}#{discriminator}: {record.Score} by {record.User?.Name} in waves {wavesStr}");
        }

        /// <summary>
        /// Logs a fetched economy record, or notes that none was found.
        /// </summary>
        private void LogFetchedRecord(string domain,
            LevelDefinition levelDefinition,
            string discriminator,
            Steam.ISteamController.EndlessLeaderboardEntry record)
        {
            if (record == null)
            {
                Debug.Log("Fetching " + domain + " record for " + levelDefinition?.Name + "#" + discriminator +
                          " did not find anything");
                return;
            }

            Debug.Log(
                $"Fetched {domain} record for {levelDefinition?.Name}#{discriminator}: {record.Score} by {record.User?.Name}");
        }
    }
}
