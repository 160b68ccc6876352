using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using FMODUnity;
using Game.Level;

namespace Game.Steam {

    /// <summary>
    /// Async contract for Steam playtime, workshop items, leaderboards and stats. GetLeaderboard
    /// may yield null, while the fetch and submit methods take a non-null Leaderboard.
    /// </summary>
    public interface ISteamController {

        /*
         * Start a routine which will track the playtime and report it to Steam every 10 minutes.
         * Will report the actual playtime when `StopPlaytimeTracking` or `PausePlaytimeTracking` is called.
         */
        void StartPlaytimeTracking(Level.Level level);

        // Stop a started routine of tracking playtime, will stop tracking but will not report the playtime.
        void StopPlaytimeTracking();

        // Pause a started routine of tracking playtime by immediately reporting the currently tracked playtime.
        void PausePlaytimeTracking();

        // Resume a previously paused routine of tracking playtime.
        void ResumePlaytimeTracking();

        // Get the steam workshop item with a `uuid` and starts a process of downloading to the Subscribed Items Folder or updates if it has already been downloaded beforehand.
        Task<bool> SubscribeAndDownload(string uuid, Action<float> progressHandler);

        // Get Rush Hour leaderboard of the specified `levelDefinition` and the `discriminator`.
        Task<Steamworks.Data.Leaderboard?> GetLeaderboard(LevelDefinition levelDefinition, string discriminator);

        // Fetch hypothesized rank of player if the player submitted the specified `score`.
        Task<int> FetchHypotheticalRank(Steamworks.Data.Leaderboard leaderboard, int checkedScore);

        // Store Steam-related statistics of the player.
        void StoreUserStats();

        // The lobby this player hosts for a multiplayer game, null when none.
        Steamworks.Data.Lobby? CurrentLobby { get; }

        Task CreateLobby();

        void LeaveLobby();

        string PlayerName { get; }

        /*
          [MD_LEADERBOARD_CLASS_RUSHHOUR_A]
          Fetch scores of the global Rush Hour Leaderboard.
          Fetches the top `count` scores, starting from the `offset`-th rank.
         */
        Task<List<RushHourLeaderboardEntry>> FetchRushHourGlobalLeaderboard(Steamworks.Data.Leaderboard leaderboard, int count = 3, int offset = 1);

        /*
          [MD_LEADERBOARD_CLASS_RUSHHOUR_B]
          Fetch scores of the global Rush Hour Leaderboard,
          centering around the user's own score.
          Fetched scores are ranked within the range of scores between `before` entries ranked better than the user's own and `after` entries ranked worse.
         */
        Task<List<RushHourLeaderboardEntry>> FetchRushHourGlobalLeaderboardAroundUser(Steamworks.Data.Leaderboard leaderboard, int before = 3, int after = 2);

        // [MD_LEADERBOARD_CLASS_RUSHHOUR_C] Fetch scores of all friends of the player.  
        Task<List<RushHourLeaderboardEntry>> FetchRushHourFriendsLeaderboard(Steamworks.Data.Leaderboard leaderboard);

        /*
          [MD_LEADERBOARD_CLASS_RUSHHOUR_D]
          Fetch the Rush Hour benchmark value, i.e. the score of the first ranked player who got a medal for this contest.
          If the gold medal is achieved only by the player themselves, the silver or bronze medal value is fetched, depending on whether gold or silver medal are achieved by the player.
          If `friendsOnly` is `true`, only the user themselves and their friends are considered.
         */
        Task<RushHourLeaderboardEntry> FetchRushHourBenchmark(Steamworks.Data.Leaderboard leaderboard, bool friendsOnly = false);

        /*
          Submit a `score` to a Rush Hour `leaderboard`, together with the duration of the waves (`wavesDuration`).
         */
        Task<Steamworks.Data.LeaderboardUpdate?> SubmitRushHourScore(Steamworks.Data.Leaderboard leaderboard, int score, IEnumerable<TimeSpan> wavesDuration);

        // [MD_LEADERBOARD_CLASS_ENDLESS_A] Fetch scores of the global endless leaderboard. Fetches the top `count` scores, starting from the `offset`-th rank.
        Task<List<EndlessLeaderboardEntry>> FetchEndlessGlobalLeaderboard(Steamworks.Data.Leaderboard leaderboard, int count = 3, int offset = 1);


