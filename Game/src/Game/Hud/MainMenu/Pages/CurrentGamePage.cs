/*
 * Drives the main-menu page for the current game. It shows the active map or its latest save and
 * decides which of the continue, new game, story, restart, save and load buttons appear and which
 * one grabs attention. It also swaps the rush-hour progress graph against the recent-maps and news
 * sections. The subscribed event handlers do not redraw anything themselves; they set flags, and
 * OnUiUpdate starts the Refresh coroutine once the page is shown. Refresh waits for a loaded level
 * that is not saving, works out the active level and save, then calls RefreshButtonsVisibility and
 * then SetItem or SetEmptyItem, while OnUiUpdate re-applies the enabled states of save, load and
 * restart on every UI tick.
 */
using System.Collections;
using Game.Hud.Modals;
using Game.Level;
using static Game.Level.StorageController;
using UIElements;
using UnityEngine;
using Utils;

namespace Game.Hud.MainMenu.Pages {
    public class CurrentGamePage : MapDetailPageBase {
        [Header("UI Elements - Current Game Page")]
        [SerializeField] private MapItemSave mapItemSave;
        [SerializeField] private CanvasGroup mapItemGroup;

        [SerializeField] private NormalButton startStoryButton;
        [SerializeField] private NormalButton restartButton;
        [SerializeField] private NormalButton saveButton;
        [SerializeField] private NormalButton loadButton;
        [SerializeField] private NormalButton detailsButton;

        [Space]
        [SerializeField] private MapList recentMapsList;
        [SerializeField] private GameObject recentMapsSection;

        [Space]
        [SerializeField] private GameObject rushHourProgressGraph;

        [Space]
        [SerializeField] private GameObject newsSection;
        [SerializeField] private GameObject railRouteBanner;
        [SerializeField] private GameObject newsBanner;

        /// <summary>
        /// Save displayed together with shownMap; null when a map is shown without a save or
        /// nothing is shown. It is compared with the active save to skip redundant redraws.
        /// </summary>
        private SaveFile shownSave;

        /// <summary>
        /// True when LevelController has no current level; the page then falls back to the map of
        /// the loaded save, if any, and drops the save itself.
        /// </summary>
        private bool noLevelLoaded;
        /// <summary>
        /// False while the wave-end screen is open; OnUiUpdate uses it to keep the save button
        /// disabled.
        /// </summary>
        private bool canSave;

        /// <summary>
        /// Set by events, OnShow and RefreshPage, and consumed by OnUiUpdate only while the page is
        /// shown, so a request made while hidden waits until the page becomes visible.
        /// </summary>
        private bool queuedRefresh = false;
        /// <summary>
        /// Forces the next Refresh and SetItem to redraw even when the map and save are unchanged;
        /// set by map-level events and cleared at the end of Refresh.
        /// </summary>
        private bool mapDataChanged;

        


        /// <summary>
        /// These two subscriptions live from Awake to OnDestroy rather than from enable to disable,
        /// so map changes or level saves made while the page is inactive still mark the shown data
        /// as stale.
        /// </summary>
        protected override void Awake() {
            base.Awake();
            Deps.EventManager.MapGameModeChanged += OnMapGameModeChanged;
            Deps.EventManager.LevelSaved += OnLevelSaved;
        }

        protected override void OnEnable() {
            base.OnEnable();
            Deps.EventManager.SaveDeleted += OnSaveDeleted;
            Deps.EventManager.StartListening(Deps.EventManager.LevelStarted, OnLevelStarted);
            Deps.EventManager.MapDeleted += OnMapDeleted;
            Deps.EventManager.GameSaved += OnGameSaved;
            Deps.EventManager.OnWaveFinished += OnWaveFinished;
            Deps.EventManager.EditorStarted += OnEditorStarted;

            recentMapsList?.Activate();
            // Re-read on every enable because the wave-end screen may have opened or closed while
            // the page was inactive.
            UpdateCanSaveStatus();
        }

