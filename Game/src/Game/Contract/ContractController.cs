/*
 * Keeps the game's contract list and drives each contract from offer to trial, acceptance,
 * fulfilment, purge or rejection. New contracts enter through AddWithManagerCheck,
 * AddGeneratedContract, NewCustomContract or the migration methods, and all of them end in
 * AddContract, which fills in routing, puts the contract first in the list and refreshes station
 * balances. AcceptContract builds a prototype train for each leg and puts the contract on trial.
 * Train events then advance the status, while FixedUpdate keeps pushing the next due instance into
 * the timetable. Windows and per-route platform and waypoint presets are shared state that is
 * saved and restored by the nested SavedContractController.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Game.Achievements;
using Game.Building.ConductorOffice;
using Game.Building.Office;
using Game.Context;
using Game.Controller;
using Game.GameIcons.OfferedContract;
using Game.Hud;
using Game.Hud.InGame.BottomBar.Variants;
using Game.Hud.InGame.InfoPanel;
using Game.Hud.InGame.InfoPanel.Variants;
using Game.Hud.InGame.PanelControllers;
using Game.Hud.Menu;
using Game.Hud.Modals;
using Game.Level;
using Game.Railroad;
using Game.Schedule;
using Game.Topology;
using Game.Train;
using UnityEngine;
using UnityEngine.Events;
using Utils;

namespace Game.Contract {
    using Time = UnityEngine.Time;

    /// <summary>
    /// Subscribes to game events only while the component is enabled, and skips all per-tick work
    /// until the GameController reports a loaded level.
    /// </summary>
    public class ContractController : AbstractController, IContractController {
        public LevelController LevelController;
        public GameButtons GameButtons;
        public GameController GameController;

        public Utils.CachedLocalizedString LsContractRevoked;
        public Utils.CachedLocalizedString LsContractRevokedPeriodExceeded;
        public Utils.CachedLocalizedString LsContractRevokedUrbanScheduleShort;
        public Utils.CachedLocalizedString LsContractAutoAcceptedNotification;

        public Utils.CachedLocalizedString LsEditorTrialContractRevoked;
        public Utils.CachedLocalizedString LsEditor;
        public Utils.CachedLocalizedString LsContinue;
            
        /// <summary>
        /// How far ahead of the current time NextToSchedule may pick a contract. At 08:00 a
        /// contract due at 09:45 is returned, but one due at 10:30 is not.
        /// </summary>
        public static readonly TimeSpan SCHEDULING_ADVANCE = TimeSpan.FromMinutes(120);

        /// <summary>
        /// The statuses grouped here as active are trial, accepted and fulfilled. Offered, rejected
        /// and purged are not in the set.
        /// </summary>
        public static readonly HashSet<ContractStatus> ACTIVE_STATUSES = new HashSet<ContractStatus> {
            ContractStatus.TRIAL, ContractStatus.ACCEPTED, ContractStatus.FULFILLED
        };
        
        public Utils.CachedLocalizedString LsContractLoadErrors;

        /// <summary>
        /// Cached copy of the repository's stations, rebuilt in FixedUpdate only when the station
        /// count changes. The active-station checks, the limit check in AddWithManagerCheck and
        /// ClearBalances read this list.
        /// </summary>
        private List<Station> contractStations = new List<Station>();
        
        /// <summary>
        /// Set by LevelStarted, FixedUpdate and Load. 2 means contracts are off for the level or
        /// some stations lack weights, 1 means fewer than two stations are active, 0 means enabled
        /// but not yet confirmed, and -1 means confirmed. FixedUpdate stops its checks while the
        /// value is above zero.
        /// </summary>
        private int disabledReason;
        /// <summary>
        /// Becomes true once offered contracts exist or stations are known, and is set directly on
        /// load. After that the first-time station checks in FixedUpdate no longer run.
        /// </summary>
        private bool initialized;
        public ContractGenerator ContractGenerator { get; set; }

        public IEnumerable<Contract> OfferedContracts => Contracts.Where(contract => contract.IsOffered);
        public IEnumerable<Contract> ActiveContracts => Contracts.Where(contract => contract.IsActive);


        private int maxGeneratedContractsCached;
        private float lastMaxGeneratedContractsCheckTime;

        /// <summary>
        /// Reads the researched limit at most once per frame time. Later reads in the same frame
        /// return the cached value, because Time.time has not advanced past the last check.
        /// </summary>
        public int maxGeneratedContracts {
            get {
                if (Time.time > lastMaxGeneratedContractsCheckTime) {
                    maxGeneratedContractsCached = Deps.ResearchController.ResearchedValue(ResearchController.Research.OfferedContracts);
                    lastMaxGeneratedContractsCheckTime = Time.time;
                }
                return maxGeneratedContractsCached;
            }
            
        }

        /// <summary>
        /// The red and green limits both resolve to the same researched value.
        /// </summary>
        public int maxGeneratedRedContracts => maxGeneratedContracts;
        public int maxGeneratedGreenContracts => maxGeneratedContracts;
        public bool AutoAccept { get; set; }
        public bool GenerationEnabled { get; set; }
        /// <summary>
        /// Newest first, because AddContract inserts at index 0. Load replaces the whole list
        /// through the private setter.
        /// </summary>
        public List<Contract> Contracts { get; private set; } = new List<Contract>();

        private List<ContractWindow> windows = new List<ContractWindow>();
        public IReadOnlyList<ContractWindow> Windows => windows;

        public Utils.CachedLocalizedString LsTrialFailOmittedStation;
        public Utils.CachedLocalizedString LsTrialFailOmittedContractLeg;

        public bool ICEnabled { get; set; } = true;
        public bool CommuterEnabled { get; set; } = true;
        public bool UrbanEnabled { get; set; } = true;
        public bool RegionalEnabled { get; set; } = true;
        public bool FreightEnabled { get; set; } = true;

        public bool DirectionThroughEnabled { get; set; } = true;
        public bool DirectionInEnabled { get; set; } = true;
        public bool DirectionOutEnabled { get; set; } = true;

        /// <summary>
        /// Minimum per-instance maximum payment used by the financial filter in
        /// AddWithManagerCheck. Null switches that filter off.
        /// </summary>
        public int? MinimumReward { get; set; }

        /// <summary>
        /// When set and regional research is done, AddWithManagerCheck drops generated contracts
        /// that do not touch this station as origin, mandatory stop or destination.
        /// </summary>
        public Station MandatoryStation { get; set; }

        /// <summary>
        /// Guards the first active-station count in FixedUpdate. It is cleared once at least two
        /// active stations are found, so that count is not repeated on every tick.
        /// </summary>
        private bool performStationCheck = true;

        /// <summary>
        /// Platform chosen for each visit of an accepted schedule, keyed by train type plus the
        /// full ordered list of visited stations. RecalculateSchedule reapplies it to a new
        /// schedule with the same route.
        /// </summary>
        private readonly Dictionary<ContractRouting, List<Platform>> platformsPresets =
            new Dictionary<ContractRouting, List<Platform>>();

        /// <summary>
        /// Waypoint visits keyed by train type plus a leg's contracted stations. The stored list
        /// holds clones of the visits that were passed in.
        /// </summary>
        private readonly Dictionary<ContractRouting, List<StationVisit>> waypointsPreset =
            new Dictionary<ContractRouting, List<StationVisit>>();

        /// <summary>
        /// When set and it returns false for a contract, Reject shows a blocking modal and leaves
        /// the contract untouched.
        /// </summary>
        public System.Predicate<Contract> ContractRejectionConstraint { get; set; }
        
        /// <summary>
        /// The generator and the flags are set here. SavedContractController.Load sets them again
        /// from saved data.
        /// </summary>
        protected override void Awake() {
            base.Awake();
            ContractGenerator = new ContractGenerator(this);
            AutoAccept = false;
            GenerationEnabled = true;
        }

        /// <summary>
        /// Handlers are added here and removed in OnDisable, so a disabled controller does not
        /// react to train, level or sink events.
        /// </summary>
        private void OnEnable() {
            Deps.EventManager.StartListening(Deps.EventManager.TrainScheduleFinished, TrainScheduleFinished);
            Deps.EventManager.StartListening(Deps.EventManager.TrainDisposed, TrainDisposed);
            Deps.EventManager.StartListening(Deps.EventManager.LevelStarted, LevelStarted);
            Ctx.Deps.EventManager.SinkBuilt += OnSinkBuilt;
            Ctx.Deps.EventManager.SinkBulldozed += OnSinkBulldozed;
        }

        private void OnDisable() {
            Deps.EventManager.StopListening(Deps.EventManager.TrainScheduleFinished, TrainScheduleFinished);
            Deps.EventManager.StopListening(Deps.EventManager.TrainDisposed, TrainDisposed);
            Deps.EventManager.StopListening(Deps.EventManager.LevelStarted, LevelStarted);
            Ctx.Deps.EventManager.SinkBuilt -= OnSinkBuilt;
            Ctx.Deps.EventManager.SinkBulldozed -= OnSinkBulldozed;
        }

        /// <summary>
        /// Editor only, and only when the first sink of a station is built. Every leg that starts
        /// or ends at that station recomputes its reuse type, because the new station can change
        /// it.
        /// </summary>
        private void OnSinkBuilt(SinkEntry sinkEntry, Station station, bool isFirstSinkInStation) {
            if (Deps.CurrentMode != GameMode.Editor) return;
            if (!isFirstSinkInStation) return;
            //force refresh of reusetype as it can be changed by the newly built sttion
            foreach (ContractLeg contractLeg in
                     Contracts.SelectMany(contract => contract.Legs)
                         .Where(leg => leg.Origin?.Station == station || leg.Destination?.Station == station))
                contractLeg.RefreshReuseType();
        }

        /// <summary>
        /// Editor only. A bulldozed border station is skipped; any other station makes the legs
        /// that start or end there recompute their reuse type.
        /// </summary>
        private void OnSinkBulldozed(SinkEntry sinkEntry, Station station) {
            if (Deps.CurrentMode != GameMode.Editor) return;
            if (station.BorderStation) return;
            foreach (ContractLeg contractLeg in
                     Contracts.SelectMany(contract => contract.Legs)
                         .Where(leg => leg.Origin?.Station == station || leg.Destination?.Station == station))
                contractLeg.RefreshReuseType();
        }

        /// <summary>
        /// args[0] must be the started Level. A level with contracts disabled gets reason 2, which
        /// stops FixedUpdate's enabling checks; otherwise checks restart from 0.
        /// </summary>
        private void LevelStarted(object[] args) {
            Level.Level level = (Level.Level)(args[0]);
            disabledReason = level.LevelDefinition.ContractsEnabled ? 0 : 2;
        }

        /// <summary>
        /// Scheduling runs before the enable checks, so active contracts keep getting instances
        /// even while disabledReason is above zero. At most one contract is scheduled per tick; the
        /// rest of the method only moves disabledReason and initialized.
        /// </summary>
        protected override void FixedUpdate() {
            base.FixedUpdate();
            if (!GameController.Loaded) return;
            if (GameController.PauseLevelStart) return;
            if (Deps.CurrentMode == GameMode.Editor) return;
            Contract nextToSchedule = NextToSchedule(Deps.GameControllers.TimeController.CurrentTime);
            if (nextToSchedule != null) ScheduleNextInstance(nextToSchedule);
            // A changed station count means stations were built or removed, so the cached list is
            // rebuilt before any active-station count.
            if (contractStations.Count != Deps.StationRepository.GetStationsCount())
                contractStations = Deps.StationRepository.GetStations().ToList();
            // First check after a start. With one active station the reason becomes 1 and the tick
            // ends; with two or more the check is turned off.
            if (disabledReason == 0 && performStationCheck) {
                int activeStationsCount = contractStations.Count(station => station.Active);
                if (activeStationsCount < 2) {
                    Debug.Log("Contracts disabled, at least 2 stations shall be active.");
                    disabledReason = 1;
                    return;
                } else performStationCheck = false;
            }

            // Recovery from reason 1: as soon as a second station becomes active, the reason goes
            // back to 0 and the enabling checks run again.
            if (disabledReason == 1) {
                int activeStationsCount = contractStations.Count(station => station.Active);
                if (activeStationsCount > 1) {
                    disabledReason = 0;
                }
            }

            if (disabledReason > 0) return;
            // Before initialization, two active stations turn the reason into -1 and end the tick.
            // Because -1 matches neither the 0 nor the 1 checks and is not above zero, later ticks
            // go straight on.
            if (!initialized) {
                if (disabledReason == 0 || disabledReason == 1) {
                    int activeStationsCount = contractStations.Count(station => station.Active);
                    if (activeStationsCount >= 2) {
                        Debug.Log("Contracts enabled, at least 2 stations active.");
                        disabledReason = -1;
                        return;
                    }
                }
                // A station that has tracks but no weights disables contracts with reason 2. The
                // logged names cover every station with empty weights, including stations without
                // tracks.
                if (contractStations.Any(station => station.Tracks.Count > 0 && station.Weights.Count == 0)) {
                    string[] invalidStationNames =
                        contractStations.Where(station => station.Weights.Count == 0)
                            .Select(station => station.Name).ToArray();
                    Debug.Log("Contracts disabled, stations not initialized: " + string.Join(" ", invalidStationNames));
                    disabledReason = 2;
                    return;
                }
            }
            

            // Any offered contract marks initialization done. Failing that, the mere presence of
            // stations does the same on the next statement.
            if (OfferedContracts.Any()) initialized = true;
            if (!initialized && !OfferedContracts.Any() && contractStations.Count > 0) initialized = true;
        }

        /// <summary>
        /// True when every active offered-contracts placeable reports its limit reached, and also
        /// when none are active, since All is true on an empty sequence. The result depends only on
        /// the placeables, so it is the same for every station passed in.
        /// </summary>
        private bool LimitReached(Station station) {
            var allActivePlaceable = 
                Deps.PlaceableController.GetPlaceablesOfType<OfferedContractsPlaceable>()
                    .Where(placeable => placeable.Active);
            return allActivePlaceable.All(activePlaceable => activePlaceable.LimitReached);
        }

        /// <summary>
        /// Among active contracts that still have instances to schedule, picks the one whose first
        /// leg has the earliest NextScheduling. A null time never replaces the current best. The
        /// pick is then returned only if it is not more than SCHEDULING_ADVANCE ahead of
        /// currentTime, or if its time is null.
        /// </summary>
        public Contract NextToSchedule(TimeSpan currentTime) {
            Contract bestContract = null;
            foreach (Contract contract in Contracts){
                if (!contract.IsActive) continue;
                int scheduledCount = contract.ScheduledCount;
                // The prototype carries ordinal 0, so MaxCount trains end at ordinal MaxCount-1.
                // With MaxCount 3, a contract with ScheduledCount 2 is skipped. With MaxCount null
                // the comparison is false and the contract is never skipped.
                int? maxCount = contract.MaxCount - 1;
                if (scheduledCount >= maxCount) continue;
                if (bestContract == null) bestContract = contract;
                else {
                    TimeSpan? bestTime = bestContract.Legs.First().NextScheduling;
                    TimeSpan? currentOfTimeSpanOrNull = contract.Legs.First().NextScheduling;
                    if (bestTime != null && currentOfTimeSpanOrNull != null && bestTime > currentOfTimeSpanOrNull) bestContract = contract;
                }
            }

            if (bestContract == null) return null;
            TimeSpan? bestContractTime = bestContract.Legs.First().NextScheduling;
            if (bestContractTime != null && bestContractTime > currentTime + SCHEDULING_ADVANCE) return null;
            return bestContract;
        }

        /// <summary>
        /// Applies the auto-manager filters that research has unlocked and returns null for a
        /// filtered contract or a duplicate. Otherwise it adds the contract, raises the generated
        /// event and, for urban contracts, prepares a coach-yard train. With AutoAccept on, it
        /// accepts the contract only when the origin can start the train.
        /// </summary>
        public Contract AddWithManagerCheck(Contract contract) {
            if (contract == null) return null;
            // Structural filter: a train type whose flag is off is dropped. Types not listed in
            // the switch always pass.
            if (Deps.ResearchController.HasResearched(ResearchController.Research.AutoContractManagerStructural)) {
                switch (contract.TrainType) {
                    case TrainType.IC:
                        if (!ICEnabled) return null;
                        break;
                    case TrainType.COMMUTER:
                        if (!CommuterEnabled) return null;
                        break;
                    case TrainType.URBAN:
                        if (!UrbanEnabled) return null;
                        break;
                    case TrainType.REG:
                        if (!RegionalEnabled) return null;
                        break;
                    case TrainType.FREIGHT:
                        if (!FreightEnabled) return null;
                        break;
                }
            }

            // Financial filter: a contract whose best per-instance payment is below MinimumReward
            // is dropped. For example, with a minimum of 500, a contract paying at most 450 is
            // dropped.
            if (Deps.ResearchController.HasResearched(ResearchController.Research.AutoContractManagerFinancial)) {
                if (MinimumReward != null)
                    if (contract.PaymentPerInstanceMaximum < MinimumReward.Value)
                        return null;
            }

            // Regional filter: keeps the contract only if some leg starts, stops or ends at
            // MandatoryStation.
            if (Deps.ResearchController.HasResearched(ResearchController.Research.AutoContractManagerRegional)) {
                if (MandatoryStation != null) {
                    bool isInContract = contract.Legs.Any(contractLeg => contractLeg.Origin.Station == MandatoryStation)
                                        || contract.Legs.Any(contractLeg =>
                                            contractLeg.MandatoryStop?.Station == MandatoryStation)
                                        || contract.Legs.Any(contractLeg =>
                                            contractLeg.Destination.Station == MandatoryStation);
                    if (!isInContract) return null;
                }
            }

            if (!AddContract(contract)) return null;
            Deps.EventManager.TriggerNewContractGenerated(contract);
            // The limit event is skipped under AutoAccept, because accepted contracts leave the
            // offered lists.
            if (!this.AutoAccept && contractStations.All(LimitReached)) Deps.EventManager.TriggerContractsLimitReached();
            if (contract.TrainType == TrainType.URBAN) {
                EnsureECSTrainWhenNeeded(contract);
            }
            // Without AutoAccept the contract stays offered and waits for the player.
            if (!AutoAccept) return contract;

            // AutoAccept: require a sane schedule
            ContractLeg firstLeg = contract.Legs.First();
            // A REUSE_EXIT first leg needs a coach yard at its origin. Any other mode needs at
            // least one origin track that is active and permits construction. If that is missing,
            // the contract is returned still offered rather than accepted.
            if (firstLeg.ReuseMode == ReuseMode.REUSE_EXIT) {
                if (firstLeg.Origin.Station.CoachYard == null) return contract;
            } else {
                List<int> usableOriginTracks = firstLeg.Origin.Station.Tracks
                    .Where(keyValue => keyValue.Value.Active && keyValue.Value.StatePermitsConstruction)
                    .Select(keyValue => keyValue.Key).ToList();
                usableOriginTracks.Sort();
                if (usableOriginTracks.Count == 0) return contract;
            }

            AcceptContract(contract);
            return contract;
        }

        /// <summary>
        /// Single() needs exactly one leg and throws otherwise. An urban empty-stock train is
        /// created only when the origin station has a coach yard, and the yard's board is refreshed
        /// to show it.
        /// </summary>
        public void EnsureECSTrainWhenNeeded(Contract contract) {
            // must be urban; add coach yard train if needed
            Station s = contract.Legs.Single().Origin.Station;
            CoachYard coachYard = s.CoachYard;
            if (coachYard != null) {
                Ctx.Deps.GameControllers.TrainController.CreateECSTrain(TrainType.URBAN,coachYard);
                coachYard.BoardCoachYard.Refresh();
            }

        }

        /// <summary>
        /// Only acts once ScheduledCount has reached MaxCount; a null MaxCount never does. With
        /// MaxCount 3 and ScheduledCount 5, trains with ordinals 3 to 5 are removed and the count
        /// drops to 2, so the next instance would again get ordinal 3.
        /// </summary>
        public void TrimPostMandatoryInstances(Contract contract) {
            if (contract.ScheduledCount >= contract.MaxCount) {
                Deps.Timetable.RemoveTrainsByContract(contract,
                    train => train.OrdinalInContract >= contract.MaxCount);
                contract.ScheduledCount = contract.MaxCount.Value - 1;
            }
        }

        /// <summary>
        /// Coroutine that runs only under the Economy scoring model. It takes offered contracts
        /// that have no icon placeable yet and gives each one to the conductor office of its owning
        /// station, or of the first leg's origin. Contracts that fail the award and office test are
        /// rejected. Otherwise it yields each AddOfferedContract so contracts are added one after
        /// another.
        /// </summary>
        public IEnumerator AssignOfferedContractsToConductorOffices() {
            // filter if this mode is enabled
            if (LevelController.CurrentLevel.LevelDefinition.ScoringModel != ScoringModel.Economy) yield break;
            List<Contract> offeredContracts = Contracts
                .Where(contract => contract.IsOffered &&
                                   Ctx.Deps.PlaceableController.GetPlaceablesOfType<OfferedContractIconPlaceable>()
                                       .All(iconPlaceable => iconPlaceable.Contract != contract)).ToList();
            
            foreach (Contract contract in offeredContracts) {
                Station station = contract.OwningStation ?? contract.Legs.First().Origin.Station;
                var placeable = Ctx.Deps.PlaceableController.GetPlaceablesOfType<ConductorOfficePlaceable>()
                    .FirstOrDefault(officePlaceable => officePlaceable.Office.Station == station);
                ConductorOfficeOfferedContractsPlaceable offeredContractsPlaceable =
                    placeable?.NestedPlaceables.OfType<ConductorOfficeOfferedContractsPlaceable>().SingleOrDefault();
                // True only for a nonzero primary and a zero secondary research award, plus an
                // offered-contracts placeable nested in the station's conductor office. Anything
                // else leads to Reject.
                var oneConductorOfficeInStation = contract.PrimaryResearchAward != 0 && contract.SecondaryResearchAward == 0 && offeredContractsPlaceable != null;
                
                if (!oneConductorOfficeInStation) {
                    Reject(contract);
                    continue;
                }
                yield return offeredContractsPlaceable.AddOfferedContract(contract);                
            }
        }

        /// <summary>
        /// The preset key is the contract's train type plus the leg's contracted stations. The
        /// visits are cloned, so later edits to the caller's visits do not change the stored
        /// preset.
        /// </summary>
        public void SetWaypointsPreset(ContractLeg contractLeg, List<StationVisit> waypoints) {
            ContractRouting contractRouting = new ContractRouting(
                contractLeg.Contract.TrainType,
                contractLeg.Contracted
            );
            waypointsPreset[contractRouting] = waypoints
                .Select(w => w.Clone())
                .ToList();
        }

        /// <summary>
        /// Returns the stored list itself, not a copy, or null when no preset matches the train
        /// type and contracted stations.
        /// </summary>
        public List<StationVisit> GetWaypointsPreset(ContractLeg contractLeg) {
            ContractRouting contractRouting = new ContractRouting(
                contractLeg.Contract.TrainType,
                contractLeg.Contracted
            );
            return waypointsPreset.TryGetValue(contractRouting, out List<StationVisit> waypoints) ? waypoints : null;
        }

        /// <summary>
        /// The key covers every station in the schedule, waypoints included, so the preset only
        /// matches a schedule over the same station sequence. The list has one entry per visit,
        /// null where no platform is set.
        /// </summary>
        private void SetPlatformsPreset(TrainType trainType, List<StationVisit> schedule) {
            ContractRouting contractRouting = new ContractRouting(
                trainType,
                schedule.Select(stationVisit => stationVisit.Station)
            );
            List<Platform> platforms = schedule.Select(stationVisit => stationVisit.Platform?.Platform).ToList();
            platformsPresets[contractRouting] = platforms;
        }

        private List<Platform> GetPlatformsPreset(TrainType trainType, List<StationVisit> schedule) {
            ContractRouting contractRouting = new ContractRouting(
                trainType,
                schedule.Select(stationVisit => stationVisit.Station)
            );
            return platformsPresets.TryGetValue(contractRouting, out List<Platform> platforms) ? platforms : null;
        }

        /// <summary>
        /// Only commuter contracts can be created; any other train type throws. Returns a conflict
        /// when any listed contract already uses the number, and SameStation when origin and
        /// destination coincide. The new contract has no count limit, uses the cycle period, and
        /// pays a fixed 1000 per train.
        /// </summary>
        public IContractController.CustomContractResult NewCustomContract(
            Station owningStation,
            TrainType trainType,
            string contractNumber,
            ContractedStationVisit originVisit,
            ContractedStationVisit destinationVisit
        ) {
            if (Contracts.Any(contract => contractNumber == contract.ContractNumber))
                return IContractController.CustomContractResult.ContractNumberConflict;

            if (trainType == TrainType.COMMUTER) {
                if (Equals(originVisit.Station, destinationVisit.Station)) return IContractController.CustomContractResult.SameStation;
                // Border flags choose the reuse mode. Both border gives ARRIVE_EXIT, origin border
                // only gives ARRIVE_KEEP, destination border only gives REUSE_EXIT, and neither
                // gives REUSE_KEEP.
                ReuseMode reuseMode = originVisit.Station.BorderStation
                    ? destinationVisit.Station.BorderStation ? ReuseMode.ARRIVE_EXIT : ReuseMode.ARRIVE_KEEP
                    : destinationVisit.Station.BorderStation
                        ? ReuseMode.REUSE_EXIT
                        : ReuseMode.REUSE_KEEP;
                Contract newContract = new Contract(
                    null,
                    owningStation,
                    trainType,
                    contractNumber,
                    true,
                    period: Deps.GameControllers.TimeController.CyclePeriod,
                    mandatoryCount: 0,
                    maxCount: null,
                    expectedAverageSpeed: null
                ) {
                    DelayPenalization = 100,
                    WrongPlatformPenalization = 100
                };
                ContractLeg leg = new ContractLeg(
                    null, contractNumber,
                    newContract, reuseMode,
                    originVisit, null, destinationVisit,
                    TimeSpan.Zero,
                    false
                ) {
                    PaymentPerTrainActual = 1000,
                    PaymentPerTrainBySpeed = 1000,
                };
                newContract.Legs.Add(leg);
                AddContract(newContract);
                return IContractController.CustomContractResult.Ok;
            }

            throw new NotImplementedException(trainType.ToString());
        }

        /// <summary>
        /// Duplicates are detected through Contract.Equals; the warning says the comparison is by
        /// contract number. A duplicate returns false and changes nothing.
        /// </summary>
        public bool AddContract(Contract contract) {
            if (Contracts.Any(c => c.Equals(contract))) {
                Debug.LogWarning(
                    $"{$"Contract {contract} not added, already exists (by ContractNumber)"}");
                return false;
            }

            foreach (ContractLeg contractLeg in contract.Legs) {
                // ??= computes routing only where none is set, so legs that arrive with a routing,
                // such as clones, keep theirs.
                contractLeg.RoutingResult ??= DetermineRouting(contractLeg);
            }

            Contracts.Insert(0, contract);
            // Balances are refreshed only for the stations of this contract, now that it is in the
            // list.
            UpdateBalances(contract);
            return true;
        }

        /// <summary>
        /// args[0] is the disposed train. The leg's CurrentTrain moves to its lowest-ordinal train
        /// that is not yet disposed, or to null. The trial check that follows only applies to
        /// single-instance contracts, or to the prototype of a trial contract.
        /// </summary>
        private void TrainDisposed(object[] args) {
            Train.Train train = (Train.Train)args[0];
            ContractLeg contractLeg = train.ContractLeg;

            if (contractLeg == null) return;
            contractLeg.CurrentTrain = Deps.TrainRepository.GetTrainsByContractLeg(contractLeg)
                .OrderBy(t => t.OrdinalInContract).FirstOrDefault(t => !t.Disposed);

            if (contractLeg.Contract.MaxCount != 1)
            {
                if (contractLeg.Contract.Status != ContractStatus.TRIAL) return;
                if (!train.IsPrototype) return;
            }

            List<Station> visitedStations = train.ActualVisits.Select(visit => visit.Station).ToList();
            // Each actual visit removes one matching occurrence, so a contracted station listed
            // twice must be visited twice. For example, contracted A, B, A with visits A, B leaves
            // A neglected.
            List<Station>
                neglectedStations = contractLeg.Contracted.Where(station => !visitedStations.Remove(station)).ToList();
            
            ContractLeg nextContractLeg = train.ContractLeg.Next;
            //railev does not have schedule editor yet, thus stations may have been omitted deliberately
            bool hasNeglectedStations = !train.AdHoc && neglectedStations.Count > 0;
            // A following leg whose current train is not initialized counts as a failure, unless
            // this train stands on a coach-yard node.
            bool hasUninitializedNextLeg = nextContractLeg != null && !nextContractLeg.CurrentTrain.Initialized
                                           && !train.OccupiedNodes.OfType<CoachYard>().Any();
            if (!hasNeglectedStations && !hasUninitializedNextLeg) return;
            
            // Pressing continue declines the contract. The text names the omitted stations, or the
            // broken leg chain when no station was omitted.
            var dialog = ModalDialogUiController.CreateTopmostModalDialog()
                .WithTitle(LsEditorTrialContractRevoked, contractLeg.Contract.ContractNumber)
                .WithButton(LsContinue, () => DeclineContractConditions(contractLeg.Contract));
            if (hasNeglectedStations)
                dialog.WithText(LsTrialFailOmittedStation, contractLeg.Contract.ContractNumber,
                    string.Join(", ", neglectedStations.Select(station => station.LocalizedName)));
            else dialog.WithText(LsTrialFailOmittedContractLeg);
            dialog.Show();
        }

        /// <summary>
        /// Counts a dispatch only under Economy scoring, and only when the last leg of a contract
        /// finishes. A trial prototype of a multi-instance contract leads to the final offer
        /// instead. Otherwise the contract becomes FULFILLED once it reaches its mandatory count,
        /// then PURGED once it reaches MaxCount, and either change refreshes balances.
        /// </summary>
        private void TrainScheduleFinished(object[] args) {
            Train.Train train = (Train.Train)args[0];
            if (Ctx.Deps.LevelController.CurrentLevel.LevelDefinition.ScoringModel != ScoringModel.Economy) return;
            ContractLeg contractLeg = train.ContractLeg;
            Contract contract = contractLeg?.Contract;
            if (contract == null) return;
            if (contractLeg.Next != null) return;

            contract.DispatchedCount++;

            if (contract.MaxCount != 1 && train.IsPrototype && contract.Status == ContractStatus.TRIAL) {
                OfferFinalContract(contract);
                return;
            }

            // With MandatoryCount 3, the third finished instance of an active contract marks it
            // FULFILLED. A null MaxCount never triggers the PURGED step below.
            if (contract.DispatchedCount >= contract.MandatoryCount && contract.IsActive) contract.Status = ContractStatus.FULFILLED;

            if (Ctx.Deps.LevelController.CurrentLevel.LevelDefinition.ScoringModel == ScoringModel.Economy &&
                contract.DispatchedCount >= contract.MaxCount) contract.Status = ContractStatus.PURGED;
            switch (contract.Status) {
                case ContractStatus.FULFILLED:
                case ContractStatus.PURGED:
                    UpdateBalances(contract);
                    break;
            }
        }

        /// <summary>
        /// Urban prototypes that visited two stations or fewer get a revocation dialog whose
        /// continue button declines the contract. Any other contract has its rewards recalculated,
        /// then is accepted at once or shown in a trial info panel for the player to decide.
        /// </summary>
        private void OfferFinalContract(Contract contract) {
            if (contract.TrainType == TrainType.URBAN &&
                contract.Legs.Single().Prototype.ActualVisits.Count <= 2) {
                ModalDialogUiController.CreateStatic()
                    .WithTitle(LsContractRevoked, contract.ContractNumber)
                    .WithText(LsContractRevokedUrbanScheduleShort,
                        contract.Legs.Single().Prototype.LastVisited.Station.LocalizedName,
                        contract.ContractNumber)
                    .WithButton(LsContinue, () => DeclineContractConditions(contract))
                    .Show();
            } else {
                foreach (ContractLeg l in contract.Legs) {
                    // bonus might be included in PaymentPerInstanceMaximum but we need base reward only
                    l.RecalculateReward();
                }

                // Auto-accepts when the level does not require confirming each contract, or when
                // AutoAccept is on. A missing current level makes the comparison false, leaving
                // only AutoAccept.
                if (LevelController.CurrentLevel?.LevelDefinition.ConfirmEachContract == false || AutoAccept) {
                    AcceptContractConditions(contract);
                    Deps.UI.InfoPanelsController.ShowNotificationInfoPanel(
                        null,
                        LsContractAutoAcceptedNotification.GetLocalizedString(contract.ContractNumber,
                            contract.PaymentPerInstanceActual,
                            contract.PaymentPerInstanceMaximum),
                        () => Deps.MenuController.ShowContracts(contract),
                        null,
                        -1,
                        InfoPanelModel.PanelLocation.Preferred);
                } else {
                    TrialTrainInfoPanelModel model =
                        new TrialTrainInfoPanelModel(
                            contract,
                            InfoPanelModel.PanelLocation.Right,
                            InfoPanelModel.PanelOwnership.User);
                    Deps.InfoPanelsController.ShowInfoPanel(model);
                }
            }
        }

        /// <summary>
        /// Tries at most 100 random numbers. The first 80 come from 100 to 998 and the last 20 from
        /// 100 to 9998, since Random.Next excludes its upper bound. A number held by any
        /// non-archived contract is refused, and null is returned when every try collides.
        /// </summary>
        public int? GenerateContractNumber() {
            for (var i = 0; i < 100; i++) {
                int candidate = RandomUtils.Random.Next(100, i < 80 ? 999 : 9999);
                if (!Contracts.Any(c => !c.IsArchived && c.ContractNumber == candidate.ToString()))
                    return candidate;
            }

            return null;
        }

        /// <summary>
        /// A contract that has already dispatched its mandatory count, for example a
        /// single-instance trial run, goes straight to FULFILLED; otherwise it is ACCEPTED. The
        /// acceptance time is set before balances and listeners see the change.
        /// </summary>
        public void AcceptContractConditions(Contract contract) {
            contract.Status = contract.DispatchedCount >= contract.MandatoryCount
                ? ContractStatus.FULFILLED
                : ContractStatus.ACCEPTED;
            contract.Acceptation = Ctx.Deps.GameControllers.TimeController.CurrentTime;
            UpdateBalances(contract);
            Deps.EventManager.TriggerContractConditionsAccepted(contract);
        }

        /// <summary>
        /// The panel is hidden in play mode even when Reject leaves the contract in place because
        /// of the rejection constraint.
        /// </summary>
        public void DeclineContractConditions(Contract contract) {
            Reject(contract);
            if (Deps.CurrentMode == GameMode.Play) Deps.DetailPanelPlayMode?.Hide();
        }

        /// <summary>
        /// Turns each train into a one-leg contract numbered by its reporting number and owned by
        /// its first scheduled station. Each contract pays 2000 per train, has penalties of 50 and
        /// an expected speed of 33, and gets the given status. Mode defaults then overwrite the
        /// counts of every listed contract.
        /// </summary>
        public void MigrateTrainsToContracts(IEnumerable<Train.Train> trains, ContractStatus status) {
            foreach (var train in trains) {
                var trainNumber = train.ReportingNumber;
                CreateContractFromPrototype(train, train.TrainType, train.ScheduledVisits.First().Station, train.ReuseMode,
                    trainNumber,
                    train.TrainType == TrainType.COMMUTER, Deps.GameControllers.TimeController.CyclePeriod,
                    0, null,
                    2000, 50, 50,
                    33, 1, 0, status);
            }

            // Under Score mode, the first visit of every leg that is non-stop is moved one minute
            // earlier, both arrival and departure.
            ScoringModel scoringModel =
                Deps.LevelController.CurrentLevel.LevelDefinition.ScoringModel;

            ApplyModeDefaults(scoringModel);

            if (scoringModel == ScoringModel.Score) {
                // for retro-compatibility
                Contracts.SelectMany(c => c.Legs)
                    .Select(l => l.Schedule.FirstOrDefault())
                    .Where(Utils.ObjectUtils.NotNull)
                    .Where(v => v.NonStop)
                    .ForEach(v => {
                        #pragma warning disable CS0618
                        v.Shift(TimeSpan.FromMinutes(-1), TimeSpan.FromMinutes(-1));
                        #pragma warning restore CS0618
                    });
            }
        }

        /// <summary>
        /// A reporting number of the form contract|service selects a contract and leg code; a
        /// number without '|' is rewritten on the train as itself twice, so 123 becomes 123|123.
        /// Service codes already used on a contract are reported as duplicates. Unknown numbers
        /// create OFFERED contracts.
        /// </summary>
        public List<TrainBuilder.TextRefTrain.InvalidReference> MigrateTrainsToEditorContracts(IEnumerable<Train.Train> trains) {
            List<TrainBuilder.TextRefTrain.InvalidReference> internallyInvalid = new List<TrainBuilder.TextRefTrain.InvalidReference>();

            foreach (var train in trains) {
                if (!train.ReportingNumber.Contains('|')) train.ReportingNumber = train.ReportingNumber + '|' + train.ReportingNumber;
                string[] fields = train.ReportingNumber.Split('|');
                var contractNumber = fields[0];

                // SingleOrDefault throws if two listed contracts share the number.
                Contract contract = Contracts.SingleOrDefault(c => c.ContractNumber == contractNumber);
                if (contract != null) {
                    string serviceCode = fields[1];
                    if (contract.Legs.Any(leg => leg.ServiceCode == serviceCode))
                    {
                        internallyInvalid.Add(new TrainBuilder.TextRefTrain.InvalidReference(train)
                        {
                            Duplicate = true
                        });
                    }
                    else AddContractLegFromPrototype(
                        train,
                        contract, serviceCode,
                        train.ReuseMode,                        
                        2000, Deps.GameControllers.TimeController.CyclePeriod
                    );
                } else {
                    // Commuter and IC contracts get a primary research award of 1; freight,
                    // regional and urban contracts get a secondary award of 1.
                    bool stopsAtEveryStation = train.TrainType is TrainType.COMMUTER or TrainType.IC;
                    bool stopsAtTerminalStations = train.TrainType is TrainType.FREIGHT or TrainType.REG or TrainType.URBAN;
                    CreateContractFromPrototype(
                        train,
                        train.TrainType,
                        train.ScheduledVisits.First().Station,
                        train.ReuseMode,
                        contractNumber,
                        train.TrainType == TrainType.COMMUTER,
                        Deps.GameControllers.TimeController.CyclePeriod,
                        0,
                        null,
                        2000, 50, 50,
                        33, stopsAtEveryStation ? 1 : 0, stopsAtTerminalStations ? 1 : 0, ContractStatus.OFFERED
                    );
                }
            }
            
            ApplyModeDefaults(Deps.LevelController.CurrentLevel.LevelDefinition.ScoringModel);
            return internallyInvalid;
        }

        /// <summary>
        /// Applies the per-mode counts to every listed contract.
        /// </summary>
        public void ApplyModeDefaults(ScoringModel scoringModel) {
            foreach (var contract in Contracts) {
                ApplyModeDefaults(scoringModel, contract);
            }
        }

        /// <summary>
        /// None and Score allow exactly one instance. RushHour only removes the limit and leaves
        /// MandatoryCount as it was. Economy requires 1 commuter instance or 3 of any other type,
        /// with no limit. Any other value throws.
        /// </summary>
        public void ApplyModeDefaults(ScoringModel scoringModel, Contract contract) {
            switch (scoringModel) {
                case ScoringModel.None:
                case ScoringModel.Score:
                    contract.MandatoryCount = 1;
                    contract.MaxCount = 1;
                    break;
                case ScoringModel.RushHour:
                    contract.MaxCount = null;
                    break;
                case ScoringModel.Economy:
                    contract.MandatoryCount = contract.TrainType == TrainType.COMMUTER ? 1 : 3;
                    contract.MaxCount = null;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
        
        /// <summary>
        /// The contract takes its braking rule, top speed and vehicle composition from the
        /// prototype. The leg is attached before AddContract, so AddContract computes its routing
        /// and refreshes balances for its stations.
        /// </summary>
        public Contract CreateContractFromPrototype(
            Train.Train prototype, 
            TrainType trainType,
            Station owningStation,
            ReuseMode reuseMode,
            string contractNumber,
            bool stopsAtEveryStation,
            TimeSpan period,
            int mandatoryCount,
            int? maxCount,
            int paymentPerTrain,
            int delayPenalization,
            int wrongPlatformPenalization,
            int? expectedAverageSpeed,
            int primaryResearchPoints = 1,
            int secondaryResearchPoints = 0,
            ContractStatus status = ContractStatus.ACCEPTED
        ) {
            Contract contract = new Contract(
                null,
                owningStation: owningStation,
                trainType: trainType,
                contractNumber: contractNumber,
                stopsAtEveryStation: stopsAtEveryStation,
                period: period,
                mandatoryCount: mandatoryCount,
                maxCount: maxCount,
                expectedAverageSpeed: expectedAverageSpeed
            ) {
                Status = status,
                DelayPenalization = delayPenalization,
                WrongPlatformPenalization = wrongPlatformPenalization,
                PrimaryResearchAward = primaryResearchPoints,
                SecondaryResearchAward = secondaryResearchPoints,
                BrakingPenalization = !prototype.NoBrakingPenalization,
                MaxSpeed = prototype.MaxSpeedKmph
            };
            contract.TrainComposition.Clear();
            contract.TrainComposition.AddRange(Vehicle.DeepCopy(prototype.Vehicles));
            AddContractLegFromPrototype(prototype, contract, contractNumber, reuseMode, paymentPerTrain, period);
            AddContract(contract);
            return contract;
        }

        /// <summary>
        /// The contracted dwell is the visit's departure minus its arrival; the terminus flag is
        /// copied as is.
        /// </summary>
        private static ContractedStationVisit ContractedVisitFromStationVisit(StationVisit originVisit) {
            return new ContractedStationVisit(
                originVisit.Station,
                originVisit.To - originVisit.From,
                originVisit.Terminus
            );
        }

        /// <summary>
        /// Origin and destination come from the first and last scheduled visits. The mandatory stop
        /// depends on the count: none below 3 visits, the middle one at exactly 3, and otherwise
        /// the third, so A B C D E gives stop C. What happens next depends on the contract's
        /// status.
        /// </summary>
        private void AddContractLegFromPrototype(
            Train.Train prototype,
            Contract contract,
            string serviceCode,
            ReuseMode reuseMode,
            int paymentPerTrain,
            TimeSpan period
        ) {
            ContractedStationVisit origin = ContractedVisitFromStationVisit(prototype.FirstScheduled);
            ContractedStationVisit mandatoryStop = prototype.ScheduledVisits.Count switch {
                < 3 => null,
                3 => ContractedVisitFromStationVisit(prototype.ScheduledVisits[1]),
                _ => ContractedVisitFromStationVisit(prototype.ScheduledVisits[2])
            };
            ContractedStationVisit destination = ContractedVisitFromStationVisit(prototype.LastScheduled);
            ContractLeg leg = new ContractLeg(
                null, 
                serviceCode,
                contract,reuseMode,
                origin, mandatoryStop, destination,
                TimeSpan.Zero,
                false
            ) {
                PaymentPerTrainActual = paymentPerTrain,
                PaymentPerTrainBySpeed = paymentPerTrain
            };

            // The leg's schedule receives the prototype's own visit objects, not copies.
            leg.Schedule.AddRange(prototype.ScheduledVisits);
            contract.Legs.Add(leg);

            // Offered contracts stop here, so their prototype is neither registered nor tied to
            // the leg.
            if (contract.Status == ContractStatus.OFFERED) return;
            Deps.TrainRepository.AddTrain(prototype);
            prototype.ContractLeg = leg;
            prototype.OrdinalInContract = 0;
            leg.Prototype = prototype;

            // Trial contracts keep the prototype as their running train and schedule nothing
            // further.
            if (contract.Status == ContractStatus.TRIAL) return;
            // Visits move back by one period, less a correction when the first departure is
            // earlier than one hour after the level's start hour. For example, start 06:00 and
            // first visit 05:30 give offsetHour 5 - 6 - 1 = -2, so visits move back by the period
            // minus two hours.
            int initialHour = LevelController.StartSettings.InitialTime.Hours;
            int offsetHour = prototype.ScheduledVisits.First().From.Hours - initialHour - 1;
            TimeSpan offsetToValid = offsetHour < 0 ? TimeSpan.FromHours(offsetHour) : TimeSpan.Zero;
            foreach (StationVisit visit in prototype.ScheduledVisits) {
                visit.From -= period + offsetToValid;
                visit.To -= period + offsetToValid;
            }
            prototype.Disposed = true; //hack: ScheduledVisits is bugged

            Train.Train next = ScheduleNextInstance(contract).Single(); // must be unique
            leg.CurrentTrain = next;
        }

        /// <summary>
        /// Returns null for rejected contracts. Every leg's prototype is copied with the same
        /// offset and the same new ordinal, so the legs of one instance stay together. The copies
        /// go into the timetable, and the offset and count are stored for the next call.
        /// </summary>
        public List<Train.Train> ScheduleNextInstance(Contract contract) {
            if (contract.Status == ContractStatus.REJECTED) return null;

            var ordinal = contract.ScheduledCount + 1;
            // NextInstanceOffset already returns NextOffset when there is no window, so the
            // fallback only applies when the window search finds nothing.
            TimeSpan offset = NextInstanceOffset(contract) ?? contract.NextOffset;

            List<Train.Train> trains = new List<Train.Train>();
            foreach (ContractLeg contractLeg in contract.Legs) {
                Train.Train prototype = contractLeg.Prototype;
                string trainNumber = contractLeg.TrainNumber(ordinal);
                Train.Train train = prototype.CreateCopy(trainNumber, offset);
                train.OrdinalInContract = ordinal;
                Deps.Timetable.AddTrain(train);
                trains.Add(train);
            }

            contract.LastScheduledOffset = offset;
            contract.ScheduledCount = ordinal;
            return trains;
        }

        /// <summary>
        /// The contract's next offset moved into its window; null when the contract has no window
        /// reachable on its period grid (the caller then keeps the plain next offset).
        /// </summary>
        private TimeSpan? NextInstanceOffset(Contract contract) {
            // The window search starts one period before NextOffset and uses the first leg
            // prototype's first departure as the anchor for the period grid.
            ContractWindow window = GetWindow(contract.WindowUuid);
            if (window == null) return contract.NextOffset;
            TimeSpan anchor = contract.Legs.First().Prototype.FirstScheduled.From;
            return ContractWindowScheduling.NextOffsetAfter(contract.NextOffset - contract.Period, contract.Period, anchor, window);
        }

        /// <summary>
        /// Moves the contract's offset forward as if an instance had been scheduled, without adding
        /// trains or changing the ordinal.
        /// </summary>
        public void SkipNextInstance(Contract contract) {
            contract.LastScheduledOffset = NextInstanceOffset(contract) ?? contract.NextOffset;
            contract.ScheduledCount = contract.ScheduledCount;
        }

        /// <summary>
        /// Removes the contract's trains not yet dispatched and plans them again from the first of
        /// them with the contract's current period.
        /// </summary>
        public void ReplanPendingInstances(Contract contract) {
            List<Train.Train> pending = Deps.Timetable.GetScheduledTrains()
                .Where(train => Equals(train.ContractLeg?.Contract, contract)).ToList();
            if (pending.Count == 0) {
                contract.ScheduledCount = contract.ScheduledCount;
                return;
            }
            // The earliest pending instance is taken from the first leg, or from any leg when the
            // first leg has none pending.
            Train.Train first = pending.Where(train => train.ContractLeg == contract.Legs.First())
                .OrderBy(train => train.OrdinalInContract).FirstOrDefault() ?? pending.OrderBy(train => train.OrdinalInContract).First();
            Deps.Timetable.RemoveTrainsByContract(contract, train => pending.Contains(train));
            // Example: prototype departing 08:00, first pending train at 14:00, period 2h. The
            // stored offset becomes 6h - 2h = 4h. A first pending ordinal of 5 sets ScheduledCount
            // to 4, so the next instance reuses ordinal 5.
            contract.LastScheduledOffset = first.FirstScheduled.From - first.ContractLeg.Prototype.FirstScheduled.From - contract.Period;
            contract.ScheduledCount = (first.OrdinalInContract ?? contract.ScheduledCount + 1) - 1;
        }

        /// <summary>
        /// Adds a contract generated by an office and puts it on that office's offered contracts.
        /// </summary>
        public void AddGeneratedContract(Contract contract, ContractOffice office) {
            AddContract(contract);
            _ = Deps.PlaceableController.GetPlaceablesOfType<OfferedContractsPlaceable>()
                .FirstOrDefault(placeable => placeable.Office == office)?.AddOfferedContract(contract);
        }

        /// <summary>
        /// Returns null for a null id or for an id with no window.
        /// </summary>
        public ContractWindow GetWindow(string uuid) {
            return uuid == null ? null : windows.FirstOrDefault(window => window.Uuid == uuid);
        }

        /// <summary>
        /// An unknown id creates a window and touches no contract. An existing window is updated,
        /// and instances of its contracts that now start outside it are removed from the timetable.
        /// </summary>
        public void UpsertWindow(string uuid, string name, TimeSpan start, TimeSpan end) {
            ContractWindow window = GetWindow(uuid);
            if (window == null) {
                windows.Add(new ContractWindow(uuid, name, start, end));
                return;
            }
            window.Name = name;
            window.Start = start;
            window.End = end;
            Contracts.Where(contract => contract.WindowUuid == uuid).ToList().ForEach(CancelPendingInstancesOutsideWindow);
        }

        /// <summary>
        /// List.Remove with a missing window removes nothing. Contracts that used the window lose
        /// it, so later instances use the plain next offset.
        /// </summary>
        public void DeleteWindow(string uuid) {
            windows.Remove(GetWindow(uuid));
            Contracts.Where(contract => contract.WindowUuid == uuid).ToList().ForEach(contract => contract.WindowUuid = null);
        }

        /// <summary>
        /// Cancels the contract's instances already in the timetable whose first leg starts outside the contract's window.
        /// </summary>
        public void CancelPendingInstancesOutsideWindow(Contract contract) {
            ContractWindow window = GetWindow(contract.WindowUuid);
            if (window == null) return;
            HashSet<int?> outside = Deps.Timetable.GetScheduledTrains()
                .Where(train => train.ContractLeg != null && train.ContractLeg == contract.Legs.First()
                                && !TimeOfDayWindow.Contains(window.Start, window.End, train.FirstScheduled.From))
                .Select(train => train.OrdinalInContract).ToHashSet();
            Deps.Timetable.RemoveTrainsByContract(contract, train => outside.Contains(train.OrdinalInContract));
        }

        /// <summary>
        /// Honors the rejection constraint, then ignores contracts that are not rejectable. Offered
        /// contracts are dropped from the list, while others stay with status REJECTED. The
        /// contract's trains leave the timetable, one stabled urban train leaves the origin's coach
        /// yard, every remaining contract train is told, and listeners get the status the contract
        /// had before.
        /// </summary>
        public void Reject(Contract contract) {
            if (ContractRejectionConstraint != null) {
                if (!ContractRejectionConstraint.Invoke(contract)) {
                    ModalDialogUiController.CreateCustom<StopContractRejectionModal>()
                        ?.Show();
                    return;
                }
            }
            
            if (!contract.IsRejectable) return;
            if(contract.Status == ContractStatus.OFFERED) Remove(contract);
            ContractStatus previousStatus = contract.Status;
            contract.Status = ContractStatus.REJECTED;
            UpdateBalances(contract);

            Deps.Timetable.RemoveTrainsByContract(contract);
            if (contract.TrainType == TrainType.URBAN) {
                ContractLeg firstLeg = contract.Legs.Single();
                CoachYard coachYard = firstLeg.Origin.Station.CoachYard;
                if (coachYard != null && coachYard.StabledTrains[TrainType.URBAN].Count > 0) {
                    // Prefers a stabled urban train tied to this contract and otherwise takes the
                    // first one stabled.
                    Train.Train trainToRemove =
                        coachYard.StabledTrains[TrainType.URBAN].FirstOrDefault(t => t.ContractLeg?.Contract == contract) ??
                        coachYard.StabledTrains[TrainType.URBAN].FirstOrDefault();
                    
                    if (trainToRemove != null) {
                        coachYard.StabledTrains[TrainType.URBAN].Remove(trainToRemove);
                        trainToRemove.ClearOccupiedNodes();
                    }
                    coachYard.BoardCoachYard.Refresh();
                }
            }

            Deps.TrainRepository.GetTrainsByContract(contract).ForEach(t => t.ContractRejected());
            Deps.EventManager.TriggerContractRejected(contract, previousStatus);
        }

        /// <summary>
        /// Balances of the contract's stations are recomputed from the list after the removal.
        /// </summary>
        private void Remove(Contract contract) {
            Contracts.Remove(contract);
            UpdateBalances(contract);
        }

        /// <summary>
        /// Missing origin, stop or destination visits are passed on as null station arguments.
        /// </summary>
        public DistanceMatrix<Station>.RoutingResult DetermineRouting(ContractLeg contractLeg) {
            DistanceMatrix<Station>.RoutingResult routingResult =
                Deps.TopologyRepository.DetermineRouting(
                    contractLeg.Origin?.Station,
                    contractLeg.MandatoryStop?.Station,
                    contractLeg.Destination?.Station
                );
            return routingResult;
        }

        /// <summary>
        /// Balances are reset first, while contractStations still holds the stations. The type,
        /// direction, reward and station filters return to their defaults. AutoAccept,
        /// disabledReason and the generator are not touched.
        /// </summary>
        public void Clear() {
            ClearBalances();
            Contracts.Clear();
            windows.Clear();
            ClearPresets();

            ICEnabled = true;
            CommuterEnabled = true;
            UrbanEnabled = true;
            RegionalEnabled = true;
            FreightEnabled = true;

            DirectionThroughEnabled = true;
            DirectionInEnabled = true;
            DirectionOutEnabled = true;

            MinimumReward = null;
            MandatoryStation = null;
        }

        public void ClearPresets() {
            platformsPresets.Clear();
            waypointsPreset.Clear();
        }

        /// <summary>
        /// For each leg, the schedule's platforms are stored as a preset and a fresh prototype is
        /// put into the timetable, which resets ScheduledCount to 0. The contract then enters
        /// TRIAL. Single-instance contracts stop after the accepted event; others first schedule
        /// instance 1.
        /// </summary>
        public void AcceptContract(Contract contract) {
            ContractLeg firstLeg = contract.Legs.First();
            foreach (ContractLeg leg in contract.Legs) {
                SetPlatformsPreset(contract.TrainType, leg.Schedule);
                SchedulePrototype(leg);
            }

            contract.Status = ContractStatus.TRIAL;
            Deps.UI.BottomBarController.ShowBottomBar(
                new TrainBottomBarPlaceable(firstLeg.Prototype));
            UpdateBalances(contract);

            // A generated contract got its empty-stock train when it was offered (AddWithManagerCheck);
            // a custom one is added without it.
            if (contract.TrainType == TrainType.URBAN && contract.IsCustom) {
                Ctx.Deps.ContractController.EnsureECSTrainWhenNeeded(contract);
            }

            Ctx.Deps.AchievementController.UpdateStat(AchievementController.StatIdentifier.StatContractsOngoing,
                IntStatVal.Of(Contracts.Count(con => con.IsActive)));
            
            if (contract.MaxCount == 1) {
                Deps.EventManager.TriggerContractAccepted(contract);
                return;
            }
            
            ScheduleNextInstance(contract);
            Deps.EventManager.TriggerContractAccepted(contract);
        }

        ///<return>true if schedule has been succesfully computed, false for conflict</return>
        public bool RecalculateSchedule(
            ContractLeg contractLeg,
            List<StationVisit> waypoints = null,
            int? overrideSpeed = null
        ) {
            contractLeg.Schedule.Clear();
            int speed = overrideSpeed ?? Math.Min(
                Ctx.Deps.ResearchController.ResearchedValue(ResearchController.Research.TrackSpeed),
                contractLeg.Contract.MaxSpeed
            );
            List<StationVisit> schedule = contractLeg.ComputeSchedule(speed, false, waypoints: waypoints);
            if (schedule == null) return false;

            List<Platform> platforms = GetPlatformsPreset(contractLeg.Contract.TrainType, schedule);
            if (platforms != null) {
                for (int i = 0; i < schedule.Count; ++i) {
                    // Preset and schedule share the same station sequence through the key, so
                    // index i refers to the same station in both lists. A stored platform is
                    // turned back into that station's track entry by its number.
                    schedule[i].Platform =
                        platforms[i]?.Station.Tracks[platforms[i].StationNumber];
                }
            }

            contractLeg.Schedule.AddRange(schedule);
            return true;
        }

        /// <summary>
        /// Under Economy the number is the type prefix, the service code and a trailing 0, so
        /// service 123 gives the prefix followed by 1230. Other modes use the service code alone.
        /// Vehicles come from the contract's composition and are reversed when DispatchReversed is
        /// true; null counts as false.
        /// </summary>
        public Train.Train CreatePrototype(ContractLeg contractLeg) {
            string trainNumber;
            if (Ctx.Deps.LevelController.CurrentLevel.LevelDefinition.ScoringModel == ScoringModel.Economy) {
                trainNumber = $"{TrainTypeConfig.Prefix(contractLeg.Contract.TrainType)}{contractLeg.ServiceCode}0";
            } else {
                trainNumber = contractLeg.ServiceCode;
            }

            Contract contract = contractLeg.Contract;

            TrainBuilder trainBuilder = new TrainBuilder(trainNumber, TimeSpan.Zero)
                .ForContractLeg(contractLeg)
                .HavingMaxSpeed(contract.MaxSpeed);

            // Reversal of the vehicles when the dispatch is changed from origin to destination station of a contract leg with the (At origin/On straight): Set path.
            List<Vehicle> vehicles = Vehicle.DeepCopy(contract.TrainComposition);
            if (contractLeg.DispatchReversed == true)
            {
                vehicles.Reverse();
            }

            trainBuilder.HavingVehicles(vehicles);

            Train.Train train = trainBuilder.Build();
            train.NoBrakingPenalization = !contractLeg.Contract.BrakingPenalization;
            return train;
        }

        /// <summary>
        /// Iterates a copy, because Reject removes offered contracts from Contracts.
        /// </summary>
        public void RejectRegionalContracts() {
            foreach (Contract contract in Contracts.ToList()) {
                if (contract.TrainType == TrainType.REG) Reject(contract);
            }
        }

        public IContractController.IContractsFilter ProvideContractsFilter() {
            return new ContractsFilter();
        }
        

        /// <summary>
        /// Reads the live controller through Ctx. A contract is added once for each of its visits
        /// that matches, so it can appear more than once.
        /// </summary>
        private class ContractsFilter : IContractController.IContractsFilter {
            public IEnumerable<Contract> Get(Station station, TimeSpan from, TimeSpan to) {
                List<Contract> filteredContracts = new List<Contract>();
                foreach (Contract contract in Ctx.Deps.ContractController.Contracts) {
                    foreach (StationVisit stationVisit in contract.Schedule) {
                        if (stationVisit.MatchesRangeSearch(station, from, to)) {
                            filteredContracts.Add(contract);
                        }
                    }
                }

                return filteredContracts;
            }

            public void OnDestroy() {}
        }

        /// <summary>
        /// The prototype is the leg's running train until another is assigned, and it holds ordinal
        /// 0, so the next scheduled instance is 1.
        /// </summary>
        private void SchedulePrototype(ContractLeg contractLeg) {
            Train.Train prototype = CreatePrototype(contractLeg);
            contractLeg.Prototype = prototype;
            contractLeg.CurrentTrain = prototype;
            contractLeg.Contract.ScheduledCount = 0;
            Deps.Timetable.AddTrain(prototype);
        }

        /// <summary>
        /// Null stations and stations without balances are skipped. Each remaining station rebuilds
        /// its balance from the whole contract list.
        /// </summary>
        private void UpdateBalances(Contract contract) {
            contract.Stations.ForEach(station => station?.ContractBalances?.InitFrom(Contracts));
        }


        private void ClearBalances() {
            foreach (Station station in contractStations) {
                station.ContractBalances.Init();
            }
        }

        /// <summary>
        /// The copy gets a random reporting number and no status, prototype or trains, and is not
        /// added to the list. Schedules are cloned, while contracted visits, routing and vehicles
        /// are shared with the original. Multi-leg copies label legs by letter, so number 4521
        /// gives 4521A and 4521B.
        /// </summary>
        public Contract CloneContract(
            Contract contract) {
            Contract newContract = new Contract(
                null,
                contract.OwningStation,
                contract.TrainType,
                Deps.TrainRepository.GetRandomReportingNumber(),
                contract.StopsAtEveryStation,
                contract.Period,
                contract.MandatoryCount,
                contract.MaxCount,
                contract.ExpectedAverageSpeed
            ) {
                MaxSpeed = contract.MaxSpeed,
                PrimaryResearchAward = contract.PrimaryResearchAward,
                SecondaryResearchAward = contract.SecondaryResearchAward,
                DelayPenalization = contract.DelayPenalization,
                WrongPlatformPenalization = contract.WrongPlatformPenalization,
                IsCustom = contract.IsCustom
            };
            newContract.Legs.Clear();
            for (var i = 0; i < contract.Legs.Count; i++) {
                ContractLeg oldLeg = contract.Legs[i];
                ContractLeg newLeg = new ContractLeg(
                    null,
                    newContract.ContractNumber,
                    newContract,
                    oldLeg.ReuseMode,
                    oldLeg.Origin,
                    oldLeg.MandatoryStop,
                    oldLeg.Destination,
                    oldLeg.Intermission,
                    false
                ) {
                    PaymentPerTrainActual = oldLeg.PaymentPerTrainActual,
                    PaymentPerTrainFixed = oldLeg.PaymentPerTrainFixed,
                    PaymentPerTrainBySpeed = oldLeg.PaymentPerTrainBySpeed,
                    PaymentPerStationMaximum = oldLeg.PaymentPerStationMaximum,
                    RoutingResult = oldLeg.RoutingResult
                };
                newLeg.Schedule.AddRange(oldLeg.Schedule.Select(v => v.Clone()));
                if (contract.Legs.Count > 1) {
                    char legLetter = (char)('A' + i);
                    newLeg.ServiceCode = $"{newContract.ContractNumber}{legLetter}";
                }

                newContract.Legs.Add(newLeg);
            }

            newContract.TrainComposition.Clear();
            newContract.TrainComposition.AddRange(contract.TrainComposition);
            return newContract;
        }

        /// <summary>
        /// Snapshot of the controller's contracts, windows, filters and presets. Presets are stored
        /// by platform number and saved visit so they can be matched to stations again on load.
        /// </summary>
        [Serializable]
        public class SavedContractController {
            private readonly List<Contract.SavedContract> contracts;
            /// <summary>
            /// The property is marked for MessagePack to skip; the list lives in the field.
            /// </summary>
            [MessagePack.IgnoreMember] public List<Contract.SavedContract> Contracts => contracts;
            private readonly List<ContractWindow.SavedContractWindow> windows;
            private readonly bool autoAccept;
            private readonly int disableReason;

            #region enableDirectionBackwardCompatibility (remove with r2024-замер)

            /// <summary>
            /// Left null in saves written without the enable or direction values, so Load then
            /// treats every type and direction as enabled.
            /// </summary>
            private readonly bool? containsEnableValues;

            private readonly bool? containsDirectionValues;

            private readonly bool recurrentICEnabled;
            private readonly bool recurrentCommuterEnabled;
            private readonly bool recurrentUrbanEnabled;
            /// <summary>
            /// Nullable on its own, and read with a default of true when absent.
            /// </summary>
            private readonly bool? recurrentRegionalEnabled;
            private readonly bool oneTimeFreightEnabled;

            private readonly bool directionThroughEnabled;
            private readonly bool directionInEnabled;
            private readonly bool directionOutEnabled;

            #endregion enableDirectionBackwardCompatibility (remove with r2024-замер)

            private readonly int? minimumReward;

            private readonly SavedStationReference mandatoryStation;

            private readonly Dictionary<ContractRouting.SavedContractRouting, List<int?>> platformPresets;

            /// <summary>
            /// Older waypoint form with one list of stations for each segment between contracted
            /// stations. Load converts it into visit lists.
            /// </summary>
            [Obsolete("For backward compatibility only")]
            private readonly Dictionary<ContractRouting.SavedContractRouting, List<List<SavedStationReference>>>
                waypointsPresets;

            private readonly Dictionary<ContractRouting.SavedContractRouting, List<StationVisit.SavedStationVisit>>
                waypointsWithPlatformsPresets;

            private SavedContractController() {
            }

            /// <summary>
            /// Platforms are saved as station numbers, with null for visits without a platform.
            /// </summary>
            public SavedContractController(ContractController contractController) {
                contracts = contractController.Contracts.Select(contract => new Contract.SavedContract(contract))
                    .ToList();
                autoAccept = contractController.AutoAccept;
                disableReason = contractController.disabledReason;
                windows = contractController.windows.Select(window => new ContractWindow.SavedContractWindow(window)).ToList();

                #region enableDirectionBackwardCompatibility (remove with r2024-замер)

                recurrentICEnabled = contractController.ICEnabled;
                recurrentCommuterEnabled = contractController.CommuterEnabled;
                recurrentUrbanEnabled = contractController.UrbanEnabled;
                recurrentRegionalEnabled = contractController.RegionalEnabled;
                oneTimeFreightEnabled = contractController.FreightEnabled;

                directionThroughEnabled = contractController.DirectionThroughEnabled;
                directionInEnabled = contractController.DirectionInEnabled;
                directionOutEnabled = contractController.DirectionOutEnabled;

                containsEnableValues = true;
                containsDirectionValues = true;

                #endregion enableDirectionBackwardCompatibility (remove with r2024-замер)

                minimumReward = contractController.MinimumReward;

                mandatoryStation = new SavedStationReference(contractController.MandatoryStation);

                platformPresets = contractController.platformsPresets.ToDictionary(
                    pair => new ContractRouting.SavedContractRouting(pair.Key),
                    pair => pair.Value.Select(platform => platform?.StationNumber).ToList()
                );
                waypointsWithPlatformsPresets = contractController.waypointsPreset.ToDictionary(
                    pair => new ContractRouting.SavedContractRouting(pair.Key),
                    pair => pair.Value
                        .Select(station => new StationVisit.SavedStationVisit(station))
                        .ToList()
                );
            }

            /// <summary>
            /// Windows are restored before contracts, and only offered or active contracts are
            /// added, so others are dropped. Marking the controller initialized skips the
            /// first-time station checks in FixedUpdate. Trains are loaded last, after contracts
            /// and presets exist.
            /// </summary>
            public void Load(ContractController contractController) {
                contractController.Contracts.Clear();
                contractController.initialized = true;
                contractController.Contracts = new List<Contract>();
                contractController.windows = windows?.Select(window => window.Load()).ToList() ?? new List<ContractWindow>();
                contracts.Select(savedContract => savedContract.Load())
                    .Where(contract => contract.IsOffered || contract.IsActive)
                    .ForEach(contract => { contractController.AddContract(contract); });


                contractController.ContractGenerator =
                    new ContractGenerator(contractController);
                contractController.AutoAccept = autoAccept;
                contractController.disabledReason = disableReason;

                #region enableDirectionBackwardCompatibility (remove with r2024-замер)

                contractController.ICEnabled = !containsEnableValues.HasValue || recurrentICEnabled;
                contractController.CommuterEnabled = !containsEnableValues.HasValue || recurrentCommuterEnabled;
                contractController.UrbanEnabled = !containsEnableValues.HasValue || recurrentUrbanEnabled;
                contractController.RegionalEnabled = recurrentRegionalEnabled ?? true;
                contractController.FreightEnabled = !containsEnableValues.HasValue || oneTimeFreightEnabled;

                contractController.DirectionThroughEnabled =
                    !containsDirectionValues.HasValue || directionThroughEnabled;
                contractController.DirectionInEnabled = !containsDirectionValues.HasValue || directionInEnabled;
                contractController.DirectionOutEnabled = !containsDirectionValues.HasValue || directionOutEnabled;

                #endregion enableDirectionBackwardCompatibility (remove with r2024-замер)

                contractController.MinimumReward = minimumReward;

                contractController.MandatoryStation = mandatoryStation?.Load();

                // Entries whose routing cannot be resolved are skipped. Each platform number is
                // looked up in the matching station's tracks.
                platformPresets?.ForEach(pair => {
                    (ContractRouting.SavedContractRouting key, List<int?> platformNumbers) = pair;
                    ContractRouting contractRouting = key.Load();
                    if (contractRouting == null) return;
                    List<Platform> platforms = contractRouting.Stations.Select((station, idx) =>
                            platformNumbers[idx] == null ? null : station.Tracks[platformNumbers[idx].Value].Platform)
                        .ToList();
                    contractController.platformsPresets[contractRouting] = platforms;
                });

                waypointsWithPlatformsPresets?.ForEach(pair => {
                    (ContractRouting.SavedContractRouting key, List<StationVisit.SavedStationVisit> value) = pair;
                    ContractRouting contractRouting = key.Load();
                    if (contractRouting == null) return;
                    List<StationVisit> waypoints = value.Select(savedStationVisit => savedStationVisit.Load())
                        .ToList();
                    // An entry with any unresolved visit is dropped entirely.
                    if (waypoints.Contains(null)) return;
                    contractController.waypointsPreset[contractRouting] = waypoints;
                });

#pragma warning disable CS0618 // Type or member is obsolete
                // Rebuilds visits for routing A, B, C with segments [x] and [y] as A, x, B, y, C.
                // A two-station routing gives A, x, C. It runs after the newer presets, so it
                // replaces them on a shared key.
                waypointsPresets?.ForEach(pair => {
                    (ContractRouting.SavedContractRouting key, List<List<SavedStationReference>> value) = pair;
                    ContractRouting contractRouting = key.Load();
                    if (contractRouting == null) return;
                    List<List<Station>> waypointStations = value
                        .Select(list => list.Select(reference => reference.Load()).ToList())
                        .ToList();
                    if (waypointStations.Any(stations => stations.Contains(null))) return;
                    List<StationVisit> waypoints = new List<StationVisit> {
                        new StationVisit(contractRouting.Stations[0], StationVisit.ERoutingRole.Contracted, null)
                    };
                    waypoints.AddRange(waypointStations[0].Select(station =>
                        new StationVisit(station, StationVisit.ERoutingRole.Waypoint, null)));
                    if (contractRouting.Stations.Count == 3) {
                        waypoints.Add(new StationVisit(contractRouting.Stations[1], StationVisit.ERoutingRole.Contracted, null));
                        waypoints.AddRange(waypointStations[1].Select(station =>
                            new StationVisit(station, StationVisit.ERoutingRole.Waypoint, null)));
                    }
                    waypoints.Add(new StationVisit(contractRouting.Stations.Last(), StationVisit.ERoutingRole.Contracted, null));
                    contractController.waypointsPreset[contractRouting] = waypoints;
                });
#pragma warning restore CS0618 // Type or member is obsolete


                LoadTrains(contractController);
            }

            /// <summary>
            /// A saved contract whose trains fail to load is removed from the controller. One
            /// notification reports how many failed, and clicking it opens the contracts menu.
            /// </summary>
            public void LoadTrains(ContractController contractController) {
                var errors = 0;
                foreach (Contract.SavedContract savedContract in contracts) {
                    bool success = savedContract.LoadTrains();
                    if (!success) {
                        contractController.Remove(savedContract.GetLoaded());
                        errors++;
                    }
                }

                if (errors > 0) {
                    IInfoPanelsController infoPanelsController = Ctx.Deps.UI.InfoPanelsController;
                    string message = contractController.LsContractLoadErrors.GetLocalizedString(errors);
                    Action action = () => Ctx.Deps.MenuController.ShowContracts();
                    infoPanelsController.ShowNotificationInfoPanel(null,
                        message, action, null,
                        -1, InfoPanelModel.PanelLocation.Preferred
                    );
                }
            }
        }
    }
}
