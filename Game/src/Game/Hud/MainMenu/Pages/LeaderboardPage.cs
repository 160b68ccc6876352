/*
 * Drives the leaderboard overlay for one map: ShowForMap stores the map and start settings, then
 * configures the shared benchmark domain, the Rush Hour or Economy panel, the contest hints and
 * the player's percentile. ShowPage only copies the stored map into the header, so ShowForMap has
 * to run before the page is shown. The benchmark domain lives on the IncreasingScore controller
 * rather than on this page, so a choice of World or Friends carries over between openings.
 * Switching between contest and general leaderboards rebuilds the start settings and runs
 * ShowForMap again on the same map.
 */
using Game.Context;
using Game.Hud.Score;
using Game.Level;
using Game.Score;
using UIElements;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Localization;
using UnityEngine.SceneManagement;
using Utils;

namespace Game.Hud.MainMenu.Pages
{
    public class LeaderboardPage : MenuPage
    {
        [Header("UI Elements")]
        [SerializeField]
        MapItem mapItem;
        [SerializeField]
        TMPro.TextMeshProUGUI mapName;
        [SerializeField]
        ToggleButton switchBenchmarkWorld;
        [SerializeField]
        ToggleButton switchBenchmarkFriends;
        [SerializeField]
        TMPro.TextMeshProUGUI percentileText;
        [SerializeField]
        TextButton percentileTextButton;
        [SerializeField]
        LeaderboardPanelRushHour leaderboardPanelRushHour;
        [SerializeField]
        LeaderboardPanelEndless leaderboardPanelEndless;
        [Header("Contest Info & Switches")]
        [SerializeField]
        TMPro.TextMeshProUGUI contestLeaderboardAvailableText;
        [SerializeField]
        GameObject contestLeaderboardShown;
        [SerializeField]
        TMPro.TextMeshProUGUI contestDetailsText;
        
        [Header("Localizations")]
        [SerializeField] 
        CachedLocalizedString lsPercentileTextEndless;
        [SerializeField] 
        CachedLocalizedString lsPercentileTextRushHour;
        [SerializeField]
        CachedLocalizedString lsContestLeaderboardAvailable;
        [SerializeField]
        CachedLocalizedString lsContestDetails;
        [SerializeField] 
        CachedLocalizedString lsPercentileLoading;
        [SerializeField] 
        CachedLocalizedString lsLoadingError;

        LevelDefinition shownMap;
        IMapSettings startSettings;

        bool backGoesToMapDetail;

        IWavesScore.SavedContestParticipation lastContestParticipation;

        /// <summary>
        /// Reads and writes the benchmark domain held by the IncreasingScore controller, so the
        /// page has no copy of its own to keep in sync.
        /// </summary>
        IncreasingScore.BenchmarkDomain currentBenchmarkDomain
        {
            get => Deps.GameControllers.IncreasingScore.CurrentBenchmarkDomain;
            set => Deps.GameControllers.IncreasingScore.CurrentBenchmarkDomain = value;
        }
        
        /// <summary>
        /// The discriminator comes from the start settings and is handed to both the controller and
        /// the active panel, so contest and general runs of one map get separate leaderboards.
        /// </summary>
        public void ShowForMap(LevelDefinition levelDefinition, IMapSettings startSettings, bool backGoesToMapDetail)
        {
            shownMap = levelDefinition;
            this.startSettings = startSettings;
            this.backGoesToMapDetail = backGoesToMapDetail;
            var discriminator = Deps.StorageController.LevelDiscriminator(startSettings);
            Deps.GameControllers.IncreasingScore.SetLeaderboardLevel(shownMap, discriminator);
            // Only Global and Friends have toggles on this page, so the other two domains are
            // replaced by Global before the toggles are refreshed.
            if (currentBenchmarkDomain == IncreasingScore.BenchmarkDomain.OwnBestGame || currentBenchmarkDomain == IncreasingScore.BenchmarkDomain.CurrentGame)
                currentBenchmarkDomain = IncreasingScore.BenchmarkDomain.Global;
            UpdateShownBenchmarkReference();
            // Only Rush Hour and Economy get a panel; for any other scoring model both panels keep
            // whatever active state they already had.
            if (levelDefinition.ScoringModel == ScoringModel.RushHour)
            {
                leaderboardPanelRushHour.gameObject.SetActiveWithCheck(true);
                leaderboardPanelEndless.gameObject.SetActiveWithCheck(false);
                leaderboardPanelRushHour.SetLevel(levelDefinition, discriminator, startSettings.ContestParticipation);
                leaderboardPanelRushHour.ShownWave = -1;
                // Seed-replay buttons are hidden whenever the contest leaderboard is shown.
                leaderboardPanelRushHour.ShowPlayWithSeedButtons = !startSettings.ContestParticipation;
            }
            else if (levelDefinition.ScoringModel == ScoringModel.Economy)
            {
                leaderboardPanelRushHour.gameObject.SetActiveWithCheck(false);
                leaderboardPanelEndless.gameObject.SetActiveWithCheck(true);
                leaderboardPanelEndless.SetLevel(levelDefinition, discriminator, startSettings.ContestParticipation);
            }

            RefreshContestUi(startSettings.ContestParticipation);
            FetchAndShowPlayerPercentile();
        }

        /// <summary>
        /// Expects shownMap to be set by ShowForMap beforehand.
        /// </summary>
        public override void ShowPage()
        {
            base.ShowPage();

            mapItem.SetItem(shownMap);
            mapName.text = shownMap.Name;
        }

