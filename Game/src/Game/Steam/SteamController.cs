/*
 * Wraps the Steamworks calls the game makes: downloading workshop maps, fetching encrypted app
 * tickets, reading and writing leaderboards, tracking workshop playtime, managing a lobby, and
 * storing user stats. Leaderboard scores for the rush hour and endless modes carry a details array
 * whose first value is a format tag; the Submit methods write it and the matching LeaderboardAs
 * converters read it back into entry objects. Writing user stats is throttled: StoreUserStats
 * either writes at once or sets a queued flag, and Update flushes that flag once the minimum
 * interval has passed. Most leaderboard reads return null while Deps.SceneController.TestsActive
 * is set.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using FMODUnity;
using Game.Controller;
using Game.Level;
using Game.Level.Waves;
using Steamworks;
using Steamworks.Data;
using Steamworks.Ugc;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Utils;
using FloatArray = System.Collections.ObjectModel.Collection<float>;
using EndlessLeaderboardEntry = Game.Steam.ISteamController.EndlessLeaderboardEntry;
using RushHourLeaderboardEntry = Game.Steam.ISteamController.RushHourLeaderboardEntry;

namespace Game.Steam
{
    using Time = UnityEngine.Time;

    public class SteamController : AbstractController, ISteamController
    {
        public const uint MainAppId = 1000001u;
        public const uint DemoAppId = 1000002u;
        public const uint LanrivikDemoAppId = 1000003u;
        public const uint LanrivikAppId = 1000004u;
        /// <summary>
        /// Minimum number of seconds between two SteamUserStats.StoreStats calls, compared against
        /// Time.time.
        /// </summary>
        private const int StoreSteamUserStatsMinInterval = 30;

        public IStorageController StorageController;

        /// <summary>
        /// Published file id of the workshop map whose playtime is tracked, or null when none is;
        /// pause and resume reuse it, and only StopPlaytimeTracking clears it.
        /// </summary>
        private PublishedFileId? playtimeTrackedFor;
        /// <summary>
        /// Set when a stats write was throttled or failed; Update retries it later.
        /// </summary>
        private bool storeUserStatsQueued;
        /// <summary>
        /// Time.time of the last actual StoreStats call, kept as a TimeSpan.
        /// </summary>
        private TimeSpan lastStoreUserStatsCallTime;

        protected override void Awake()
        {
            base.Awake();
            // Starting at minus the interval makes the first StoreUserStats call go through at
            // once: at Time.time 0 the elapsed value is 0 - (-30) = 30, which is not below 30.
            lastStoreUserStatsCallTime = TimeSpan.FromSeconds(-StoreSteamUserStatsMinInterval);
        }

        private void Update()
        {
            // Strictly more than the interval has to pass, so a write at 10 s is retried on the
            // first frame after 40 s.
            if (storeUserStatsQueued && Time.time - lastStoreUserStatsCallTime.TotalSeconds > StoreSteamUserStatsMinInterval)
            {
                storeUserStatsQueued = false;
                StoreUserStats();
            }
        }

        private void OnEnable()
        {
            // The handler is attached only while the component is enabled and detached in
            // OnDisable, so a disabled controller does not touch game time.
            SteamFriends.OnGameOverlayActivated += OverlayActivated;
        }

        private void OnDisable()
        {
            SteamFriends.OnGameOverlayActivated -= OverlayActivated;
        }

        /// <summary>
        /// Pauses game time while the Steam overlay is open and resumes it when it closes; nothing
        /// happens when no game controllers exist.
        /// </summary>
        private void OverlayActivated(bool overlayEnabled)
        {
            if (Deps.GameControllers == null)
            {
                return;
            }

            if (overlayEnabled)
            {
                Deps.GameControllers.TimeController.PauseTime(false);
            }
            else
            {
                Deps.GameControllers.TimeController.ResumeTime();
            }
        }

        /// <summary>
        /// The uuid must be a numeric workshop file id; a non-numeric uuid, a failed query, or
        /// anything other than exactly one result returns false. Subscribes if needed, then reports
        /// progress 1 and returns true if the item is already installed, or otherwise returns the
        /// download result while passing progress on to the handler.
        /// </summary>
        public async Task<bool> SubscribeAndDownload(string uuid, Action<float> progressHandler)
        {
            ulong fileId;
            if (!ulong.TryParse(uuid, out fileId))
            {
                return false;
            }

            Query query = Query.Items.WithFileId(fileId);
            ResultPage? resultPage = await query.GetPageAsync(1);
            if (!resultPage.HasValue)
            {
                Debug.LogError("Error processing query for map with id " + uuid);
                return false;
            }

            if (resultPage.Value.ResultCount != 1)
            {
                Debug.LogError(String.Format("Map with id {0}: 1 expected, {1}", uuid, resultPage.Value.ResultCount));
                return false;
            }

            Item item = resultPage.Value.Entries.First();
            bool subscribed = item.IsSubscribed;
            if (!item.IsSubscribed)
            {
                subscribed = await item.Subscribe();
            }

            if (!subscribed)
            {
                Debug.LogError("Can not subscribe to map with id " + uuid);
                return false;
            }

            if (item.IsInstalled)
            {
                progressHandler.Invoke(1);
                return true;
            }

            return await item.DownloadAsync(progressHandler);
        }

        /// <summary>
        /// Returns the ticket as Base64, or null when Steam returned no bytes.
        /// </summary>
        public async Task<string> GetEncryptedAppTicket()
        {
            byte[] bytes = await SteamUser.RequestEncryptedAppTicketAsync();
            return bytes == null ? null : Convert.ToBase64String(bytes);
        }

        /// <summary>
        /// The board name is the level uuid, plus "-" and the discriminator when one is given, so a
        /// discriminator "hard" gives "&lt;uuid&gt;-hard". The board is created if missing, sorted
        /// descending with numeric display. While tests are active this returns null.
        /// </summary>
        public async Task<Leaderboard?> GetLeaderboard(LevelDefinition levelDefinition, string discriminator)
        {
            if (Deps.SceneController.TestsActive)
            {
                return default;
            }

            string name = levelDefinition.Uuid;
            if (!string.IsNullOrEmpty(discriminator))
            {
                name += "-" + discriminator;
            }

            return await SteamUserStats.FindOrCreateLeaderboardAsync(name, LeaderboardSort.Descending, LeaderboardDisplay.Numeric);
        }

        /// <summary>
        /// Estimates the rank a score would get on a descending board without submitting it. An
        /// empty board gives 1 and a score of 0 gives the entry count. Otherwise a binary search
        /// over global ranks narrows a window between a top and a bottom entry, then one batch read
        /// over that window finds the first lower score.
        /// </summary>
        public async Task<int> FetchHypotheticalRank(Leaderboard leaderboard, int checkedScore)
        {
            Utils.StopwatchUtils.Restart("FetchHypotheticalRank");
            if (leaderboard.EntryCount == 0)
            {
                return 1;
            }

            if (checkedScore == 0)
            {
                return leaderboard.EntryCount;
            }

            // Window size below which the binary search stops and the linear scan starts; it
            // defaults to 100 and can be overridden in PlayerPrefs.
            int linearSearchStart = PlayerPrefs.GetInt("FetchHypotheticalRank.Linear", 100);

            // pause until background thread, steam api calls
            // should not block the main thread
            await new WaitForBackgroundThread();

            // Reads the single entry at a one-based global rank offset.
            async Task<LeaderboardEntry> ReadEntry(int offset)
            {
                return (await leaderboard.GetScoresAsync(1, offset))[0];
            }

            LeaderboardEntry topRankEntry = await ReadEntry(1); // yes, 1, I did not mix up default + 1
            LeaderboardEntry bottomRankEntry = await ReadEntry(leaderboard.EntryCount);
            Utils.StopwatchUtils.Restart($"{nameof(FetchHypotheticalRank)}.FetchEntry");

            // The binary search is capped at 100 reads.
            int readCount = 0;
            while (readCount < 100)
            {
                // Midpoint between the two ranks; with top rank 1 and bottom rank 1000, (1 - 1000)
                // / 2 truncates to -499, and adding 1000 gives 501.
                int middleOffset = (topRankEntry.GlobalRank - bottomRankEntry.GlobalRank) / 2 + bottomRankEntry.GlobalRank;
                Utils.StopwatchUtils.Start($"{nameof(FetchHypotheticalRank)}.FetchEntry");
                var middleRankEntry = await ReadEntry(middleOffset);
                Utils.StopwatchUtils.Stop($"{nameof(FetchHypotheticalRank)}.FetchEntry");

                // The middle entry is read before this check, so the window's final narrowing step
                // fetches one entry it does not use.
                if (bottomRankEntry.GlobalRank - topRankEntry.GlobalRank < linearSearchStart)
                {
                    break;
                }

                // Equal scores move the top bound down, so the checked score is placed below every
                // entry that ties it.
                if (middleRankEntry.Score >= checkedScore)
                {
                    topRankEntry = middleRankEntry;
                }
                else
                {
                    bottomRankEntry = middleRankEntry;
                }

                ++readCount;
            }


            Utils.StopwatchUtils.Restart($"{nameof(FetchHypotheticalRank)}.{nameof(Leaderboard.GetScoresAsync)}({linearSearchStart})");
            // Reads every entry from the top rank across the window, e.g. 80 entries starting at
            // rank 421 when the bounds are 421 and 501.
            LeaderboardEntry[] linearSearchResult = await leaderboard.GetScoresAsync(bottomRankEntry.GlobalRank - topRankEntry.GlobalRank, topRankEntry.GlobalRank) ?? Array.Empty<LeaderboardEntry>();

            LeaderboardEntry? rankEntry = linearSearchResult.FirstOrDefault(score => score.Score < checkedScore);
            Utils.StopwatchUtils.Stop($"{nameof(FetchHypotheticalRank)}.{nameof(Leaderboard.GetScoresAsync)}({linearSearchStart})");
            // back to the main thread
            await new WaitForUpdate();
            // When no entry in the window scores lower, or the rank is unset, the result falls
            // back to the bottom bracket's rank.
            if (rankEntry == null || rankEntry.Value.GlobalRank == 0)
            {
                return bottomRankEntry.GlobalRank;
            }

            Utils.StopwatchUtils.Stop(nameof(FetchHypotheticalRank));
            return rankEntry.Value.GlobalRank;
        }

        /// <summary>
        /// Reads count entries starting at the one-based rank offset, by default the top three.
        /// </summary>
        public async Task<List<RushHourLeaderboardEntry>> FetchRushHourGlobalLeaderboard(Leaderboard leaderboard, int count = 3, int offset = 1)
        {
            if (Deps.SceneController.TestsActive)
            {
                return null;
            }

            LeaderboardEntry[] scores = await leaderboard.GetScoresAsync(count, offset) ?? Array.Empty<LeaderboardEntry>();
            return LeaderboardAsRushHourLeaderboard(scores, leaderboard.EntryCount);
        }

        /// <summary>
        /// Reads the entries around the current user, from before ranks above to after ranks below;
        /// the API takes the upper bound as a negative offset.
        /// </summary>
        public async Task<List<RushHourLeaderboardEntry>> FetchRushHourGlobalLeaderboardAroundUser(Leaderboard leaderboard, int before = 3, int after = 2)
        {
            if (Deps.SceneController.TestsActive)
            {
                return null;
            }

            LeaderboardEntry[] scores = await leaderboard.GetScoresAroundUserAsync(-before, after) ?? Array.Empty<LeaderboardEntry>();
            return LeaderboardAsRushHourLeaderboard(scores, leaderboard.EntryCount);
        }

        /// <summary>
        /// Reads the scores of the user's Steam friends on this board.
        /// </summary>
        public async Task<List<RushHourLeaderboardEntry>> FetchRushHourFriendsLeaderboard(Leaderboard leaderboard)
        {
            if (Deps.SceneController.TestsActive)
            {
                return null;
            }

            LeaderboardEntry[] scores = await leaderboard.GetScoresFromFriendsAsync() ?? Array.Empty<LeaderboardEntry>();
            return LeaderboardAsRushHourLeaderboard(scores, leaderboard.EntryCount);
        }

        /// <summary>
        /// Picks a reference entry that is not the current user. Globally it reads the two entries
        /// at the median rank, e.g. 7 entries give middle rank (7 + 1) / 2 = 4 and ranks 4 and 5;
        /// with friendsOnly it uses the first two friend entries. Reading two entries still leaves
        /// one candidate after the user's own entry is removed.
        /// </summary>
        public async Task<RushHourLeaderboardEntry> FetchRushHourBenchmark(Leaderboard leaderboard, bool friendsOnly = false)
        {

            if (Deps.SceneController.TestsActive)
            {
                return null;
            }

            if (leaderboard.EntryCount == 0)
            {
                return null; // if no entries, no benchmark
            }

            int middleRank = (leaderboard.EntryCount + 1) / 2;
            LeaderboardEntry[] scores = (friendsOnly ? await leaderboard.GetScoresFromFriendsAsync() : await leaderboard.GetScoresAsync(2, middleRank));
            if (scores == null || scores.Count() == 0)
            {
                return null;
            }

            return LeaderboardAsRushHourLeaderboard(scores.Take(2).Where(record => record.User.Id != SteamClient.SteamId), leaderboard.EntryCount).FirstOrDefault();
        }

        /// <summary>
        /// Decodes each entry's details array by its tag in the first value. Tag 1 holds the waves
        /// seed at index 1, with durations from index 2. Tag 2 also holds a version at index 2 and
        /// a level hash at index 3, followed by padding up to index 10, where the durations start.
        /// Other tags skip 100 values. Entries without details get an empty duration list.
        /// </summary>
        private List<RushHourLeaderboardEntry> LeaderboardAsRushHourLeaderboard(IEnumerable<LeaderboardEntry> scores, int totalCount)
        {
            var leaderboardEntries = new List<RushHourLeaderboardEntry>();
            scores.ForEach(score =>
            {
                int? wavesSeed = null;
                string version = null;
                int? levelHash = null;
                List<TimeSpan> wavesDuration;
                if (score.Details == null || score.Details.Count() == 0)
                {
                    wavesDuration = new List<TimeSpan>();
                }
                else
                {
                    int offset;
                    switch (score.Details[0])
                    {
                        case 1:
                            wavesSeed = score.Details[1];
                            offset = 2;
                            break;
                        case 2:
                            wavesSeed = score.Details[1];
                            // The version and level hash are only logged; they are not passed on
                            // to the entry.
                            version = StringUtils.IntToVersion(score.Details[2]);
                            levelHash = score.Details[3];
                            offset = 10;
                            break;
                        default:
                            offset = 100;
                            break;
                    }

                    wavesDuration = score.Details.Skip(offset)
                        .Select(duration => TimeSpan.FromMilliseconds(duration)).ToList();
                }

                Debug.Log($"Leaderboard record retrieved: {score.GlobalRank} {score.User} {score.Score} {wavesSeed} {version} {levelHash}");

                // totalCount is the board's entry count and is the same for every entry.
                leaderboardEntries.Add(new RushHourLeaderboardEntry(score.User, score.GlobalRank, score.Score, wavesSeed, wavesDuration, totalCount));
            });
            return leaderboardEntries;
        }

        /// <summary>
        /// Writes a tag 2 details array: the tag, the traffic generator seed, the encoded game
        /// version, the current level hash, six int.MinValue padding values, and then each wave
        /// duration in whole milliseconds from index 10. The layout has to stay in step with
        /// LeaderboardAsRushHourLeaderboard, which skips exactly those ten leading values.
        /// </summary>
        public async Task<LeaderboardUpdate?> SubmitRushHourScore(Leaderboard leaderboard, int score, IEnumerable<TimeSpan> wavesDuration)
        {
            int cachedLevelHash = MathUtils.BytesToInt(Deps.LevelController.CurrentLevel.Hash);
            int gameVersion = StringUtils.VersionToInt(Deps.LevelController.CurrentLevel.LevelDefinition.GameVersion);
            List<int> details = new List<int> {
                2,
                WavesLevel.CurrentScript.TrafficGeneratorSeed,
                gameVersion,
                cachedLevelHash,
                int.MinValue,
                int.MinValue,
                int.MinValue,
                int.MinValue,
                int.MinValue,
                int.MinValue
            };
            details.AddRange(wavesDuration.Select(duration => (int) duration.TotalMilliseconds));
            return await SubmitScore(leaderboard, score, details.ToArray());
        }

        /// <summary>
        /// Unlike the rush hour readers, the endless readers do not check TestsActive.
        /// </summary>
        public async Task<List<EndlessLeaderboardEntry>> FetchEndlessGlobalLeaderboard(Leaderboard leaderboard, int count = 3, int offset = 1)
        {
            LeaderboardEntry[] scores = await leaderboard.GetScoresAsync(count, offset) ?? Array.Empty<LeaderboardEntry>();
            return LeaderboardAsEndlessLeaderboard(scores, leaderboard.EntryCount);
        }

        public async Task<List<EndlessLeaderboardEntry>> FetchEndlessGlobalLeaderboardAroundUser(Leaderboard leaderboard, int before = 3, int after = 2)
        {
            LeaderboardEntry[] scores = await leaderboard.GetScoresAroundUserAsync(-before, after) ?? Array.Empty<LeaderboardEntry>();
            return LeaderboardAsEndlessLeaderboard(scores, leaderboard.EntryCount);
        }

        public async Task<List<EndlessLeaderboardEntry>> FetchEndlessFriendsLeaderboard(Leaderboard leaderboard)
        {
            LeaderboardEntry[] scores = await leaderboard.GetScoresFromFriendsAsync() ?? Array.Empty<LeaderboardEntry>();
            return LeaderboardAsEndlessLeaderboard(scores, leaderboard.EntryCount);
        }

        /// <summary>
        /// Same median-or-friends choice as FetchRushHourBenchmark, with the current user excluded
        /// from the first two entries.
        /// </summary>
        public async Task<EndlessLeaderboardEntry> FetchEndlessBenchmark(Leaderboard leaderboard, bool friendsOnly = false)
        {

            if (Deps.SceneController.TestsActive)
            {
                return null;
            }

            if (leaderboard.EntryCount == 0)
            {
                return null; // if no entries, no benchmark
            }

            int middleRank = (leaderboard.EntryCount + 1) / 2;
            LeaderboardEntry[] scores = (friendsOnly ? await leaderboard.GetScoresFromFriendsAsync() : await leaderboard.GetScoresAsync(2, middleRank));
            if (scores == null || scores.Count() == 0)
            {
                return null;
            }

            IEnumerable<EndlessLeaderboardEntry> asLeaderboard = LeaderboardAsEndlessLeaderboard(scores.Take(2).Where(record => record.User.Id != SteamClient.SteamId), leaderboard.EntryCount);
            return asLeaderboard.FirstOrDefault();
        }

        /// <summary>
        /// Only tag 1 details are decoded: version at index 1, level hash at index 2, then the
        /// green and red traffic counts at indices 3 and 4. Entries with any other tag or with no
        /// details report zero for both counts.
        /// </summary>
        private List<EndlessLeaderboardEntry> LeaderboardAsEndlessLeaderboard(IEnumerable<LeaderboardEntry> scores, int totalCount)
        {
            var leaderboardEntries = new List<EndlessLeaderboardEntry>();
            scores.ForEach(score =>
            {
                string version = null;
                int? levelHash = null;
                int greenTrafficCount = 0;
                int redTrafficCount = 0;
                if (score.Details != null && score.Details.Count() != 0 && score.Details[0] == 1)
                {
                    version = StringUtils.IntToVersion(score.Details[1]);
                    levelHash = score.Details[2];
                    greenTrafficCount = score.Details[3];
                    redTrafficCount = score.Details[4];
                }

                Debug.Log($"Leaderboard record retrieved: {score.GlobalRank} {score.User} {score.Score} {greenTrafficCount} {redTrafficCount} {version} {levelHash}");

                leaderboardEntries.Add(new EndlessLeaderboardEntry(score.User, score.GlobalRank, score.Score, totalCount, greenTrafficCount, redTrafficCount));
            });
            return leaderboardEntries;
        }

        /// <summary>
        /// Writes a tag 1 details array of ten values: the tag, the encoded game version, the level
        /// hash, the green and red traffic counts, and five int.MinValue padding values. The
        /// indices must match LeaderboardAsEndlessLeaderboard.
        /// </summary>
        public async Task<LeaderboardUpdate?> SubmitEndlessScore(Leaderboard leaderboard, int score, int greenTrafficCount, int redTrafficCount)
        {
            int cachedLevelHash = MathUtils.BytesToInt(Deps.LevelController.CurrentLevel.Hash);
            int gameVersion = StringUtils.VersionToInt(Deps.LevelController.CurrentLevel.LevelDefinition.GameVersion);
            var details = new List<int>
            {
                1,
                gameVersion,
                cachedLevelHash,
                greenTrafficCount,
                redTrafficCount,
                int.MinValue,
                int.MinValue,
                int.MinValue,
                int.MinValue,
                int.MinValue
            };
            return await SubmitScore(leaderboard, score, details.ToArray());
        }

        /// <summary>
        /// Returns null and logs the board name when Steam reports no update, otherwise it passes
        /// the update through.
        /// </summary>
        private async Task<LeaderboardUpdate?> SubmitScore(Leaderboard leaderboard, int score, int[] details = null)
        {
            LeaderboardUpdate? result = await leaderboard.SubmitScoreAsync(score, details);
            if (!result.HasValue)
            {
                Debug.Log("Leaderboard not not updated " + leaderboard.Name);
                return null;
            }

            return result;
        }

        /// <summary>
        /// Orders leaderboard entries or raw int scores by descending score, so the two kinds can
        /// be compared in one search; any other object type throws on the int cast.
        /// </summary>
        private class EntryScoreComparer : IComparer
        {
            public int Compare(object x, object y)
            {
                int xScore = x is LeaderboardEntry xEntry ? xEntry.Score : (int) x;
                int yScore = y is LeaderboardEntry yEntry ? yEntry.Score : (int) y;
                // A positive result means y scores higher, which places x after y.
                return yScore - xScore;
            }
        }

        /// <summary>
        /// Only levels stored on Steam whose uuid parses as a published file id are tracked; other
        /// levels leave the tracked id as it is.
        /// </summary>
        public void StartPlaytimeTracking(Level.Level level)
        {
            if (level.LevelDefinition.Storage != Level.Storage.Steam)
            {
                // only track steam maps
                return;
            }

            if (!ulong.TryParse(level.LevelDefinition.Uuid, out ulong publishedFileId))
            {
                // invalid steam id
                return;
            }

            playtimeTrackedFor = publishedFileId;
            SteamUGC.StartPlaytimeTracking(publishedFileId);
        }

        /// <summary>
        /// Stops Steam's counter but keeps the id so ResumePlaytimeTracking can restart it for the
        /// same map.
        /// </summary>
        public void PausePlaytimeTracking()
        {
            if (!playtimeTrackedFor.HasValue)
            {
                return;
            }

            SteamUGC.StopPlaytimeTracking(playtimeTrackedFor.Value);
        }

        public void ResumePlaytimeTracking()
        {
            if (!playtimeTrackedFor.HasValue)
            {
                return;
            }

            SteamUGC.StartPlaytimeTracking(playtimeTrackedFor.Value);
        }

        /// <summary>
        /// Stops the counter and forgets the map, so later pause and resume calls do nothing.
        /// </summary>
        public void StopPlaytimeTracking()
        {
            if (!playtimeTrackedFor.HasValue)
            {
                return;
            }

            SteamUGC.StopPlaytimeTracking(playtimeTrackedFor.Value);
            playtimeTrackedFor = null;
        }

        /// <summary>
        /// Holds the lobby created by CreateLobby; it stays null when creation fails or after
        /// LeaveLobby.
        /// </summary>
        public Lobby? CurrentLobby { get; private set; }

        public string PlayerName => SteamClient.Name;

        public async Task CreateLobby()
        {
            CurrentLobby = await SteamMatchmaking.CreateLobbyAsync();
        }

        public void LeaveLobby()
        {
            CurrentLobby?.Leave();
            CurrentLobby = null;
        }

        /// <summary>
        /// Writes the stats at once only if at least the minimum interval has passed since the last
        /// write; otherwise it queues the write for Update.
        /// </summary>
        public void StoreUserStats()
        {
            if (Time.time - lastStoreUserStatsCallTime.TotalSeconds < StoreSteamUserStatsMinInterval)
            {
                storeUserStatsQueued = true;
                return;
            }

            bool success = SteamUserStats.StoreStats();
            // The timestamp is updated even when the write fails, so a failed write is retried no
            // sooner than one interval later.
            lastStoreUserStatsCallTime = TimeSpan.FromSeconds(Time.time);
            if (!success)
            {
                storeUserStatsQueued = true;
                Debug.LogWarning("steam user stats not stored, trying again later");
            }
        }
    }
}