        protected override void OnDisable() {
            base.OnDisable();
            Deps.EventManager.SaveDeleted -= OnSaveDeleted;
            Deps.EventManager.StopListening(Deps.EventManager.LevelStarted, OnLevelStarted);
            Deps.EventManager.MapDeleted -= OnMapDeleted;
            Deps.EventManager.GameSaved -= OnGameSaved;
            Deps.EventManager.OnWaveFinished -= OnWaveFinished;
            Deps.EventManager.EditorStarted -= OnEditorStarted;

            recentMapsList?.Deactivate();
        }

        private void OnDestroy() {
            Deps.EventManager.MapGameModeChanged -= OnMapGameModeChanged;
            Deps.EventManager.LevelSaved -= OnLevelSaved;
        }

        private void OnMapGameModeChanged() {
            mapDataChanged = true;
        }

        private void OnLevelSaved() {
            mapDataChanged = true;
        }

        protected override void OnUiUpdate() {
            base.OnUiUpdate();
            // Refresh clears queuedRefresh in its first step, so one coroutine starts per request
            // even though this runs on every tick.
            if (queuedRefresh && IsShown()) {
                StartCoroutine(Refresh());
            }

            if(shownMap == null) return;

            if (shownMap.SaveLoadPossible) {
                // Save is disabled while saving is not allowed and enabled again once it is; load,
                // disabled while a map without save/load was shown, is enabled again.
                if (saveButton.ButtonState == CustomButtonState.Disabled || !canSave) {
                    saveButton.ButtonState = canSave ? CustomButtonState.Default : CustomButtonState.Disabled;
                }

                if (loadButton.ButtonState == CustomButtonState.Disabled) {
                    loadButton.ButtonState = CustomButtonState.Default;
                }
            } else {
                // Maps without save/load support have both buttons forced to disabled on every
                // tick.
                saveButton.ButtonState = CustomButtonState.Disabled;
                loadButton.ButtonState = CustomButtonState.Disabled;
            }

            if (shownMap.Storage is not Storage.Unknown or Storage.Community)
            {
                if (restartButton.ButtonState == CustomButtonState.Disabled)
                {
                    restartButton.ButtonState = CustomButtonState.Default;
                }
            } else {
                restartButton.ButtonState = CustomButtonState.Disabled;
            }
        }

        protected override void OnShow() {
            base.OnShow();
            queuedRefresh = true;
        }

        public override void RefreshPage() {
            base.RefreshPage();
            queuedRefresh = true;
        }

