/*
 * Loads, starts, restarts and tears down a game level, and decides which gameplay rules apply to
 * it. Every load path (StartNewGame, the string-based Init, InitEmptyLevel, LoadLevelToEdit and
 * the nested saved-state Load) ends in the private Init(Level, IMapSettings). That method clears
 * any previous level, attaches a level script chosen by uuid, builds the board from the rail
 * network and applies the scoring model. StartNewGame then sets up walls, topology, signals, time,
 * contracts and per-model board state, runs the level script, applies start-setting options and
 * migrates maps saved by older game versions. StartSettings and CurrentLevel are shared state that
 * most steps read, so Init must finish before the start-game steps run.
 */
using JetBrains.Annotations;
using Game.Board;
using Game.Building.ConductorOffice;
using Game.Building.PerpetualCircuit;
using Game.Contract;
using Game.Level;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Localization;
using Game.Context;
using Game.Controller;
using Game.Hud.Modals;
using Game.LevelEditor;
using Game.LevelStorage;
using Game.Placeables;
using Game.Railroad;
using Game.Schedule;
using Game.Score;
using Game.Train;
using Utils;

namespace Game
{
    public class LevelController : AbstractController, ILevelController
    {
        /// <summary>
        /// These properties re-read Deps on every access instead of caching a reference.
        /// </summary>
        private IContractController contractController => Deps.ContractController;
        private ITimetable timetable => Deps.Timetable;
        private BuyController buyController => Deps.GameControllers.BuyController;

        /// <summary>
        /// Null after ClearCurrentLevel until the next Init. Most methods below dereference it
        /// without a check, so they require a level to have been initialized first.
        /// </summary>
        [CanBeNull]
        public Level.Level CurrentLevel { get; private set; }
        /// <summary>
        /// Set only at the start of the private StartNewGame. It is cleared by every string-based
        /// Init and when the main menu is hidden.
        /// </summary>
        public bool NewGameStarted { get; set; } = false;
        public IMapSettings StartSettings { get; set; }

        /// <summary>
        /// Saving requires all of these: play mode, the menu not open for the first time, no
        /// game-over modal in the scene, no trial train, a current level whose definition permits
        /// saving, and a running level script. The first check that fails returns false.
        /// </summary>
        public bool SavingPossible
        {
            get
            {
                if (Deps.CurrentMode != GameMode.Play)
                    return false;
                if (Deps.MenuController.MenuOpenForFirstTime)
                    return false;

                // FindObjectOfType searches the scene on every read of this property, so this
                // check costs more than the others.
                if (FindObjectOfType<GameOverModal>() != null)
                    return false;

                if (StartSettings?.TrialTrain != null)
                    return false;

                if (CurrentLevel == null)
                    return false;
                if (!CurrentLevel.LevelDefinition.SaveLoadPossible)
                    return false;
                if (!CurrentLevel.LevelScript.Running)
                    return false;
                return true;
            }
        }

        /// <summary>
        /// Raised while loading saved state that needs content the player cannot access. The
        /// constructor picks the message from the given type, and unknown types get a generic
        /// message.
        /// </summary>
        public class JailbreakAttemptException : Exception
        {
            public enum JailBreakType
            {
                HappyPassengersDLC,
                NotAvailableMap
            }

            /// <summary>
            /// The field is static, so each new exception overwrites the message that every reader
            /// sees, and the most recently built one wins.
            /// </summary>
            public static string JailBreakMessage;

            public JailbreakAttemptException(JailBreakType jailBreakType)
            {
                switch (jailBreakType)
                {
                    case JailBreakType.HappyPassengersDLC:
                        JailBreakMessage = "You do not own the Happy Passengers DLC, Get it from the store!";
                        break;
                    case JailBreakType.NotAvailableMap:
                        JailBreakMessage = "This map is not part of the Demo!";
                        break;
                    default:
                        JailBreakMessage = "Some content was accessed without permission!";
                        break;
                }
            }
        }

        /// <summary>
        /// Serializable snapshot of a level in progress: the encoded level string, the wallet (not
        /// taken in the editor), the score and the start settings.
        /// </summary>
        [Serializable]
        public class SavedLevelController
        {
            private readonly string levelString;
            private readonly CryptoCurrencyWallet.SavedWallet savedWallet;
            private readonly IncreasingScore.SavedScore savedScore;
            private readonly string rawLevelData;
            private readonly string gameGridData;

            private readonly IMapSettings startSettings;
            /// <summary>
            /// Prefers the encoded level string. When it is null, a string is rebuilt from the raw
            /// level data and the grid data through ConcatLevelString.
            /// </summary>
            public string LevelString => levelString ?? ConcatLevelString(rawLevelData, gameGridData);

            /// <summary>
            /// Leaves every field at its default. The public constructor is the one that captures
            /// state.
            /// </summary>
            private SavedLevelController()
            {
            }

