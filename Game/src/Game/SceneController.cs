/*
 * Boots the game once and then switches between play, editor and placeholder levels from a single
 * object that survives scene loads. Awake keeps one instance, applies frame settings, starts Steam
 * and analytics, then runs LoadFirstScene. LoadFirstScene loads the FMOD banks, activates the main
 * scene through Addressables and waits for the Controllers object. It then opens a level chosen
 * from command-line arguments, the newest save or edited map, or a default level. Every load
 * coroutine starts with SceneCleanup, which raises the additive Loader scene if it is not already
 * up and kills all tweens, and ends with HideLoader, which unloads it. Update pumps Steam
 * callbacks every frame.
 */
using DG.Tweening;
using FMODUnity;
using Game.Context;
using Game.Controller;
using Game.Hud;
using Game.Hud.Modals;
using Game.Level;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.CrashReportHandler;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.ResourceManagement.ResourceProviders;
using UnityEngine.Rendering.Universal;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Utils;
using Debug = UnityEngine.Debug;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;
using Steamworks;

namespace Game
{
    public class SceneController : MonoBehaviour
    {
        /// <summary>
        /// Set by the first Awake. Any later copy destroys itself, so this refers to the object
        /// kept alive with DontDestroyOnLoad.
        /// </summary>
        public static SceneController Instance;


        /// <summary>
        /// Just for editor purposes, the real bootstrapping scene to load is in Loader scene.
        /// </summary>
        public static string SceneToLoad = "Assets/Scenes/Main.unity";

        /// <summary>
        /// Set at the end of BootstrapMainScene, after the FMOD wait and the scene activation
        /// attempt, whether or not the scene load succeeded.
        /// </summary>
        public bool Bootstrapped { get; private set; }

        private const string MainScene = "Assets/Scenes/Main.unity";

        private HoverPanel hoverPanel;

        /// <summary>
        /// A total hack to override the scene to load from the Loader
        /// scene. Required because of its `DontDestroyOnLoad` usage.
        /// </summary>
        [HideInInspector] public string OverrideSceneToLoad;

        /// <summary>
        /// Looks the panel up lazily with FindObjectOfType and caches it. If none exists it returns
        /// null and searches again on the next call. Unity's null check also treats a destroyed
        /// panel as null, so the panel is found again after a scene change.
        /// </summary>
        public HoverPanel HoverPanel
        {
            get
            {
                if (hoverPanel != null)
                {
                    return hoverPanel;
                }

                FindHoverPanel();
                return hoverPanel;
            }
        }

        /// <summary>
        /// BootstrapMainScene loads these banks before it activates the main scene.
        /// </summary>
        [SerializeField] [FMODUnity.BankRef] public List<string> FmodBanks = new List<string>();

        /// <summary>
        /// Static because the static LoadLoaderScene sets it. SceneCleanup reads it so a second
        /// Loader scene is not stacked on the first.
        /// </summary>
        public static bool LoaderSceneActive { get; private set; }
        public bool TestsActive { get; set; }

        /// <summary>
        /// Set when the level being played is deleted, and cleared again by HideLoader.
        /// </summary>
        public bool ActiveLevelDeleted { get; private set; }

        /// <summary>
        /// Set by ReturnToMenuFromLoaderError and reset at the start of every LoadLoaderScene.
        /// </summary>
        public bool ErrorAbortedLoad { get; private set; }

        /// <summary>
        /// True only when a GoG controller is assigned and it reports being signed in.
        /// </summary>
        public bool GogOnlineServices => goGController != null && goGController.SignedIn;

        public ModController ModController;

        public GoGController goGController;

        private IControllers controllers;

        /// <summary>
        /// Passed as the discriminator to every save lookup and to the GetLastFinished query.
        /// </summary>
        private string discriminator;

        /// <summary>
        /// Settings for the first level. GetLatestSaveGameAndLevel resets them to DefaultSettings
        /// on every run.
        /// </summary>
        private MapStartSettings startSettings;

        /// <summary>
        /// Level definition that should be loaded when game starts.
        /// </summary>
        private LevelDefinition firstLevelToLoad;

        /// <summary>
        /// Save file that should be loaded when game starts, or null to start a new game instead.
        /// </summary>
        private StorageController.SaveFile firstSaveToLoad;

