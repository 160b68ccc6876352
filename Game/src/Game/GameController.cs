/*
 * Runs a game session. Awake finds the scene's subsystem controllers and exposes them as
 * properties. Coroutines then drive each level lifecycle: new game, restart, load from save and
 * placeholder board. Each one clears Loaded (the placeholder path sets it instead) and goes
 * through ClearBoard before rebuilding. FixedUpdate, in Play mode once Loaded, ends finite levels
 * when no trains remain to dispatch and triggers timed autosaves and playtime storage.
 * SparseFixedUpdate tunes music intensity from moving trains and speed drops. The CurrentGameMode
 * setter compares the new mode with the last applied one to undo the old mode before entering the
 * new one. Saves run as coroutines that hold Saving true, which the wait-for-save and quit paths
 * poll.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using FMODUnity;
using Game.Achievements;
using Game.Board.Build;
using Game.Context;
using Game.Controller;
using Game.Decoration;
using Game.Hud;
using Game.Hud.InGame.PanelControllers;
using Game.Hud.Modals;
using Game.Level;
using static Game.Level.StorageController;
using Game.Railroad;
using Game.Schedule;
using Game.Score;
using Game.Story;
using Game.Tasks;
using Game.Time;
using Game.Train;
using InputControl;
using UnityEngine;
using UnityEngine.CrashReportHandler;
using Utils;
using Application = UnityEngine.Application;
using Object = UnityEngine.Object;
using Mode = Game.Context.GameMode;

namespace Game
{
    public class GameController : AbstractController, IGameController, IGameControllers
    {
        /// <summary>
        /// PlayerPrefs key for the accumulated play time in seconds, read and written by
        /// StorePlaytime.
        /// </summary>
        private const string TotalTimePref = "totalTime";
        private const string ScoreTimePref = "totalTime";
        
        #region Object properties

        /// <summary>
        /// Score component found by type in Awake; ClearBoard clears it, and FixedUpdate asks it
        /// for the victory screen on Score-model levels.
        /// </summary>
        [Header("Links")] 
        private Score.IncreasingScore increasingScore;
        public Score.IncreasingScore IncreasingScore => increasingScore;

        public ModalDialogUiController ModalDialog { get; private set; }

        /// <summary>
        /// Each controller property below is assigned once in Awake through FindObjectOfType, so
        /// one with no instance in the scene stays null.
        /// </summary>
        public ILevelController LevelController { get; private set; }
        public ITimeController TimeController { get; private set; }
        public TrainController TrainController { get; private set; }
        public ITrainSpawnController TrainSpawnController { get; private set; }
        public IRoutingController RoutingController { get; private set; }
        public BuyController BuyController { get; private set; }
        public ITimetable Timetable { get; private set; }
        public GameGrid GameGrid { get; private set; }
        public IInputController InputController { get; private set; }
        public ManualRoutingController ManualRoutingController { get; private set; }
        public IStorageController StorageController { get; private set; }
        public IInfoPanelsController InfoPanelsController { get; private set; }
        public IDecorationController DecorationController { get; private set; }
        public IWavesScore WavesScore { get; private set; }


        /// <summary>
        /// Resolves to the editor wallet in every mode except Play, so reads and ClearBoard's
        /// Disable act only on the wallet of the current mode.
        /// </summary>
        public Wallet Wallet => Deps.CurrentMode != Mode.Play ? EditorWalletInternal : PlayWalletInternal;

        /// <summary>
        /// Filled in Awake with the application version string.
        /// </summary>
        public TMPro.TextMeshProUGUI VersionText;
        public Wallet EditorWalletInternal;
        public Wallet PlayWalletInternal;
        public EventReference levelStartedSound;
        public Hud.SavingIndicator SavingIndicator;
        public Hud.SavedIndicator SavedIndicator;
        public LocalizationController LocalizationControllerInternal;

        /// <summary>
        /// Checked by CycleAutoSave and TimedAutoSave; Awake sets it to true whatever its
        /// serialized value was.
        /// </summary>
        public bool AutosaveEnabled;
        /// <summary>
        /// Seconds of Time.time between timed autosaves. It is also the step for playtime
        /// accounting: each StorePlaytime call adds exactly this many seconds.
        /// </summary>
        private const int AutoSaveInterval = 300;
        /// <summary>
        /// CycleAutoSave pushes the next timed autosave this far past a cycle save, e.g. a cycle
        /// save at Time.time 1000 moves the deadline to 1180 instead of 1300.
        /// </summary>
        private const int AutoSaveIntervalAfterCycle = 180;

        /// <summary>
        /// Gap between slide banners, used by ShowGameBanner and for the first deadline set in
        /// Awake.
        /// </summary>
        private const int BannerShowInterval = 300;

        private HintsController hintsController;
        public LocalizationController LocalizationController => LocalizationControllerInternal;
        public HintsController HintsController => hintsController;

        #endregion

        #region Logic properties

        /// <summary>
        /// Mode last applied by the setter; compared with the new value to decide what to tear
        /// down, and updated only after the mode-changed event has fired.
        /// </summary>
        private GameMode previousInteractionMode;
        private GameMode currentInteractionMode;

        public GameMode CurrentGameMode
        {
            get => currentInteractionMode;

            set
            {
                // Assigning the current mode again returns early, so no teardown runs and no event
                // fires.
                if (value == currentInteractionMode)
                {
                    return;
                }

                // Entering Building closes all menu buttons unless the switch comes straight from
                // Buying, in which case they stay as they are.
                if (value == GameMode.Building && currentInteractionMode != GameMode.Buying)
                {
                    Deps.UI.MenuButtonsController.CloseAll();
                }

                // Route us back to wherever we came from if we want to switch back
                currentInteractionMode = value;

                // The focus view is hidden whenever the previous mode was FocusView, whatever the
                // new mode is.
                if (previousInteractionMode == GameMode.FocusView)
                {
                    Deps.FocusViewController.HideView();
                }

                // Building and Buying each switch themselves on and switch the other off if it was
                // the previous mode. Any other target only runs BuildModeOff when leaving Building
                // or Buying, so Routing to FocusView does nothing here.
                switch (currentInteractionMode)
                {
                    case GameMode.Building:
                        BuildModeOn();
                        break;
                    case GameMode.Buying:
                        BuyModeOn();
                        break;
                    default:
                        if (previousInteractionMode == GameMode.Building || previousInteractionMode == GameMode.Buying)
                        {
                            BuildModeOff();
                        }

                        break;
                }

                // Fired after the mode handlers ran, so listeners see the new mode already
                // applied.
                Deps.EventManager.TriggerInteractionModeChanged();

                // Used to know which mode we have to go back to if we want to switch back
                previousInteractionMode = currentInteractionMode;
            }
        }

        /// <summary>
        /// Found in Awake and exposed through the TasksController property; ClearBoard clears it.
        /// </summary>
        private Tasks.TasksController tasksController;

        /// <summary>
        /// Title and body of the dialog shown by ShowNextLevelDialog.
        /// </summary>
        public Utils.CachedLocalizedString LsGreat;
        public Utils.CachedLocalizedString LsGoodJob;
        
        #endregion

        #region Autosave logic

        /// <summary>
        /// Time.time deadlines checked in FixedUpdate; each is moved forward only by the code that
        /// performs the matching action.
        /// </summary>
        private double nextAutoSave;
        private double nextPlayTimeSave;

        /// <summary>
        /// Deadline for the next slide banner, set in Awake and moved forward by ShowGameBanner.
        /// </summary>
        private double nextBannerShow;

        /// <summary>
        /// True when the board may hold changes that no save has. StartNewGameAsync autosaves first
        /// when it is set and saving is possible. Saving, loading and starting a new game clear it;
        /// restarting sets it.
        /// </summary>
        public bool StateMayDifferFromSaved { get; set; }

        #endregion

        public ITasksController TasksController => tasksController;

        
        #region Service locator property

        /// <summary>
        /// Static access through the context's dependency container, which may return a different
        /// object than this instance.
        /// </summary>
        public static IGameControllers Current => Ctx.Deps.GameControllers;

        #endregion

        /// <summary>
        /// False while a board is being torn down and rebuilt. FixedUpdate skips level-end checks
        /// and autosaves while it is false, and LoadGameAndWait polls it.
        /// </summary>
        public bool Loaded { get; set; }
        /// <summary>
        /// True for the whole run of SaveGameInBackground; Quit and SaveGameAndWaitAsync wait until
        /// it clears.
        /// </summary>
        public bool Saving { get; private set; }

        /// <summary>
        /// Save file the current board corresponds to. It is null after a new game or restart, null
        /// while a background save runs, and cleared when that file is deleted.
        /// </summary>
        public StorageController.SaveFile LoadedSave { get; private set; }

        /// <summary>
        /// Deps is handed to Ctx before anything else, because the rest of Awake and the mode
        /// setter read their dependencies through it.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            Ctx.ContextChanged(Deps);

            Timetable = FindObjectOfType<Timetable>();
            StorageController = FindObjectOfType<StorageController>();
            BuyController = FindObjectOfType<BuyController>();

            increasingScore = FindObjectOfType<IncreasingScore>();
            hintsController = FindObjectOfType<HintsController>();
            ManualRoutingController = FindObjectOfType<ManualRoutingController>();
            tasksController = FindObjectOfType<TasksController>();
            TrainController = FindObjectOfType<TrainController>();
            InputController = FindObjectOfType<InputController>();
            // The true argument includes inactive objects in the search, so the waves score is
            // found even when its object is disabled.
            WavesScore = FindObjectOfType<WavesScore>(true);

            DecorationController = FindObjectOfType<DecorationController>();
            TimeController = FindObjectOfType<TimeController>();
            TrainSpawnController = FindObjectOfType<TrainSpawnController>();
            GameGrid = FindObjectOfType<Board.Build.GameGrid>();
            ModalDialog = FindObjectOfType<ModalDialogUiController>();
            LevelController = FindObjectOfType<LevelController>();
            RoutingController = FindObjectOfType<RoutingController>();
            InfoPanelsController = FindObjectOfType<InfoPanelsController>();

            AutosaveEnabled = true;

            // Always start in routing mode by default
            CurrentGameMode = GameMode.Routing;

            VersionText.text = Deps.ApplicationVersion;


            // All three deadlines start one interval after Awake, e.g. Awake at Time.time 2 puts
            // the first autosave and playtime save at 302 and the first banner at 302.
            nextAutoSave = UnityEngine.Time.time + AutoSaveInterval;
            nextPlayTimeSave = UnityEngine.Time.time + AutoSaveInterval;
            nextBannerShow = UnityEngine.Time.time + BannerShowInterval; //this is here intentionally
        }

        /// <summary>
        /// Does nothing outside Play mode or before a board is loaded. Otherwise it checks for a
        /// finished level, then for due autosave and playtime saves.
        /// </summary>
        protected override void FixedUpdate()
        {
            base.FixedUpdate();

            if (Ctx.Deps.CurrentMode != Mode.Play)
            {
                return;
            }

            if (!Loaded)
            {
                return;
            }

            // A level counts as finished when it is not a tutorial, its script is running, it is
            // not endless and the timetable has no trains left to dispatch. Score-model levels
            // then get the victory screen; every other scoring model gets the simple next-level
            // dialog.
            if (LevelController.CurrentLevel != null)
            {
                // Check if level finished
                if (LevelController.CurrentLevel.LevelDefinition.Storage != Storage.Tutorial 
                    && LevelController.CurrentLevel.LevelScript.Running
                    && !LevelController.CurrentLevel.LevelDefinition.Endless 
                    && Timetable.TrainsToDispatchCount() == 0)
                {
                    LevelController.CurrentLevel.LevelScript.StopLevel();
                    if (LevelController.CurrentLevel.LevelDefinition.ScoringModel == ScoringModel.Score)
                    {
                        increasingScore.ShowVictoryScreen();
                    }
                    else
                    {
                        ShowNextLevelDialog();
                    }
                }
            }


            // Check if autosave needs to happen
            if (UnityEngine.Time.time > nextAutoSave)
            {
                // TimedAutoSave moves nextAutoSave only when it actually saves. While a save is
                // blocked, for example by paused time or a non-Routing mode, it is retried on
                // every fixed step.
                TimedAutoSave();
            }

            if (UnityEngine.Time.time > nextPlayTimeSave)
            {
                // StorePlaytime moves nextPlayTimeSave itself, so this fires once per interval.
                StorePlaytime();
            }
        }

        /// <summary>
        /// Running music intensity. SparseFixedUpdate keeps it between 0 and 5, while Interaction
        /// adds to it without a cap.
        /// </summary>
        private float musicIntensity;

        /// <summary>
        /// Music intensity is tuned only for running, non-tutorial levels with the RushHour or
        /// Economy scoring model; any other state leaves the value untouched.
        /// </summary>
        protected override void SparseFixedUpdate()
        {
            base.SparseFixedUpdate();

            if (LevelController.CurrentLevel == null)
            {
                return;
            }

            if (LevelController.CurrentLevel.LevelDefinition.Storage == Storage.Tutorial)
            {
                return;
            }

            if (!LevelController.CurrentLevel.LevelScript.Running)
            {
                return;
            }

            if (LevelController.CurrentLevel.LevelDefinition.ScoringModel != ScoringModel.RushHour
                && LevelController.CurrentLevel.LevelDefinition.ScoringModel != ScoringModel.Economy)
            {
                return;
            }
            
            // A speed drop flagged by TimeSpeedChanged lowers intensity by 2 with a floor of 0,
            // e.g. 3.1 becomes 1.1 and 1.5 becomes 0. The flag is consumed here, before any
            // train-based increase.
            if (timeSpeedReset)
            {
                musicIntensity -= 2;
                musicIntensity = System.Math.Max(musicIntensity, 0);
                timeSpeedReset = false;
            }
            else if (Ctx.Deps.GameControllers.TimeController.IsTimeRunning())
            {
                // While time runs, each on-board train with positive speed adds 0.002 per sparse
                // update, e.g. 10 moving trains add 0.02.
                var trainsOnboard = 0;
                foreach (var train in Deps.TrainRepository.Trains)
                {
                    if (train.OnBoard && train.CurrentSpeed > 0)
                    {
                        trainsOnboard++;
                    }
                }

                musicIntensity += 0.002f * trainsOnboard;
            }
            else
            {
                // With time stopped and no speed drop, the intensity is neither changed nor sent
                // again.
                return;
            }

            // Caps intensity at 5 before it is sent, e.g. 5.03 is sent as 5.
            musicIntensity = System.Math.Min(5, musicIntensity);

            Ctx.Deps.MusicController.SetIntensity(musicIntensity);
        }


        /// <summary>
        /// Each interaction adds 0.01 and pushes the new value straight away; the cap of 5 is
        /// applied only on the next sparse update.
        /// </summary>
        public void Interaction()
        {
            musicIntensity += 0.01f;
            Ctx.Deps.MusicController.SetIntensity(musicIntensity);
        }

        /// <summary>
        /// Adds one full interval of 300 seconds per call instead of measuring elapsed time, e.g. a
        /// stored 900 becomes 1200. A missing key starts from 0.
        /// </summary>
        private void StorePlaytime()
        {
            var total = 0;
            if (PlayerPrefs.HasKey(TotalTimePref))
            {
                total = PlayerPrefs.GetInt(TotalTimePref);
            }

            total += AutoSaveInterval;

            PlayerPrefs.SetInt(TotalTimePref, total);

            nextPlayTimeSave = UnityEngine.Time.time + AutoSaveInterval;
        }


        /// <summary>
        /// Expects a current level, since CurrentLevel is dereferenced before any null check.
        /// Unlike TimedAutoSave it does not require time to be running. It names the save after the
        /// level plus the wallet's current cycle, e.g. level "Harbor" in cycle 4 gives "Harbor #4".
        /// </summary>
        public void CycleAutoSave()
        {
            if (!AutosaveEnabled)
            {
                return;
            }

            if (!LevelController.CurrentLevel.LevelDefinition.SaveLoadPossible)
            {
                return;
            }

            if (CurrentGameMode != GameMode.Routing)
            {
                return;
            }

            nextAutoSave = UnityEngine.Time.time + AutoSaveIntervalAfterCycle;

            var definition = LevelController.CurrentLevel.LevelDefinition;
            var cyclePart = $"#{Ctx.Deps.GameControllers.Wallet.CurrentCycleBalance.Cycle}";
            ForceAutoSave($"{definition.Name} {cyclePart}");
        }

        /// <summary>
        /// Create an autosave
        /// </summary>
        private void TimedAutoSave()
        {
            // All four gates must pass: autosave enabled, time running, level allows save/load,
            // and Routing mode. Only then is the next deadline set 300 s ahead.
            if (!AutosaveEnabled)
            {
                return;
            }

            if (!TimeController.IsTimeRunning())
            {
                return;
            }

            if (!LevelController.CurrentLevel.LevelDefinition.SaveLoadPossible)
            {
                return;
            }

            if (CurrentGameMode != GameMode.Routing)
            {
                return;
            }

            nextAutoSave = UnityEngine.Time.time + AutoSaveInterval;
            ForceAutoSave();
        }


        /// <summary>
        /// Skips the autosave, time and mode gates; it does nothing only when no level is loaded or
        /// tests are active. A null or empty name falls back to the level name. The true flag makes
        /// SaveGame build an autosave file name and prune old autosaves.
        /// </summary>
        public void ForceAutoSave(string saveName = null)
        {
            if (LevelController.CurrentLevel == null)
            {
                return;
            }

            if (Deps.SceneController.TestsActive)
            {
                return;
            }

            var definition = LevelController.CurrentLevel.LevelDefinition;
            SaveGame(string.IsNullOrEmpty(saveName) ? definition.Name : saveName, true);
        }

        /// <summary>
        /// Shows a slide banner when the modal controller returns one, then schedules the next
        /// banner one interval ahead.
        /// </summary>
        private void ShowGameBanner()
        {
            ModalDialogUiController.CreateCustom<SlideBanner>()?.Show();

            nextBannerShow = UnityEngine.Time.time + BannerShowInterval;;
        }


        public void TrainCrashGameOver(ECrashType crashType, string train1, string collidedWith = null)
        {
            // Stopped doubles as the guard, so a second crash report while time is already stopped
            // is ignored and nothing is shown twice.
            if (TimeController.Stopped)
            {
                return;
            }

            // Stop the game
            TimeController.Stopped = true;

            // Retry from a save is offered only when the level allows save/load and at least one
            // save exists for this level and its start-settings discriminator.
            string lvlCode = StorageController.LevelDiscriminator(LevelController.StartSettings);
            bool saveLoadPossible = LevelController.CurrentLevel.LevelDefinition.SaveLoadPossible 
                                    && StorageController.HasSaves(LevelController.CurrentLevel.LevelDefinition, lvlCode);

            // RushHour levels show the crash on their victory screen, and all other models use the
            // game-over modal. The null-conditional call skips either one if it could not be
            // created.
            if (LevelController.CurrentLevel.LevelDefinition.ScoringModel == ScoringModel.RushHour)
            {
                ModalDialogUiController.CreateCustom<VictoryScreenRushHour>()?.ShowTrainCrashSequence(crashType, saveLoadPossible, train1, collidedWith);
            }
            else
            {
                ModalDialogUiController.CreateCustom<GameOverModal>()?.ShowGameOver(crashType, saveLoadPossible, train1, collidedWith);
            }
            // The achievement and the crash event follow the dialog, and both run even if no
            // dialog was created.
            Ctx.Deps.AchievementController.UnlockAchievement(AchievementController.AchievementIdentifier.TrainCrash);
            Deps.EventManager.TriggerTrainCrashed(train1, collidedWith);
        }

        public void LoadLastSave()
        {
            // Get the last saved file for the current level and reload it. If no saves exist (level did not
            // use save/load) restart the level using the current level settings.
            string levelDiscriminator = StorageController.LevelDiscriminator(LevelController.StartSettings);
            SceneController.Get().LoadSavedGame(StorageController.LastSave(LevelController.CurrentLevel.LevelDefinition, levelDiscriminator));
        }

        /// <summary>
        /// Topmost dialog whose only action returns to the main menu.
        /// </summary>
        private void ShowNextLevelDialog()
        {
            ModalDialogUiController.CreateTopmostModalDialog()
                .WithTitle(LsGreat)
                .WithText(LsGoodJob)
                .DefaultButton(() => { Deps.MenuController.ShowMainMenu(); }).Show();
        }

        private void ClearSelection()
        {
            RoutingController.ClearSelection(false);
        }

        private void HideDetailPanels()
        {
            Deps.ActiveDetailPanel.Hide();
        }

        /// <summary>
        /// While true, a finished new game or load marks the level as waiting instead of calling
        /// LevelStarted; ResumeLevelStart then completes the deferred start.
        /// </summary>
        public bool PauseLevelStart { get; private set; }

        public void PauseLevelStarting()
        {
            PauseLevelStart = true;
        }

        /// <summary>
        /// Clearing the flag is enough when nothing is waiting; otherwise the deferred start is
        /// finished in a coroutine.
        /// </summary>
        public void ResumeLevelStart()
        {
            PauseLevelStart = false;
            if (levelWaitingToStart)
            {
                StartCoroutine(ResumeLevelStartLate());    
            }
            
        }
        /// <summary>
        /// Runs the level script only if one exists and is not running. With a null script, null ==
        /// false is false, so that step is skipped. It then waits one frame before LevelStarted.
        /// </summary>
        private IEnumerator ResumeLevelStartLate()
        {
            if (LevelController.CurrentLevel != null)
            {
                if (LevelController.CurrentLevel.LevelScript?.Running == false)
                {
                    LevelController.CurrentLevel?.RunLevelScript();
                }
            }

            yield return null;

            LevelStarted();
        }

        /// <summary>
        /// Resets the start-pause state, records the given save as loaded and marks the board
        /// loaded and matching its save before clearing it. No level is built and LevelStarted is
        /// not called.
        /// </summary>
        public IEnumerator StartEmptyPlaceholderLevel(StorageController.SaveFile saveFile)
        {
            levelWaitingToStart = false;
            PauseLevelStart = false;
            LoadedSave = saveFile;


            Loaded = true;
            StateMayDifferFromSaved = false;

            yield return ClearBoard();
        }

        /// <summary>
        /// Saves the game
        /// 
        /// /// </summary>
        /// <param name="saveName"></param>
        public string SaveGame(string saveName = "", bool autoSave = false)
        {
            if (LevelController.CurrentLevel == null)
            {
                // No save when there is no level
                return null;
            }
            // Switch to Routing mode if we are in build mode
            if (CurrentGameMode == GameMode.Building)
            {
                Deps.GameButtons.DeactivateAll();
                CurrentGameMode = GameMode.Routing;
            }

            SavedGame savedGame = new SavedGame(null);
            // Cleared at once, before the background save completes, so the board counts as saved
            // from the moment the save starts.
            StateMayDifferFromSaved = false;

            // The caller's name becomes a full manual or autosave file name, used for the
            // screenshot path and the save, and returned.
            saveName = GetSaveName(saveName, autoSave);
            Deps.ScreenshotController.CaptureScreenshot(StorageController.GetScreenshotPath(saveName));
            // Starts the save without waiting, so SaveGame returns while the file is still being
            // written; SaveGameAndWait covers completion. This path never shows the fullscreen
            // indicator.
            StartCoroutine(SaveGameInBackground(saveName, savedGame, false, autoSave));

            // Manual saves also snapshot the player log when the player setting asks for it.
            if (!autoSave && PlayerSettings.HasSnapshotPlayerLog())
            {
                StartCoroutine(StorageController.SnapshotPlayerLog(saveName).AsIEnumerator());
            }

            return saveName;
        }

        /// <summary>
        /// All three overloads run SaveGameAndWaitAsync as a coroutine. An empty name falls back to
        /// the level name inside GetSaveName.
        /// </summary>
        public void SaveGameAndWait(Action<string> doAfterSave, bool fullscreenIndicator = false, bool autoSave = false)
        {
            StartCoroutine(SaveGameAndWaitAsync("", null, doAfterSave, fullscreenIndicator, autoSave));
        }

        public void SaveGameAndWait(string saveName, Action<string> doAfterSave, bool fullscreenIndicator = false, bool autoSave = false)
        {
            StartCoroutine(SaveGameAndWaitAsync(saveName, null, doAfterSave, fullscreenIndicator, autoSave));
        }

        public void SaveGameAndWait(string saveName, Action<string> doBeforeSave, Action<string> doAfterSave, bool fullscreenIndicator = false, bool autoSave = false)
        {
            StartCoroutine(SaveGameAndWaitAsync(saveName, doBeforeSave, doAfterSave, fullscreenIndicator, autoSave));
        }


        /// <summary>
        /// Unlike SaveGame, this saves nothing when the level disallows save/load, yet doAfterSave
        /// runs in every case, which requires it to be non-null. The autoSave flag only picks the
        /// file-name form; the background save runs as a manual save, so no pruning happens and the
        /// saved indicator shows.
        /// </summary>
        public IEnumerator SaveGameAndWaitAsync(string saveName, Action<string> doBeforeSave, Action<string> doAfterSave, bool fullscreenIndicator = false, bool autoSave = false)
        {
            // Do nothing if we have no level active
            if (LevelController.CurrentLevel != null && LevelController.CurrentLevel.LevelDefinition.SaveLoadPossible)
            {
                if (CurrentGameMode == GameMode.Building)
                {
                    Deps.GameButtons.DeactivateAll();
                    CurrentGameMode = GameMode.Routing;
                }

                saveName = GetSaveName(saveName, autoSave);
                // doBeforeSave receives the final file name before the screenshot is taken.
                doBeforeSave?.Invoke(saveName);
                var savedGame = new SavedGame(null);

                Deps.ScreenshotController.CaptureScreenshot(StorageController.GetScreenshotPath(saveName));

                yield return SaveGameInBackground(saveName, savedGame, fullscreenIndicator, false);

                // Also waits out a save started elsewhere that still holds Saving.
                while (Saving)
                {
                    yield return null;
                }
            }

            doAfterSave.Invoke(saveName);
        }

        /// <summary>
        /// Empty names become the level name. StorageController builds the result from the level
        /// UUID, the start-settings discriminator, the name and the current game time, in manual or
        /// autosave form.
        /// </summary>
        private string GetSaveName(string saveName, bool autoSave)
        {
            var definition = LevelController.CurrentLevel.LevelDefinition;

            if (string.IsNullOrEmpty(saveName))
            {
                saveName = definition.Name;
            }

            string lvlCode = StorageController.LevelDiscriminator(LevelController.StartSettings);

            if (!autoSave)
            {
                return StorageController.GetSaveFileName(definition.Uuid, lvlCode, saveName, TimeController.CurrentTime);
            }
            
            return StorageController.GetAutoSaveFileName(definition.Uuid, lvlCode, saveName, TimeController.CurrentTime);
        }

        /// <summary>
        /// LoadedSave is null from the start of the save until the written file is looked up again.
        /// </summary>
        private IEnumerator SaveGameInBackground(string saveName, SavedGame savedGame, bool fullscreenIndicator, bool autoSave)
        {
            Saving = true;
            LoadedSave = null;

            // The game became started by the user event if it was a new game
            LevelController.NewGameStarted = false;

            // Indicate saving
            SavingIndicator.Show(fullscreenIndicator);

            // Save in a separate task to preserve smooth visual behavior
            var saveTask = StorageController.Save(saveName, savedGame);


            // Waits on the storage task across frames instead of blocking the current one.
            yield return saveTask.AsIEnumerator();

            LoadedSave = StorageController.GetSaveFile(saveName);

            LevelDefinition levelDefinition = LevelController.CurrentLevel.LevelDefinition;
            
            //remove old autoSaves
            if (autoSave)
                yield return StorageController.PruneAutoSaves(levelDefinition);


            // Stop indication
            SavingIndicator.Hide();

            // Show saved indicator. Even if saving was disabled this is how the player knows his action
            // was registered.
            if (!autoSave)
            {
                SavedIndicator.Show();
            }
            // For levels with known storage, the last map action becomes "save" for waves and
            // timetable levels. Other levels change only if it was "finished"; otherwise it stays
            // as it is.
            if (levelDefinition.Storage != Storage.Unknown)
            {
                if (levelDefinition.LevelCategory == LevelCategory.Waves
                    || levelDefinition.LevelCategory == LevelCategory.Timetable
                    || PlayerSettings.GetLastMapAction(levelDefinition.Uuid) == "finished")
                { 
                    PlayerSettings.SetLastMapAction(levelDefinition.Uuid, "save");
                }
            }

            // Clearing Saving here releases WaitForSaveAndQuit and the wait loop in
            // SaveGameAndWaitAsync.
            Saving = false;
        }

        /// <summary>
        /// Starts the load without waiting. When mapStartSettings is given, it replaces the start
        /// settings after the save has loaded.
        /// </summary>
        public void LoadGame(StorageController.SaveFile saveFile, Level.IMapSettings mapStartSettings)
        {
            StartCoroutine(LoadSavedGameAsync(saveFile, mapStartSettings));
        }

        /// <summary>
        /// Loads without map start settings, so the start settings end up as whatever the loading
        /// code leaves in place after they are reset to defaults.
        /// </summary>
        public IEnumerator LoadGameAndWait(StorageController.SaveFile saveFile, Action<StorageController.SaveFile> doAfterLoad)
        {
            // Load the game
            yield return LoadSavedGameAsync(saveFile);

            // Wait until level is fully done
            while (!Loaded)
            {
                yield return null;
            }

            // Do something after loading was done
            doAfterLoad.Invoke(saveFile);
        }

        /// <summary>
        /// LoadedSave is set before the first yield and Loaded is cleared after it. The save is
        /// read before the board is cleared, and the start settings are reset to defaults and
        /// overwritten only after the save loads. LevelStarted is never called here; when starts
        /// are paused the level is only marked as waiting.
        /// </summary>
        private IEnumerator LoadSavedGameAsync(StorageController.SaveFile saveFile, Level.IMapSettings mapStartSettings = null)
        {
            LoadedSave = saveFile;
            yield return null;

            Loaded = false;
            var savedGame = StorageController.Load(saveFile);
            LevelController.StartSettings = new DefaultSettings();

            yield return ClearBoard();

            // Game time is zeroed before the saved state is applied.
            TimeController.TimeZero();
            Ctx.Deps.MusicController.MuteButMusic();

            // Load save enough, level file is null because saves contain everything. Pass in the
            // start settings because they contain things like the random seed even when loaded from a save.
            yield return savedGame.Load();
            if (mapStartSettings != null)
            {
                LevelController.StartSettings = mapStartSettings;
            }

            Loaded = true;
            StateMayDifferFromSaved = false;

            if (PauseLevelStart)
            {
                levelWaitingToStart = true;
            }

            yield return null;

            yield return new WaitForSeconds(1);
            // The mute from the start of loading is lifted one second after the load, followed by
            // the level-start sound.
            Ctx.Deps.MusicController.UnMuteButMusic();

            RuntimeManager.PlayOneShot(levelStartedSound);
        }

        /// <summary>
        /// The running script and narration stop at once, then the board is rebuilt behind the
        /// loader in a coroutine.
        /// </summary>
        public void RestartLevel()
        {
            LevelController.CurrentLevel?.LevelScript.StopLevel();
            Ctx.Deps.NarrationController.StopAllSounds();
            StartCoroutine(RestartLevelAsync());
        }

        /// <summary>
        /// Restarting ignores PauseLevelStart and always calls LevelStarted. It leaves LoadedSave
        /// null and StateMayDifferFromSaved true, since the restarted board matches no save.
        /// </summary>
        private IEnumerator RestartLevelAsync()
        {
            LoadedSave = null;
            yield return Deps.SceneController.ShowLoader();
            Loaded = false;
            yield return ClearBoard();

            yield return LevelController.RestartGame();

            Loaded = true;
            StateMayDifferFromSaved = true;

            LevelStarted();

            yield return Deps.SceneController.HideLoader();
            Deps.MenuController.HideMainMenu();
        }

        public void Quit()
        {
            StartCoroutine(WaitForSaveAndQuit());
        }

        /// <summary>
        /// Waits for any running save to clear Saving, then turns off exception capture for crash
        /// reports before quitting.
        /// </summary>
        private IEnumerator WaitForSaveAndQuit()
        {
            while (Saving)
            {
                yield return null;
            }

            CrashReportHandler.enableCaptureExceptions = false;            
            Application.Quit();
        }

        /// <summary>
        /// A null startSettings becomes DefaultSettings before the level definition is started.
        /// </summary>
        public void StartNewGame(Storage levelStorage, string uuid, MapStartSettings startSettings = null)
        {
            Debug.Log($"Starting new game: {levelStorage} / {uuid}");

            var levelDefinition = StorageController.GetLevelDefinition(levelStorage, uuid);

            if (startSettings == null)
            {
                startSettings = new DefaultSettings();
            }

            StartCoroutine(StartNewGameAsync(levelDefinition, startSettings));
        }


        /// <summary>
        /// Autosaves the current board first when saving is possible and state may differ.
        /// ForceAutoSave returns once its save coroutine has started, so that save runs alongside
        /// the steps below.
        /// </summary>
        public IEnumerator StartNewGameAsync(LevelDefinition levelDefinition, Level.IMapSettings settings = null)
        {
            if (LevelController.SavingPossible && StateMayDifferFromSaved)
            {
                ForceAutoSave();
            }

            LoadedSave = null;


            Loaded = false;

            yield return null;

            Ctx.Deps.MusicController.MuteButMusic();

            yield return ClearBoard();

            yield return LevelController.StartNewGame(levelDefinition, settings ?? new DefaultSettings());

            Loaded = true;
            StateMayDifferFromSaved = false;
            Ctx.Deps.MusicController.UnMuteButMusic();
            RuntimeManager.PlayOneShot(levelStartedSound);
            
            if (PauseLevelStart)
            {
                levelWaitingToStart = true;
            }
            else
            {
                LevelStarted();    
            }

            // Both deadlines restart one interval after the new game is running.
            nextAutoSave = UnityEngine.Time.time + AutoSaveInterval;
            nextPlayTimeSave = UnityEngine.Time.time + AutoSaveInterval;
        }

        /// <summary>
        /// Resets the subsystems below for a fresh board. It yields only while transport demands
        /// clear, so callers must run it as a coroutine. Null-conditional calls cover repositories
        /// that may be absent. The board-cleared event fires last, after all clearing and pool
        /// destruction.
        /// </summary>
        public IEnumerator ClearBoard()
        {

            Deps.UI.BottomBarController.Clear();
            Deps.OverlayController.Clear();

            Deps.EventManager.ClearTransient();
            Deps.GameButtons.DeactivateAll();

            TimeController.Clear();
            TasksController.Clear();
            Deps.StoryController.Clear();
            Deps.ConstructionController.Clear();
            Deps.GameBoard.ClearBoard();
            RoutingController.Clear();
            TrainController.Clear();
            Deps.TrainRepository.Clear();
            Deps.Interlocking.Clear();
            Timetable.Clear();
            Deps.NodeRepository?.Clear();
            Deps.ContractController.Clear();

            Deps.StationRepository?.Clear();
            Deps.WallRepository?.Clear();
            yield return Deps.TransportDemandsController.Clear();
            Deps.TopologyRepository.Clear();
            Deps.MusicController.Clear();

            ManualRoutingController.Clear();
            Deps.GameControllers.DecorationController.Clear();

            // Wallet resolves by mode, so only the wallet of the current mode is disabled.
            Wallet.Disable();
            increasingScore.Clear();
            Deps.NotificationController.Clear();
            Deps.NarrationController.Clear();
            GameGrid.Clear();
            BuyController.Clear();

            Deps.ResearchController.Reset();
            Deps.CameraController.ResetRaycast();

            Deps.InventoryController.Clear();
            Deps.WavesScore.Clear();
            Deps.PlaceableController.Clear();
            Deps.FocusViewController.Clear();
            Deps.InfoPanelsController.Clear();
            Deps.ContextActionController.Clear();

            HideDetailPanels();
            Deps.ActiveDetailPanel.Reset();

            Deps.IllustrationController.StopActiveIllustration();
            Deps.GameGrid.gameObject.SetActiveWithCheck(true);

            // Destroy any pooled objects
            var pools = FindObjectsOfType<Pool.ObjectPool>();
            foreach (var pool in pools)
            {
                Destroy(pool.gameObject);
            }

            Deps.SceneController.ClearTweens();

            Deps.EventManager.TriggerBoardClearedAction();
        }

        /// <summary>
        /// Going from Building to Buying runs the full build-mode exit first.
        /// </summary>
        private void BuyModeOn()
        {
            ClearSelection();

            if (previousInteractionMode == GameMode.Building)
            {
                SwitchFromBuildMode();
            }

            BuyController.SwitchToBuyMode();
        }

        /// <summary>
        /// Going from Buying to Building leaves buy mode before build mode is switched on.
        /// </summary>
        private void BuildModeOn()
        {
            ClearSelection();


            if (previousInteractionMode == GameMode.Buying)
            {
                BuyController.SwitchFromBuyMode();
            }

            SwitchToBuildMode();
        }

        /// <summary>
        /// Also leaves buy mode when that was the previous mode, then always runs the build-mode
        /// exit.
        /// </summary>
        private void BuildModeOff()
        {
            ClearSelection();

            if (previousInteractionMode == GameMode.Buying)
            {
                BuyController.SwitchFromBuyMode();
            }
            SwitchFromBuildMode();
        }

        /// <summary>
        /// Subscribes the save-deleted and speed-change handlers; OnDisable removes the same two.
        /// </summary>
        private void OnEnable()
        {
            Deps.EventManager.SaveDeleted += OnSaveDeleted;
            Deps.EventManager.TimeSpeedChanged += TimeSpeedChanged;
        }
        /// <summary>
        /// Starts at 0, so the first speed change is never treated as a drop.
        /// </summary>
        private float lastSpeedMultiplier;

        /// <summary>
        /// Only a decrease sets the flag, e.g. 4 to 2 does, while 2 to 4 or 2 to 2 does not. The
        /// last speed is updated either way.
        /// </summary>
        private void TimeSpeedChanged(int index, float newSpeed)
        {
            if (lastSpeedMultiplier > newSpeed)
            {
                timeSpeedReset = true;
            }
            
            lastSpeedMultiplier = newSpeed;
        }

        /// <summary>
        /// Set by TimeSpeedChanged and consumed by the next SparseFixedUpdate that gets past its
        /// level checks.
        /// </summary>
        private bool timeSpeedReset;
        
        private void OnDisable()
        {
            Deps.EventManager.SaveDeleted -= OnSaveDeleted;
            Deps.EventManager.TimeSpeedChanged -= TimeSpeedChanged;
        }

        /// <summary>
        /// Saves under the name "redeploy" as a manual save; the after-reload handler looks up a
        /// save file by the same name.
        /// </summary>
        private void OnBeforeAssemblyReload()
        {
            Debug.Log("Before Assembly Reload");

            SaveGame("redeploy", false);
        }

        private void OnAfterAssemblyReload()
        {
            // Load up the last save
            StartCoroutine(LoadSavedGameAsync(Deps.StorageController.GetSaveFile("redeploy")));

            Debug.Log("After Assembly Reload");
        }

        /// <summary>
        /// Clears LoadedSave only when the deleted file is the one the board came from.
        /// </summary>
        private void OnSaveDeleted(StorageController.SaveFile saveFile)
        {
            if (saveFile == LoadedSave)
            {
                LoadedSave = null;
            }
        }

        /// <summary>
        /// Set when a new game or load finishes while PauseLevelStart is true. ResumeLevelStart
        /// checks it, and LevelStarted clears it.
        /// </summary>
        private bool levelWaitingToStart;

        /// <summary>
        /// Clears both start-pause flags and resets the detail panel's default display. It then
        /// raises LevelStarted with the current level, clears the first-time-player flag and
        /// records the endless version.
        /// </summary>
        public void LevelStarted()
        {
            levelWaitingToStart = false;
            PauseLevelStart = false;

            Deps.ActiveDetailPanel.DefaultDisplayOfUselessDetails();


            Deps.EventManager.TriggerEvent(Deps.EventManager.LevelStarted, LevelController.CurrentLevel);

            if (PlayerSettings.IsFirstTimePlayer())
            {
                PlayerSettings.SetFirstTimePlayer(false);
            }

            StartCoroutine(TrackLastPlayedVersion());
        }

        /// <summary>
        /// Only Economy-model levels store the version, one frame after the start.
        /// </summary>
        private IEnumerator TrackLastPlayedVersion()
        {
            // This is specifically for Endless Mode
            if (LevelController.CurrentLevel.LevelDefinition.ScoringModel != ScoringModel.Economy)
            {
                yield break;
            }

            yield return null;
            PlayerSettings.SetLastPlayedEndlessVersion(Deps.ApplicationVersion);
        }

        /// <summary>
        /// Re-enables panning, leaves construction and turns build mode off on every node that has
        /// a board node. It then resets raycasting and the detail panel and builds a new
        /// interlocking before hiding the context panel and raising BuildModeOff.
        /// </summary>
        private void SwitchFromBuildMode()
        {
            Ctx.Deps.CameraController.BoardCamera.PannedDisabled = false;
            Deps.ConstructionController.ExitConstructionMode();
            Deps.NodeRepository.GetNodes().Select(node => node.BoardNode)
                .Where(node => ObjectUtils.NotNull(node) && node != null)
                .ForEach(node => { node.BuildModeOff(); });
            Deps.CameraController.ResetRaycast();

            Deps.ActiveDetailPanel.DefaultDisplayOfUselessDetails();

            Deps.PlaceableController.BuildModeOff();

            new InterlockingBuilder().Build();
            
            Deps.UI.ContextPanelController.HideContextPanel();
            
            Deps.EventManager.TriggerBuildModeOff();
        }

        /// <summary>
        /// Turns build mode on for every node with a board node, hides detail panels and points
        /// raycasts at the grid. It then enters construction mode and raises BuildModeOn last.
        /// </summary>
        private void SwitchToBuildMode()
        {
            Deps.NodeRepository.GetNodes().ForEach(node =>
            {
                if (node.BoardNode != null)
                {
                    node.BoardNode.BuildModeOn();
                }
            });

            HideDetailPanels();
            Deps.CameraController.SetRaycastForGrid();

            Deps.ActiveDetailPanel.HideUselessDetails();

            Deps.ConstructionController.EnterConstructionMode();
            Deps.PlaceableController.BuildModeOn();

            Deps.EventManager.TriggerBuildModeOn();
        }

        /// <summary>
        /// With a previous save in the start settings, that save is loaded and deleted once loading
        /// finishes. Coming from the editor reopens the last edited map, logging an error and
        /// stopping if there is none. Otherwise the empty placeholder level starts and the main
        /// menu shows.
        /// </summary>
        public static void ReturnBackToSave(GameController instance)
        {
            if (instance.LevelController.StartSettings.PreviousSave != null)
            {
                var previousSaveFile =
                    Ctx.Deps.StorageController.GetSaveFile(instance.LevelController.StartSettings.PreviousSave);
                instance.StartCoroutine(instance.LoadGameAndWait(previousSaveFile, (saveFile) =>
                    Ctx.Deps.StorageController.DeleteSave(saveFile)));
            }
            else
            {
                if (instance.LevelController.StartSettings.FromEditor)
                {
                    //we do not know which map was edited or what's the name, we know just the last edited map and that one is what editor is loading on show
                    var lastEditedMap = Ctx.Deps.StorageController.LastEdited();
                    if (lastEditedMap == null)
                    {
                        Debug.LogError("Returning to editor failed, last edited level not found");
                        return;
                    }
                    Ctx.Deps.SceneController.EditLevel(lastEditedMap);
                    Ctx.Deps.OverlayController.HideOverlay();
                }
                else
                {
                    Ctx.Deps.SceneController.StartEmptyPlaceholderLevel();
                    Ctx.Deps.MenuController.ShowMainMenu();
                }               
            }
        }

        public bool IsLoaded()
        {
            return Loaded;
        }

        public enum ECrashType
        {
            Collision = 0,
            Derailment = 1,
        }

        /// <summary>
        /// Interaction modes applied through CurrentGameMode; Awake starts in Routing.
        /// </summary>
        public enum GameMode
        {
            Routing = 0,
            Building = 1,
            Buying = 2,
            FocusView = 3,
        }
    }
}
