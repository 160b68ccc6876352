/*
 * Shows the endless-mode Steam leaderboard for one level and switches between global, friends and
 * own-best views according to the player's benchmark setting. SetLevel or OnShow start
 * FetchEndlessLeaderBoard, which first resolves the leaderboard, then loads global entries through
 * FetchEndlessEntryList, then loads friends' entries, waiting at most 30 seconds for each request.
 * A generation counter lets a newer fetch make older ones stop after any await, so stale results
 * never overwrite shared fields. While loading is true, ItemsLoaded reports false. Once loading
 * ends, GetItems picks the list for the current domain and sorts it, and SetItem fills each row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Game.Hud.LeftPanel;
using Game.Level;
using Game.Score;
using static Game.Score.IncreasingScore;
using Game.Steam;
using UIElements;
using UnityEngine;
using Utils;

namespace Game.Hud.Score
{
    using Time = UnityEngine.Time;

    public class LeaderboardPanelEndless : AbstractSortedListPanel<ISteamController.EndlessLeaderboardEntry, LeaderboardPanelEndlessItem,
        LeaderboardColumnsEndless>
    {
        /// <summary>
        /// Raised with a row's entry when that row is clicked; SetItem attaches the forwarding
        /// handler to each row it fills.
        /// </summary>
        public event Action<ISteamController.EndlessLeaderboardEntry> OnItemClick;

        [Header("UI Elements")]
        [SerializeField]
        private LeaderboardPanelEndlessItem leaderboardItemPrefab;

        [SerializeField]
        private GameObject emptyLeaderboardText;
        [SerializeField]
        private TMPro.TextMeshProUGUI leaderboardEntryCountText;
        [SerializeField]
        private CachedLocalizedString lsLeaderboardEntryCount;

        [Header("Sorting options changing visibility")]
        [SerializeField]
        private List<SortingButtonObjects> sortingButtonsObjects;


        /// <summary>
        /// These three fields identify the leaderboard being shown; SetLevel compares new arguments
        /// against them to skip a redundant fetch.
        /// </summary>
        private LevelDefinition leaderboardLevelDefinition;
        private string leaderboardLevelDiscriminator;
        private bool showingContestLeaderboard;

        /// <summary>
        /// Set to true at the start of each fetch and back to false when that fetch finishes or
        /// gives up; ItemsLoaded reports its inverse.
        /// </summary>
        private bool loading;
        /// <summary>
        /// Reset to null at the start of every fetch and set only once the leaderboard request
        /// completes within its timeout.
        /// </summary>
        private Steamworks.Data.Leaderboard? loadedLeaderboard;
        /// <summary>
        /// Holds the in-flight leaderboard lookup so SetLevel can dispose it once it has finished.
        /// </summary>
        private Task<Steamworks.Data.Leaderboard?> leaderboardLoadingOperation;
        /// <summary>
        /// Reused in turn for the top-entries, around-player and friends requests; cleared after
        /// each one is read.
        /// </summary>
        private Task<List<ISteamController.EndlessLeaderboardEntry>> leaderboardEntryLoadingOperation;
        /// <summary>
        /// Incremented by every fetch; each async step compares its captured copy after an await
        /// and returns if a newer fetch has started.
        /// </summary>
        private int fetchGeneration;

        /// <summary>
        /// Time.time when the leaderboard request was issued, not when it completed;
        /// loadedLeaderboardNeedsUpdate treats results older than 300 seconds as stale.
        /// </summary>
        private float loadedLeaderboardAge;

        /// <summary>
        /// Both lists stay null until loaded or after a failure; GetItems then shows the
        /// empty-leaderboard text.
        /// </summary>
        private List<ISteamController.EndlessLeaderboardEntry> leaderboardFriends;
        private List<ISteamController.EndlessLeaderboardEntry> leaderboardGlobal;

        /// <summary>
        /// When the domain read in GetItems differs from this one, the sorting controls are
        /// reconfigured and the sort order is reset.
        /// </summary>
        private BenchmarkDomain lastShownDomain;
        /// <summary>
        /// Number of rows that fit the list's parent: its height divided by row height plus 10
        /// spacing, minus one, clamped to 10..200. For example, a 1200-high parent with 50-high
        /// rows gives 1200/60 = 20, minus 1 = 19.
        /// </summary>
        private int maxEntriesShown => Math.Clamp(Mathf.FloorToInt(((RectTransform)ItemList.parent).rect.height /
                                                                   (leaderboardItemPrefab.RectTransform.rect.height + 10)) - 1, 10, 200);

        /// <summary>
        /// False while layout has not given the parent a height yet; the fetch then waits a frame
        /// before reading maxEntriesShown.
        /// </summary>
        private bool listSizeCorrect => ((RectTransform)ItemList.parent).rect.height != 0;


        private bool loadedLeaderboardNeedsUpdate => Time.time - loadedLeaderboardAge > 300f;

        protected override LeaderboardColumnsEndless DefaultColumn => LeaderboardColumnsEndless.Position;

        protected override Dictionary<LeaderboardColumnsEndless, Func<ISteamController.EndlessLeaderboardEntry, object>> OrderDictionary => orderDictionary;

        /// <summary>
        /// Key selectors used for sorting, one per column. The Player key is an empty string for
        /// placeholder rows that have no user, so sorting never reads a name from a null user.
        /// </summary>
        private Dictionary<LeaderboardColumnsEndless, Func<ISteamController.EndlessLeaderboardEntry, object>> orderDictionary = new()
        {
            {
                LeaderboardColumnsEndless.Position, (ISteamController.EndlessLeaderboardEntry leaderboardEntry) =>
                {
                    return leaderboardEntry.GlobalRank;
                }
            },
            {
                LeaderboardColumnsEndless.Player, (ISteamController.EndlessLeaderboardEntry leaderboardEntry) =>
                {
                    if (leaderboardEntry.User == null)
                    {
                        return string.Empty;
                    }
                    return leaderboardEntry.User.Value.Name;
                }
            },
            {
                LeaderboardColumnsEndless.Score, (ISteamController.EndlessLeaderboardEntry leaderboardEntry) =>
                {
                    return leaderboardEntry.Score;
                }
            },
            {
                LeaderboardColumnsEndless.GreenTraffic, (ISteamController.EndlessLeaderboardEntry leaderboardEntry) =>
                {
                    return leaderboardEntry.GreenTrafficCount;
                }
            },
            {
                LeaderboardColumnsEndless.RedTraffic, (ISteamController.EndlessLeaderboardEntry leaderboardEntry) =>
                {
                    return leaderboardEntry.RedTrafficCount;
                }
            }
        };

        /// <summary>
        /// Returns null, so no filter functions are defined for this panel.
        /// </summary>
        protected override Dictionary<LeaderboardColumnsEndless, Func<ISteamController.EndlessLeaderboardEntry, string, bool>> FilterDictionary => default;

        protected override void Awake()
        {
            base.Awake();

            LazyInitiated = true;
            ClearOnDisable = true;
        }

        /// <summary>
        /// Returns early when the same level, discriminator and contest flag are requested and a
        /// fetch is either running or has produced a leaderboard less than 300 seconds old.
        /// Otherwise it stores the new target and starts a fresh fetch.
        /// </summary>
        public void SetLevel(LevelDefinition levelDefinition, string discriminator, bool isContest)
        {
            if (leaderboardLevelDefinition == levelDefinition && leaderboardLevelDiscriminator == discriminator
                                                              && showingContestLeaderboard == isContest
                                                              && (loading || (loadedLeaderboard != null && !loadedLeaderboardNeedsUpdate)))
            {
                return;
            }

            // Task.Dispose throws on a task that has not completed, so only finished tasks are
            // disposed here.
            if (leaderboardEntryLoadingOperation is { Status: TaskStatus.RanToCompletion or TaskStatus.Faulted or TaskStatus.Canceled })
            {
                leaderboardEntryLoadingOperation.Dispose();
            }

            if (leaderboardLoadingOperation is { Status: TaskStatus.RanToCompletion or TaskStatus.Faulted or TaskStatus.Canceled })
            {
                leaderboardLoadingOperation.Dispose();
            }

            // Stored before fetching because FetchEndlessLeaderBoard reads these fields for the
            // request.
            leaderboardLevelDefinition = levelDefinition;
            leaderboardLevelDiscriminator = discriminator;
            showingContestLeaderboard = isContest;

            FetchEndlessLeaderBoard();
        }

        protected override LeaderboardPanelEndlessItem GetItemPrefab()
        {
            return leaderboardItemPrefab;
        }

        /// <summary>
        /// Refetches on show only when nothing is loading and no fresh leaderboard exists, e.g.
        /// when the panel is reopened more than 300 seconds after the last request.
        /// </summary>
        protected override void OnShow()
        {
            base.OnShow();

            if (loading || (loadedLeaderboard != null && !loadedLeaderboardNeedsUpdate))
            {
                return;
            }

            FetchEndlessLeaderBoard();
        }

        protected override bool ItemsLoaded()
        {
            return !loading;
        }

        /// <summary>
        /// The domain comes from player settings on every call, so changing the setting takes
        /// effect the next time the items are read.
        /// </summary>
        protected override IList<ISteamController.EndlessLeaderboardEntry> GetItems()
        {

            BenchmarkDomain domain = PlayerSettings.GetBenchmarkReference();

            if (domain != lastShownDomain)
            {
                // Sorting controls are hidden and disabled in the Global view and shown in the
                // others. ResetOrder then returns to the default Position column.
                bool sortingShown = domain != BenchmarkDomain.Global;

                sortingButtonsObjects.ForEach(sortingButtonObjects =>
                {
                    sortingButtonObjects.sortOrderIcons.SetActive(sortingShown);
                    sortingButtonObjects.hoverSound.enabled = sortingShown;
                    // Moves the column name 35 units right to make room for the sort icons, and
                    // back to 0 when they are hidden.
                    sortingButtonObjects.sortColumnName.anchoredPosition = new Vector2(sortingShown ? 35 : 0, sortingButtonObjects.sortColumnName.anchoredPosition.y);
                    sortingButtonObjects.textButton.enabled = sortingShown;
                    sortingButtonObjects.sortingButtonNavigation.interactable = sortingShown;
                });
                ResetOrder();
            }

            // OwnBestGame has no list of its own; it keeps only the current user's rows from the
            // global list, so it is empty if the global fetch did not include the player.
            IEnumerable<ISteamController.EndlessLeaderboardEntry> items = domain switch
            {
                BenchmarkDomain.OwnBestGame => leaderboardGlobal?.Where(entry => entry.User is { IsMe: true }),
                BenchmarkDomain.Friends => leaderboardFriends,
                BenchmarkDomain.Global => leaderboardGlobal,
                _ => throw new NotImplementedException()
            };

            lastShownDomain = domain;

            // A null list, which is not loaded or failed, and an empty list are handled the same
            // way: the empty text shows, the count hides, and no rows are returned.
            if (items == null || !items.Any())
            {
                emptyLeaderboardText.SetActiveWithCheck(true);
                leaderboardEntryCountText.gameObject.SetActiveWithCheck(false);
                return new List<ISteamController.EndlessLeaderboardEntry>();
            }

            emptyLeaderboardText.SetActiveWithCheck(false);
            // The total entry count is shown only in the Global view.
            leaderboardEntryCountText.gameObject.SetActiveWithCheck(domain == BenchmarkDomain.Global);

            return SortAndFilterEnumerable(items).ToList();
        }

        protected override void SetItem(LeaderboardPanelEndlessItem panelItem, ISteamController.EndlessLeaderboardEntry item, bool evenItem)
        {
            // The level and contest flag are set on the row before base.SetItem fills it.
            panelItem.leaderboardLevelDefinition = leaderboardLevelDefinition;
            panelItem.isContest = showingContestLeaderboard;
            base.SetItem(panelItem, item, evenItem);
            panelItem.OnClick += entry =>
            {
                OnItemClick?.Invoke(entry);
            };


            // Highlights the current user's row; placeholder rows have no user and are skipped.
            if (item.User != null && item.User.Value.IsMe)
            {
                panelItem.FocusHighlight();
            }
        }

        /// <summary>
        /// Clears all loaded data up front, so GetItems shows an empty list until this fetch
        /// completes. On any early exit the lists stay null or empty.
        /// </summary>
        private async void FetchEndlessLeaderBoard()
        {
            int generation = ++fetchGeneration;
            leaderboardGlobal = null;
            leaderboardFriends = null;
            loadedLeaderboard = null;
            loading = true;

            leaderboardEntryCountText.gameObject.SetActiveWithCheck(false);

            // With no level or no dependencies, the fetch ends at once with loading false and
            // nothing loaded.
            if (leaderboardLevelDefinition == null || Deps == null)
            {
                loading = false;
                return;
            }

            Task<Steamworks.Data.Leaderboard?> leaderboardTask = Deps.SteamController.GetLeaderboard(leaderboardLevelDefinition, leaderboardLevelDiscriminator);
            leaderboardLoadingOperation = leaderboardTask;
            loadedLeaderboardAge = Time.time;

            // Polls the task's completion for up to 30 seconds; TimedOut reports whether it gave
            // up.
            WaitUntilWithTimeout waitForLeaderboard = new WaitUntilWithTimeout(() => leaderboardTask.IsCompleted, 30);
            await waitForLeaderboard;
            if (generation != fetchGeneration)
            {
                return;
            }
            if (waitForLeaderboard.TimedOut)
            {
                Debug.LogWarning("Waiting for leaderboard timed out");
                leaderboardLoadingOperation = null;
                loading = false;
                return;
            }

            // The task has completed by this point, so reading Result does not block.
            loadedLeaderboard = leaderboardLoadingOperation.Result;
            leaderboardLoadingOperation = null;

            if (loadedLeaderboard == null)
            {
                //something went wrong loading the leaderboard
                Debug.LogWarning("Leaderboard not returned for " + leaderboardLevelDefinition.Uuid);
                loading = false;
                return;
            }


            // Leaderboards request is weird, it can contain too many records or too little, it would be better just to have player and top 100 but this is how the API is designed.
            // So we need to find a middle ground between mag numbers of records stored over and under the limit
            if (!listSizeCorrect)
            {
                await new WaitForEndOfFrame();
                if (generation != fetchGeneration)
                {
                    return;
                }
            }

            int maxItems = maxEntriesShown;


            List<ISteamController.EndlessLeaderboardEntry> globalEntries = await FetchEndlessEntryList(maxItems);
            if (generation != fetchGeneration)
            {
                return;
            }
            leaderboardGlobal = globalEntries;
            if (leaderboardGlobal.Any())
            {
                // When ranks exist beyond the last fetched entry, the last row is replaced by a
                // user-less placeholder with the previous rank plus one and score minus one. For
                // example, with ranks 1..19 fetched out of 500, rank 19 is removed and a
                // placeholder of rank 19 with rank 18's score minus 1 is added.
                if (leaderboardGlobal.Last().GlobalRank < loadedLeaderboard.Value.EntryCount)
                {
                    leaderboardGlobal.RemoveAt(leaderboardGlobal.Count - 1);
                    leaderboardGlobal.Add(new ISteamController.EndlessLeaderboardEntry(null, leaderboardGlobal.Last().GlobalRank + 1, leaderboardGlobal.Last().Score - 1, leaderboardGlobal.Last().TotalCount, 0, 0));
                }
            }

            // Fills the count text with the leaderboard's total entry count.
            lsLeaderboardEntryCount.FillLocalizedString((s) => { leaderboardEntryCountText.text = s; }, loadedLeaderboard.Value.EntryCount);

            // Friends are loaded only after the global list. On timeout or failure
            // leaderboardFriends stays null and the Friends view shows as empty.
            Task<List<ISteamController.EndlessLeaderboardEntry>> friendsTask = Deps.SteamController.FetchEndlessFriendsLeaderboard(loadedLeaderboard.Value);
            leaderboardEntryLoadingOperation = friendsTask;
            waitForLeaderboard = new WaitUntilWithTimeout(() => friendsTask.IsCompleted, 30);
            await waitForLeaderboard;
            if (generation != fetchGeneration)
            {
                return;
            }
            if (waitForLeaderboard.TimedOut)
            {
                Debug.LogWarning("Waiting for leaderboard timed out");
            }

            leaderboardFriends = friendsTask.Status == TaskStatus.RanToCompletion ? friendsTask.Result : null;
            leaderboardEntryLoadingOperation = null;

            loading = false;
        }

        /// <summary>
        /// Returns the top maxItems entries when the player is near the top; otherwise it merges
        /// the top five with a window around the player. It returns null when superseded by a newer
        /// fetch, and an empty list when the top request fails.
        /// </summary>
        private async Task<List<ISteamController.EndlessLeaderboardEntry>> FetchEndlessEntryList(int maxItems)
        {
            // Captures the current generation without incrementing it, so the caller's fetch and
            // this one share a generation.
            int generation = fetchGeneration;
            Task<List<ISteamController.EndlessLeaderboardEntry>> topTask = Deps.SteamController.FetchEndlessGlobalLeaderboard(loadedLeaderboard.Value, maxItems, 1);
            leaderboardEntryLoadingOperation = topTask;
            WaitUntilWithTimeout waitForEntries = new WaitUntilWithTimeout(() => topTask.IsCompleted, 30);
            await waitForEntries;
            if (generation != fetchGeneration)
            {
                return null;
            }
            if (waitForEntries.TimedOut)
            {
                Debug.LogWarning("Waiting for leaderboard timed out");
            }
            if (topTask.Status != TaskStatus.RanToCompletion)
            {
                leaderboardEntryLoadingOperation = null;
                return new List<ISteamController.EndlessLeaderboardEntry>();
            }

            List<ISteamController.EndlessLeaderboardEntry> topEntries = leaderboardEntryLoadingOperation.Result;
            leaderboardEntryLoadingOperation = null;

            // Counts the rows before the player's row. If the player is absent, every row is
            // counted. For example, with the player at index 4, 4 < 9 and the top list is used
            // unchanged. With no player among 20 rows, 20 ≥ 9 and the around-player request is
            // made.
            if (topEntries.TakeWhile(item => !(item.User is { IsMe: true })).Count() <
                9) // The player is among the first entries, so the list can be shown as is.
            {
                return topEntries;
            }

            // The player is not among the first entries, we need to fetch the entries around the player's position. -10 on maxItems to have space for the top entries
            Task<List<ISteamController.EndlessLeaderboardEntry>> aroundTask = Deps.SteamController.FetchEndlessGlobalLeaderboardAroundUser(loadedLeaderboard.Value, maxItems - 10, 3);
            leaderboardEntryLoadingOperation = aroundTask;
            waitForEntries = new WaitUntilWithTimeout(() => aroundTask.IsCompleted, 30);
            await waitForEntries;
            if (generation != fetchGeneration)
            {
                return null;
            }
            if (waitForEntries.TimedOut)
            {
                Debug.LogWarning("Waiting for leaderboard timed out");
            }
            // If the around-player request fails or returns nothing, the plain top list is used.
            if (aroundTask.Status != TaskStatus.RanToCompletion)
            {
                leaderboardEntryLoadingOperation = null;
                return topEntries;
            }

            List<ISteamController.EndlessLeaderboardEntry> playerEntries = leaderboardEntryLoadingOperation.Result;
            leaderboardEntryLoadingOperation = null;

            if (playerEntries.Count == 0)
            {
                return topEntries;
            }

            List<ISteamController.EndlessLeaderboardEntry> result = new List<ISteamController.EndlessLeaderboardEntry>();
            //take the 5 first entries of the global list
            result.AddRange(topEntries.Take(5));
            //if the player is 6th since the last entry we add the leftover chronologically on the global list
            if (playerEntries.First().GlobalRank == 7)
            {
                result.Add(topEntries[5]);
            }
            //if the player is after 6th place since last then we add the place as '...'
            else if (playerEntries.First().GlobalRank > 7)
            {
                result.Add(new ISteamController.EndlessLeaderboardEntry(null, result.Last().GlobalRank + 1, result.Last().Score-1, result.Last().TotalCount, 0, 0));
            }

            //get the leftovers of the global list by discarding the ones we've 
            //already added to the list, and add them after the '...' / 6th position
            result.AddRange(playerEntries.SkipWhile(record => record.GlobalRank <= result.Last().GlobalRank));

            return result;
        }

        /// <summary>
        /// Each Sort method is a public handler for one column's sorting button and passes that
        /// column to ChangeOrder.
        /// </summary>
        public void SortByPosition(SortingButton sortingButton)
        {
            ChangeOrder(LeaderboardColumnsEndless.Position, sortingButton);
        }

        public void SortByPlayer(SortingButton sortingButton)
        {
            ChangeOrder(LeaderboardColumnsEndless.Player, sortingButton);
        }

        public void SortByScore(SortingButton sortingButton)
        {
            ChangeOrder(LeaderboardColumnsEndless.Score, sortingButton);
        }

        public void SortByGreenTraffic(SortingButton sortingButton)
        {
            ChangeOrder(LeaderboardColumnsEndless.GreenTraffic, sortingButton);
        }

        public void SortByRedTraffic(SortingButton sortingButton)
        {
            ChangeOrder(LeaderboardColumnsEndless.RedTraffic, sortingButton);
        }

        /// <summary>
        /// Controls of one sortable column header; GetItems shows or disables them together,
        /// depending on the domain.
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