            public SavedLevelController(LevelController levelController)
            {
                // Make sure the rail network is generated and included inside the situationId
                levelController.CurrentLevel.RailNetwork = levelController.CurrentLevel.RailNetwork;

                // Requires a current level. Encoding runs after the rail network assignment above,
                // so the network is part of the written string.
                levelString = LevelStorage.Codec.WriteLevel(levelController.CurrentLevel);
                // In the editor no wallet snapshot is taken, so savedWallet stays null and Load
                // skips restoring the wallet.
                if (!EditorController.IsEditorActive())
                    savedWallet = new CryptoCurrencyWallet.SavedWallet(Ctx.Deps.GameControllers.Wallet);
                savedScore = new IncreasingScore.SavedScore(Ctx.Deps.GameControllers.IncreasingScore);
                startSettings = levelController.StartSettings;
            }

            /// <summary>
            /// Restores the snapshot in this order: check DLC ownership, possibly rebuild endless
            /// start settings, re-initialize the level from LevelString, then restore wallet and
            /// score. Wallet and score come after Init because Init's scoring-model step enables or
            /// disables them and, for Score levels, re-initializes the score.
            /// </summary>
            public IEnumerator Load(ILevelController levelController, LevelDefinition overridingLevelDefinition)
            {
                // Null settings count as Happy Passengers being disabled.
                if (this.startSettings?.HappyPassengersEnabled ?? false)
                {
                    if (!Ctx.Deps.ModController.IsDlcOwned(ModController.Dlc.HappyPassengers))
                        throw new JailbreakAttemptException(JailbreakAttemptException.JailBreakType.HappyPassengersDLC);
                }

                // This local shadows the field and stays null unless the endless branch below
                // replaces it.
                IMapSettings startSettings = null;

                // An endless save whose initial time is zero restarts at 7:59:59, with the
                // remaining fields copied across. The Prague flag comes from the current level's
                // uuid, so the controller passed in must already hold a level.
                if (this.startSettings is DefaultEndlessSettings defaultEndlessSettings &&
                    defaultEndlessSettings.InitialTime == TimeSpan.Zero)
                {
                    startSettings = new MapStartSettings(
                        new TimeSpan(7, 59, 59),
                        defaultEndlessSettings.SkipTime,
                        defaultEndlessSettings.PreviousSave,
                        defaultEndlessSettings.FromEditor,
                        null,
                        defaultEndlessSettings.RandomGeneratorSeed,
                        defaultEndlessSettings.ContestParticipation,
                        defaultEndlessSettings.ContinuationFlag,
                        false,
                        false,
                        false,
                        true,
                        levelController.CurrentLevel.LevelDefinition.Uuid == "prague",
                        defaultEndlessSettings.HappyPassengersEnabled);
                }

                // Settings are chosen in this order: the rebuilt settings, then the saved ones,
                // then a fresh DefaultSettings. Init itself may still prefer the controller's own
                // StartSettings.
                yield return levelController.Init(overridingLevelDefinition, LevelString,
                    startSettings ?? this.startSettings ?? new DefaultSettings());

                // Only a CryptoCurrencyWallet can take the saved wallet. Any other wallet type
                // skips the restore.
                if (Ctx.Deps.GameControllers.Wallet is CryptoCurrencyWallet wallet)
                    savedWallet?.Load(wallet);

                savedScore?.Load(Ctx.Deps.GameControllers.IncreasingScore);
            }

            /** There was a bug where the level string was missing the rail network data, so I had to hack it this way
             * to combine the two strings so that the data is loadable.
             */
            private string ConcatLevelString(string originalLevelRawData, string gameGridData)
            {
                // Keeps the first line of the raw data, puts the grid data on its own line, then
                // appends everything from the first "+++" onward, dropping the lines in between.
                // Example: raw "H\nA\n+++B" with grid "G" gives "H\nG\n+++B". The platform newline
                // is tried first and a bare "\n" second, so data with either line ending splits at
                // the end of its first line.
                int firstLineIndex = originalLevelRawData.IndexOf(Environment.NewLine, StringComparison.Ordinal);

                if (firstLineIndex == -1) firstLineIndex = originalLevelRawData.IndexOf("\n", StringComparison.Ordinal);

                string firstLine = originalLevelRawData.Substring(0, firstLineIndex);

                string restOfTheString = originalLevelRawData.Substring(originalLevelRawData.IndexOf("+++", StringComparison.Ordinal));
                return firstLine + "\n" + gameGridData + "\n" + restOfTheString;
            }

            public LevelDefinition ExtractLevelDefinition()
            {
                // Reads the definition from the same string that LevelString returns, without
                // building a level.
                return LevelStorage.Codec.ExtractLevelDefinition(LevelString);
            }
        }

        /// <summary>
        /// Localized text that Init shows when the storage of a parsed level cannot be determined.
        /// </summary>
        public CachedLocalizedString LsStorageNotFound;

        /// <summary>
        /// Subscribed here and unsubscribed in OnDestroy, so the handler does not outlive the
        /// controller.
        /// </summary>
        private void Awake()
        {
            Deps.EventManager.MainMenuVisibilityChanged += OnMainMenuVisibilityChanged;
        }