        private IEnumerator Refresh() {
            queuedRefresh = false; //to ensure we do not call it multiple times per frame

            // Waits frame by frame until the game or the editor reports a loaded level, neither is
            // saving, and the active level is not being deleted, so the level and save read below
            // are settled.
            while ((Deps.GameController?.Loaded != true && Deps.EditorController?.Loaded != true) ||
                   (Deps.GameController?.Saving ?? false) ||
                   (Deps.EditorController?.SavingInProgress ?? false) || Deps.SceneController.ActiveLevelDeleted) {
                yield return null;
            }

            yield return null; //make sure LevelController.CurrentLevel is populated

            // The page may have been hidden during the wait; a hidden page is left untouched and
            // gets refreshed again on the next OnShow.
            if (!IsShown()) {
                yield break;
            }

            startSettings = Deps.LevelController.StartSettings;

            LevelDefinition activeLevel = Deps.LevelController.CurrentLevel?.LevelDefinition;
            SaveFile activeSavedGame = Deps.GameController?.LoadedSave;

            // With no running level, the page shows the map of the loaded save if storage still
            // has it, but never the save itself. Example: a save for map X is loaded and
            // CurrentLevel is null, which gives activeLevel = X's definition and activeSavedGame =
            // null.
            if (activeLevel == null) {
                noLevelLoaded = true;

                if (activeSavedGame != null) {
                    activeLevel = Deps.StorageController.GetLevelDefinition(activeSavedGame.LevelUuid);
                }

                activeSavedGame = null;
            } else {
                noLevelLoaded = false;
            }

            RefreshButtonsVisibility(activeLevel, activeSavedGame);

            // The rush-hour graph replaces recent maps and news only when a rush-hour level is
            // running in play mode after the first menu opening, the start settings are not a
            // rush-hour trial continuation, and the wave-end screen is closed.
            if (activeLevel != null && !Deps.MenuController.MenuOpenForFirstTime && !noLevelLoaded && activeLevel.ScoringModel == ScoringModel.RushHour &&
                Deps.CurrentMode == Game.Context.GameMode.Play && startSettings.ContinuationFlag != "RushHourTrial" && !Deps.UI.ModalDialog.IsWaveEndScreenOpened()) {
                rushHourProgressGraph.SetActiveWithCheck(true);
                recentMapsSection.SetActiveWithCheck(false);
                newsSection.SetActiveWithCheck(false);
            } else {
                rushHourProgressGraph.SetActiveWithCheck(false);
                recentMapsSection.SetActiveWithCheck(true);
                newsSection.SetActiveWithCheck(true);
            }

            // Both conditions together mean that neither a running level nor a loaded save's map
            // exists.
            if (noLevelLoaded && activeLevel == null) {
                SetEmptyItem();
            }

            // Skips the redraw when nothing changed. A null shownSave makes this test false, so a
            // map shown without a save is always passed on to SetItem, which repeats the check
            // with a null-aware Equals.
            if (!mapDataChanged && (shownMap?.Equals(activeLevel) ?? false) && (shownSave?.Equals(activeSavedGame) ?? false)) {
                yield break;
            }

            // A null activeLevel can only occur with noLevelLoaded set, so that case was already
            // handled by SetEmptyItem above.
            if (activeLevel != null) {
                SetItem(activeLevel, activeSavedGame);
            }

            mapDataChanged = false;
        }

        /// <summary>
        /// Sets the visibility of each action button from the mode, the scoring model, the start
        /// settings and the save state. It then marks one of continue, story or new game, in that
        /// priority, as attention-grabbing.
        /// </summary>
        private void RefreshButtonsVisibility(LevelDefinition activeLevel, SaveFile activeSavedGame) {
            LevelScript levelScript = Deps.LevelController.CurrentLevel?.LevelScript;

            // Visibility follows LevelController.SavingPossible; whether the button is enabled is
            // decided separately in OnUiUpdate.
            saveButton.gameObject.SetActive(Deps.LevelController.SavingPossible);
            
            // Restart appears only for a rush-hour map in play mode after the first menu opening,
            // and not when taking part in a contest.
            if (Deps.CurrentMode == Game.Context.GameMode.Play && !Deps.MenuController.MenuOpenForFirstTime && activeLevel != null && activeLevel.ScoringModel == ScoringModel.RushHour && !startSettings.ContestParticipation) {
                restartButton.gameObject.SetActive(true);
            } else {
                restartButton.gameObject.SetActive(false);
            }

            // Load appears for a known level when there is a save, when no level is running, or
            // when the shown map supports save/load. shownMap here still holds the previous
            // SetItem value, because Refresh calls this method before SetItem.
            if ((activeSavedGame != null || noLevelLoaded || (shownMap?.SaveLoadPossible ?? false)) && activeLevel != null ) {
                loadButton.gameObject.SetActive(true);
            } else {
                loadButton.gameObject.SetActive(false);
            }

            // Continue needs a save, or a started new game outside the first menu opening. It is
            // then shown when there is no level script, for economy maps, or for rush-hour and
            // score maps whose script is still running, so a finished rush-hour or score run hides
            // it.
            if (activeSavedGame != null || (Deps.LevelController.NewGameStarted && !Deps.MenuController.MenuOpenForFirstTime)) {
                if (levelScript == null || activeLevel.ScoringModel == ScoringModel.Economy || ((activeLevel.ScoringModel == ScoringModel.RushHour  || activeLevel.ScoringModel == ScoringModel.Score) && levelScript.Running)) {
                    continueButton.gameObject.SetActive(true);
                } else {
                    continueButton.gameObject.SetActive(false);
                }
            } else {
                continueButton.gameObject.SetActive(false);
            }
            
            // The story button appears only for the map with this uuid, a started new game and a
            // first-time player.
            if (activeLevel?.Uuid == "prague" && Deps.LevelController.NewGameStarted && PlayerSettings.IsFirstTimePlayer()) {
                startStoryButton.gameObject.SetActive(true);
            }
            else {
                startStoryButton.gameObject.SetActive(false);
            }

            // New game is hidden when the story button shows, when there is no level, or for
            // rush-hour maps unless the player takes part in a contest after the first opening.
            // The rush-hour part reduces to RushHour && (first opening || !ContestParticipation).
            if (startStoryButton.gameObject.activeSelf ||
                activeLevel == null || (activeLevel.ScoringModel == ScoringModel.RushHour &&
                                        (Deps.MenuController.MenuOpenForFirstTime || (!Deps.MenuController.MenuOpenForFirstTime && !startSettings.ContestParticipation )))) {
                newGameButton.gameObject.SetActive(false);
            } else {
                newGameButton.gameObject.SetActive(true);
            }

            // When continue or story leads, new game shrinks to an 80x80 square; it widens to
            // 200x80 only when it is the lead action.
            if (continueButton.gameObject.activeSelf) {
                continueButton.GrabAttention = true;
                startStoryButton.GrabAttention = false;
                newGameButton.GrabAttention = false;
                newGameButton.ChangeButtonSize(new Vector2(80f, 80f));
            } else {
                continueButton.GrabAttention = false;
                if (startStoryButton.gameObject.activeSelf) {
                    startStoryButton.GrabAttention = true;
                    newGameButton.GrabAttention = false;
                    newGameButton.ChangeButtonSize(new Vector2(80f, 80f));
                } else {
                    startStoryButton.GrabAttention = false;
                    newGameButton.GrabAttention = true;
                    newGameButton.ChangeButtonSize(new Vector2(200f, 80f));
                }
            }
        }