        // [MD_LEADERBOARD_CLASS_ENDLESS_B] Fetch scores of the global endless leaderboard, centering around the user's own score. Fetched scores are ranked within the range of scores between `before` entries ranked better than the user's own and `after` entries ranked worse.
        Task<List<EndlessLeaderboardEntry>> FetchEndlessGlobalLeaderboardAroundUser(Steamworks.Data.Leaderboard leaderboard, int before = 3, int after = 2);

        // [MD_LEADERBOARD_CLASS_ENDLESS_C] Fetch scores of all friends of the player.  
        Task<List<EndlessLeaderboardEntry>> FetchEndlessFriendsLeaderboard(Steamworks.Data.Leaderboard leaderboard);

        // [MD_LEADERBOARD_CLASS_ENDLESS_D] Fetch the endless benchmark value, i.e. the score of the first ranked player who got a medal for this contest. If the gold medal is achieved only by the player themselves, the silver or bronze medal value is fetched, depending on whether gold or silver medal are achieved by the player. If `friendsOnly` is `true`, only the user themselves and their friends are considered.
        Task<EndlessLeaderboardEntry> FetchEndlessBenchmark(Steamworks.Data.Leaderboard leaderboard, bool friendsOnly = false);

        // Submit a `score` to an endless `leaderboard`, together with the number of passed green and red signal trains.
        Task<Steamworks.Data.LeaderboardUpdate?> SubmitEndlessScore(Steamworks.Data.Leaderboard leaderboard, int score, int greenTrafficCount, int redTrafficCount);
        // Fetch the app ticket of the player which can be used to identify that player on an external server
        Task<string> GetEncryptedAppTicket();

        /// <summary>
        /// Common leaderboard row. Its fields are readonly and set once in the constructor.
        /// </summary>
        public class LeaderboardEntry {
            /// <summary>
            /// Nullable, so display code needs a fallback for an entry without a user.
            /// </summary>
            public readonly Steamworks.Friend? User;

            public readonly int GlobalRank;
            public readonly int Score;
            public readonly int TotalCount;

            public LeaderboardEntry(Steamworks.Friend? user, int globalRank, int score, int totalCount) {
                this.User = user;
                this.GlobalRank = globalRank;
                this.Score = score;
                this.TotalCount = totalCount;
            }
        }

        /// <summary>
        /// Rush Hour row, adding the traffic seed and the per-wave durations.
        /// </summary>
        public class RushHourLeaderboardEntry : LeaderboardEntry {
            /// <summary>
            /// Set from the constructor's trafficGeneratorSeed and null when the entry carries no
            /// seed.
            /// </summary>
            public int? TrafficGeneratorTrafficGeneratorSeed;
            /// <summary>
            /// The list is assigned as passed, so later changes by the caller show through here.
            /// </summary>
            public List<TimeSpan> WavesDuration;

            /// <summary>
            /// totalCount comes last here but fourth in EndlessLeaderboardEntry. Watch the
            /// positional order when constructing either type.
            /// </summary>
            public RushHourLeaderboardEntry(Steamworks.Friend? user, int globalRank, int score, int? trafficGeneratorSeed, List<TimeSpan> wavesDuration, int totalCount) : base(user, globalRank, score,
            totalCount) {
                this.WavesDuration = wavesDuration;
                this.TrafficGeneratorTrafficGeneratorSeed = trafficGeneratorSeed;
            }
        }

        /// <summary>
        /// Endless row, adding the counts of green and red signal trains passed.
        /// </summary>
        public class EndlessLeaderboardEntry : LeaderboardEntry {
            public int GreenTrafficCount;
            public int RedTrafficCount;

            /// <summary>
            /// totalCount, greenTrafficCount and redTrafficCount are all ints, so swapping them
            /// still compiles.
            /// </summary>
            public EndlessLeaderboardEntry(Steamworks.Friend? user, int globalRank, int score, int totalCount, int greenTrafficCount, int redTrafficCount) : base(user, globalRank, score, totalCount) {
                this.GreenTrafficCount = greenTrafficCount;
                this.RedTrafficCount = redTrafficCount;
            }
        }
    }
}