        /// <summary>
        /// Whether the first level should be opened in the editor, as requested by arguments.
        /// </summary>
        private bool editFirstLevel;

        /// <summary>
        /// Filled in LoadFirstScene after bootstrapping. GetArg and GetArgBool index into it, so
        /// they must not run before then.
        /// </summary>
        private string[] commandLineArgs;

        private void Awake()
        {
            if (Instance == null)
            {
                Instance = this;
                DontDestroyOnLoad(gameObject); // Keep this game object between scenes
            }
            else if (Instance != this)
            {
                Destroy(gameObject); // Destroy dupes
                return;
            }

            // Any value other than "Default" replaces the static SceneToLoad. BootstrapMainScene
            // loads that scene, and LoadFirstScene compares it with MainScene.
            if (OverrideSceneToLoad != "Default")
            {
                Debug.LogWarning($"Scene to load overridden from {SceneToLoad} to {OverrideSceneToLoad}, Undo this when running tests");
                SceneToLoad = OverrideSceneToLoad;
            }

            Debug.Log($"Game Version: {Application.version}");

            // Controllers may not exist yet at this point. FindControllers searches again after
            // the main scene is active, and ContextChanged receives whatever was found here,
            // possibly null.
            controllers = FindObjectOfType<Controllers>();
            Ctx.ContextChanged(controllers);

            SetFpsLimit(PlayerSettings.GetFpsLimit(), isVsync: PlayerSettings.GetVsync());
            // Exceptions are captured for crash reports only in non-debug builds.
            CrashReportHandler.enableCaptureExceptions = !Debug.isDebugBuild;

            uint appID = 1124180;

            // Runs before the Steam restart check. Outside the editor it removes steam_appid.txt
            // from the working directory and quits if the file cannot be removed.
            DeleteSteamAppID();

            var needRestart = SteamClient.RestartAppIfNecessary(appID);
            if (needRestart)
            {
                Debug.LogError("RestartAppIfNecessary returned false, exiting...");
                Application.Quit();
            }

            try
            { 
                // Update calls RunCallbacks for this client every frame. If Init throws, the error
                // is logged and the application is asked to quit.
                SteamClient.Init(appID, asyncCallbacks: true);
            }
            catch (Exception e)
            {
                Debug.LogError("Failed init of Steam Client, exiting...");
                Debug.LogException(e);
                Application.Quit();
            }

            // Analytics initialisation runs as its own coroutine next to LoadFirstScene.
            // AsIEnumerator adapts the value returned by Initialize so it can be yielded.
            StartCoroutine(controllers.AnalyticsController.Initialize().AsIEnumerator());

            StartCoroutine(LoadFirstScene());
        }

        /// <summary>
        /// Subscribed in LoadFirstScene. Only the deletion of the level that is currently loaded
        /// triggers a reload, which uses the startup selection again and shows the main menu first.
        /// </summary>
        private void OnMapDeleted(LevelDefinition deletedMap)
        {
            if (controllers.LevelController.CurrentLevel != null && controllers.LevelController.CurrentLevel.LevelDefinition.Equals(deletedMap))
            {
                ActiveLevelDeleted = true;
                StartCoroutine(LoadLatestSaveOrLevel());
            }
        }

        /// <summary>
        /// Coroutine to preload all needed addressable data to run the game
        /// </summary>
        IEnumerator LoadFirstScene()
        {
            // The order matters here. Arguments and Controllers are read only after the main scene
            // is active, and the MapDeleted subscription needs the controllers found just above
            // it.
            yield return BootstrapMainScene();

            commandLineArgs = GetCommandLineArgs();

            // Mods stay enabled unless the exact argument --disableMods appears anywhere on the
            // command line.
            ModController.enabled = !GetArgBool("--disableMods");

            yield return FindControllers();
            
            controllers.EventManager.MapDeleted += OnMapDeleted;

            // A level is chosen only when the bootstrapped scene is the main scene. For any other
            // scene nothing more is loaded here.
            if (SceneToLoad == MainScene)
            {
                if (TestsActive)
                {
                    controllers.MenuController.HideMainMenu();
                    controllers.OverlayController.HideFirstLoadImage();
                    yield break; // Test will load game by themself
                }

                yield return LoadLatestSaveOrLevel();

                // The welcome modal appears only after the first level has finished loading, and
                // only when player settings ask for the intro text. CreateCustom's result is
                // null-checked before Show is called.
                if (!TestsActive && PlayerSettings.ShouldShowIntroText()) { 
                    var modalDialogUiController = ModalDialogUiController.CreateCustom<MainWelcome>();
                    modalDialogUiController?.Show();
                }
            }
        }

