/*
 * Shows a Steam rush hour leaderboard for one level as a sortable list, loading the leaderboard
 * handle, a trimmed global list and a friends list asynchronously. SetLevel and OnShow start
 * FetchRushHourLeaderBoard unless a load is already running or a loaded result is under five
 * minutes old. The fetch fills leaderboardGlobal and leaderboardFriends and clears loading when it
 * is done. GetItems then picks one list by the player's benchmark setting, toggles the empty and
 * count texts, and returns it sorted by the column keys in orderDictionary, and SetItem configures
 * each row. A generation counter makes an older fetch that resumes after a newer one has started
 * drop its results.
 */
using Game.Hud.LeftPanel;
using Game.Level;
using Game.Level.Waves;
using Game.Steam;
using Steamworks.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UIElements;
using UnityEngine;
using SortingButton = UIElements.SortingButton;
using TMPro;

namespace Game.Hud.Score {
    using Time = UnityEngine.Time;


    public class LeaderboardPanelRushHour : AbstractSortedListPanel<ISteamController.RushHourLeaderboardEntry, LeaderboardPanelRushHourItem, LeaderboardColumnsRushHour> {

        [Header("UI Elements")]
        [SerializeField]
        private LeaderboardPanelRushHourItem leaderboardItemPrefab;
        [SerializeField]
        private GameObject emptyLeaderboardText;
        [SerializeField]
        private TextMeshProUGUI leaderboardEntryCountText;
        [SerializeField]
        private Utils.CachedLocalizedString lsLeaderboardEntryCount;
        /// <summary>
        /// A value above zero shows the wave time column header; Awake sets -1, so the header
        /// starts hidden.
        /// </summary>
        private int shownWave = 0;
        public int ShownWave
        {
            get
            {
                return shownWave;
            }
            set
            {
                shownWave = value;
                waveTimeHeader.SetActive(ShownWave > 0);
            }
        }
        /// <summary>
        /// Copied into every row in SetItem.
        /// </summary>
        public bool ShowPlayWithSeedButtons = false;

        [Header("Columns changing visibility")]
        [SerializeField]
        private GameObject waveTimeHeader;
        [SerializeField]
        private GameObject seedHeader;

        [Header("Sorting options changing visibility")]
        [SerializeField]
        private List<SortingButtonObjects> sortingButtonsObjects;

        private LevelDefinition leaderboardLevelDefinition = null;
        private string leaderboardLevelDiscriminator = null;
        private bool showingContestLeaderboard = false;
        private bool loading = false;
        /// <summary>
        /// Incremented by each fetch; a fetch resuming after an await compares its own copy against
        /// this and stops if a newer fetch has begun.
        /// </summary>
        private int fetchGeneration = 0;

        /// <summary>
        /// Cleared at the start of every fetch, so it is non-null only once a leaderboard handle
        /// has actually come back.
        /// </summary>
        private Steamworks.Data.Leaderboard? loadedLeaderboard;
        private Task<Steamworks.Data.Leaderboard?> leaderboardLoadingOperation;
        private Task<List<ISteamController.RushHourLeaderboardEntry>> leaderboardEntryLoadingOperation;
        /// <summary>
        /// Time.time when the leaderboard request was sent, not when it finished.
        /// </summary>
        private float loadedLeaderboardAge = 0;
        private bool loadedLeaderboardNeedsUpdate
        {
            get
            {
                // True when more than 300 seconds have passed since that request, e.g. a request
                // sent at 100 s counts as stale from 400 s on.
                return Time.time - loadedLeaderboardAge > 300;
            }
        }
        private int maxEntriesShown
        {
            get
            {
                // Rows that fit in the list's parent, counting each row as prefab height plus 10,
                // minus one, and never below 10; e.g. height 600 with 40-high rows gives
                // floor(600/50)-1 = 11, while height 300 gives 5 and so 10.
                return Math.Max(10, Mathf.FloorToInt(((RectTransform)ItemList.parent).rect.height / (leaderboardItemPrefab.RectTransform.rect.height + 10)) - 1);
            }
        }
        private bool listSizeCorrect
        {
            get
            {
                // The parent height reads 0 until layout has run, which would make maxEntriesShown
                // fall back to 10.
                return ((RectTransform)ItemList.parent).rect.height != 0;
            }
        }
        /// <summary>
        /// Both lists are null while a fetch runs or after it fails; GetItems shows the empty text
        /// for null.
        /// </summary>
        private List<ISteamController.RushHourLeaderboardEntry> leaderboardFriends = null;
        private List<ISteamController.RushHourLeaderboardEntry> leaderboardGlobal = null;
        private Game.Score.IncreasingScore.BenchmarkDomain lastShownDomain;

