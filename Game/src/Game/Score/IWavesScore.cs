using Game.Level;
using Game.Steam;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using static Game.Score.IncreasingScore;

namespace Game.Score {

    /// <summary>
    /// Wave-based scoring, with the Rush Hour leaderboard submission and the local record of
    /// contest participation.
    /// </summary>
    public interface IWavesScore {
        // Is the score being calculated/updated?
        bool ScoringEnabled {
            get;
        }
        // Is the score animation in progress - which ~ follows after underlying score calculation?
        bool AnimationInProgress {
            get;
        }
        // Animated score, incrementally updated during the score animation. Equal to Score at the end of animation. This is the score that we show on the final ScoreBoard, not Score property itself.
        int AnimatedScore {
            get;
        }
        // Animated time of completed waves, incrementally updated during the score animation. Equal to the sum of completed waves durations at the end of animation.
        TimeSpan AnimatedTime {
            get;
        }
        // Total score across game-play. Can be directly written to.
        int Score {
            get; set;
        }

        void WaveFinished(int waveOrdinal);

        void WaveFailed();


        TimeSpan? GetBenchmarkWaveDuration(BenchmarkDomain domain, int waveOrdinal);

        /// <summary>
        /// Accepts any number of domains, including none.
        /// </summary>
        TimeSpan? MaxWaveDuration(params BenchmarkDomain[] acrossDomains);

        Task<ISteamController.RushHourLeaderboardEntry> FetchOwnScore(LevelDefinition levelDefinition, string discriminator);

        // Returns the last participation in a given leaderboard
        SavedContestParticipation LastContestParticipation(LevelDefinition levelDefinition);

        void Clear();

        WavesScore.SavedWavesScore GetSavedWavesScore(LevelDefinition levelDefinition, string discriminator);

        Task<Steamworks.Data.LeaderboardUpdate?> SubmitScore(LevelDefinition levelDefinition, string discriminator);

        /// <summary>
        /// Records a score locally without going through a leaderboard.
        /// </summary>
        void SubmitLocalScore(LevelDefinition levelDefinition, string discriminator, int score, IEnumerable<TimeSpan> wavesDuration);


        [Serializable]
        public class SavedContestParticipation {
            public string discriminator;
            public long dateTime;

            public DateTime? DateTime {
                get {
                    // Zero ticks is reserved for no recorded date, so a participation saved with
                    // DateTime.MinValue reads back as null.
                    if (dateTime != 0) {
                        return new DateTime(dateTime);
                    } else {
                        return null;
                    }
                }
            }
            private SavedContestParticipation() {

            }

            public SavedContestParticipation(string discriminator, DateTime dateTime) {
                this.discriminator = discriminator;
                // Stored as ticks, which keeps full precision. The DateTimeKind is not kept, so
                // the value reads back as Unspecified.
                this.dateTime = dateTime.Ticks;
            }
        }
    }
}