        private void OnDestroy()
        {
            // Clearing first lets the level script run its BeforeLevelCleared hook before the
            // controller goes away.
            ClearCurrentLevel();
            Deps.EventManager.MainMenuVisibilityChanged -= OnMainMenuVisibilityChanged;
        }

        protected override void FixedUpdate()
        {
            base.FixedUpdate();
            // The level script ticks only while a level is loaded, in step with Unity's fixed
            // physics update.
            if (CurrentLevel == null) return;
            CurrentLevel.LevelScript.OnFixedUpdate();
        }

        private void OnMainMenuVisibilityChanged(bool shown)
        {
            // Hiding the main menu resets the flag. Showing it leaves the flag unchanged.
            if (!shown)
                NewGameStarted = false;
        }

        /// <summary>
        /// Public entry point: loads the definition from storage and initializes, runs the new-game
        /// setup, then starts play-time tracking for the loaded level.
        /// </summary>
        public IEnumerator StartNewGame(LevelDefinition levelDefinition, IMapSettings startSettings)
        {
            yield return Init(levelDefinition, startSettings);
            yield return StartNewGame();
            Deps.SteamController.StartPlaytimeTracking(CurrentLevel);
        }

        /// <summary>
        /// Builds a level from an encoded string. With an overriding definition, its storage, uuid
        /// and author replace the parsed values. Without one, the storage is determined from the
        /// data.
        /// </summary>
        public IEnumerator Init(LevelDefinition overridingLevelDefinition, string levelString, IMapSettings mapStartSettings)
        {
            NewGameStarted = false;

            var level = LevelStorage.Codec.ParseLevel(levelString);

            if (overridingLevelDefinition != null)
            {
                level.LevelDefinition.Storage = overridingLevelDefinition.Storage;
                level.LevelDefinition.Uuid = overridingLevelDefinition.Uuid;
                level.LevelDefinition.MapAuthor = overridingLevelDefinition.MapAuthor;
            }
            else
            {
                Deps.StorageController.DetermineStorage(level.LevelDefinition);
                // The notification is skipped when no NotificationController is registered.
                if (level.LevelDefinition.Storage == Storage.Unknown && Deps.NotificationController != null)
                    Ctx.Deps.UI.InfoPanelsController.ShowNotificationInfoPanel(null, LsStorageNotFound.GetLocalizedString());
            }

            // A StartSettings already on the controller wins over the argument unless it is null
            // or a plain DefaultSettings, so settings chosen before a reload survive it.
            yield return Init(level, StartSettings != null && !(StartSettings is DefaultSettings) ? StartSettings : mapStartSettings);
        }

        /// <summary>
        /// Creates a blank level of the given size with default settings.
        /// </summary>
        public IEnumerator InitEmptyLevel(int rows, int columns)
        {
            var level = Level.Level.EmptyLevel(rows, columns);
            yield return Init(level, new DefaultSettings());
        }

        /// <summary>
        /// Restarting needs both a level and its settings, and otherwise does nothing. The
        /// level-failed event fires before the same definition is reloaded from storage.
        /// </summary>
        public IEnumerator RestartGame()
        {
            if (CurrentLevel == null) yield break;
            if (StartSettings == null) yield break;
            Deps.EventManager.TriggerEvent(Deps.EventManager.LevelFailed, CurrentLevel);
            yield return StartNewGame(CurrentLevel.LevelDefinition, StartSettings);
            Deps.SteamController.StartPlaytimeTracking(CurrentLevel);
        }

        /// <summary>
        /// Loads a level for editing with default settings. The settings argument is used only at
        /// the end, to restore a trial train.
        /// </summary>
        public IEnumerator LoadLevelToEdit(LevelDefinition levelDefinition, IMapSettings startSettings)
        {
            yield return Init(levelDefinition, new DefaultSettings());
            // For maps not stored as saves, trains, research, inventory and timetable are applied
            // here. Saved maps already carry that state, so only the wall repository is notified.
            if (!CurrentLevel.LevelDefinition.StoredAsSavedMap)
            {
                CurrentLevel.ResolveTrainRefs();
                ApplyLevelContent();
                timetable.SetTrains(CurrentLevel.Trains);
                CurrentLevel.Trains.ForEach(Deps.TrainRepository.AddTrain);

                yield return Ctx.Deps.GameBoard.Builder.CreateBackwardCompatibilityWalls();
            }
            else
            {
                Deps.WallRepository.WallsUpdated();
            }

            // Topology is built only if the repository is not already initialized.
            if (!Ctx.Deps.TopologyRepository.Initialized)
            {
                yield return Ctx.Deps.GameBoard.Builder.ConstructTopologyDescriptors();
            }

            // If any train lacks a contract leg, all trains become offered contracts and the
            // repository and timetable are emptied, so the contracts hold the only copy.
            if (Deps.TrainRepository.Trains.Any(t => t.ContractLeg == null))
            {
                Deps.ContractController.MigrateTrainsToContracts(Deps.TrainRepository.Trains, ContractStatus.OFFERED);
                Deps.TrainRepository.Clear();
                Deps.Timetable.Clear();
            }

            // Saved rush-hour maps reapply their rush-hour configuration here. Other rush-hour
            // maps already did so inside ApplyLevelContent.
            if (CurrentLevel.LevelDefinition.StoredAsSavedMap && CurrentLevel.LevelDefinition.ScoringModel == ScoringModel.RushHour)
            {
                CurrentLevel.RushHourConfiguration.ApplyState();
            }

            // The score is cleared for editing whatever the scoring model.
            Deps.GameControllers.IncreasingScore.Clear();

            ApplyTrialResult(startSettings);
        }