        public event Action<ISteamController.RushHourLeaderboardEntry> OnItemClick;

        protected override LeaderboardColumnsRushHour DefaultColumn
        {
            get
            {
                return LeaderboardColumnsRushHour.Position;
            }
        }
        protected override Dictionary<LeaderboardColumnsRushHour, Func<ISteamController.RushHourLeaderboardEntry, object>> OrderDictionary
        {
            get
            {
                return orderDictionary;
            }
        }
        protected override Dictionary<LeaderboardColumnsRushHour, Func<ISteamController.RushHourLeaderboardEntry, string, bool>> FilterDictionary
        {
            get
            {
                // No column defines a filter.
                return null;
            }
        }
        /// <summary>
        /// Sort keys per column; an entry without a user sorts as an empty name, and TotalTime sums
        /// all wave durations in seconds.
        /// </summary>
        private Dictionary<LeaderboardColumnsRushHour, Func<ISteamController.RushHourLeaderboardEntry, object>> orderDictionary = new Dictionary<LeaderboardColumnsRushHour, Func<ISteamController.RushHourLeaderboardEntry, object>>{
            { LeaderboardColumnsRushHour.Position, (ISteamController.RushHourLeaderboardEntry leaderboardEntry)=>{ return leaderboardEntry.GlobalRank;  } },
            { LeaderboardColumnsRushHour.Player, (ISteamController.RushHourLeaderboardEntry leaderboardEntry)=> { if (!leaderboardEntry.User.HasValue) return string.Empty; return leaderboardEntry.User.Value.Name; } },
            { LeaderboardColumnsRushHour.WaveTime, (ISteamController.RushHourLeaderboardEntry leaderboardEntry) => {
                // Reads the current wave from WavesLevel.CurrentScript; e.g. WaveOrdinal 4 with 6
                // durations gives index Min(3, 6) - 1 = 2, the third duration.
                return leaderboardEntry.WavesDuration[Mathf.Min(WavesLevel.CurrentScript.WaveOrdinal -1 , leaderboardEntry.WavesDuration.Count) - 1].TotalSeconds;
            } },
            { LeaderboardColumnsRushHour.TotalTime, (ISteamController.RushHourLeaderboardEntry leaderboardEntry) =>
            {
                return leaderboardEntry.WavesDuration.Sum((durations) => durations.TotalSeconds);
            }},
            { LeaderboardColumnsRushHour.Score, (ISteamController.RushHourLeaderboardEntry leaderboardEntry)=>{return leaderboardEntry.Score; } },
            { LeaderboardColumnsRushHour.Seed,  (ISteamController.RushHourLeaderboardEntry LeaderboardEntry)=>{ return LeaderboardEntry.TrafficGeneratorTrafficGeneratorSeed; } },
        };

        protected override void Awake()
        {
            base.Awake();
            LazyInitiated = true;
            ClearOnDisable = true;
            // Goes through the setter, so the wave time header is hidden from the start.
            ShownWave = -1;
        }