        /// <summary>
        /// async void, so nothing awaits it: the loading text shows at once and is replaced when
        /// the controller answers. A null, empty or "error" answer shows the error text and puts
        /// the percentile button in its Default state so the player can retry through
        /// RetryFetchPercentile. A good answer disables the button and passes the percentile as an
        /// argument to the text for the map's scoring model, where Economy maps use the endless
        /// wording and every other model uses the Rush Hour wording.
        /// </summary>
        async void FetchAndShowPlayerPercentile()
        {
            lsPercentileLoading.FillLocalizedString(s => percentileText.text = s);
            var percentile = await Deps.GameControllers.IncreasingScore.GetPlayerGlobalPercentile();
            if (percentile == null || percentile == string.Empty || percentile == "error")
            {
                lsLoadingError.FillLocalizedString(s => percentileText.text = s);
                percentileTextButton.ButtonState = CustomButtonState.Default;
            }
            else
            {
                percentileTextButton.ButtonState = CustomButtonState.Disabled;
                if (shownMap.ScoringModel == ScoringModel.Economy)
                {
                    lsPercentileTextEndless.FillLocalizedString(s =>
                        percentileText.text = StringUtils.ReplaceHighlight(s), percentile);
                }
                else
                {
                    lsPercentileTextRushHour.FillLocalizedString(s => 
                        percentileText.text = StringUtils.ReplaceHighlight(s), percentile);
                }
            }
        }

        /// <summary>
        /// For Global, only the World toggle is on; for Friends, only the Friends toggle is on; for
        /// any other domain both are off.
        /// </summary>
        void UpdateShownBenchmarkReference()
        {
            switchBenchmarkWorld.SetIsOnWithoutNotify(currentBenchmarkDomain == IncreasingScore.BenchmarkDomain.Global);
            switchBenchmarkFriends.SetIsOnWithoutNotify(currentBenchmarkDomain == IncreasingScore.BenchmarkDomain.Friends);
        }

        public void SetWorldBenchmark()
        {
            Deps.GameControllers.IncreasingScore.CurrentBenchmarkDomain = IncreasingScore.BenchmarkDomain.Global;
            UpdateShownBenchmarkReference();
        }

        public void SetFriendsBenchmark()
        {
            Deps.GameControllers.IncreasingScore.CurrentBenchmarkDomain = IncreasingScore.BenchmarkDomain.Friends;
            UpdateShownBenchmarkReference();
        }
        
        /// <summary>
        /// Returns to the map detail page with the same map and settings when the page was opened
        /// from there; otherwise it just closes the overlay.
        /// </summary>
        public void BackClicked()
        {
            if (backGoesToMapDetail)
                Deps.MenuController.GameMenu.ShowMapDetail(shownMap, startSettings, null);
            else
                Deps.MenuController.GameMenu.CloseOverlayPage();
        }

        public void RetryFetchPercentile()
        {
            FetchAndShowPlayerPercentile();
        }
        
        /// <summary>
        /// With no saved contest participation for this map, all three contest elements are hidden.
        /// Otherwise the "available" hint appears on the general view and the "shown" marker on the
        /// contest view, and the details text needs the contest view plus a known participation
        /// time. The time difference is null when the saved time is missing; for example, a
        /// participation 2 days and 5 hours ago gives Days 2 and Hours 5 to the localized strings.
        /// </summary>
        void RefreshContestUi(bool isContest)
        {
            lastContestParticipation = Deps.WavesScore.LastContestParticipation(shownMap);
            if (lastContestParticipation == null)
            {
                contestLeaderboardAvailableText.gameObject.SetActiveWithCheck(false);
                contestLeaderboardShown.SetActiveWithCheck(false);
                contestDetailsText.gameObject.SetActiveWithCheck(false);
            }
            else
            {
                var diff = (System.DateTime.Now - lastContestParticipation?.DateTime);
                contestLeaderboardAvailableText.gameObject.SetActiveWithCheck(!isContest);
                contestLeaderboardShown.SetActiveWithCheck(isContest);
                contestDetailsText.gameObject.SetActiveWithCheck(isContest && diff != null);
                // Checked through activeSelf so the text is filled only when the line above has
                // just made it visible.
                if (contestLeaderboardAvailableText.gameObject.activeSelf)
                {
                    lsContestLeaderboardAvailable.FillLocalizedString(s => 
                            contestLeaderboardAvailableText.text = s, 
                        diff == null, diff?.Days, diff?.Hours);
                }

                if (contestDetailsText.gameObject.activeSelf)
                {
                    lsContestDetails.FillLocalizedString(s => 
                            contestDetailsText.text = s, 
                        diff?.Days, diff?.Hours);
                }
            }
        }

        /// <summary>
        /// Builds contest settings whose seed is the discriminator of the last saved participation
        /// and reloads the page with them; without a saved participation the call does nothing.
        /// </summary>
        public void ShowContestLeaderboard()
        {
            if (lastContestParticipation == null)
                return;
            
            var newSettings = new MapStartSettings.MapSettingsBuilder()
                .ContestParticipation()
                .RandomGeneratorSeed(lastContestParticipation.discriminator)
                .Build();
            ShowForMap(shownMap, newSettings, backGoesToMapDetail);
        }
        public void ShowGeneralLeaderboard()
        {
            ShowForMap(shownMap, new DefaultSettings(), backGoesToMapDetail);
        }
    }
}