        private IEnumerator BootstrapMainScene()
        {
            // The second argument to LoadBank also loads each bank's sample data, and the loop
            // below waits for that.
            foreach (var fmodBank in FmodBanks)
            {
                RuntimeManager.LoadBank(fmodBank, true);
            }

            Debug.Log($"Waiting for FMOD banks...");

            // Polls once per frame until no bank still has sample data loading.
            while (RuntimeManager.AnySampleDataLoading())
            {
                yield return null;
            }

            Debug.Log($"FMOD banks loaded.");

            // Preload game scene
            AsyncOperationHandle<SceneInstance> sceneLoadHandle =
                Addressables.LoadSceneAsync(SceneToLoad, LoadSceneMode.Single, false, 100);

            // Wait for addressables(map, mod, defaults) to load
            yield return sceneLoadHandle;
            // The scene was requested with activation deferred and priority 100, so its scripts
            // only wake after ActivateAsync. If the load fails, activation is skipped but
            // bootstrapping still completes.
            if (sceneLoadHandle.Status == AsyncOperationStatus.Succeeded)
            {
                // Activate game scene, to wake up all scene script and run start (and awake)
                yield return sceneLoadHandle.Result.ActivateAsync();
            }

            Debug.Log($"Starting the game.");

            Bootstrapped = true;
        }

        IEnumerator LoadLatestSaveOrLevel()
        {
            // The main menu is shown before the choice is made, so every branch below loads behind
            // it. Only the editor branch can hide it, and only when the editor was requested by
            // argument.
            controllers.MenuController.ShowMainMenu();

            yield return GetLatestSaveGameAndLevel();

            // For Waves and Timetable levels the save is resumed unless the level was finished
            // before and the last recorded map action is neither empty nor "save". For example, a
            // finished level whose last action was anything else starts an empty placeholder that
            // carries the save instead. Every other category resumes the save directly.
            if (firstSaveToLoad != null)
            {
                switch (firstLevelToLoad.LevelCategory)
                {
                    case LevelCategory.Waves:
                    case LevelCategory.Timetable:
                        {
                            var lastFinished = controllers.StorageController.GetLastFinished(firstLevelToLoad, discriminator);
                            var lastMapAction = PlayerSettings.GetLastMapAction(firstLevelToLoad.Uuid);
                            var hasNotFinishedMapLastTime = string.IsNullOrEmpty(lastMapAction) || lastMapAction == "save";
                            // Because of the first operand, this reduces to: never finished, or
                            // the last action was empty or "save".
                            if (!lastFinished.HasValue || (lastFinished.HasValue && hasNotFinishedMapLastTime))
                            {
                                // startWhenLoaded is false, so the save loads paused behind the
                                // main menu.
                                yield return LoadSavedGameCoroutine(firstSaveToLoad, false);
                            }
                            else
                            {
                                yield return StartEmptyPlaceholderLevelCoroutine(firstSaveToLoad);
                            }

                            break;
                        }

                    default:
                        yield return LoadSavedGameCoroutine(firstSaveToLoad, false);
                        break;
                }
            }
            else if (firstLevelToLoad.Editable || editFirstLevel)
            {
                // With no save, editable levels and --editor requests open in the editor.
                // editFirstLevel doubles as startWhenLoaded, so the menu is hidden only for an
                // --editor start.
                yield return EditLevelCoroutine(firstLevelToLoad, startSettings, editFirstLevel);
            }
            else
            {
                // Otherwise a fresh game is prepared but held paused until
                // ResumeCurrentlyLoadedGame runs.
                yield return StartNewGameWithoutReloadingSceneCoroutine(firstLevelToLoad, startSettings, false);
            }

            // Runs after whichever branch ran above.
            controllers.OverlayController.HideFirstLoadImage();
        }