        public void SetLevel(LevelDefinition levelDefinition, string discriminator, bool isContest)
        {
            // Asking again for the same level, discriminator and contest flag does nothing while
            // loading or while a loaded result is still fresh; any other call reloads.
            if (leaderboardLevelDefinition == levelDefinition && leaderboardLevelDiscriminator == discriminator && showingContestLeaderboard == isContest)
            {
                if (loading)
                {
                    return;
                }
                if (loadedLeaderboard != null)
                {
                    if (!loadedLeaderboardNeedsUpdate)
                    {
                        return;
                    }
                }
            }
            // Only finished tasks are disposed, because Task.Dispose throws on a task that has not
            // completed.
            if (leaderboardEntryLoadingOperation != null && (leaderboardEntryLoadingOperation.Status == TaskStatus.RanToCompletion || leaderboardEntryLoadingOperation.Status == TaskStatus.Canceled || leaderboardEntryLoadingOperation.Status == TaskStatus.Faulted))
            {
                leaderboardEntryLoadingOperation.Dispose();
            }
            if (leaderboardLoadingOperation != null && (leaderboardLoadingOperation.Status == TaskStatus.RanToCompletion || leaderboardLoadingOperation.Status == TaskStatus.Canceled || leaderboardLoadingOperation.Status == TaskStatus.Faulted))
            {
                leaderboardLoadingOperation.Dispose();
            }
            leaderboardLevelDefinition = levelDefinition;
            leaderboardLevelDiscriminator = discriminator;
            showingContestLeaderboard = isContest;
            // Contest leaderboards hide the seed column.
            seedHeader.SetActive(!isContest);
            FetchRushHourLeaderBoard();
        }

        protected override LeaderboardPanelRushHourItem GetItemPrefab()
        {
            return leaderboardItemPrefab;
        }

        protected override void OnShow()
        {
            base.OnShow();

            // Same skip rule as SetLevel: reload only when idle and the result is missing or
            // stale.
            if (loading)
            {
                return;
            }
            if (loadedLeaderboard != null)
            {
                if (!loadedLeaderboardNeedsUpdate)
                {
                    return;
                }
            }
            FetchRushHourLeaderBoard();
        }

        protected override bool ItemsLoaded()
        {
            // The base list treats items as ready once no fetch is in progress, including a fetch
            // that ended in failure.
            return !loading;
        }

        protected override IList<ISteamController.RushHourLeaderboardEntry> GetItems()
        {
            var showBenchmarkSetting = PlayerSettings.GetBenchmarkReference();
            // When the benchmark setting changes, sorting controls are enabled for every domain
            // except Global, and the order is reset so a sort chosen earlier does not carry over.
            if (showBenchmarkSetting != lastShownDomain)
            { // choose the right set of order buttons based on the selected benchmark
                bool sortingShown = showBenchmarkSetting != Game.Score.IncreasingScore.BenchmarkDomain.Global;
                sortingButtonsObjects.ForEach((SortingButtonObjects sortingButtonObjects) =>
                {
                    sortingButtonObjects.sortOrderIcons.SetActive(sortingShown);
                    sortingButtonObjects.hoverSound.enabled = sortingShown;
                    // The column title shifts 35 units right to make room for the sort icons and
                    // returns to 0 when they are hidden.
                    sortingButtonObjects.sortColumnName.anchoredPosition = new Vector2(sortingShown ? 35 : 0, sortingButtonObjects.sortColumnName.anchoredPosition.y);
                    sortingButtonObjects.textButton.enabled = sortingShown;
                    sortingButtonObjects.sortingButtonNavigation.interactable = sortingShown;
                });
                ResetOrder();
            }
            IEnumerable<ISteamController.RushHourLeaderboardEntry> items;
            switch (showBenchmarkSetting)
            {
                case Game.Score.IncreasingScore.BenchmarkDomain.OwnBestGame:
                    // OwnBestGame reuses the global list, keeping only the player's own entries.
                    items = leaderboardGlobal?.Where<ISteamController.RushHourLeaderboardEntry>(entry => entry.User.HasValue && entry.User.Value.IsMe);
                    break;
                case Game.Score.IncreasingScore.BenchmarkDomain.Friends:
                    items = leaderboardFriends;
                    break;
                case Game.Score.IncreasingScore.BenchmarkDomain.Global:
                    items = leaderboardGlobal;
                    break;
                default:
                    throw new NotImplementedException();
            }
            lastShownDomain = showBenchmarkSetting;
            if (items == null || !items.Any())
            {
                emptyLeaderboardText.SetActiveWithCheck(true);
                leaderboardEntryCountText.gameObject.SetActiveWithCheck(false);
                return new List<ISteamController.RushHourLeaderboardEntry>();
            }
            else
            {
                emptyLeaderboardText.SetActiveWithCheck(false);
                // The total entry count is shown only for the Global domain.
                leaderboardEntryCountText.gameObject.SetActiveWithCheck(showBenchmarkSetting == Game.Score.IncreasingScore.BenchmarkDomain.Global);
            }
            return SortAndFilterEnumerable(items).ToList();
        }

