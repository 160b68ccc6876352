/*
 * Keeps the game's trains in memory keyed by uuid and answers lookups by reporting number, type
 * and number, contract and contract leg. When the locale changes it recomputes contract trains'
 * reporting numbers. It hands out filters that cache which trains visit a station in a time
 * window, and they rebuild after train-added or schedule-changed events. For saving,
 * SavedTrainRepository snapshots each train into a SavedTrainFull. Loading rebuilds the trains,
 * spawns those on the board and adds them through AddLoadedTrain, which runs any deferred
 * callbacks. Later passes attach contract legs, fill in minimal visit durations and restore
 * coach-yard stabling; they look trains up by uuid in the context's repository, so they only find
 * trains once Load has added them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Game.Board;
using Game.Context;
using Game.Contract;
using Game.Railroad;
using Game.Schedule;
using Game.Shunting;
using Game.Time;
using Game.Train;
using JetBrains.Annotations;
using UnityEngine;
using Utils;
using UnityEngine.Localization;
using Object = UnityEngine.Object;

namespace Game {
    public class TrainRepository : MonoBehaviour, ITrainRepository {
        /// <summary>
        /// Primary store keyed by Train.Uuid; AddTrain refuses a second train with a uuid already
        /// present.
        /// </summary>
        private readonly Dictionary<string, Train.Train> trains = new();

        /// <summary>
        /// Callbacks waiting for a train with a given uuid to be loaded; a HashSet, so registering
        /// the same delegate twice still runs it once.
        /// </summary>
        private readonly Dictionary<string, HashSet<Action<Train.Train>>> afterLoadActions =
            new();

        public Game.Board.BoardTrain TrainPrefab;

        /// <summary>
        /// Found by a scene search in Start, so it is null until Start has run.
        /// </summary>
        public GameBoard GameBoard { get; private set; }

        /// <summary>
        /// Live view over the dictionary values; adding or removing trains while enumerating it
        /// makes the enumerator throw.
        /// </summary>
        public ICollection<Train.Train> Trains => trains.Values;

        private void Awake() {
            // Subscribed in Awake and removed in OnDestroy, so the event manager stops calling
            // this component once it is destroyed.
            Ctx.Deps.EventManager.LocalizationChanged += OnLocalizationChanged;
        }

        private void Start() {
            GameBoard = Object.FindObjectOfType<GameBoard>();
        }

        private void OnDestroy() {
            Ctx.Deps.EventManager.LocalizationChanged -= OnLocalizationChanged;
        }

        private void OnLocalizationChanged(Locale locale) {
            LocalizeTrainNames();
        }

        /// <summary>
        /// Only trains with a contract leg change. A nonzero ordinal takes the leg's TrainNumber
        /// for that ordinal, and ordinal 0 keeps the current number. With no ordinal, the number
        /// becomes the type prefix plus the leg's service code.
        /// </summary>
        public void LocalizeTrainNames() {
            foreach (var train in Trains) {
                if (train.ContractLeg != null) {
                    if (train.OrdinalInContract.HasValue) {
                        if(train.OrdinalInContract.Value != 0){ 
                            train.ReportingNumber = train.ContractLeg.TrainNumber(train.OrdinalInContract.Value); 
                        }
                    } else {
                        train.ReportingNumber = TrainTypeConfig.Prefix(train.TrainType) + train.ContractLeg.ServiceCode;
                    }
                }
            }
        }

        [CanBeNull]
        public Train.Train GetTrainByUuid(string uuid) {
            // A missing uuid logs a warning and returns null, so callers must handle null.
            if (!trains.ContainsKey(uuid)) {
                Debug.LogWarning("Train.Train #" + uuid + " not found in TrainRepository.");
                return null;
            }

            return trains[uuid];
        }

        [CanBeNull]
        public Train.Train GetTrainByReportingNumber(string reportingNumber) {
            // Linear scan returning the first match in dictionary enumeration order, or null when
            // no train has that number.
            return trains.Values.FirstOrDefault(train => train.ReportingNumber == reportingNumber);
        }

        public Train.Train GetTrainByTypeAndNumber(TrainType trainType, int number) {
            // Suffix match: with number 5, any train of that type whose reporting number ends in
            // "5", such as "105" or "15", can be returned. The first such train wins.
            return trains.Values.FirstOrDefault(train => train.TrainType == trainType && train.ReportingNumber.EndsWith(number.ToString()));
        }

        public IEnumerable<Train.Train> GetTrainsByContract(Contract.Contract contract) {
            // Static Equals tolerates nulls; a train without a leg yields a null contract, which
            // only equals a null argument.
            return trains.Values.Where(train => Equals(train.ContractLeg?.Contract, contract));
        }
        
        public IEnumerable<Train.Train> GetTrainsByContractLeg(ContractLeg contractLeg) {
            return trains.Values.Where(train => Equals(train.ContractLeg, contractLeg));
        }

        /// <summary>
        /// Range(1, 1000) on ints excludes 1000, so candidates are 1..999, padded to three digits
        /// (7 becomes "007"). After 1000 attempts the last candidate is returned even if a train
        /// already uses it.
        /// </summary>
        public string GetRandomReportingNumber() {
            string reportingNumber;
            var i = 0;
            do {
                reportingNumber = string.Format("{0:D3}", UnityEngine.Random.Range(1, 1000));
                i++;
            } while (GetTrainByReportingNumber(reportingNumber) != null && i < 1000);

            return reportingNumber;
        }

        /// <summary>
        /// Each call creates a new filter that subscribes to events in its constructor; its
        /// OnDestroy must be called to drop those subscriptions and the cached set.
        /// </summary>
        public ITrainRepository.ITrainsFilter ProvideTrainsFilter() {
            return new TrainRepository.TrainsFilter();
        }

        /// <summary>
        /// Caches the trains that have any visit matching one station and window, and reuses them
        /// while later requests stay inside the cached window.
        /// </summary>
        private class TrainsFilter : ITrainRepository.ITrainsFilter {
            private Station station;
            private ISet<Train.Train> trains = new HashSet<Train.Train>();
            /// <summary>
            /// Starts true so the first Get always rebuilds.
            /// </summary>
            private bool invalid = true;
            private TimeSpan cachedFrom;
            private TimeSpan cachedTo;
            private static readonly TimeSpan oneMinute = TimeSpan.FromMinutes(1);

            public TrainsFilter() {
                Ctx.Deps.EventManager.TrainScheduleChanged += OnTrainScheduleChanged;
                Ctx.Deps.EventManager.TrainAdded += OnTrainAdded;
            }

            public void OnDestroy() {
                trains.Clear();
                Ctx.Deps.EventManager.TrainScheduleChanged -= OnTrainScheduleChanged;
                Ctx.Deps.EventManager.TrainAdded -= OnTrainAdded;
            }

            private void OnTrainAdded(Train.Train train) {
                Invalidate();
            }

            private void OnTrainScheduleChanged(Train.Train arg1, IEnumerable<StationVisit> arg2, TimeSpan? arg3) {
                Invalidate();
            }

            public void Invalidate() {
                invalid = true;
            }

            /// <summary>
            /// Stores the station and window used, so Get can tell later whether the cache still
            /// covers a request. Trains with no visits are skipped. So is any train whose first
            /// visit starts after the window end or whose last visit ends before its start. Because
            /// the result is a set, a train with several matching visits is held once.
            /// </summary>
            private void Rebuild(Station station, TimeSpan from, TimeSpan to) {
                trains.Clear();
                this.station = station;
                this.cachedFrom = from;
                this.cachedTo = to;
                foreach (var train in Ctx.Deps.TrainRepository.Trains) {
                    if (train.ScheduledVisits.Count == 0) continue;
                    if (train.ScheduledVisits.First().From > cachedTo) continue;
                    if (train.ScheduledVisits.Last().To < cachedFrom) continue;
                    foreach (var visit in train.ScheduledVisits) {
                        // Visits without a station are skipped before the range test.
                        if (visit.Station == null)
                            continue;
                        if (visit.MatchesRangeSearch(station, cachedFrom, cachedTo))
                            trains.Add(train);
                    }
                }

                invalid = false;
            }

            public IEnumerable<Tuple<Train.Train, StationVisit>> Get(Station station, TimeSpan from, TimeSpan to) {
                // The cached window comes from TimeController.CeilToNextMinute, with a minus two
                // minute offset for the start and plus one minute for the end.
                var begin = TimeController.CeilToNextMinute(from, TimeSpan.FromMinutes(-2));
                var end = TimeController.CeilToNextMinute(to, oneMinute);
                // A rebuild happens when the cache is marked invalid, when the requested window
                // starts before or ends after the cached bounds, or when a different station is
                // asked for.
                if (invalid
                    || from < cachedFrom
                    || to > cachedTo
                    || station != this.station) {
                    // This is an iterator, so the check and any rebuild run on first enumeration,
                    // not when Get is called.
                    Rebuild(station, begin, end);
                }

                // The cached window may be wider than the request, so every visit is tested again
                // against the exact from/to. A train yields one tuple for each matching visit.
                foreach (var trainInRange in trains) {
                    foreach (var visit in trainInRange.ScheduledVisits) {
                        if (visit.MatchesRangeSearch(station, from, to)) yield return new(trainInRange, visit);
                    }

                }
            }
        }

        public void AddTrain(Train.Train train) {
            // A duplicate uuid only logs; the stored train is kept and no TrainAdded event fires.
            if (trains.ContainsKey(train.Uuid)) {
                Debug.LogWarning(train + " + already in the repository.");
                return;
            }

            trains.Add(train.Uuid, train);
            // Fired after the train is stored; every live TrainsFilter handles it by invalidating
            // its cache.
            Ctx.Deps.EventManager.TriggerTrainAdded(train);
        }

        /// <summary>
        /// Adds the train, then runs every callback queued under its uuid with the passed train
        /// instance.
        /// </summary>
        public void AddLoadedTrain(Train.Train train) {
            AddTrain(train);
            if (!afterLoadActions.ContainsKey(train.Uuid)) {
                return;
            }

            foreach (var action in afterLoadActions[train.Uuid]) {
                action.Invoke(train);
            }

            // Given this is a one-shot callback, remove it for an already-invoked Train after
            afterLoadActions.Remove(train.Uuid);
        }

        public void RemoveAll(IEnumerable<Train.Train> toRemove) {
            // Uuids not present are ignored, since Dictionary.Remove simply returns false.
            toRemove.ForEach(train => { trains.Remove(train.Uuid); });
        }

        public void Remove(Train.Train train) {
            trains.Remove(train.Uuid);
        }

        /// <summary>
        /// Queues a callback for AddLoadedTrain to run once a train with this uuid is added;
        /// callbacks for uuids never loaded stay queued.
        /// </summary>
        public void InvokeOnceAfterLoad(string uuid, Action<Train.Train> action) {
            if (!afterLoadActions.ContainsKey(uuid)) {
                afterLoadActions[uuid] = new HashSet<Action<Train.Train>>();
            }
            afterLoadActions[uuid].Add(action);
        }

        public void Clear() {
            // Trains still on the board have their BoardTrain cleared before the repository
            // forgets them.
            trains.Values.Where(train => train.OnBoard).ForEach(train => {
                train.BoardTrain.Clear();
            });
            trains.Clear();
        }

        #region SaveLoad

        /// <summary>
        /// Serializable snapshot of one train: schedule, motion state, vehicles, shunting queue and
        /// references to nodes, contract leg and the train it detached from.
        /// </summary>
        [Serializable]
        public class SavedTrainFull {
            private readonly string uuid;
            public readonly string reportingNumber;
            private readonly float maxSpeed;
            private readonly string origin;
            private readonly string destination;
            private readonly List<StationVisit.SavedStationVisit> scheduledVisits;
            private readonly bool prototype;
            private readonly TrainType trainType;
            /// <summary>
            /// Read only by LoadContractLeg as a fallback when no contract-leg reference resolves.
            /// </summary>
            [Obsolete("Only for old saves loading. Replaced by contractLeg")]
            private readonly Contract.Contract.SavedContractReference contract;
            private readonly ContractLeg.SavedContractLegReference contractLeg;
            private readonly int? ordinalInContract;
            private readonly bool stableAtTerminus;
            private bool transferredForNextLeg;
            private readonly bool automationDisabled;
            private readonly bool initialized;
            private readonly TimeSpan? removalTime;
            private readonly bool disposed;
            private readonly List<StationVisit.SavedStationVisit> actualVisits;
            private readonly float targetSpeed;
            private readonly SavedNodeReference headsTowards;
            private readonly float headPosition;
            private readonly float currentSpeed;
            private readonly TimeSpan? notMovingSince;
            private readonly List<StopReason> stopReasons;
            private readonly bool reverseOnceStopped;
            private readonly bool stopAndReverse;
            private readonly int currentStopIndex;
            private readonly List<SavedNodeReference> occupiedNodes;
            private readonly List<Vehicle.SavedVehicle> savedVehicles;
            private readonly bool vehiclesInOriginalOrder;
            private readonly bool adHoc;
            private readonly Train.Train.SavedTrainReference detachmentOf;
            private readonly bool noBrakingPenalization;

            private readonly List<IShuntingCommand.SavedShuntingCommand> shuntingQueue;
            // Currently executed.
            private readonly IShuntingCommand.SavedShuntingCommand currentlyExecuted;
            private readonly SavedNodeReference currentlyExecutedOn;

            private readonly bool allVisitsOnTime;
            private readonly float distanceTravelled;
            private readonly TimeSpan enteredTime;
            private readonly string gameVersion;

            /// <summary>
            /// Backreference to the snapshotted train, excluded from serialization.
            /// </summary>
            [NonSerialized, IgnoreDataMember]
            private readonly Train.Train original;

            /// <summary>
            /// A train counts as on the board when it was initialized and not disposed;
            /// SavedTrainRepository.Load only spawns those.
            /// </summary>
            public bool OnBoard => initialized && !disposed;

            [IgnoreDataMember]
            public List<StationVisit> ScheduledVisits => LoadVisits(scheduledVisits);

            private SavedTrainFull() {
            }

            public SavedTrainFull(Train.Train train) {
                uuid = train.Uuid;
                reportingNumber = train.ReportingNumber;
                maxSpeed = train.MaxSpeed;
                origin = train.Origin;
                destination = train.Destination;
                scheduledVisits = train.ScheduledVisits.Select(visit => new StationVisit.SavedStationVisit(visit)).ToList();
                prototype = train.IsPrototype;
                trainType = train.TrainType;
                contractLeg = new(train.ContractLeg);
                ordinalInContract = train.OrdinalInContract;
                stableAtTerminus = train.StableAtTerminus;
                transferredForNextLeg = train.TransferredForNextLeg;
                automationDisabled = train.AutomationDisabled;
                initialized = train.Initialized;
                removalTime = train.RemovalTime;
                disposed = train.Disposed;
                // A null target is saved as null, so Load can skip resolving it.
                headsTowards = train.HeadsTowards == null ? null : new SavedNodeNameReference(train.HeadsTowards);
                headPosition = train.HeadPosition;
                targetSpeed = train.TargetSpeed;
                stopReasons = new(train.StopReasons);
                reverseOnceStopped = train.ReverseOnceStopped;
                stopAndReverse = train.StopAndReverse;
                currentStopIndex = train.CurrentStopIndex;
                actualVisits = train.ActualVisits.Select(stop => new StationVisit.SavedStationVisit(stop)).ToList();
                currentSpeed = train.CurrentSpeed;
                notMovingSince = train.NotMovingSince;
                // Occupied nodes are stored as name references; Load uses only the first one to
                // rebuild occupation.
                occupiedNodes = train.OccupiedNodes.Select(node => new SavedNodeNameReference(node)).OfType<SavedNodeReference>().ToList();
                savedVehicles = train.Vehicles.Select(vehicle => new Vehicle.SavedVehicle(vehicle)).ToList();
                vehiclesInOriginalOrder = train.VehiclesInOriginalOrder;
                adHoc = train.AdHoc;
                detachmentOf = new (train.DetachmentOf);
                shuntingQueue = train.ShuntingQueue.Queue.Select(shuntingCommand =>
                    shuntingCommand.GetSavedShuntingCommand()).ToList();
                currentlyExecuted = train.ShuntingQueue.CurrentlyExecuted?.GetSavedShuntingCommand();
                currentlyExecutedOn = new SavedNodeNameReference(train.ShuntingQueue.CurrentlyExecutedOn);
                allVisitsOnTime = train.AllVisitsOnTime;
                original = train;
                distanceTravelled = train.DistanceTravelled;
                enteredTime = train.EnteredTime;
                noBrakingPenalization = train.NoBrakingPenalization;
                gameVersion = train.gameVersion;
            }

            /// <summary>
            /// The contract leg is not set here; LoadContractLeg attaches it in a later pass. If
            /// the saved target node is a track accessory, its container is used instead.
            /// </summary>
            public Train.Train Load() {
                var headsTowardsNode = headsTowards?.GetNode();
                if (headsTowardsNode is TrackAccessory { BelongsTo: { } container })
                    headsTowardsNode = container;
                // The train is treated as stopped at a semaphore only if a Semaphore stop reason
                // was saved, speed is under 0.1 and the target node is a Semaphore. Otherwise
                // StoppingAt is null.
                var stoppingAt = stopReasons.Contains(StopReason.Semaphore) && currentSpeed < 0.1f
                    ? headsTowardsNode as Semaphore
                    : null;
                var loadedTrain = new Train.Train(
                    uuid, 
                    reportingNumber, 
                    maxSpeed, 
                    ScheduledVisits,
                    savedVehicles.Select(savedVehicle => savedVehicle.Load()).ToList(), 
                    prototype, 
                    null, 
                    distanceTravelled, 
                    initialized
                ) {
                    Origin = origin,
                    Destination = destination,
                    AdHoc = adHoc,
                    DetachmentOf = detachmentOf?.Load(),
                    TrainType = trainType,
                    OrdinalInContract = ordinalInContract ,
                    Disposed = disposed,
                    StableAtTerminus = stableAtTerminus,
                    TransferredForNextLeg = transferredForNextLeg,
                    RemovalTime = removalTime,
                    Uuid = uuid,
                    HeadsTowards = (Point)headsTowardsNode,
                    HeadPosition = headPosition,
                    TargetSpeed = targetSpeed,
                    AutomationDisabled = automationDisabled,
                    StopReasons = new(stopReasons),
                    StoppingAt = stoppingAt,
                    ReverseOnceStopped = reverseOnceStopped,
                    StopAndReverse = stopAndReverse,
                    CurrentStopIndex = currentStopIndex,
                    ActualVisits = LoadVisits(actualVisits),
                    CurrentSpeed = currentSpeed,
                    NotMovingSince = notMovingSince,
                    AllVisitsOnTime = allVisitsOnTime,
                    EnteredTime = enteredTime,
                    NoBrakingPenalization = noBrakingPenalization,
                    VehiclesInOriginalOrder = vehiclesInOriginalOrder,
                    gameVersion = gameVersion
                };
                // Saved commands are loaded in order and enqueued up to the first one whose Load
                // returns null; that command and all after it are not queued.
                shuntingQueue?.Select(savedShuntingCommand => savedShuntingCommand.Load())
                    .TakeWhile(Utils.ObjectUtils.NotNull).ForEach(loadedTrain.ShuntingQueue.Queue.Enqueue);
                loadedTrain.ShuntingQueue.SetCurrentlyExecuted(currentlyExecuted?.Load(),
                    currentlyExecutedOn?.GetNode() as Semaphore);
                // A default EnteredTime with a nonempty schedule is replaced by the first
                // scheduled visit's From time.
                if (loadedTrain.EnteredTime == default && loadedTrain.ScheduledVisits.Count > 0)
                    loadedTrain.EnteredTime = loadedTrain.FirstScheduled.From;
                // Occupation is recalculated from the first saved node, taken as a Connection,
                // rather than restored node by node.
                if (occupiedNodes.Count > 0)
                    loadedTrain.RecalculateOccupiedNodes(occupiedNodes.First().GetNode() as Connection, true);
                return loadedTrain;
            }

            private List<StationVisit> LoadVisits(IEnumerable<StationVisit.SavedStationVisit> savedStationVisits) {
                return savedStationVisits.Select(savedVisit => savedVisit.Load()).ToList();
            }

            /// <summary>
            /// Returns the live train with this uuid from the context's repository, or null with a
            /// logged warning.
            /// </summary>
            public Train.Train LoadAsReference() {
                return Ctx.Deps.TrainRepository.GetTrainByUuid(uuid);
            }

            public void LoadContractLeg() {
                LoadContractLeg(Ctx.Deps.TrainRepository.GetTrainByUuid(uuid));
            }

            /// <summary>
            /// Sets the contract leg on the given train, for a train loaded but not yet in the
            /// repository.
            /// </summary>
            public void LoadContractLeg(Train.Train train) {
                if (train == null)
                    return;

                var legRef = contractLeg?.Load(Ctx.Deps.ContractController);
                if (legRef != null) {
                    train.ContractLeg = legRef;
                    return;
                }

                var contractRef = contract?.Load();
                if (contractRef == null)
                    return;

                if (contractRef.Legs.Count != 1) {
                    Debug.LogError(
                        $"Save from before contract redesign loaded but contract {contractRef} has not a single leg but {contractRef.Legs.Count} legs");
                    return;
                }

                train.ContractLeg = contractRef.Legs.Single();
            }

            /// <summary>
            /// Only trains occupying exactly one node that is a CoachYard are handled. Before the
            /// yard has restored its trains from counts, the train is added to the stabled list for
            /// its type. After that, a REG train whose next-leg train exists but is not initialized
            /// is still stabled; every other case clears the train's occupied nodes.
            /// </summary>
            public void LoadToCoachYard() {
                var train = Ctx.Deps.TrainRepository.GetTrainByUuid(uuid);
                if (!(train.OccupiedNodes.Count == 1 && train.OccupiedNodes.Single() is CoachYard coachYard)) return;
                if (!coachYard.TrainsRestoredFromCounts) {
                    coachYard.StabledTrains[train.TrainType].Add(train);
                    return;
                }
                // Cover case with capturing the coach yard before after save and load before departure application
                if (train.TrainType == TrainType.REG) {
                    var nextLegTrain = train.NextLegTrain;
                    if (nextLegTrain is { Initialized: false }) {
                        coachYard.StabledTrains[train.TrainType].Add(train);
                        return;
                    }
                    train.ClearOccupiedNodes();
                    return;
                }
                train.ClearOccupiedNodes();
            }

            /// <summary>
            /// Fills only visits that have no MinimalDuration. If the contract's type is REG, it
            /// copies the visit's stop duration. For any other type, a non-stop visit gets zero and
            /// other visits get TrainController.DefaultStopDuration.
            /// </summary>
            public void ReconstructMinimalDurationOfScheduledVisits() {
                var train = Ctx.Deps.TrainRepository.GetTrainByUuid(uuid);
                if (train == null)
                    return;

                if (train.ContractLeg == null)
                    return;
                
                foreach (var visit in train.ScheduledVisits) {
                    if (visit.MinimalDuration == null) {
                        visit.MinimalDuration = train.ContractLeg.Contract.TrainType switch {
                            TrainType.REG => visit.StopDuration,
                            _ => visit.NonStop ? TimeSpan.Zero : TrainController.DefaultStopDuration
                        };
                    }
                }
            }
        }

        [Serializable]
        public class SavedTrainRepository {
            private readonly List<SavedTrainFull> savedTrains;
            [MessagePack.IgnoreMember] public List<SavedTrainFull> SavedTrains => savedTrains;

            private SavedTrainRepository() {
            }

            public SavedTrainRepository(ITrainRepository trainRepository) {
                savedTrains = trainRepository.Trains.Select(train => new SavedTrainFull(train)).ToList();
            }

            /// <summary>
            /// The Select is lazy, so each train is loaded, spawned if on the board and added to
            /// the repository before the next one is loaded. A null spawn controller skips
            /// spawning.
            /// </summary>
            public void Load(ITrainRepository trainRepository, ITrainSpawnController gameControllerTrainSpawnController) {
                savedTrains.Select(savedTrain => {
                        var train = savedTrain.Load();
                        if (savedTrain.OnBoard) {
                            gameControllerTrainSpawnController?.SpawnLoadedTrain(train);
                        }

                        return train;
                    }).Where(Utils.ObjectUtils.NotNull)
                    .ForEach(trainRepository.AddLoadedTrain);
            }

            /// <summary>
            /// Runs per train after Load, because both steps look the train up by uuid. Minimal
            /// durations need the contract leg that LoadContractLeg has just set.
            /// </summary>
            public void LoadContracts() {
                foreach (var savedTrain in savedTrains) {
                    savedTrain.LoadContractLeg();
                    // Scheduled visits are already be loaded by this point
                    savedTrain.ReconstructMinimalDurationOfScheduledVisits();
                }
            }

            public void LoadToCoachYard() {
                foreach (var savedTrain in savedTrains) {
                    savedTrain.LoadToCoachYard();
                }
            }

            /// <summary>
            /// Only under the Economy scoring model: it marks as disposed every train that is its
            /// leg's current train and whose reporting number equals the contract number as a
            /// string.
            /// </summary>
            public void DisposeInitialContractPrototypes() {
                if (Ctx.Deps.LevelController.CurrentLevel.LevelDefinition.ScoringModel != Level.ScoringModel.Economy)
                    return;
                Ctx.Deps.TrainRepository.Trains.Where(train => train == train.ContractLeg?.CurrentTrain && train.ReportingNumber == train.ContractLeg?.Contract.ContractNumber.ToString()).ForEach(train => {
                    train.Disposed = true;
                });
            }
        }
        #endregion

        public BoardTrain GetTrainPrefab() {
            return TrainPrefab;
        }
    }
}