        private IEnumerator GetLatestSaveGameAndLevel()
        {
            // Resets all three outputs first, so results from an earlier call, such as a reload
            // after a map deletion, do not leak into this one.
            firstLevelToLoad = null;
            firstSaveToLoad = null;
            editFirstLevel = false;

            startSettings = new DefaultSettings();

            // Override level to load from arguments - for example on start of game from exe file with started map editor
            var map = GetArg("--map");
            var save = GetArg("--save");
            var lastSave = GetArgBool("--lastSave");
            var editor = GetArgBool("--editor");
            // Arguments win only when --map has text and resolves to a level definition. Otherwise
            // selection falls through to the rules below.
            if (!string.IsNullOrWhiteSpace(map) && GetLatestSaveAndLevelFromArguments(map, save, lastSave, editor))
            {
                yield break;
            }

            // First-time players always get the "prague" level from main storage, with no save.
            if (PlayerSettings.IsFirstTimePlayer())
            {
                firstLevelToLoad = controllers.StorageController.GetLevelDefinition(Storage.Main, "prague");
                firstSaveToLoad = null;
                yield break;
            }

            var latestEditedMap = controllers.StorageController.LastEdited();
            Debug.Log($"Latest edited map: {latestEditedMap}");
            // The first save returned is treated as the latest.
            var latestSave = controllers.StorageController.GetSaves(
                discriminator: discriminator
            ).FirstOrDefault();
            // When the save's level uuid is exactly 10 characters long, this waits up to 15
            // seconds for the Steam fetch before resolving it. On timeout only a warning is logged
            // and the code continues.
            if (latestSave?.LevelUuid?.Length == 10)
            {
                yield return new WaitUntilWithTimeout(() => Ctx.Deps.UgcStorageController.IsFetchFinished(Storage.Steam), 15f);
                if (!Ctx.Deps.UgcStorageController.IsFetchFinished(Storage.Steam))
                {
                    Debug.LogWarning("Showing main menu without workshop items loaded. Can not load latest save");
                }
            }
            var latestLevelDefinition = controllers.StorageController.GetLevelDefinition(latestSave?.LevelUuid);

            // If the save's level no longer resolves, the first save whose level still exists is
            // used instead. When there is none, both stay null.
            if (latestLevelDefinition == null)
            {
                Debug.Log("Latest save's (" + latestSave?.FileName + ") map has been deleted, getting latest save for existing map");
                latestSave = controllers.StorageController.GetSaves(discriminator: discriminator).FirstOrDefault(save =>
                {
                    if (save == null || save.LevelUuid == null)
                    {
                        return false;
                    }

                    if (controllers.StorageController.GetLevelDefinition(save.LevelUuid) == null)
                    {
                        return false;
                    }

                    return true;
                }); // This could be null
                latestLevelDefinition = controllers.StorageController.GetLevelDefinition(latestSave?.LevelUuid);
            }

            Debug.Log($"Latest save: {latestSave?.FileName}");


            LevelDefinition latestTouchedMap;
            // The save wins when there is no edited map or the save was written after the map's
            // last edit. Otherwise the last edited map is chosen.
            if (latestSave != null &&
                (latestEditedMap == null || latestSave?.LastWriteTime > latestEditedMap?.LastWriteDateTime))
            {
                var latestStorage = latestLevelDefinition?.Storage;
                // For Steam or mod.io levels this waits up to 10 seconds for that storage's fetch
                // before resolving the level again from the save's uuid.
                if(latestStorage is Storage.Steam or Storage.ModIo)
                {
                    yield return new WaitUntilWithTimeout(() => controllers.UgcStorageController.IsFetchFinished(latestLevelDefinition.Storage), 10);
                }

                latestTouchedMap = controllers.StorageController.GetLevelDefinition(latestSave.LevelUuid);
                Debug.Log($"Latest touched map by latest save {latestSave.LevelUuid}: {latestTouchedMap}");
            }
            else
            {
                latestTouchedMap = latestEditedMap;
            }

            // When the chosen map is not the save's level, the newest save for that map replaces
            // it. That may be null, and then the map opens with no save.
            if (latestSave?.LevelUuid != latestTouchedMap?.Uuid)
                // If map was edited after latest save, load save of edited map instead
            {
                latestSave = controllers.StorageController.GetSaves(latestTouchedMap, discriminator).FirstOrDefault();
                Debug.Log($"Latest save reassigned to latest edited map {latestTouchedMap}: {latestSave}");
            }

            // With no chosen map, both selection paths have failed, so the tutorial level is the
            // fallback.
            if (latestTouchedMap != null)
            {
                firstLevelToLoad = latestTouchedMap;
                firstSaveToLoad = latestSave;
            }
            else
            {
                Debug.Log("No save or edited map found, defaulting to prague tutorial");
                firstLevelToLoad =
                    controllers.StorageController.GetLevelDefinition(Storage.Main,
                        "prague"); //Default to the tutorial if no latestTouchedMap or latestSave found
                firstSaveToLoad = null;
            }
        }