        protected override void SetItem(LeaderboardPanelRushHourItem panelItem, ISteamController.RushHourLeaderboardEntry item, bool evenItem)
        {
            // Row settings are assigned before base.SetItem so they are already in place when it
            // runs.
            panelItem.shownWave = ShownWave;
            panelItem.leaderboardLevelDefinition = leaderboardLevelDefinition;
            panelItem.showPlayWithSeedButton = ShowPlayWithSeedButtons;
            panelItem.isContest = showingContestLeaderboard;
            base.SetItem(panelItem, item, evenItem);
            // Forwards clicks on a row to the panel's OnItemClick event.
            panelItem.OnClick += (ISteamController.RushHourLeaderboardEntry entry) => { OnItemClick?.Invoke(entry); };
            if (item.User.HasValue)
            {
                if (item.User.Value.IsMe)
                {
                    // The player's own row is highlighted.
                    panelItem.FocusHighlight();
                }
            }
        }

        /// <summary>
        /// Runs as async void, so nothing awaits it; callers see progress only through loading and
        /// the list fields.
        /// </summary>
        private async void FetchRushHourLeaderBoard()
        {
            int generation = ++fetchGeneration;
            leaderboardGlobal = null;
            leaderboardFriends = null;
            loadedLeaderboard = null;
            loading = true;
            leaderboardEntryCountText.gameObject.SetActiveWithCheck(false);
            // With no level or dependencies the load ends at once with empty lists.
            if (leaderboardLevelDefinition == null || Deps == null)
            {
                loading = false;
            }
            else
            {
                // The task is kept in a local so later checks read this fetch's task even if a
                // newer fetch replaces the field.
                Task<Steamworks.Data.Leaderboard?> loadingOperation = leaderboardLoadingOperation = Deps.SteamController.GetLeaderboard(leaderboardLevelDefinition, leaderboardLevelDiscriminator);
                loadedLeaderboardAge = Time.time;
                // Polls the task for up to 30 seconds. A request that has not finished
                // successfully by then ends the load without a leaderboard.
                Utils.WaitUntilWithTimeout waitUntil = new Utils.WaitUntilWithTimeout(() => loadingOperation.IsCompleted, 30f);
                await waitUntil;
                // A newer fetch has started during the wait; it owns the fields now, so this one
                // leaves them untouched.
                if (generation != fetchGeneration)
                {
                    return;
                }
                if (waitUntil.TimedOut)
                {
                    Debug.LogWarning("Waiting for leaderboard timed out");
                }
                waitUntil = null;
                // A timed-out task is still running and fails this check as well, so a timeout
                // ends the load without a leaderboard.
                if (loadingOperation.Status != TaskStatus.RanToCompletion)
                {
                    loading = false;
                    return;
                }
                loadedLeaderboard = loadingOperation.Result;
                leaderboardLoadingOperation = null;
                if (!loadedLeaderboard.HasValue)
                {
                    Debug.LogWarning("Leaderboard not returned for " + leaderboardLevelDefinition.Uuid);
                    loading = false;
                    return;
                }
                // Waits one frame for layout when the list height is still 0, so maxEntriesShown
                // is computed from a real height.
                if (!listSizeCorrect)
                {
                    await new WaitForEndOfFrame();
                    if (generation != fetchGeneration)
                    {
                        return;
                    }
                }
                int maxItems = maxEntriesShown;
                List<ISteamController.RushHourLeaderboardEntry> result = await FetchGlobalLeaderboard(maxItems);
                if (generation != fetchGeneration)
                {
                    return;
                }
                leaderboardGlobal = result;
                // When the last fetched rank is below the leaderboard's total, that row is
                // replaced by a user-less filler row; e.g. ranks 1 to 11 out of 500 entries become
                // ranks 1 to 10 plus a filler of rank 11 with rank 10's score minus 1.
                if (result.Any())
                {
                    if (result.Last().GlobalRank < loadedLeaderboard.Value.EntryCount)
                    {
                        // remove last item if not last item player rank in leaderboard
                        result.RemoveAt(result.Count - 1);
                        result.Add(new ISteamController.RushHourLeaderboardEntry(null, result.Last().GlobalRank + 1, result.Last().Score - 1, null, new List<TimeSpan>(), result.Last().TotalCount));
                    }
                }
                // The count text is filled with the leaderboard's total entry count, not the
                // number of rows fetched.
                lsLeaderboardEntryCount.FillLocalizedString(s => leaderboardEntryCountText.text = s, loadedLeaderboard.Value.EntryCount);
                Task<List<ISteamController.RushHourLeaderboardEntry>> friendsOperation = leaderboardEntryLoadingOperation = Deps.SteamController.FetchRushHourFriendsLeaderboard(loadedLeaderboard.Value);
                waitUntil = new Utils.WaitUntilWithTimeout(() => friendsOperation.IsCompleted, 30f);
                await waitUntil;
                if (generation != fetchGeneration)
                {
                    return;
                }
                if (waitUntil.TimedOut)
                {
                    Debug.LogWarning("Waiting for leaderboard timed out");
                }
                waitUntil = null;
                // A failed or timed-out friends request leaves the friends list null, which the
                // Friends domain shows as empty.
                leaderboardFriends = friendsOperation.Status == TaskStatus.RanToCompletion ? friendsOperation.Result : null;
                leaderboardEntryLoadingOperation = null;
                loading = false;
            }
        }