        /// <summary>
        /// Loads the trial train from the settings as a reference and copies its scheduled visits
        /// back onto it. Without a trial train it does nothing.
        /// </summary>
        private void ApplyTrialResult(IMapSettings startSettings)
        {
            TrainRepository.SavedTrainFull trialTrain = startSettings?.TrialTrain;
            if (trialTrain == null) return; // No trial in progress

            Train.Train trainInRepository = trialTrain.LoadAsReference();
            trainInRepository.ScheduledVisits = trialTrain.ScheduledVisits;

        }

        /// <summary>
        /// Loads the level from storage. Saved maps restore their whole state through SavedMap.Load
        /// and return without the regular Init. StartSettings is assigned before that load so the
        /// load can read it.
        /// </summary>
        private IEnumerator Init(LevelDefinition levelDefinition, IMapSettings mapStartSettings)
        {
            var level = Deps.StorageController.LoadLevel(levelDefinition);
            // A missing level aborts with an exception, so CurrentLevel is never left half set up.
            if (level == null) throw new Exception("Level not found");
            if (level.LevelDefinition.StoredAsSavedMap)
            {
                StartSettings = mapStartSettings;
                yield return level.SavedMap.Load(levelDefinition);
                yield break;
            }
            yield return Init(level, mapStartSettings);
        }

        /// <summary>
        /// Core initializer shared by every load path. The before-started event fires while the old
        /// level is still current, and the old level is cleared before the new one is assigned.
        /// </summary>
        private IEnumerator Init(Level.Level level, IMapSettings startSettings)
        {
            var levelDefinition = level.LevelDefinition;
            Deps.EventManager.TriggerBeforeLevelStarted(level);
            StartSettings = startSettings;

            if (CurrentLevel != null)
                ClearCurrentLevel();

            // The object from SelectLevel is used only for its script. The parsed level keeps its
            // own data.
            level.LevelScript = SelectLevel(levelDefinition).LevelScript;

            CurrentLevel = level;

            // Without a rail network, neither the grid nor the board is built.
            if (level.RailNetwork != null)
            {
                yield return Deps.GameGrid.Init(level.RailNetwork);
                yield return Deps.GameBoard.Builder.BuildBoardFromGameGrid(level.RailNetwork);
            }

            // Research defaults depend on the scoring model and on the game version the level was
            // saved with.
            Deps.ResearchController.InitDefaults(CurrentLevel.LevelDefinition.ScoringModel,
                CurrentLevel.LevelDefinition.GameVersion);

            // In editor mode the scoring model is not applied.
            if (Deps.CurrentMode == GameMode.Editor) yield break;

            ApplyScoringModel(levelDefinition);
        }

        /// <summary>
        /// Rush-hour configuration is applied for every rush-hour level. Research and inventory are
        /// applied only to maps not stored as saves, whose state lacks them.
        /// </summary>
        private void ApplyLevelContent()
        {
            if (CurrentLevel.LevelDefinition.ScoringModel == ScoringModel.RushHour)
            {
                CurrentLevel.RushHourConfiguration.ApplyState();
            }

            if (CurrentLevel.LevelDefinition.StoredAsSavedMap) return; // already applied the whole save state

            CurrentLevel.ResearchState.ApplyState(Deps.ResearchController, CurrentLevel.LevelDefinition.GameVersion,
                CurrentLevel.LevelDefinition.ScoringModel);
            // Raised after the research state is applied and before the inventory.
            Deps.EventManager.TriggerStartingResearchStateChanged();
            CurrentLevel.Inventory.ApplyState(Deps.InventoryController);
        }