        /// <summary>
        /// An --editor start looks only in Community storage. Otherwise Main storage is tried
        /// first, then Community. It returns false only when no definition is found, leaving the
        /// fields as reset by the caller.
        /// </summary>
        private bool GetLatestSaveAndLevelFromArguments(string map, string save, bool lastSave, bool editor)
        {
            LevelDefinition levelDefinition;
            if (editor)
            {
                levelDefinition = controllers.StorageController.GetLevelDefinition(Storage.Community, map);
            }
            else
            {
                levelDefinition = controllers.StorageController.GetLevelDefinition(Storage.Main, map) ?? controllers.StorageController.GetLevelDefinition(Storage.Community, map);
            }

            if (levelDefinition == null)
            {
                return false;
            }

            firstLevelToLoad = levelDefinition;

            // --editor ignores any save arguments. An explicit --save takes priority over
            // --lastSave.
            if (editor)
            {
                // The caller opens firstLevelToLoad in the editor.
                editFirstLevel = true;
            }
            else if (save != null)
            {
                // The save is looked up by the given name. A null result means the level starts as
                // a new game.
                firstSaveToLoad = controllers.StorageController.GetSaveFile(save);
            }
            else if (lastSave)
            {
                // Only a non-null last save is taken, so a level without saves starts fresh.
                var saveFile = controllers.StorageController.LastSave(levelDefinition, null);
                if (saveFile != null)
                {
                    firstSaveToLoad = saveFile;
                }
            }

            return true;
        }

        public void ResumeCurrentlyLoadedGame()
        {
            // Releases a level start that was held by PauseLevelStarting, then hides the menu.
            controllers.GameController.ResumeLevelStart();
            controllers.MenuController.HideMainMenu();
        }

        void Update()
        {
            SteamClient.RunCallbacks();
        }

        private void OnDestroy()
        {
            // A duplicate destroyed in Awake never sets controllers and never becomes Instance, so
            // it skips both the unsubscribe and the Steam shutdown.
            if (controllers != null)
            {
                controllers.EventManager.MapDeleted -= OnMapDeleted;
            }

            if (Instance == this)
            {
                SteamClient.Shutdown();
            }
        }

        public string[] GetCommandLineArgs()
        {
            // The first element is the program path, so flag lookups simply never match it.
            return System.Environment.GetCommandLineArgs();
        }

