// Stand-in for Facepunch.Steamworks (Steamworks, Steamworks.Data): stats, achievements and leaderboards kept in memory for the run; see README.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Steamworks.Data;

namespace Steamworks
{
    public static class SteamUserStats
    {
        private static readonly object Sync = new object();
        /// <summary>
        /// Int and float stats live in separate maps, so a value set as an int reads as 0 through
        /// GetStatFloat.
        /// </summary>
        private static readonly Dictionary<string, int> IntStats = new Dictionary<string, int>();
        private static readonly Dictionary<string, float> FloatStats = new Dictionary<string, float>();
        internal static readonly Dictionary<string, bool> Achievements = new Dictionary<string, bool>();
        internal static readonly Dictionary<string, Leaderboard.Board> Leaderboards = new Dictionary<string, Leaderboard.Board>();

        public static int GetStatInt(string name)
        {
            lock (Sync)
            {
                return IntStats.TryGetValue(name, out var value) ? value : 0;
            }
        }

        public static float GetStatFloat(string name)
        {
            lock (Sync)
            {
                return FloatStats.TryGetValue(name, out var value) ? value : 0f;
            }
        }

        /// <summary>
        /// Any name is accepted and true is returned. Facepunch returns false for a stat the app
        /// does not define.
        /// </summary>
        public static bool SetStat(string name, int value)
        {
            lock (Sync)
            {
                IntStats[name] = value;
            }
            return true;
        }

        public static bool SetStat(string name, float value)
        {
            lock (Sync)
            {
                FloatStats[name] = value;
            }
            return true;
        }

        // The values already live in memory; there is no server to store them on.
        public static bool StoreStats()
        {
            return SteamClient.IsValid;
        }

        public static Task<Leaderboard?> FindOrCreateLeaderboardAsync(string name, LeaderboardSort sort, LeaderboardDisplay display)
        {
            lock (Leaderboards)
            {
                if (!Leaderboards.ContainsKey(name))
                {
                    Leaderboards[name] = new Leaderboard.Board(sort);
                }
            }
            return Task.FromResult<Leaderboard?>(new Leaderboard(name));
        }
    }
}

namespace Steamworks.Data
{
    public enum LeaderboardSort
    {
        Ascending,
        Descending
    }

    public enum LeaderboardDisplay
    {
        Numeric
    }

    public struct Achievement
    {
        public string Identifier;

        public Achievement(string name)
        {
            Identifier = name;
        }

        // Every id asked about is known to the local store.
        public string Name => Identifier;

        public bool State
        {
            get
            {
                lock (SteamUserStats.Achievements)
                {
                    return SteamUserStats.Achievements.TryGetValue(Identifier, out var state) && state;
                }
            }
        }

        /// <summary>
        /// Any identifier is accepted and true is returned, and apply is ignored. Facepunch fails
        /// for an achievement the app does not define, and only stores stats when apply is true.
        /// </summary>
        public bool Trigger(bool apply = true)
        {
            lock (SteamUserStats.Achievements)
            {
                SteamUserStats.Achievements[Identifier] = true;
            }
            return true;
        }
    }

    public struct LeaderboardEntry
    {
        public Friend User;
        public int GlobalRank;
        public int Score;
        public int[] Details;
    }

    public struct LeaderboardUpdate
    {
        public int Score;
        public bool Changed;
        public int NewGlobalRank;
        public int OldGlobalRank;
    }

    public struct Leaderboard
    {
        internal class Board
        {
            public readonly LeaderboardSort Sort;
            public readonly List<(SteamId User, int Score, int[] Details)> Entries = new List<(SteamId, int, int[])>();

            public Board(LeaderboardSort sort)
            {
                Sort = sort;
            }

            public bool Better(int score, int than)
            {
                return Sort == LeaderboardSort.Descending ? score > than : score < than;
            }

            public void Order()
            {
                var sorted = (Sort == LeaderboardSort.Descending
                    ? Entries.OrderByDescending(entry => entry.Score)
                    : Entries.OrderBy(entry => entry.Score)).ToList();
                Entries.Clear();
                Entries.AddRange(sorted);
            }

            public int RankOf(SteamId user)
            {
                return Entries.FindIndex(entry => entry.User == user) + 1;
            }

            public LeaderboardEntry[] Range(int firstRank, int lastRank)
            {
                var result = new List<LeaderboardEntry>();
                for (int rank = Math.Max(1, firstRank); rank <= Math.Min(Entries.Count, lastRank); rank++)
                {
                    var entry = Entries[rank - 1];
                    result.Add(new LeaderboardEntry
                    {
                        User = new Friend(entry.User),
                        GlobalRank = rank,
                        Score = entry.Score,
                        Details = entry.Details
                    });
                }
                return result.ToArray();
            }
        }

        public string Name { get; }

        internal Leaderboard(string name)
        {
            Name = name;
        }

        private Board Data => SteamUserStats.Leaderboards[Name];

        public int EntryCount
        {
            get
            {
                lock (SteamUserStats.Leaderboards)
                {
                    return Data.Entries.Count;
                }
            }
        }

        // Keeps the user's better score, as a submitted score does.
        public Task<LeaderboardUpdate?> SubmitScoreAsync(int score, int[] details = null)
        {
            lock (SteamUserStats.Leaderboards)
            {
                var board = Data;
                var user = SteamClient.SteamId;
                int oldRank = board.RankOf(user);
                if (oldRank > 0 && !board.Better(score, board.Entries[oldRank - 1].Score))
                {
                    return Task.FromResult<LeaderboardUpdate?>(new LeaderboardUpdate
                    {
                        Score = score, Changed = false, NewGlobalRank = oldRank, OldGlobalRank = oldRank
                    });
                }
                board.Entries.RemoveAll(entry => entry.User == user);
                board.Entries.Add((user, score, details ?? Array.Empty<int>()));
                board.Order();
                return Task.FromResult<LeaderboardUpdate?>(new LeaderboardUpdate
                {
                    Score = score, Changed = true, NewGlobalRank = board.RankOf(user), OldGlobalRank = oldRank
                });
            }
        }

        // offset is the first one-based global rank to read.
        public Task<LeaderboardEntry[]> GetScoresAsync(int count, int offset = 1)
        {
            lock (SteamUserStats.Leaderboards)
            {
                return Task.FromResult(Data.Range(offset, offset + count - 1));
            }
        }

        public Task<LeaderboardEntry[]> GetScoresAroundUserAsync(int start = -10, int end = 10)
        {
            lock (SteamUserStats.Leaderboards)
            {
                int rank = Data.RankOf(SteamClient.SteamId);
                if (rank == 0)
                {
                    return Task.FromResult(Array.Empty<LeaderboardEntry>());
                }
                return Task.FromResult(Data.Range(rank + start, rank + end));
            }
        }

        // The local user has no friends list offline; the user's own entry is the only one.
        public Task<LeaderboardEntry[]> GetScoresFromFriendsAsync()
        {
            lock (SteamUserStats.Leaderboards)
            {
                int rank = Data.RankOf(SteamClient.SteamId);
                return Task.FromResult(rank == 0 ? Array.Empty<LeaderboardEntry>() : Data.Range(rank, rank));
            }
        }
    }
}
