/*
 * Captures a serializable snapshot of the running game by reading each subsystem from the shared
 * Ctx.Deps context into a nested per-subsystem saved type, and later replays those snapshots
 * through a coroutine. The public constructor always captures the board, repositories, level,
 * trains, timetable, research, inventory, placeables and contracts; outside Play mode it stops
 * there and marks the snapshot as a map. Load restores in phases: grid and repository items, then
 * the level, then repository state and board placement, then either the map-only tail or the
 * play-only controllers. After the play branch it adds version-dependent upgrades, and its finally
 * block starts the level for play snapshots. LevelString and the Extract methods read stored data
 * without running Load.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Game.Context;
using Game.Contract;
using Game.Decoration;
using Game.Hud;
using Game.Hud.InGame.PanelControllers;
using Game.Level;
using Game.Placeables;
using Game.Railroad;
using Game.Schedule;
using Game.Score;
using Game.Story;
using Game.Tasks;
using Game.Time;
using Utils;

namespace Game
{
    /// <summary>
    /// Instances are persisted by the serializer field by field, so the readonly fields below are
    /// the saved data; they are assigned only in the constructors.
    /// </summary>
    [Serializable]
    public class SavedGame
    {
        /// <summary>
        /// Copied from the running application at capture time; Load writes it back onto LoadedSave
        /// so the version comparisons at the end of Load test the save's version, not the current
        /// one.
        /// </summary>
        private readonly string gameVersion;
        /// <summary>
        /// True when the snapshot was taken outside Play mode; it selects the short branch in Load
        /// and keeps the finally block from calling LevelStarted.
        /// </summary>
        private readonly bool savedMap;
        private readonly Board.Build.GameGrid.SavedGameGrid savedGameGrid;
        /// <summary>
        /// Load calls this one without a null-conditional, unlike most siblings, so a snapshot must
        /// carry it.
        /// </summary>
        public readonly NodeRepository.SavedNodeRepository savedNodeRepository;
        private readonly StationRepository.SavedStationRepository savedStationRepository;
        private readonly WallRepository.SavedWallRepository savedWallRepository;
        private readonly TopologyRepository.SavedTopologyRepository savedTopologyRepository;
        private readonly TrainController.SavedTrainController savedTrainController;
        private readonly LevelController.SavedLevelController savedLevelController;
        public readonly ContractController.SavedContractController savedContractController;
        private readonly TimeController.SavedTimeController savedTimeController;
        private readonly Timetable.SavedTimetable savedTimetable;
        private readonly BuyController.SavedBuyController savedBuyController;
        public readonly TrainRepository.SavedTrainRepository savedTrainRepository;
        private readonly BoardCamera.SavedBoardCamera savedBoardCamera;
        private readonly ResearchController.SavedResearchController savedResearchController;
        private readonly Level.SavedLevel savedLevel;
        private readonly SavedDecorationController savedDecorationController;
        private readonly Hud.Notification.NotificationController.SavedNotificationController savedNotificationController;
        private readonly Narrations.NarrationController.SavedNarrationController savedNarrationController;
        private readonly HintsController.SavedHintsController hintsController;
        private readonly TasksController.SavedTaskController savedTaskController;
        private readonly StoryController.SavedStoryController savedStoryController;
        private readonly Hud.Detail.Overview.OverviewPanel.SavedOverviewPanel savedOverviewPanel;
        private readonly InventoryController.SavedInventoryController savedInventoryController;
        private readonly Interlocking.SavedInterlocking savedInterlocking;
        private readonly InterfaceController.SavedInterfaceController savedInterfaceController;
        private readonly WavesScore.SavedWavesScore savedWavesScore;
        private readonly IllustrationController.SavedIllustrationController savedIllustrationController;
        private readonly PlaceableController.SavedPlaceableController savedPlaceableController;
        private readonly InfoPanelsController.SavedInfoPanelsController savedInfoPanelsController;
        private readonly FocusViewController.SavedFocusViewController savedFocusViewController;

        /// <summary>
        /// Leaves every field at its default: savedMap is false and every snapshot reference is
        /// null.
        /// </summary>
        private SavedGame()
        { }

        /// <summary>
        /// The argument is ignored; all state comes from Ctx.Deps. The "as" casts pass null to a
        /// nested constructor when the dependency is not of the concrete type.
        /// </summary>
        public SavedGame(object unused)
        {
            gameVersion = Ctx.Deps.ApplicationVersion;
            savedGameGrid = new Board.Build.GameGrid.SavedGameGrid(Ctx.Deps.GameGrid);
            savedStationRepository = new StationRepository.SavedStationRepository(Ctx.Deps.StationRepository);
            savedNodeRepository = new NodeRepository.SavedNodeRepository(Ctx.Deps.NodeRepository as NodeRepository);
            savedWallRepository = new WallRepository.SavedWallRepository(Ctx.Deps.WallRepository as WallRepository);
            savedTopologyRepository = new TopologyRepository.SavedTopologyRepository(Ctx.Deps.TopologyRepository);
            savedLevelController = new LevelController.SavedLevelController(Ctx.Deps.LevelController as LevelController);
            savedTrainRepository = new TrainRepository.SavedTrainRepository(Ctx.Deps.TrainRepository as TrainRepository);
            savedTimetable = new Timetable.SavedTimetable((Timetable)Ctx.Deps.Timetable);
            savedResearchController = new ResearchController.SavedResearchController(Ctx.Deps.ResearchController);
            savedInventoryController = new InventoryController.SavedInventoryController(Ctx.Deps.InventoryController as InventoryController);
            savedPlaceableController = new PlaceableController.SavedPlaceableController(Ctx.Deps.PlaceableController as PlaceableController);
            savedContractController = new ContractController.SavedContractController(Ctx.Deps.ContractController as ContractController);

            // In any mode other than Play only the twelve snapshots above exist; every play-only
            // field below stays null and savedMap marks the snapshot as a map.
            if (Ctx.Deps.CurrentMode != GameMode.Play)
            {
                savedMap = true;
                return;
            }

            // Play-only snapshots: controllers, camera, HUD panels, story, score and interlocking
            // state that a bare map does not carry.
            hintsController = new HintsController.SavedHintsController(Ctx.Deps.GameControllers.HintsController);
            savedTimeController = new TimeController.SavedTimeController(Ctx.Deps.GameControllers.TimeController as TimeController);
            savedTrainController = new TrainController.SavedTrainController(Ctx.Deps.GameControllers.TrainController);
            savedLevel = new Level.SavedLevel(Ctx.Deps.LevelController.CurrentLevel);
            savedBuyController = new BuyController.SavedBuyController(Ctx.Deps.GameControllers.BuyController);
            savedBoardCamera = new BoardCamera.SavedBoardCamera(Ctx.Deps.CameraController.BoardCamera);
            savedDecorationController = new SavedDecorationController(Ctx.Deps.GameControllers.DecorationController as DecorationController);
            savedNotificationController = new Hud.Notification.NotificationController.SavedNotificationController(Ctx.Deps.NotificationController);
            savedNarrationController = new Narrations.NarrationController.SavedNarrationController(Ctx.Deps.NarrationController);
            savedOverviewPanel = new Hud.Detail.Overview.OverviewPanel.SavedOverviewPanel(Ctx.Deps.ActiveDetailPanel.OverviewPanel);
            savedTaskController = new TasksController.SavedTaskController(Ctx.Deps.GameControllers.TasksController as TasksController);
            savedStoryController = new StoryController.SavedStoryController(Ctx.Deps.StoryController as StoryController);
            savedInterfaceController = new InterfaceController.SavedInterfaceController(Ctx.Deps.InterfaceController as InterfaceController);
            savedInterlocking = new Interlocking.SavedInterlocking(Ctx.Deps.Interlocking as Interlocking);
            savedWavesScore = new WavesScore.SavedWavesScore(Ctx.Deps.WavesScore as WavesScore);
            savedIllustrationController = new IllustrationController.SavedIllustrationController(Ctx.Deps.IllustrationController as IllustrationController);
            savedInfoPanelsController = new InfoPanelsController.SavedInfoPanelsController(Ctx.Deps.InfoPanelsController as InfoPanelsController);
            savedFocusViewController = new FocusViewController.SavedFocusViewController(Ctx.Deps.FocusViewController as FocusViewController);
        }

        /// <summary>
        /// Delegates to the level controller snapshot, so it works on a deserialized save before
        /// Load runs.
        /// </summary>
        public string LevelString => savedLevelController.LevelString;

        /// <summary>
        /// Coroutine that restores the snapshot into the current Ctx.Deps; the driver must step it
        /// to the end, and nested enumerators are yielded so the driver can run them in sequence.
        /// The optional definition is passed on to the level controller load.
        /// </summary>
        public IEnumerator Load(LevelDefinition overridingLevelDefinition = null)
        {
            // Yields once before touching any state, so nothing is restored on the call that
            // starts the coroutine.
            yield return null;

            // The finally block runs when the enumerator finishes, throws, or is disposed early,
            // including after the yield break in the map branch.
            try
            {
                // When LoadedSave is set, it records the save's own version here so the checks
                // near the end compare against it.
                if (Ctx.Deps.GameController.LoadedSave != null)
                    Ctx.Deps.GameController.LoadedSave.GameVersion = gameVersion;

                // Phase one restores grid and repository items; each null-conditional skips a
                // snapshot that is absent.
                savedGameGrid?.Load(Ctx.Deps.GameGrid);
                savedStationRepository?.LoadItems(Ctx.Deps.StationRepository as StationRepository);
                savedNodeRepository.LoadItems(Ctx.Deps.NodeRepository as NodeRepository);
                savedWallRepository?.LoadItems(Ctx.Deps.WallRepository as WallRepository);
                savedTopologyRepository?.Load(Ctx.Deps.TopologyRepository as TopologyRepository);

                // The level controller load sits between the item phase above and the state phase
                // below, and the coroutine waits for it to finish.
                yield return savedLevelController.Load(Ctx.Deps.LevelController, overridingLevelDefinition);

                // Restore level state depending on the game mode
                {
                    savedStationRepository?.LoadState(Ctx.Deps.StationRepository);
                    savedNodeRepository.LoadState(Ctx.Deps.NodeRepository as NodeRepository);
                    // When the station snapshot is null this yields null, which just waits one
                    // step.
                    yield return savedStationRepository?.PlaceStationsSigns(Ctx.Deps.StationRepository as StationRepository);
                    yield return savedNodeRepository.PlaceBoardNodes(Ctx.Deps.NodeRepository as NodeRepository);
                    yield return savedWallRepository?.PlaceWalls(Ctx.Deps.WallRepository);

                    // When no wall data set up the repository during load, the board builder
                    // creates walls instead, before bounds and topology depend on them.
                    if (!Ctx.Deps.WallRepository.InitializedByLoad)
                        yield return Ctx.Deps.GameBoard.Builder.CreateBackwardCompatibilityWalls();

                    // Camera bounds and topology descriptors are built only after stations, nodes
                    // and walls have been placed.
                    Ctx.Deps.CameraController.UpdateBounds();
                    yield return Ctx.Deps.GameBoard.Builder.ConstructTopologyDescriptors();
                    // GameControllers may be null here; the train repository then gets a null
                    // spawn controller.
                    savedTrainRepository.Load(Ctx.Deps.TrainRepository, Ctx.Deps.GameControllers?.TrainSpawnController);
                    savedTimetable.Load(Ctx.Deps.Timetable as Timetable);
                    savedResearchController.Load(Ctx.Deps.ResearchController);
                    savedInventoryController?.Load(Ctx.Deps.InventoryController as InventoryController);
                    savedContractController?.Load(Ctx.Deps.ContractController as ContractController);

                    // Map snapshots restore placeables and end the coroutine, skipping info
                    // panels, icons and version upgrades; the finally block then does nothing
                    // because savedMap is true.
                    if (savedMap)
                    {
                        // AsIEnumerator turns the placeable load into something the coroutine can
                        // wait on; a null snapshot yields null instead.
                        yield return savedPlaceableController?.Load(Ctx.Deps.PlaceableController as PlaceableController).AsIEnumerator();
                        yield break;
                    }
                    else
                    {
                        // Play snapshots restore every controller captured after the mode check in
                        // the constructor.
                        hintsController?.Load(Ctx.Deps.GameControllers.HintsController);
                        savedTimeController.Load(Ctx.Deps.GameControllers.TimeController as TimeController);
                        // These train steps run after the contract controller was restored above
                        // and before train names are localized and the train controller loads.
                        savedTrainRepository.LoadContracts();
                        savedTrainRepository.LoadToCoachYard();
                        savedTrainRepository.DisposeInitialContractPrototypes();
                        Ctx.Deps.TrainRepository.LocalizeTrainNames();
                        savedTrainController.Load(Ctx.Deps.GameControllers.TrainController);
                        savedLevel.Load(Ctx.Deps.LevelController.CurrentLevel);
                        savedBuyController.Load(Ctx.Deps.GameControllers.BuyController);
                        savedBoardCamera.Load(Ctx.Deps.CameraController.BoardCamera);
                        savedDecorationController.Load(Ctx.Deps.GameControllers.DecorationController as DecorationController);
                        savedNotificationController.Load(Ctx.Deps.NotificationController);
                        savedNarrationController?.Load(Ctx.Deps.NarrationController);
                        savedOverviewPanel?.Load(Ctx.Deps.ActiveDetailPanel.OverviewPanel);
                        savedTaskController?.Load(Ctx.Deps.GameControllers.TasksController as TasksController);
                        savedStoryController?.Load(Ctx.Deps.StoryController as StoryController);
                        savedInterfaceController?.Load(Ctx.Deps.InterfaceController as InterfaceController);
                        savedInterlocking?.Load(Ctx.Deps.Interlocking as Interlocking);
                        savedWavesScore?.Load(Ctx.Deps.WavesScore as WavesScore);
                        savedIllustrationController?.Load(Ctx.Deps.IllustrationController as IllustrationController);
                        yield return savedPlaceableController?.Load(Ctx.Deps.PlaceableController as PlaceableController).AsIEnumerator();
                    }

                    // Reached only by play snapshots, because the map branch has already ended the
                    // coroutine.
                    savedInfoPanelsController?.Load(Ctx.Deps.InfoPanelsController as InfoPanelsController);
                    savedFocusViewController?.Load(Ctx.Deps.FocusViewController as FocusViewController);

                    // Recreates waiting-train and reward icons that the restored trains and
                    // controllers lack.
                    Ctx.Deps.GameControllers.TrainSpawnController.CreateMissingWaitingTrainIcons();
                    Ctx.Deps.GameControllers.TrainController.CreateMissingTrainRewardIcons();

                    // CompareVersions below zero means the save is older than the given version;
                    // such saves get conductor offices built first and offered contracts assigned
                    // to them next.
                    if (StringUtils.CompareVersions(Ctx.Deps.GameController.LoadedSave.GameVersion, "1.18.0") < 0)
                    {
                        yield return Ctx.Deps.LevelController.BuildConductorOffices();
                        yield return Ctx.Deps.ContractController.AssignOfferedContractsToConductorOffices();
                    }

                    // Saves older than this version get their perpetual circuits built during
                    // load.
                    if (StringUtils.CompareVersions(Ctx.Deps.GameController.LoadedSave.GameVersion, "1.19.0") < 0)
                    {
                        yield return Ctx.Deps.LevelController.BuildPerpetualCircuits();
                    }

                    // Both parts must hold: the save predates this version, and either the start
                    // settings allow signal construction or the level scores by the Economy model.
                    if (StringUtils.CompareVersions(Ctx.Deps.GameController.LoadedSave.GameVersion, "1.21.0") < 0 && (Ctx.Deps.LevelController.StartSettings.SignalsConstructionAllowed || Ctx.Deps.LevelController.CurrentLevel.LevelDefinition.ScoringModel == ScoringModel.Economy))
                    {
                        yield return Ctx.Deps.LevelController.AllowSignalsConstruction();
                    }
                }
            }
            finally
            {
                // Play snapshots call LevelStarted even if a step above threw, unless the
                // controller holds the level start paused.
                if (!savedMap && !Ctx.Deps.GameController.PauseLevelStart)
                {
                    Ctx.Deps.GameController.LevelStarted();
                }
            }
            
        }

        /// <summary>
        /// Reads the level definition from the stored snapshot without loading anything.
        /// </summary>
        public LevelDefinition ExtractLevelDefinition()
        {
            return savedLevelController.ExtractLevelDefinition();
        }

        /// <summary>
        /// Only snapshots captured in Play mode hold a time controller snapshot; for a map snapshot
        /// the field is null and this access throws a NullReferenceException.
        /// </summary>
        public TimeSpan ExtractInGameTime()
        {
            return savedTimeController.InGameTime;
        }

        public Dictionary<string, string> ExtractStationNames()
        {
            // Station names come from the station snapshot, which every public-constructor
            // snapshot captures regardless of mode.
            return savedStationRepository.StationNames;
        }
    }
}