        /// <summary>
        /// Uses an exact, case-sensitive match at any position.
        /// </summary>
        private bool GetArgBool(string name)
        {
            for (int i = 0; i < commandLineArgs.Length; i++)
            {
                if (commandLineArgs[i] == name)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns the element after the first match that has a following element. For example,
        /// with arguments game, --map, abc, GetArg("--map") gives "abc". If the name is the last
        /// element, or is absent, the result is null.
        /// </summary>
        private string GetArg(string name)
        {
            for (int i = 0; i < commandLineArgs.Length; i++)
            {
                if (commandLineArgs[i] == name)
                {
                    if (commandLineArgs.Length > i + 1)
                    {
                        return commandLineArgs[i + 1];
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Starts the game without filling the level with stuff right away
        /// </summary>
        public void StartEmptyPlaceholderLevel(StorageController.SaveFile saveFile = null)
        {
            StartCoroutine(StartEmptyPlaceholderLevelCoroutine(saveFile));
        }

        IEnumerator StartEmptyPlaceholderLevelCoroutine(StorageController.SaveFile saveFile)
        {
            Debug.Log("Loading empty level");
            // Cleanup raises the loader. HideLoader below takes it down after the placeholder
            // level starts.
            yield return SceneCleanup();

            controllers.CurrentMode = GameMode.Play;
            controllers.LevelController.ClearCurrentLevel();
            yield return controllers.GameController.StartEmptyPlaceholderLevel(saveFile);

            yield return HideLoader();
            // Frees assets that the previous level no longer references.
            yield return Resources.UnloadUnusedAssets();
        }

        /// <summary>
        /// Starts a new game without reloading the scene
        /// </summary>
        public void StartNewGameWithoutReloadingScene(string customLevelString, IMapSettings settings,
            bool startWhenLoaded = true)
        {
            // When parsing fails, the method returns before any cleanup or loader, so nothing
            // visible changes.
            Level.Level level = customLevelString.MapStringToLevel();
            if (level == null)
            {
                return;
            }

            // Passing the parsed level skips the download and storage checks in the coroutine.
            StartCoroutine(StartNewGameWithoutReloadingSceneCoroutine(level.LevelDefinition, settings, startWhenLoaded, level));
        }

        public void StartNewGameWithoutReloadingScene(LevelDefinition levelDefinition, IMapSettings settings,
            bool startWhenLoaded = true)
        {
            StartCoroutine(StartNewGameWithoutReloadingSceneCoroutine(levelDefinition, settings, startWhenLoaded));
        }

        IEnumerator StartNewGameWithoutReloadingSceneCoroutine(LevelDefinition levelDefinition, IMapSettings settings,
            bool startWhenLoaded = true, Level.Level level = null)
        {
            Debug.Log("Loading new game");
            yield return SceneCleanup();
            controllers.CurrentMode = GameMode.Play;

            // Only a definition arriving without a parsed Level goes through the storage checks.
            if (level == null)
            {
                // A level missing from storage is subscribed to and downloaded through Steam, with
                // a 30-second limit. A timeout, a task that did not run to completion, or a false
                // result shows the loader's error and stops here, leaving the loader up.
                if (!controllers.StorageController.HasLevel(levelDefinition))
                {
                    var levelUuid = levelDefinition.Uuid;
                    var subscribeAndDownloadTask = controllers.SteamController.SubscribeAndDownload(levelUuid, progress => { });

                    var waitForDownload = new WaitUntilWithTimeout(() => subscribeAndDownloadTask.IsCompleted, 30);
                    yield return waitForDownload;
                    if (waitForDownload.TimedOut)
                    {
                        Debug.LogError($"Waiting for level {levelUuid} download timed out");
                        ShowLoadingError();
                        yield break;
                    }

                    if (subscribeAndDownloadTask.Status != TaskStatus.RanToCompletion || !subscribeAndDownloadTask.Result)
                    {
                        Debug.LogError($"Unable to download map {levelUuid}");
                        ShowLoadingError();
                        yield break;
                    }

                    // Make sure that the level exists in memory through the steam controller
                    if(!ulong.TryParse(levelUuid, out var levelFileId))
                    {
                        ShowLoadingError();
                        yield break;
                    }

                    // After the download, this waits up to 30 more seconds for the Steam fetch so
                    // the level can be resolved from storage.
                    var waitForFetch = new WaitUntilWithTimeout(() => controllers.UgcStorageController.IsFetchFinished(Storage.Steam), 30);
                    yield return waitForFetch;
                    if (waitForFetch.TimedOut)
                    {
                        Debug.LogError($"Waiting for level {levelUuid} fetch timed out");
                        ShowLoadingError();
                        yield break;
                    }
                }

                // Fix for first played level being a daily challenge and later uploaded can't be played
                if(!controllers.StorageController.HasLevel(levelDefinition.Storage, levelDefinition))
                {
                    // If the custom map was not found then look in the other storage systems for it
                    // We can only get daily challenge levels from steam - other storage systems should throw if it can't be found
                    controllers.StorageController.DetermineStorage(levelDefinition);
                }
            }

            yield return null;

            // Pausing before StartNewGameAsync lets the level load fully without beginning play.
            if (!startWhenLoaded)
            {
                controllers.GameController.PauseLevelStarting();
            }

            yield return controllers.GameController.StartNewGameAsync(levelDefinition, settings);
            
            // Waits until the game controller reports Loaded before resuming or hiding the loader.
            yield return new WaitUntil(() => controllers.GameController.Loaded);

            if (startWhenLoaded)
            {
                ResumeCurrentlyLoadedGame();
            }

            // In this path the game resumes before the loader is hidden.
            yield return HideLoader();
            yield return Resources.UnloadUnusedAssets();
        }

        /// <summary>
        /// Starts level from a saved game, creating new scene for it.
        /// </summary>
        public void LoadSavedGame(StorageController.SaveFile saveFile)
        {
            StartCoroutine(LoadSavedGameCoroutine(saveFile));
        }

        IEnumerator LoadSavedGameCoroutine(StorageController.SaveFile saveFile, bool startWhenLoaded = true)
        {
            Debug.Log("Loading saved game");
            yield return SceneCleanup();

            controllers.CurrentMode = GameMode.Play;

            // As with new games, a load that should not start is paused before it begins.
            if (!startWhenLoaded)
            {
                controllers.GameController.PauseLevelStarting();
            }

            // The progress callback is ignored. The coroutine continues only once the save has
            // loaded.
            yield return controllers.GameController.LoadGameAndWait(saveFile, s => { });
            if (startWhenLoaded)
            {
                controllers.MenuController.HideMainMenu();
            }

            yield return HideLoader();
            yield return Resources.UnloadUnusedAssets();

            // In this path the game resumes after the loader has been hidden, the reverse of the
            // new-game order.
            if (startWhenLoaded)
            {
                ResumeCurrentlyLoadedGame();
            }
        }

        /// <summary>
        /// Loads a save received from the host; like LoadSavedGameCoroutine, but from memory.
        /// </summary>
        public IEnumerator LoadSavedGameInMultiplayer(SavedGame savedGame)
        {
            yield return SceneCleanup();

            controllers.CurrentMode = GameMode.Play;
            // Loaded stays false while the board is cleared and the save is applied, and is set
            // back to true once the save has loaded.
            controllers.GameController.Loaded = false;
            controllers.LevelController.StartSettings = new DefaultSettings();
            yield return controllers.GameController.ClearBoard();
            yield return savedGame.Load();
            controllers.GameController.Loaded = true;
            // Marks the freshly loaded state as matching the save it came from.
            controllers.GameController.StateMayDifferFromSaved = false;

            controllers.MenuController.HideMainMenu();
            yield return HideLoader();
            // Unlike the file-based load, this always hides the menu and resumes, and it does not
            // unload unused assets.
            ResumeCurrentlyLoadedGame();
        }

        /// <summary>
        /// Opens editor with existing level definition data. 
        /// </summary>
        public void EditLevel(LevelDefinition levelDefinition = null, IMapSettings startSettings = null)
        {
            // With no definition, the coroutine creates a new map instead of editing one.
            StartCoroutine(EditLevelCoroutine(levelDefinition, startSettings));
        }

        IEnumerator EditLevelCoroutine(LevelDefinition levelDefinition, IMapSettings startSettings, bool startWhenLoaded = true)
        {
            Debug.Log("Loading level to edit");
            yield return SceneCleanup();

            controllers.CurrentMode = GameMode.Editor;
            // An existing level is edited only after the current level and the editor state have
            // been cleared.
            if (levelDefinition != null)
            {
                controllers.LevelController.ClearCurrentLevel();
                yield return controllers.EditorController.Clear();
                yield return controllers.EditorController.EditLevel(levelDefinition, startSettings);
            }
            else
            {
                yield return controllers.EditorController.NewMap();
            }

            // Polls once per frame until the editor controller reports it has loaded.
            while (!controllers.EditorController.Loaded)
            {
                yield return null;
            }

            if (startWhenLoaded)
            {
                controllers.MenuController.HideMainMenu();
            }

            yield return HideLoader();
            yield return Resources.UnloadUnusedAssets();
        }

        public IEnumerator ShowLoader()
        {
            yield return LoadLoaderScene();
        }

        /// <summary>
        /// Static, so it reaches the instance through Ctx.Deps to reset ErrorAbortedLoad. The
        /// Loader scene is added additively with immediate activation, followed by a fixed
        /// half-second wait.
        /// </summary>
        private static IEnumerator LoadLoaderScene()
        {
            Ctx.Deps.SceneController.ErrorAbortedLoad = false;
            LoaderSceneActive = true;
            AsyncOperationHandle<SceneInstance> loaderSceneLoad =
                Addressables.LoadSceneAsync("Assets/Scenes/Loader.unity", LoadSceneMode.Additive, true, 100);
            yield return loaderSceneLoad;
            yield return new WaitForSeconds(0.5f);

        }

        public IEnumerator HideLoader()
        {
            // If no LoaderController is found, an error is logged but the flags are still cleared
            // and the "Loader" scene is still unloaded by name.
            LoaderController loaderController = FindObjectOfType<LoaderController>();
            if (loaderController != null)
            {
                yield return loaderController.HideLoader();
            }
            else
            {
                Debug.LogError("Could not find loaderController to wait on");
            }
            LoaderSceneActive = false;
            ActiveLevelDeleted = false;
            yield return SceneManager.UnloadSceneAsync("Loader");
        }

        private void ShowLoadingError()
        {
            // Expects a LoaderController in the loaded scenes. In this class it is called only
            // after SceneCleanup has raised the Loader scene.
            FindObjectOfType<LoaderController>().ShowError();
        }

        public void ReturnToMenuFromLoaderError()
        {
            // The flag survives the placeholder load. Its SceneCleanup sees LoaderSceneActive
            // still true, so LoadLoaderScene, which would reset the flag, does not run.
            ErrorAbortedLoad = true;
            // Stops every coroutine on this object, including the pending load, before the
            // placeholder level starts.
            StopAllCoroutines();
            StartEmptyPlaceholderLevel();
            controllers.MenuController.ShowMainMenu();
        }

        private void DeleteSteamAppID()
        {
            // Skipped in the editor. The path is relative, so the file is looked for in the
            // current working directory.
            if (Application.isEditor) return;

            if (File.Exists("steam_appid.txt"))
            {
                try { File.Delete("steam_appid.txt"); }
                catch (Exception e) { Debug.Log(e.Message); }
                // Checks again after a delete that may have failed quietly, and quits if the file
                // is still there.
                if (File.Exists("steam_appid.txt"))
                {
                    Debug.LogError("Cannot delete steam_appid.txt. Quitting...");
                    Application.Quit();
                }
            }
        }

        private void FindHoverPanel()
        {
            hoverPanel = FindObjectOfType<HoverPanel>();
        }

        /// <summary>
        /// Sets controllers to null and then polls once per frame until a Controllers object
        /// exists, with no timeout.
        /// </summary>
        private IEnumerator FindControllers()
        {
            controllers = null;
            while (controllers == null)
            {
                controllers = FindObjectOfType<Controllers>();
                yield return null;
            }
        }

        public static SceneController Get()
        {
            // Goes through the dependency context rather than the static Instance.
            return Ctx.Deps.SceneController;
        }

        public void SetFpsLimit(int fpsLimit, bool isVsync)
        {
            // A limit of zero or enabled vsync falls back to the display's refresh rate. For
            // example, a limit of 0 on a 144 Hz display targets 144, and with vsync on, vSyncCount
            // becomes 1.
            if (fpsLimit == 0 || isVsync)
            {
                fpsLimit = Screen.currentResolution.refreshRate;
            }

            Application.targetFrameRate = fpsLimit;
            QualitySettings.vSyncCount = isVsync ? 1 : 0;
        }

        private void ResetMusicController()
        {
            // Both calls are skipped when no MusicController instance exists.
            MusicController.Instance?.ClearIntensityOverride();
            MusicController.Instance?.SetIntensity(0);
        }

        public IEnumerator ClearTweens()
        {
            // Playing tweens are completed with their callbacks before everything is killed, so
            // their final states and callbacks still apply.
            DOTween.PlayingTweens()?.ForEach(delegate (Tween Tween) { Tween.Complete(true); });
            Debug.Log("Killing tweens: " + DOTween.KillAll());
            DG.Tweening.DOTween.ClearCachedTweens();
            // Tells listeners that every tween has been killed and the cache cleared.
            controllers.EventManager.TriggerTweensKilled();
            yield return null;
        }

        private IEnumerator SceneCleanup()
        {
            // Clears input navigation and the highlighter before the old level's objects go away.
            Ctx.Deps.InputController.SetNavigationIfActive(null);
            Ctx.Deps.InputController.StashHighlighter();

            controllers.IllustrationController.StopActiveIllustration();
            ResetMusicController();
            yield return null; // Yield null to let other systems stop using systems from last use.

            // Loads the Loader scene only when it is not already up, for example after
            // ReturnToMenuFromLoaderError.
            if (!LoaderSceneActive)
            {
                yield return LoadLoaderScene();
            }

            yield return ClearTweens();
        }
    }
}