        /// <summary>
        /// New-game setup that runs after Init. The order matters: walls and topology come before
        /// the signal setup, contracts are prepared before per-model setup, level content before
        /// coach yards, and the level script runs before the start-setting options and the version
        /// migrations.
        /// </summary>
        private IEnumerator StartNewGame()
        {
            NewGameStarted = true;
            // Walls loaded from a save are kept. Otherwise compatibility walls are generated.
            if (!Ctx.Deps.WallRepository.InitializedByLoad)
            {
                yield return Ctx.Deps.GameBoard.Builder.CreateBackwardCompatibilityWalls();
            }
            yield return Deps.GameBoard.Builder.ConstructTopologyDescriptors();
            Deps.CameraController.ResetCamera();

            // Outside Economy, signals are locked unless the settings allow building them. Economy
            // always takes the unlocking path. StartSettings must already have been set by Init.
            if (Ctx.Deps.LevelController.CurrentLevel.LevelDefinition.ScoringModel != ScoringModel.Economy &&
                !StartSettings.SignalsConstructionAllowed)
            {
                Deps.NodeRepository.GetSemaphores().ForEach(semaphore => semaphore.LockEventually());
            }
            else
            {
                yield return AllowSignalsConstruction();
            }

            if (Deps.GameControllers.TimeController != null)
            {
                // TimeController could be null in Puzzle editor
                Deps.GameControllers.TimeController.ResetTime(StartSettings.InitialTime, StartSettings.ContractRepeatTime);
            }

            // Saved maps take their trains from the timetable and then clear it so nothing is
            // scheduled twice. Other maps resolve train references from the level data.
            List<Train.Train> trains;
            if (CurrentLevel.LevelDefinition.StoredAsSavedMap)
            {
                // there was no migration, I can get the trains from the timetable
                trains = timetable.GetScheduledTrains();
                // now the timetable is set up, to avoid duplication, clear it
                timetable.Clear();
            }
            else
            {
                CurrentLevel.ResolveTrainRefs();
                trains = CurrentLevel.Trains;
            }

            // Only the last scheduled visit of a keep-type train becomes a terminus. A keep-type
            // train stables at its terminus unless it consists only of locomotives. Example: a
            // locomotive plus a coach gives true, two locomotives alone give false.
            foreach (var train in trains)
            {
                foreach (var visit in train.ScheduledVisits)
                {
                    visit.Terminus = visit == train.LastScheduled && train.IsKeepType;
                }
                train.StableAtTerminus = !train.Vehicles.All(vehicle => vehicle is Locomotive) && train.IsKeepType;
            }

            // Trial mode replaces the normal contract and scoring-model setup with a single trial
            // train.
            if (StartSettings.TrialTrain != null)
            {
                PrepareTrialTrain();
            }
            else
            {
                PrepareContracts(trains);

                switch (CurrentLevel.LevelDefinition.ScoringModel)
                {
                    // Economy: offered non-custom contracts get minimal visit durations and are
                    // accepted, and auto blocks are switched off. Qualifying station tracks are
                    // bought for free and shown by the camera, all other station tracks are
                    // deactivated, and the wallet starts at the level's initial score.
                    case ScoringModel.Economy:
                        contractController.Contracts
                            .Where(contract => contract.Status == ContractStatus.OFFERED && !contract.IsCustom)
                            .ForEach(contract =>
                            {
                                contract.SetStationVisitsMinimalDuration();
                                Deps.ContractController.AcceptContract(contract);
                            });
                        
                        Deps.NodeRepository.GetAutoBlocks().ForEach(block =>
                        {
                            block.Active = false;
                        });
                        List<Node> focusedNodes = new List<Node>();
                        foreach (Track track in Deps.StationRepository.GetStations().SelectMany(station => station.Tracks.Values))
                        {
                            // A track qualifies when any endpoint that is not a SinkEntry has at
                            // least two connections.
                            if (track.EndPoints.Any(point => point is not SinkEntry && point.Connections.Count > 1))
                            {
                                buyController.BuyStationTrackForFree(track);
                                focusedNodes.Add(track);
                            }
                            else
                            {
                                track.Active = false;
                            }
                        }

                        if (focusedNodes.Count > 0)
                        {
                            Ctx.Deps.CameraController.FocusCameraToObjects(focusedNodes, true, true);
                        }
                        
                        Deps.GameControllers.Wallet.InitWallet(CurrentLevel.LevelDefinition.InitialScore);
                        break;
                    // Rush hour starts with every station track inactive.
                    case ScoringModel.RushHour:
                        Deps.StationRepository.GetStations().SelectMany(station => station.Tracks.Values)
                            .ForEach(track =>
                            {
                                track.Active = false;
                            });
                        break;
                    // Score and None accept every offered contract, turn trains from prototypes
                    // into regular trains and activate the whole board.
                    case ScoringModel.Score:
                    case ScoringModel.None:
                        contractController.Contracts
                            .Where(contract => contract.Status == ContractStatus.OFFERED)
                            .ForEach(Deps.ContractController.AcceptContract);
                        Deps.TrainRepository.Trains.ForEach(t => t.IsPrototype = false);
                        // When contracts exist, the clock is set to the earliest prepare time
                        // among the first-leg prototypes. Min would throw on an empty sequence,
                        // which this guard prevents.
                        if (contractController.Contracts.Any())
                        {
                            Deps.GameControllers.TimeController?.SetTime(contractController.Contracts.Min(
                                contract => contract.Legs.First().Prototype.PrepareTime));
                        }
                        Deps.GameBoard.ActivateAll();
                        break;
                }
            }

            ApplyLevelContent();

            // Coach yards receive the same train list that the terminus setup above used.
            foreach (CoachYard coachYard in Deps.NodeRepository.GetCoachYards())
                coachYard.InitEnoughTrains(trains);

            // Waits one frame before the level script starts.
            yield return null;

            // When level start is paused, the script is not run here.
            if (!Deps.GameController.PauseLevelStart)
            {
                CurrentLevel.RunLevelScript();
                yield return null;
            }

            // Infinite money is granted as permission to spend below zero.
            Deps.GameControllers.Wallet.SetAllowNegativeSpending(StartSettings.InfiniteMoney);

            if (StartSettings.AllUpgradesUnlocked)
            {
                Deps.ResearchController.ResearchAll();
            }

            // The tier bypass is assigned on every start, so the setting of a previous level does
            // not carry over. Unlocking all tiers also grants three secondary research points.
            Deps.ResearchController.IgnoreTierRequirements = StartSettings.AllTiersUnlocked;
            if (StartSettings.AllTiersUnlocked)
                Deps.GameControllers.Wallet.AddResearchPointsSecondary(3);

            // Migration: levels with a game version below 1.18.0 get conductor offices, and below
            // 1.19.0 they get perpetual circuits. A level older than both gets both.
            if (StringUtils.CompareVersions(CurrentLevel.LevelDefinition.GameVersion, "1.18.0") < 0)
            {
                yield return BuildConductorOffices();
            }

            if (StringUtils.CompareVersions(CurrentLevel.LevelDefinition.GameVersion, "1.19.0") < 0)
            {
                yield return BuildPerpetualCircuits();
            }

            // Survey offices are built only when Happy Passengers is enabled.
            if (StartSettings.HappyPassengersEnabled) {
                yield return Deps.TransportDemandsController.BuildSurveyOffices();
            }
        }