        /// <summary>
        /// Needs loadedLeaderboard to hold a value; the caller only calls it after checking that.
        /// It does not check fetchGeneration itself, and the caller checks after it returns.
        /// </summary>
        private async Task<List<ISteamController.RushHourLeaderboardEntry>> FetchGlobalLeaderboard(int maxItems)
        {
            Steamworks.Data.Leaderboard leaderboard = loadedLeaderboard.Value;
            // First requests the top maxItems entries; any failure yields an empty list, which the
            // caller stores as an empty global list.
            Task<List<ISteamController.RushHourLeaderboardEntry>> topOperation = leaderboardEntryLoadingOperation = Deps.SteamController.FetchRushHourGlobalLeaderboard(leaderboard, maxItems, 1);
            Utils.WaitUntilWithTimeout waitUntil = new Utils.WaitUntilWithTimeout(() => topOperation.IsCompleted, 30f);
            await waitUntil;
            if (waitUntil.TimedOut)
            {
                Debug.LogWarning("Waiting for leaderboard timed out");
            }
            waitUntil = null;
            if (topOperation.Status != TaskStatus.RanToCompletion)
            {
                leaderboardEntryLoadingOperation = null;
                return new List<ISteamController.RushHourLeaderboardEntry>();
            }
            List<ISteamController.RushHourLeaderboardEntry> topList = topOperation.Result;
            leaderboardEntryLoadingOperation = null;
            // Counts entries before the player's row, which equals the list length when the player
            // is absent; e.g. the player at index 3 gives 3.
            int currentSelfRank = topList.TakeWhile((ISteamController.RushHourLeaderboardEntry item) => !item.User.HasValue || !item.User.Value.IsMe).Count();
            // With the player among the first nine rows, or fewer than nine rows and no player,
            // the top list is shown as is.
            if (currentSelfRank < 9)
            { // do not fetch more, player is near the top
                return topList;
            }
            // fetch leaderboard around the player
            Task<List<ISteamController.RushHourLeaderboardEntry>> nearbyOperation = leaderboardEntryLoadingOperation = Deps.SteamController.FetchRushHourGlobalLeaderboardAroundUser(leaderboard, maxItems - 10, 3);
            waitUntil = new Utils.WaitUntilWithTimeout(() => nearbyOperation.IsCompleted, 30f);
            await waitUntil;
            if (waitUntil.TimedOut)
            {
                Debug.LogWarning("Waiting for leaderboard timed out");
            }
            waitUntil = null;
            IEnumerable<ISteamController.RushHourLeaderboardEntry> nearbyList = nearbyOperation.Status == TaskStatus.RanToCompletion
                ? nearbyOperation.Result
                : new List<ISteamController.RushHourLeaderboardEntry>();
            leaderboardEntryLoadingOperation = null;
            // An empty or failed nearby request falls back to the top list alone.
            if (nearbyList.Count() == 0)
            { // return the top list if nearby fetching fails
                return topList;
            }
            List<ISteamController.RushHourLeaderboardEntry> result = new List<ISteamController.RushHourLeaderboardEntry>();
            // Merged result: ranks 1 to 5 from the top list, then a bridge row, then the nearby
            // rows.
            result.AddRange(topList.Take(5));
            // If the nearby rows start at rank 7, rank 6 from the top list closes the gap exactly;
            // topList[5] exists because reaching this point needs at least nine top rows.
            if (nearbyList.First().GlobalRank == 7)
            {
                result.Add(topList[5]);
            }
            else if (nearbyList.First().GlobalRank > 7)
            {
                // If they start higher, a user-less filler row of rank 6 marks the gap, with rank
                // 5's score minus 1.
                result.Add(new ISteamController.RushHourLeaderboardEntry(null, result.Last().GlobalRank + 1, result.Last().Score - 1, null, new List<TimeSpan>(), result.Last().TotalCount));
            }
            // Drops nearby rows already covered, so a nearby list that starts at or before the
            // last added rank does not repeat rows; e.g. nearby ranks 4 to 9 after ranks 1 to 5
            // keep only 6 to 9.
            result.AddRange(nearbyList.SkipWhile((record) => record.GlobalRank <= result.Last().GlobalRank));
            return result;
        }