        /// <summary>
        /// The static Equals also matches two nulls, so an unchanged map/save pair without
        /// mapDataChanged makes this method a no-op.
        /// </summary>
        private void SetItem(LevelDefinition mapToShow, SaveFile latestSave) {
            if (!mapDataChanged && Equals(shownMap, mapToShow) && Equals(shownSave, latestSave)) {
                return;
            }

            shownMap = mapToShow;
            shownSave = latestSave;

            // Recent maps reappear unless Refresh gave their place to the rush-hour graph.
            recentMapsSection.SetActiveWithCheck(!rushHourProgressGraph.activeSelf);

            // The save card is shown only for a save that belongs to the shown map; otherwise the
            // plain map item stays visible and clickable. Alpha 0 together with raycasts and
            // interactivity turned off hides the map item behind the save card without
            // deactivating it.
            if (shownSave == null || shownMap.Uuid != shownSave.LevelUuid) {
                mapItemSave.gameObject.SetActive(false);
                mapItemGroup.alpha = 1f;
                mapItemGroup.blocksRaycasts = true;
                mapItemGroup.interactable = true;
            } else {
                mapItemSave.gameObject.SetActive(true);
                mapItemSave.SetItem(shownSave, false);
                mapItemGroup.alpha = 0f;
                mapItemGroup.blocksRaycasts = false;
                mapItemGroup.interactable = false;
            }

            SetMapInfoOnPage();

            newsBanner.SetActiveWithCheck(true);
            railRouteBanner.SetActiveWithCheck(false);
        }

        /// <summary>
        /// Clears the shown map and save, so a later SetItem with a level always redraws, and shows
        /// the empty map info with recent maps visible.
        /// </summary>
        private void SetEmptyItem() {
            shownMap = null;
            shownSave = null;

            recentMapsSection.SetActiveWithCheck(true);

            SetEmptyMapInfo();

            mapItemSave.gameObject.SetActive(false);
            mapItemGroup.alpha = 1f;
            mapItemGroup.blocksRaycasts = true;
            mapItemGroup.interactable = true;

            newsBanner.SetActiveWithCheck(true);
            railRouteBanner.SetActiveWithCheck(false);
        }