        /// <summary>
        /// Loads the trial train as a reference, makes its visits relative, builds contracts from
        /// it and adds it to the repository.
        /// </summary>
        private void PrepareTrialTrain()
        {
            Train.Train train = StartSettings.TrialTrain.LoadAsReference();
            foreach (StationVisit visit in train.ScheduledVisits)
            {
                // Prevent locking up the visit
                visit.RelativeTimes = true;
            }

            PrepareContracts(new List<Train.Train>() { train });
            Deps.TrainRepository.AddTrain(train);
        }

        /// <summary>
        /// With no contracts yet, the given trains become offered contracts and the repository and
        /// timetable are emptied. Contracts with fewer than two schedule entries are then rejected.
        /// </summary>
        private void PrepareContracts(IEnumerable<Train.Train> trains)
        {
            if (!contractController.Contracts.Any())
            {
                Deps.ContractController.MigrateTrainsToContracts(trains.ToList(), ContractStatus.OFFERED);
                Deps.TrainRepository.Clear();
                Deps.Timetable.Clear();
            }

            // ToList finishes the filter before any Reject call runs.
            contractController.Contracts
                .Where(contract => contract.Schedule.Count() < 2)
                .ToList()
                .ForEach(Deps.ContractController.Reject);

            // With SkipTime, contracts whose first entry starts before the initial time are
            // rejected. Example: initial 8:00, first From 7:30 is rejected, 8:00 is kept. A
            // contract with no entries compares as null, which is not ">=", so it is rejected too.
            if (StartSettings.SkipTime)
            {
                contractController.Contracts
                    .Where(contract => !(contract.Schedule.FirstOrDefault()?.From >= StartSettings.InitialTime))
                    .ToList()
                    .ForEach(Deps.ContractController.Reject);
            }
        }

        /// <summary>
        /// Adds the trains to the repository only for maps not stored as saves.
        /// </summary>
        private void PrepareTrainRepository(IReadOnlyCollection<Train.Train> trains)
        {
            if (!CurrentLevel.LevelDefinition.StoredAsSavedMap)
                trains.ForEach(Deps.TrainRepository.AddTrain);
        }

        /// <summary>
        /// Runs the level script's pre-clear hook, stops tracking and drops the level. With no
        /// level loaded, only tracking is stopped.
        /// </summary>
        public void ClearCurrentLevel()
        {
            CurrentLevel?.LevelScript?.BeforeLevelCleared();
            Deps.SteamController?.StopPlaytimeTracking();
            CurrentLevel = null;
        }