        /// <summary>
        /// Each public Sort method ties one sorting button to one column through ChangeOrder.
        /// </summary>
        public void SortByPosition(SortingButton sortingButton)
        {
            ChangeOrder(LeaderboardColumnsRushHour.Position, sortingButton);
        }

        public void SortByPlayer(SortingButton sortingButton)
        {
            ChangeOrder(LeaderboardColumnsRushHour.Player, sortingButton);
        }

        public void SortByWaveTime(SortingButton sortingButton)
        {
            ChangeOrder(LeaderboardColumnsRushHour.WaveTime, sortingButton);
        }

        public void SortByTotalTime(SortingButton sortingButton)
        {
            ChangeOrder(LeaderboardColumnsRushHour.TotalTime, sortingButton);
        }

        public void SortByScore(SortingButton sortingButton)
        {
            ChangeOrder(LeaderboardColumnsRushHour.Score, sortingButton);
        }

        public void SortBySeed(SortingButton sortingButton)
        {
            ChangeOrder(LeaderboardColumnsRushHour.Seed, sortingButton);
        }

        /// <summary>
        /// The controls of one sortable column header that GetItems turns on or off together when
        /// the benchmark domain changes.
        /// </summary>
        [Serializable]
        private struct SortingButtonObjects
        {
            public GameObject sortOrderIcons;
            public RectTransform sortColumnName;
            public HoverSound hoverSound;
            public TextButton textButton;
            public NavigationUI sortingButtonNavigation;
        }
    }
}