        /// <summary>
        /// The save, game, level, editor and map events only queue a refresh; the redraw itself
        /// waits for OnUiUpdate.
        /// </summary>
        private void OnSaveDeleted(SaveFile saveFile) {
            queuedRefresh = true;
        }

        private void OnGameSaved() {
            queuedRefresh = true;
        }

        private void OnLevelStarted(params object[] arg0) {
            queuedRefresh = true;
        }

        private void OnEditorStarted(LevelDefinition levelDefinition) {
            queuedRefresh = true;
        }

        private void OnMapDeleted(LevelDefinition deletedMap) {
            queuedRefresh = true;
        }

        /// <summary>
        /// Re-reads the save permission, which depends on whether the wave-end screen is open.
        /// </summary>
        private void OnWaveFinished(int waveOrdinal, bool wasFailed) {
            UpdateCanSaveStatus();
        }

        public void OnRecentMapsUpdated() {
            if (!recentMapsList.isActiveAndEnabled) {
                return;
            }

            // Recent maps are shown only while the graph is hidden and the list has at least one
            // active item.
            recentMapsSection.SetActiveWithCheck(!rushHourProgressGraph.activeSelf && recentMapsList.GetActiveItemsCount(true) > 0);
        }

        private void UpdateCanSaveStatus() {
            canSave = !Deps.UI.ModalDialog.IsWaveEndScreenOpened();
        }

        /// <summary>
        /// Picks the initial focus in the same priority as attention: continue, then story, then
        /// new game; returns null when none of them is active.
        /// </summary>
        public override GameObject GetCalculatedFirstSelected() {
            if (continueButton.isActiveAndEnabled) {
                return continueButton.gameObject;
            }

            if (startStoryButton.isActiveAndEnabled) {
                return startStoryButton.gameObject;
            }

            if (newGameButton.isActiveAndEnabled) {
                return newGameButton.gameObject;
            }

            return null;
        }

        public void DetailsClicked() {
            Deps.MenuController.GameMenu.ShowMapDetail(shownMap, startSettings);
            detailsButton.OnPointerExit(null);
        }

        /// <summary>
        /// Mismatches between the page and the running level or save are only logged, and the
        /// loaded game is resumed regardless. A null shownMap or shownSave yields null rather than
        /// false, so that case is not logged.
        /// </summary>
        public override void ContinueClicked() {
            if (shownMap?.Equals(Deps.LevelController.CurrentLevel.LevelDefinition) == false) {
                Debug.LogError("Current game does not match active level");
            }

            if (shownSave?.Equals(Deps.GameController.LoadedSave) == false) {
                Debug.LogError("Current save does not match active save");
            }

            Deps.SceneController.ResumeCurrentlyLoadedGame();
        }

        public void LoadClicked() {
            Deps.MenuController.GameMenu.ShowSaves(shownMap, startSettings);
        }

        public void SaveClicked() {
            // Passes the level controller's current start settings rather than the startSettings
            // field captured by Refresh.
            ModalDialogUiController.CreateCustom<SaveGameModal>()
                                   .Show(shownMap, Deps.LevelController.StartSettings);
        }

        public void RestartClicked() {
            Deps.GameController.RestartLevel();
        }

        public override void NewGameClicked() {
            base.NewGameClicked();
            Deps.MenuController.GameMenu.ShowNewGameSettings(shownMap, startSettings);
        }

        public override void ShowLeaderboard() {
            // The leaderboard opens with default settings, not with the current start settings.
            Deps.MenuController.GameMenu.ShowLeaderboard(shownMap, new DefaultSettings());
        }

        public void OpenDiscordClicked() {
            Deps.SocialLinks.OpenDiscord();
        }

        public void OpenTwitterClicked() {
            Deps.SocialLinks.OpenTwitter();
        }

        public void CreditsClicked() {
            Deps.MenuController.GameMenu.ShowCredits();
        }

        public void DataPrivacyClicked() {
            Deps.MenuController.GameMenu.ShowOptions(5);
        }
    }
}
