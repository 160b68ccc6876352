/*
 * Keeps the rush-hour score. At each wave's end, every whole second left under one hour of real
 * play time becomes one point, the play clock resets and the wave's real duration is appended to
 * the current game's list. From the tenth wave on, and when a wave fails, the score is submitted
 * through the IncreasingScore controller. Submission uploads to a Steam leaderboard when the
 * player allows it and stores score and durations locally as JSON in PlayerPrefs. Stored and
 * current durations serve as per-wave benchmarks. The conversion from time to score is animated
 * with pooled floating texts whose callbacks count AnimatedTime down and AnimatedScore up.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DG.Tweening;
using Game.Controller;
using Game.Level;
using Game.Steam;
using Steamworks.Data;
using UnityEngine;
using Utils;

namespace Game.Score {
    public class WavesScore : AbstractController, IWavesScore {

        /// <summary>
        /// Used only as the lower end of the particle count range in AnimateTimeToScoreConversion.
        /// </summary>
        private const int SecondsPerTrainScore = 60;
        private const float TrainScoreWaveFactor = 0.5f;

        /// <summary>
        /// Length in seconds of the time-to-score animation started by WaveFinished.
        /// </summary>
        public const float ScoreToWaveScreenInterval = 2f;

        /// <summary>
        /// Real durations of the finished waves in order, so wave ordinal n sits at index n - 1.
        /// Load replaces this list and Clear empties it.
        /// </summary>
        private List<TimeSpan> currentGameWavesDuration = new List<TimeSpan>();

        public FloatingText FloatingScorePrefab;
        public Transform UIHolder;

        /// <summary>
        /// Holds the floaters of the latest conversion only, since each conversion clears it first.
        /// </summary>
        private readonly List<FloatingText> scoreFloaters = new List<FloatingText>();

        private Tween scoreIncrementAnimation;

        /// <summary>
        /// False when no level is loaded or the level uses another scoring model.
        /// </summary>
        public bool ScoringEnabled => Deps.LevelController.CurrentLevel?.LevelDefinition.ScoringModel == ScoringModel.RushHour;

        public bool AnimationInProgress => scoreFloaters.Any(text => !text.IsCompleted);

        public int Score { get; set; }
        /// <summary>
        /// These display values trail Score and the play time while floaters run.
        /// </summary>
        public int AnimatedScore { get; private set; }
        public TimeSpan AnimatedTime { get; private set; }

        /// <summary>
        /// Reads the JSON that SubmitLocalScore stores under the same level and discriminator key.
        /// </summary>
        public SavedWavesScore GetSavedWavesScore(LevelDefinition levelDefinition, string discriminator) {
            string json = PlayerPrefs.GetString(GetWavesDurationKey(levelDefinition.Uuid, discriminator));

            if (json == null) {
                return null;
            }

            return JsonUtility.FromJson<SavedWavesScore>(json);
        }

        /// <summary>
        /// Example: uuid "abc" with discriminator "x" gives "wavesDuration_abc-x"; a null
        /// discriminator gives "wavesDuration_abc".
        /// </summary>
        private static string GetWavesDurationKey(string uuid, string discriminator) {
            string ret = "wavesDuration_" + uuid;
            if (discriminator != null) {
                ret += "-" + discriminator;
            }
            return ret;
        }

        /// <summary>
        /// There is one key per level regardless of discriminator, so each newer contest record
        /// overwrites the previous one.
        /// </summary>
        private static string GetLastContestKey(string uuid) {
            return "lastContest_" + uuid;
        }

        /// <summary>
        /// Public fields let JsonUtility write and read it; durations are kept as millisecond
        /// doubles rather than TimeSpan values.
        /// </summary>
        [Serializable]
        public class SavedWavesScore
        {
            public int score;
            public List<double> wavesDuration;

            /// <summary>
            /// Converts the stored milliseconds back to TimeSpan; a missing list yields an empty
            /// one.
            /// </summary>
            public List<TimeSpan> WavesDuration => wavesDuration?.Select(TimeSpan.FromMilliseconds).ToList() ?? new List<TimeSpan>();

            private SavedWavesScore() {
                
            }
            
            public SavedWavesScore(int score, IEnumerable<TimeSpan> wavesDuration) {
                this.score = score;
                this.wavesDuration = wavesDuration.Select(duration => duration.TotalMilliseconds).ToList();
            }

            /// <summary>
            /// Snapshots the current score and the durations of the current game.
            /// </summary>
            public SavedWavesScore(WavesScore wavesScore) : this(wavesScore.Score, wavesScore.currentGameWavesDuration) {
            }
            
            /// <summary>
            /// Replaces the controller's score and duration list with a fresh list built from the
            /// stored milliseconds.
            /// </summary>
            public void Load(WavesScore wavesScore) {
                wavesScore.Score = score;
                wavesScore.currentGameWavesDuration = WavesDuration;
            }
        }
        
        /// <summary>
        /// Example: 50 minutes of real play leaves 10 minutes, worth 600 points. A wave taking 70
        /// minutes is clamped to zero and earns nothing. The animation starts before Score is
        /// raised, so AnimatedScore begins at the old score. The duration is read before the clock
        /// reset.
        /// </summary>
        public void WaveFinished(int waveOrdinal) {
            TimeSpan realPlayTime = Deps.GameControllers.TimeController.RealPlayTime;
            TimeSpan leftOfOneHour = TimeSpan.FromHours(1) - Deps.GameControllers.TimeController.RealPlayTime;
            if (leftOfOneHour < TimeSpan.Zero) {
                leftOfOneHour = TimeSpan.Zero;
            }
            // Partial seconds are dropped: 599.7 seconds left gives 599 points.
            int waveScore = Mathf.FloorToInt((float) leftOfOneHour.TotalSeconds);
            AnimateTimeToScoreConversion(waveScore, leftOfOneHour, ScoreToWaveScreenInterval, 10, 100);
            Deps.GameControllers.TimeController.ResetPlayTime();
            Score += waveScore;
            currentGameWavesDuration.Add(realPlayTime);

            // From the tenth wave on, the score is submitted again after every finished wave.
            if (waveOrdinal >= 10) {
                Deps.GameControllers.IncreasingScore.SubmitScore(Deps.LevelController.CurrentLevel.LevelDefinition, Deps.StorageController.LevelDiscriminator(Deps.LevelController.StartSettings));
            }
        }

        /// <summary>
        /// A failed wave submits regardless of how many waves were finished.
        /// </summary>
        public void WaveFailed() {
            Deps.GameControllers.IncreasingScore.SubmitScore(Deps.LevelController.CurrentLevel.LevelDefinition, Deps.StorageController.LevelDiscriminator(Deps.LevelController.StartSettings));
        }
        
        /// <summary>
        /// Leaderboard upload is skipped when submission is disabled, but the local score and
        /// finished flag are always saved, also when no leaderboard is returned.
        /// </summary>
        public async Task<LeaderboardUpdate?> SubmitScore(LevelDefinition levelDefinition, string discriminator) {
            LeaderboardUpdate? result = null;
            if (PlayerSettings.GetLeaderboardSubmissionEnabled()) {
                Leaderboard? leaderboard = await Deps.SteamController.GetLeaderboard(levelDefinition, discriminator);
                if (!leaderboard.HasValue) {
                    Debug.Log("Leaderboard not returned for " + levelDefinition.Uuid);
                } else {
                    Debug.Log("Leaderboard found " + leaderboard.Value.Name);
                    
                    // Result stays null when submission is disabled or no leaderboard came back.
                    result = await Deps.SteamController.SubmitRushHourScore(leaderboard.Value, Score, currentGameWavesDuration);
                }
            }
            Deps.GameControllers.IncreasingScore.SubmitLocalScore(levelDefinition, discriminator, Score, currentGameWavesDuration);
            Deps.StorageController.FlagFinished(levelDefinition, discriminator);
            return result;
        }

        /// <summary>
        /// The range 0 to 0 around the user asks for just the player's own entry, and Single
        /// requires exactly one. The fetched entry also overwrites the local record for this level
        /// and discriminator. Null is returned when there is no leaderboard or no entry.
        /// </summary>
        public async Task<ISteamController.RushHourLeaderboardEntry> FetchOwnScore(LevelDefinition levelDefinition, string discriminator) {
            Leaderboard? leaderboard = await Deps.SteamController.GetLeaderboard(levelDefinition, discriminator);
            if (!leaderboard.HasValue) {
                return null;
            }
            List<ISteamController.RushHourLeaderboardEntry> entries = await Deps.SteamController.FetchRushHourGlobalLeaderboardAroundUser(leaderboard.Value, 0, 0);
            if (entries == null) {
                return null;
            }
            if (entries.Count == 0) {
                return null;
            }
            ISteamController.RushHourLeaderboardEntry entry = entries.Single();
            Deps.GameControllers.IncreasingScore.SubmitLocalScore(levelDefinition, discriminator, entry.Score, entry.WavesDuration);
            return entry;
        }

        /// <summary>
        /// A stored contest record wins. Otherwise, for a few fixed levels, a local score under a
        /// fixed discriminator counts as participation, dated at tick zero. GetScore returning
        /// something other than -1 counts as a score existing. For the level with two such
        /// discriminators, "launch" is checked first.
        /// </summary>
        public IWavesScore.SavedContestParticipation LastContestParticipation(LevelDefinition levelDefinition) {
            string key = GetLastContestKey(levelDefinition.Uuid);
            if (PlayerPrefs.HasKey(key)) {
                return JsonUtility.FromJson<IWavesScore.SavedContestParticipation>(PlayerPrefs.GetString(key));
            }

            if (levelDefinition.Uuid == "2787386272" && Deps.StorageController.GetScore(levelDefinition, "axonaa") != -1) {
                return new IWavesScore.SavedContestParticipation("axonaa", new DateTime(0));
            }
            if (levelDefinition.Uuid == "TokyoRUS" && Deps.StorageController.GetScore(levelDefinition, "tokyoc") != -1) {
                return new IWavesScore.SavedContestParticipation("tokyoc", new DateTime(0));
            }
            if (levelDefinition.Uuid == "LonDLR" && Deps.StorageController.GetScore(levelDefinition, "launch") != -1) {
                return new IWavesScore.SavedContestParticipation("launch", new DateTime(0));
            }
            if (levelDefinition.Uuid == "LonDLR" && Deps.StorageController.GetScore(levelDefinition, "unstbl") != -1) {
                return new IWavesScore.SavedContestParticipation("unstbl", new DateTime(0));
            }
            return null;
        }

        /// <summary>
        /// The contest record is written only when the run was started as contest participation and
        /// leaderboard submission is enabled, and it is stamped with the local time.
        /// </summary>
        public void SubmitLocalScore(LevelDefinition levelDefinition, string discriminator, int score, IEnumerable<TimeSpan> wavesDuration) {
            var saveGameData = new SavedWavesScore(score, wavesDuration);
            string json = JsonUtility.ToJson(saveGameData);
            PlayerPrefs.SetString(GetWavesDurationKey(levelDefinition.Uuid, discriminator), json);
            if (Deps.LevelController.StartSettings.ContestParticipation && PlayerSettings.GetLeaderboardSubmissionEnabled()) {
                string lastContestKey = GetLastContestKey(levelDefinition.Uuid);
                string contestJson = JsonUtility.ToJson(new IWavesScore.SavedContestParticipation(discriminator, DateTime.Now));
                PlayerPrefs.SetString(lastContestKey, contestJson);
            }
        }

        /// <summary>
        /// The ordinal is 1-based. Example: ordinal 3 needs at least three stored durations and
        /// returns index 2; an ordinal of 0 or below, or too short a list, gives null.
        /// </summary>
        public TimeSpan? GetBenchmarkWaveDuration(IncreasingScore.BenchmarkDomain domain, int waveOrdinal) {
            List<TimeSpan> otherGameWaveDurations = WavesDurations(domain);
            if (waveOrdinal <= 0 || otherGameWaveDurations == null || otherGameWaveDurations.Count <= waveOrdinal - 1 || otherGameWaveDurations.Count == 0) {
                return null;
            }
            return otherGameWaveDurations[waveOrdinal - 1];
        }

        /// <summary>
        /// The current game uses its own list; other domains come from the IncreasingScore
        /// controller.
        /// </summary>
        private List<TimeSpan> WavesDurations(IncreasingScore.BenchmarkDomain domain) {
            if (domain == IncreasingScore.BenchmarkDomain.CurrentGame) {
                return currentGameWavesDuration;
            }
            return Deps.GameControllers.IncreasingScore.GetBenchmarkWavesDurations(domain);
        }

        /// <summary>
        /// Missing lists count as empty. The cast to nullable makes Max return null over no
        /// durations instead of throwing.
        /// </summary>
        public TimeSpan? MaxWaveDuration(params IncreasingScore.BenchmarkDomain[] domains) {
            return domains.SelectMany(domain => WavesDurations(domain) ?? new List<TimeSpan>()).Select(duration => (TimeSpan?) duration).Max();
        }

        public void Clear() {
            Score = 0;
            currentGameWavesDuration.Clear();
        }
        
        /// <summary>
        /// Splits scoreToAdd into random chunks and gives each its own floater. Unity's integer
        /// Random.Range excludes the maximum, so the defaults give chunks of 10 to 49. A final
        /// chunk smaller than the minimum is possible. timeToScoreFactor is negative milliseconds
        /// per point. Example: 600 seconds for 600 points gives -1000, so a 60-point chunk takes
        /// 60000 ms off AnimatedTime. With zero points to add, no floaters are created.
        /// </summary>
        private void AnimateTimeToScoreConversion(int scoreToAdd, TimeSpan playTime, float animationTime, int scoreIncrementMin = 10, int scoreIncrementMax = 50) {
            scoreFloaters.Clear();
            AnimatedTime = playTime;
            AnimatedScore = Score;
            int scoreLeft = scoreToAdd;
            float scheduleSum = 0;

            // Screen point near the top centre that is passed to each floater's Init.
            Vector3 screenStart = new Vector3(Screen.width / 2 - 50, Screen.height - 50);
            double timeToScoreFactor = -playTime.TotalMilliseconds / scoreToAdd;
            while (scoreLeft > 0) {
                int scoreIncrement = UnityEngine.Random.Range(scoreIncrementMin, scoreIncrementMax);
                if (scoreIncrement > scoreLeft) {
                    scoreIncrement = scoreLeft;
                }

                scoreLeft -= scoreIncrement;
                // Chunk size is mapped from the increment range onto a quarter of animationTime up
                // to the full animationTime.
                float incrementAnimTime = MathUtils.Map(scoreIncrement, scoreIncrementMin, scoreIncrementMax, 0.25f * animationTime, animationTime);
                Vector3 worldLooseAtDisplayTime = new Vector3(Screen.width / 2 + UnityEngine.Random.Range(-120, 120), 180, 0);
                // Each chunk's share of the total, accumulated in scheduleSum, so the last floater
                // lands at animationTime. Example: 60 of 600 points over 2 seconds adds 0.2.
                float scheduledAt = (float) scoreIncrement / scoreToAdd * animationTime;
                scheduleSum += scheduledAt;
                int particles = MathUtils.Map(scoreIncrement, scoreIncrementMin, scoreIncrementMax, SecondsPerTrainScore, 100);

                // Pooled instance parented under UIHolder.
                FloatingText floater = FloatingScorePrefab.GetPooledInstance<FloatingText>(UIHolder);
                floater.transform.position = worldLooseAtDisplayTime;
                // The two callbacks passed to Init take the chunk's time share off AnimatedTime
                // and add its points to AnimatedScore.
                floater.Init(screenStart, incrementAnimTime, scoreIncrement, scheduleSum, particles, () => {
                    IncrementTime((int) Math.Round(scoreIncrement * timeToScoreFactor));
                }, () => {
                    IncrementScore(scoreIncrement);
                });
                scoreFloaters.Add(floater);
            }
        }

        /// <summary>
        /// Only the instant path is used by the calls shown. With a positive duration, a running
        /// tween is completed first so the new tween starts from its final value.
        /// </summary>
        private void IncrementScore(int scoreIncrement, float animateOverTime = -1) {
            if (animateOverTime > 0) {
                scoreIncrementAnimation.Complete();
                scoreIncrementAnimation = DOTween.To(() => AnimatedScore, x => AnimatedScore = x, AnimatedScore + scoreIncrement, animateOverTime)
                    .SetEase(Ease.InOutSine)
                    .Play();
            } else {
                AnimatedScore += scoreIncrement;
            }
        }
        
        /// <summary>
        /// Increments arrive negative and the time is clamped at zero. Once every floater of the
        /// batch has started, the time is forced to zero so rounding leftovers from Math.Round
        /// never stay on display.
        /// </summary>
        private void IncrementTime(int timeIncrement) {
            AnimatedTime += TimeSpan.FromMilliseconds(timeIncrement);
            if (AnimatedTime < TimeSpan.Zero) {
                AnimatedTime = TimeSpan.Zero;
            }

            if (scoreFloaters.All(text => text.IsStarted)) {
                AnimatedTime = TimeSpan.Zero;
            }
        }
    }
}