        /// <summary>
        /// The editor always gets a DefaultLevel. Otherwise exact, case-sensitive uuid matches pick
        /// the tutorial, campaign and test scripts. Any other rush-hour level gets WavesLevel, and
        /// everything else gets DefaultLevel.
        /// </summary>
        private Level.Level SelectLevel(LevelDefinition levelDefinition)
        {
            if (EditorController.IsEditorActive())
                return new DefaultLevel(levelDefinition);
            if (levelDefinition.Uuid == "automaticRoutingTutorial")
                return new AutomaticRoutingTutorial();
            if (levelDefinition.Uuid == "routingSensorTutorial")
                return new RoutingSensorTutorial();
            if (levelDefinition.Uuid == "departureSensorTutorial")
                return new DepartureSensorTutorial();
            if (levelDefinition.Uuid == "arrivalSensorTutorial")
                return new ArrivalSensorTutorial();
            if (levelDefinition.Uuid == "regionalTrainTutorial")
                return new RegionalTrainTutorial();
            if (levelDefinition.Uuid == "shuntingCommandsTutorial")
                return new ShuntingCommandsTutorial();
            if (levelDefinition.Uuid == "stablingSensorTutorial")
                return new StablingSensorTutorial();
            if (levelDefinition.Uuid == "relaySensorTutorial")
                return new RelaySensorTutorial();
            if (levelDefinition.Uuid == "perpetualCircuitTutorial")
                return new PerpetualCircuitTutorial();
            if (levelDefinition.Uuid == "shuntingSensorTutorial")
                return new ShuntingSensorTutorial();
            if (levelDefinition.Uuid == "locoCouplingTutorial")
                return new LocoCouplingTutorial();
            if (levelDefinition.Uuid == "debug")
                return new DebugLevel();
            if (levelDefinition.Uuid == "Wakefield" ||
                levelDefinition.Uuid == "timetable-campaign")
                return new TimetableCampaign();
            if (levelDefinition.Uuid == "prague" ||
                levelDefinition.Uuid == "campaign" ||
                levelDefinition.Uuid == "prague-new-tutorial")
                return new Campaign();
            if (levelDefinition.Uuid == "washington")
                return new Washington();
            if (levelDefinition.Uuid == "unitTest"
                || levelDefinition.Uuid == "automationTest"
                || levelDefinition.Uuid == "trainMovementTest"
                || levelDefinition.Uuid == "shuntingTest")
                return new UnitTestLevel(levelDefinition.Uuid);

            if (levelDefinition.ScoringModel == ScoringModel.RushHour)
                return new Level.Waves.WavesLevel();
            return new DefaultLevel(levelDefinition);
        }

        /// <summary>
        /// Score uses the increasing score with perfect and initial values and no wallet. Economy
        /// uses only the wallet. None disables both.
        /// </summary>
        private void ApplyScoringModel(LevelDefinition levelDefinition)
        {
            // Apply scoring model to the current controllers
            switch (levelDefinition.ScoringModel)
            {
                case ScoringModel.Score:
                    Deps.GameControllers.Wallet.Disable();
                    Deps.GameControllers.IncreasingScore.Enable(levelDefinition.PerfectScore);
                    Deps.GameControllers.IncreasingScore.InitScore(levelDefinition.InitialScore);
                    break;
                // Rush hour disables only the wallet and leaves the increasing score as it was.
                case ScoringModel.RushHour:
                    Deps.GameControllers.Wallet.Disable();
                    break;
                case ScoringModel.Economy:
                    Deps.GameControllers.IncreasingScore.Disable();
                    Deps.GameControllers.Wallet.Enable();
                    break;
                default: // ScoringModel.None
                    Deps.GameControllers.IncreasingScore.Disable();
                    Deps.GameControllers.Wallet.Disable();
                    break;
            }
        }

        /// <summary>
        /// Migration for endless (Economy) maps: puts a conductor office near each active station
        /// with commuter or IC weight, and near each offering station of an offered contract.
        /// </summary>
        public IEnumerator BuildConductorOffices()
        {
            if (CurrentLevel.LevelDefinition.ScoringModel != ScoringModel.Economy) yield break;  // only for endless maps

            // The HashSet merges stations that come from both sources, so each gets at most one
            // office. Null stations and stations without a grid point are dropped.
            HashSet<Station> stations = Ctx.Deps.StationRepository.GetStations()
                .Where(station => station.Active && (station.Weights[TrainType.COMMUTER] > 0 || station.Weights[TrainType.IC] > 0))
                .Concat(Ctx.Deps.ContractController.Contracts
                    .Where(c => c.IsOffered)
                    .Select(c => c.OwningStation))
                .Where(ObjectUtils.NotNull)
                .Where(station => station.GridPoint.HasValue)
                .ToHashSet();

            foreach (Station station in stations)
            {
                Vector2 stationPos = station.GridPoint.Value;
                // The x coordinate is truncated to an integer while y is kept.
                Vector2 start = new((int)stationPos.x, stationPos.y);
                // search for the first position without a sign
                Vector2? foundPosition = Enumerable.Range(0, 10).Select(x => start + x * Vector2.right)
                    .SkipWhile(v => Ctx.Deps.GameBoard.GetObject<StationSign>(v) != null)
                    .OfType<Vector2?>()
                    .FirstOrDefault();

                // The candidates are the start cell and the next nine cells to the right, and the
                // first one without a StationSign is used. Example: signs at x and x+1 give x+2.
                // If all ten have signs, the result is null and the station gets no office.
                if (foundPosition != null)
                {
                    // conductor offices always need sign, so we must not overwrite sign with office
                    ConductorOffice office = new(foundPosition.Value, station);
                    ConductorOfficePlaceable officePlaceable = new(uuid: null, office);

                    // Each office placement is awaited before the next one starts.
                    yield return Ctx.Deps.PlaceableController.PlaceTask(officePlaceable).AsIEnumerator();
                }
            }
        }
        /// <summary>
        /// Migration that wraps auto semaphores into perpetual circuits. On endless maps only
        /// semaphores with a perpetual auto-route target qualify, and if none has one the method
        /// returns before anything changes. On other maps every auto semaphore without a circuit
        /// gets one.
        /// </summary>
        public IEnumerator BuildPerpetualCircuits()
        {
            bool isEndlessGame = CurrentLevel.LevelDefinition.ScoringModel == ScoringModel.Economy;
            List<Semaphore> semaphores = Deps.NodeRepository.GetNodes().OfType<Semaphore>().ToList();

            if (isEndlessGame)
            {
                //No reason to spawn this for endless games if no semaphores have perpetual circuit track added
                //Number of automatically converted AutoBlocks won't be big for endless games -> O(N)
                bool shouldSkip = semaphores.All(semaphore => semaphore.PerpetualAutoRouteTo == null);
                if(shouldSkip) yield break;

                //Update research state for if player has PerpetualCircuit unlocked & map not migrated
                Deps.ResearchController.CompleteResearch(ResearchController.Research.PerpetualCircuit);
            }

            foreach (Semaphore semaphore in semaphores)
            {
                bool shouldAddToEndless = isEndlessGame && semaphore.PerpetualAutoRouteTo != null;
                bool shouldAddToCampaign = !isEndlessGame && semaphore.PerpetualCircuit == null;

                if (semaphore.Type == Semaphore.SemaphoreType.Auto && (shouldAddToEndless || shouldAddToCampaign))
                {
                    PerpetualCircuit circuit = new(semaphore);

                    if (semaphore.PerpetualAutoRouteTo != null)
                    {
                        // A circuit starts executing when its semaphore already has a route
                        // target.
                        circuit.Executing = true;
                    }

                    PerpetualCircuitPlaceable conductorOfficePlaceable = new(uuid: null, circuit);
                    yield return Ctx.Deps.PlaceableController.PlaceCoroutine(conductorOfficePlaceable);
                }
            }
        }

        /// <summary>
        /// Unlocks every semaphore. In Economy each one also counts as built from inventory, and
        /// the level is flagged as having an inventory.
        /// </summary>
        public IEnumerator AllowSignalsConstruction()
        {
            // When ignoring research, unlock all signals and count them to inventory
            List<Semaphore> semaphores = Deps.NodeRepository.GetNodes().OfType<Semaphore>().ToList();
            ScoringModel scoringModel = Deps.LevelController.CurrentLevel.LevelDefinition.ScoringModel;
            foreach (Semaphore semaphore in semaphores)
            {
                semaphore.Locked = false;
                if (scoringModel == ScoringModel.Economy)
                {
                    semaphore.BuiltFromInventory = true;
                }
            }
            if (scoringModel == ScoringModel.Economy)
            {
                CurrentLevel.LevelDefinition.HasInventory = true;
            }
            yield return null;
        }

        /// <summary>
        /// The degradation seed is drawn once here and travels inside the command.
        /// </summary>
        public void EnableExpectDelaysRuntime(Maintenance.DisruptionFrequency disruptionFrequency, DegradationSpeed degradationSpeed, ArrivalJitterAmount arrivalJitterAmount, Maintenance.RandomIncidentTypes enabledIncidents, bool constructionTimeEnabled, StartingDegradation startingDegradation)
        {
            // Sent as one command so every peer applies the same settings and degradation seed.
            Deps.CommandController.SendCommand(new global::Multiplayer.Commands.Game.EnableExpectDelaysCommand
            {
                DisruptionFrequency = disruptionFrequency,
                DegradationSpeed = degradationSpeed,
                ArrivalJitterAmount = arrivalJitterAmount,
                EnabledIncidents = enabledIncidents,
                ConstructionTimeEnabled = constructionTimeEnabled,
                StartingDegradation = startingDegradation,
                DegradationSeed = UnityEngine.Random.Range(int.MinValue, int.MaxValue)
            });
        }

        /// <summary>
        /// Lays the starting track condition onto the network when Expect Delays is switched on
        /// mid-game; every peer gets the same seed, so all see the same picture.
        /// </summary>
        public void SeedStartingDegradationOnEnable(StartingDegradation startingDegradation, int seed)
        {
            // Seeding System.Random with the given value gives the same degradation for the same
            // nodes and settings.
            Maintenance.StartingDegradationSeeder.Seed(Deps.NodeRepository.GetNodes(), startingDegradation, new System.Random(seed));
        }

        /// <summary>
        /// A timetable map has no money to buy service locos with, so each maintenance depot gets
        /// one free loco when delays are switched on.
        /// </summary>
        public void ProvisionTimetableServiceLocos()
        {
            // Only Score maps get the allowance, one loco per maintenance depot. The count is
            // added rather than assigned, so each call raises the allowance again.
            if (CurrentLevel.LevelDefinition.ScoringModel == ScoringModel.Score)
            {
                StartSettings.FreeServiceLocoAllowance += Deps.NodeRepository.GetMaintenanceDepots().Count;
            }
        }
    }
}
#pragma warning restore 618, 649
