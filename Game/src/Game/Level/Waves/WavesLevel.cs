/*
 * Runs a wave-based level by generating its traffic from a fixed seed, then moving through
 * numbered waves. Start sorts the contracts and picks a seeded order in which stations unlock,
 * recording the wave that introduces each contract. It then builds one prototype train per
 * placement slot, thins the optional ones by phase intensity and adds the rest to the train
 * repository. Each wave registers start and finish chapters, and every finished wave chapter moves
 * to the next wave until wave 10. The save state stores the wave, timetable, unlock order, seed
 * and inventory, and Load writes them back into the script.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Castle.Core.Internal;
using Game.Building;
using Game.Building.Signal;
using Game.Building.Track;
using Game.Context;
using Game.Contract;
using Game.Hud.InGame.InfoPanel;
using static Game.LevelStorage.LevelContent;
using Game.Railroad;
using Game.Schedule;
using static Game.Score.Wallet;
using Game.Story;
using Game.Story.Tutorial.WavesOfChaosChapters;
using Game.Time;
using Game.Topology;
using Game.Train;
using Utils;
using Debug = UnityEngine.Debug;

namespace Game.Level.Waves
{
    public class WavesLevel : Level
    {
        /// <summary>
        /// The level clock starts at 8:00, and one period before it (7:00) is where the wave onset
        /// window and the generated first visits begin.
        /// </summary>
        public static readonly TimeSpan LevelStart = TimeSpan.FromHours(8);
        public static readonly TimeSpan WavePeriod = TimeSpan.FromHours(1);

        /// <summary>
        /// Null when no level is loaded or the current level's script is not a waves script;
        /// ReduceByIntensities reads the shared random generator through this.
        /// </summary>
        public static WavesLevelScript CurrentScript =>
            Ctx.Deps.LevelController.CurrentLevel?.LevelScript as WavesLevelScript;
        
        public WavesLevel()
        {
            LevelScript = new WavesLevelScript();
        }
        
        public class WavesLevelScript : LevelScript
        {
            public const int MaxWaveOrdinal = 10;
            public int WaveOrdinal { get; private set; }
            public int TrafficGeneratorSeed { get; private set; }
            /// <summary>
            /// Seeded from TrafficGeneratorSeed in Start, so the same seed and the same sorted
            /// contracts produce the same unlock order, wave ordinals and thinning.
            /// </summary>
            public Random TrafficGeneratorRandom { get; private set; }

            public InventoryState InventoryIncrement { get; private set; }

            /// <summary>
            /// Filled by GenerateTraffic and read by ReduceByIntensities, which keeps these trains
            /// without a random draw.
            /// </summary>
            private ISet<Train.Train> mandatoryTrains = new HashSet<Train.Train>();
            /// <summary>
            /// Index k holds the station unlocked in wave k, and index 0 is the start station.
            /// </summary>
            private IList<Station> unlockingSequence = new List<Station>();
            /// <summary>
            /// Maps a contract to the wave whose new station it introduces; rebuilt on every
            /// unlock-order attempt.
            /// </summary>
            private readonly IDictionary<Contract.Contract, int> contractIntroWave = new Dictionary<Contract.Contract, int>();
            private IList<Contract.Contract> contracts;
            
            /// <summary>
            /// Must be assigned before Start runs, because GenerateTraffic and ReduceByIntensities
            /// call into it.
            /// </summary>
            public WaveOnsetPhases WaveOnsetPhases;
            
            protected override void Start()
            {
                Debug.Log("Starting the Rush Hour level");

                // TrafficGeneratorSeed is parsed from flags or created randomly
                var inSeed = Ctx.Deps.LevelController.StartSettings.RandomGeneratorSeed;
                int? seed = null;
                // A seed string that is present but cannot be parsed falls back to a random seed,
                // just as a missing one does.
                if (inSeed != null)
                {
                    if (StringUtils.StringToSeed(inSeed, out var parsedSeed))
                    {
                        seed = parsedSeed;
                    }
                    else
                    {
                        Debug.LogError($"Seed {inSeed} can not be parsed. Random seed used instead");
                    }
                }
                seed ??= RandomUtils.Random.Next();

                if (Ctx.Deps.LevelController.StartSettings.ContestParticipation == true)
                {
                    // Contest runs turn off save and load for the level.
                    Ctx.Deps.LevelController.CurrentLevel.LevelDefinition.SaveLoadPossible = false;
                }
                
                TrafficGeneratorSeed = seed.Value;
                TrafficGeneratorRandom = new Random(seed.Value);

                // Sorting to generate the same sequence for the same contracts after serializing them in a stream
                contracts = Ctx.Deps.ContractController.Contracts.OrderBy(c => c.ContractNumber).ToList();
                mandatoryTrains.Clear();
                
                // Records the inventory state at level start; the save state stores it as well.
                InventoryIncrement = Ctx.Deps.InventoryController.InventoryState;
                                
                // Marks every contract visit as relative, and the per-train copies made in
                // GenerateTraffic carry this flag over.
                contracts.SelectMany(contract => contract.Schedule).ForEach(visit => visit.RelativeTimes = true);

                unlockingSequence = StationUnlockOrder();

                // The unlock order has to exist before this call, because the generator places
                // mandatory trains from the intro waves that StationUnlockOrder records.
                fullTimetable = GenerateTraffic();

                // Thinning happens before the trains reach the repository, so dropped optional
                // trains never become visible.
                this.WaveOnsetPhases.ReduceByIntensities(fullTimetable, this.mandatoryTrains);

                fullTimetable.ForEach(Ctx.Deps.TrainRepository.AddTrain);

                // Passes false for both flags of each of the braking, stopped and arrived train
                // alert preferences.
                Ctx.Deps.InterfaceController.SetBrakingTrainAlertPreference(false, false);
                Ctx.Deps.InterfaceController.SetStoppedTrainAlertPreference(false, false);
                Ctx.Deps.InterfaceController.SetArrivedTrainAlertPreference(false, false);

                WaveOrdinal = 1;
                // The failure chapter is registered once, while the start and finish chapters are
                // registered again for every wave by InitWave.
                Ctx.Deps.StoryController.RegisterChapter(new WaveFailedChapter());
                InitWave(WaveOrdinal);
                RegisterWaveEndedListener();
                
                // Every auto-block node is bought through the buy controller at level start.
                foreach (var autoBlock in Ctx.Deps.NodeRepository.GetAutoBlocks())
                {
                    Ctx.Deps.GameControllers.BuyController.BuyNode(autoBlock);
                }
                
                var focus = new List<Node>();
                // Focuses the camera on the tracks of the first two unlocked stations, the start
                // station and the wave 1 station.
                UnlockedBeforeWave(2).SelectMany(unlockedStation => unlockedStation.Tracks.Values).ForEach(
                    track => focus.Add(track)
                );
                Ctx.Deps.CameraController.FocusCameraToObjects(focus);
            }

            public override void OnFixedUpdate()
            {
                base.OnFixedUpdate();
                
                // Only live trains of the current wave are counted; prototypes are left out.
                var trainsOnCurrentWave = Ctx.Deps.TrainRepository.Trains.Where(train =>
                    !train.IsPrototype && train.OrdinalInContract == WaveOrdinal
                ).ToList();
                
                var scheduleEntriesCount = trainsOnCurrentWave
                    .SelectMany(train => train.ScheduledVisits).Count();
                // Scheduled visits not yet matched by actual visits, e.g. 20 scheduled and 15
                // actual gives 5 missing, so intensity = min(5/20 × 5, 20) = 1.25.
                var missingEntriesScheduled = scheduleEntriesCount - trainsOnCurrentWave
                    .SelectMany(train => train.ActualVisits).Count();
                    
                Ctx.Deps.MusicController.SetIntensity(
                    Math.Min(((float)missingEntriesScheduled / scheduleEntriesCount) * 5f, scheduleEntriesCount));
            }
            
            private IList<Station> StationUnlockOrder()
            {
                // Distinct stations used by any contract, sorted by LevelChar so the list order
                // does not depend on schedule order.
                var stationsBySchedule = contracts.SelectMany(contract => contract.Schedule).Select(visit => visit.Station)
                    .Distinct().OrderBy(station => station.LevelChar).ToList();

                IList<Station> unlockOrder;
                
                var borderStations = stationsBySchedule.Where(station => station.BorderStation && station.MayBeInitial).ToList();
                if (borderStations.Count == 0)
                {
                    Debug.LogWarning("At least 1 border station with MayBeInitial flag set needed");
                    return null;
                }
                    
                // Both checks count only stations that appear in contract schedules.
                if (stationsBySchedule.Count(station => station.MayBeInitial) < 2)
                {
                    Debug.LogError("At least 2 stations with MayBeInitial flag set needed");
                    return null;
                }

                unlockOrder = null;
                
                // Tries up to MaxWaveOrdinal random start stations and returns the first order
                // that reaches every scheduled station.
                for (int loopGuardCounter = 0; loopGuardCounter < MaxWaveOrdinal; loopGuardCounter++)
                {
                    var startStation = RandomStation(borderStations);
                    unlockOrder = BFS(startStation, stationsBySchedule);

                    if (unlockOrder?.Count == stationsBySchedule.Count)
                    {
                        // all stations got connected
                        return unlockOrder;
                    }
                }

                // unable to find order for this generation
                if (unlockOrder == null)
                {
                    // border station is probably disconnected from the rest of network
                    Ctx.Deps.UI.InfoPanelsController.ShowNotificationInfoPanel(null,
                        new CachedLocalizedString(Ctx.Deps.LocalizationController.UiTableReference, "rush_hour_can_not_connect_any_station").GetLocalizedString());
                }
                else
                {
                    // target trains not connected to unlock order
                    var notUnlockedStation = stationsBySchedule.Where(s => !unlockOrder.Contains(s)).ToList();
                    Ctx.Deps.UI.InfoPanelsController.ShowNotificationInfoPanel(null,
                        new CachedLocalizedString(Ctx.Deps.LocalizationController.UiTableReference, "rush_hour_can_not_connect_stations").GetLocalizedString(unlockOrder, notUnlockedStation));
                }

                Debug.LogError("Unable to construct unlock order");
                // An empty order is returned here, while the failed precondition checks above
                // return null.
                return new List<Station>();
            }

            private Station RandomStation(IList<Station> stationsToChoseFrom)
            {
                // Uses the seeded generator, so repeated runs with one seed pick the same
                // stations.
                return stationsToChoseFrom[TrafficGeneratorRandom.Next(stationsToChoseFrom.Count)];
            }

            private IList<Station> BFS(Station fromStation, IList<Station> stationsBySchedule)
            {
                IList<Station> unlockOrder = new List<Station>();
                ISet<Station> unlockedSoFar = new HashSet<Station>();
                // Cleared because each attempt from a new start station rebuilds the intro waves
                // from scratch.
                contractIntroWave.Clear();

                unlockOrder.Add(fromStation);
                unlockedSoFar.Add(fromStation);

                var abortWhenNotFoundInWaves = 0;

                // Stops when every station is ordered, or after MaxWaveOrdinal picks in a row fail
                // to find an introducing contract.
                while (stationsBySchedule.Count != unlockOrder.Count && abortWhenNotFoundInWaves < MaxWaveOrdinal)
                {
                    // While only the start station is unlocked, the second station must also carry
                    // MayBeInitial.
                    var firstWave = unlockOrder.Count == 1;

                    // Candidates are neighbours of any unlocked station in the station topology
                    // that are not yet unlocked.
                    var unlockCandidates = unlockOrder
                        .SelectMany(unlocked => Ctx.Deps.TopologyRepository.StationsTopology.Neighbours(unlocked))
                        .Where(station => !firstWave || station.MayBeInitial)
                        .Where(station => !unlockedSoFar.Contains(station))
                        .Distinct().ToList();
                    
                    if (unlockCandidates.IsNullOrEmpty())
                    {
                        // No reachable new station is left, so this start station gives no order
                        // at all.
                        return null;
                    }
                    
                    var nextToUnlock = RandomStation(unlockCandidates);
                    // Finds the first contract in sorted order whose schedule visits the candidate
                    // and otherwise only unlocked stations. Once the candidate is unlocked, that
                    // contract can no longer match a later candidate, so each contract gets at
                    // most one intro wave.
                    var introsContract = contracts.FirstOrDefault(contract =>
                        contract.Schedule.All(visit =>
                            visit.Station.Equals(nextToUnlock) || unlockedSoFar.Contains(visit.Station)) &&
                        contract.Schedule.Any(visit => visit.Station.Equals(nextToUnlock))
                    );

                    if (introsContract == null)
                    {
                        // The same candidate may be drawn again in a later pass, since candidates
                        // are recomputed and a random one is chosen each time.
                        ++abortWhenNotFoundInWaves;
                        continue;
                    }
                    
                    // The count before adding equals the new station's index, e.g. the station
                    // added at index 1 introduces its contract in wave 1.
                    contractIntroWave[introsContract] = unlockOrder.Count;

                    abortWhenNotFoundInWaves = 0;

                    unlockOrder.Add(nextToUnlock);
                    unlockedSoFar.Add(nextToUnlock);
                }

                return unlockOrder;
            }

            private List<Train.Train> fullTimetable;

            private List<Train.Train> GenerateTraffic()
            {
                // Per border station, a sorted map from onset minute to the slots left at that
                // minute, starting at the number of the station's tracks that have a sink.
                var usedStationsPerWave = new Dictionary<Station, SortedDictionary<TimeSpan, int>>();
                var onsetDuration = this.WaveOnsetPhases.WaveOnsetDuration;
                foreach (var station in Ctx.Deps.StationRepository.GetStations().Where(station => station.BorderStation))
                {
                    usedStationsPerWave[station] = new SortedDictionary<TimeSpan, int>();
                    for (var time = TimeSpan.Zero; time < onsetDuration; time += TimeSpan.FromMinutes(1))
                    {
                        usedStationsPerWave[station][time] = station.Tracks.Values.Count(track => track.HasSink);
                    }
                }

                var contractNumbersInWaves = contracts.ToDictionary(contract => contract, _ => 0);
                // Mandatory trains, one per contract with an intro wave, are placed before any
                // random picks.
                var mandatoryTrainsToGenerate = new Queue<Contract.Contract>(contracts.Where(contract => this.contractIntroWave.ContainsKey(contract)));
                var previousMandatoryTrainsInWaves = 0;
                // Roulette weights follow the contract order, and a contract without
                // WaveOccurrenceFactor weighs 5.
                var selectionTable = contracts.Select(contract => contract.WaveOccurrenceFactor ?? 5d).ToArray();
                var stableFrom = LevelStart - WavePeriod;

                var trains = new List<Train.Train>();
                // The counter counts consecutive failed placements of any train, mandatory or not,
                // and ten in a row end generation, which in practice happens once slots run out.
                while (previousMandatoryTrainsInWaves < MaxWaveOrdinal)
                {
                    Contract.Contract prototype;
                    bool isMandatory;
                    if (mandatoryTrainsToGenerate.Count > 0)
                    {
                        prototype = mandatoryTrainsToGenerate.Dequeue();
                        isMandatory = true;
                    }
                    else
                    {
                        // A contract's chance is its weight over the total, e.g. weights 5, 5 and
                        // 10 give the third contract half the picks.
                        var chosenIdx = RandomUtils.RouletteWheel(TrafficGeneratorRandom, selectionTable);
                        prototype = contracts[chosenIdx];
                        isMandatory = false;
                    }

                    // A contract's first station must be a border station, or this lookup throws,
                    // because only border stations have slot maps.
                    var entryStation = prototype.Schedule.First().Station;
                    var usedTimes = usedStationsPerWave[entryStation];

                    var eligibleTimes = usedTimes.Where(pair =>
                        this.ContractEligibleForOnsetPhase(pair.Key + stableFrom, prototype));
                    if (!eligibleTimes.Any())
                    {
                        // A dequeued mandatory contract with no eligible minute is dropped rather
                        // than queued again.
                        previousMandatoryTrainsInWaves++;
                        continue;
                    }

                    previousMandatoryTrainsInWaves = 0;

                    // The earliest eligible minute is taken, because the keys of the sorted
                    // dictionary come back in ascending order.
                    var randomTime = usedTimes.Keys.First(time => this.ContractEligibleForOnsetPhase(time + stableFrom, prototype));
                    --usedStationsPerWave[entryStation][randomTime];

                    // Emptied minutes are removed so they are not offered again.
                    if (usedStationsPerWave[entryStation][randomTime] == 0)
                    {
                        usedStationsPerWave[entryStation].Remove(randomTime);
                    }

                    // Moves the first visit to 7:00 plus the chosen minute, e.g. first From 0:05
                    // and minute 0:12 give offset 7:07, so the first visit starts at 7:12.
                    var offset = stableFrom - prototype.Schedule.First().From;
                    offset += randomTime;

                    var train = Ctx.Deps.ContractController.CreatePrototype(prototype.Legs.Single());
                    train.ScheduledVisits = train.ScheduledVisits.Select(visit => new StationVisit(
                        TimeController.CeilToNextMinute(visit.From, offset),
                        TimeController.CeilToNextMinute(visit.To, offset), visit.Station, visit.Platform, visit.Terminus)
                        {RelativeTimes = visit.RelativeTimes}
                    ).ToList();
                    // Appends a two-digit per-contract counter, e.g. the fourth train of a
                    // contract gets suffix 03.
                    train.ReportingNumber += string.Format("{0:D2}", contractNumbersInWaves[prototype]++);
                    if (isMandatory)
                    {
                        train.OrdinalInContract = contractIntroWave[prototype];
                        mandatoryTrains.Add(train);
                    }
                    else
                    {
                        var from = this.contractIntroWave.TryGetValue(prototype, out var introWave) ? introWave : 1;
                        // Optional trains go to a random wave from the contract's intro wave (or
                        // 1) to 10 inclusive.
                        train.OrdinalInContract = TrafficGeneratorRandom.Next(from, MaxWaveOrdinal + 1);
                    }
                    
                    var contractNumber = StringUtils.NumberFromReportingNumber(train.ReportingNumber);
                    if (contractNumber == null)
                    {
                        Debug.LogWarning($"Can not convert train reporting number {train.ReportingNumber} to number even after using only digits of it ({contractNumber})");
                        // The train is skipped and not added, although its contract counter has
                        // already advanced.
                        continue;
                    }
                    // Offered, as the editor's contracts are here: the waves schedule its trains (StartWaveChapter), so
                    // the contract neither schedules its own nor resets the wave ordinal chosen above.
                    var contract = Ctx.Deps.ContractController.CreateContractFromPrototype(train, train.TrainType,
                        train.ScheduledVisits.First().Station,
                        train.ReuseMode, contractNumber.Value.ToString(),
                        train.TrainType == TrainType.COMMUTER,
                        TimeSpan.FromHours(1), MaxWaveOrdinal, null,
                        2000, 50, 50,
                        33, status: ContractStatus.OFFERED);
                    // Links the train and its new contract leg both ways and marks the train as a
                    // prototype, which the wave music count excludes.
                    train.ContractLeg = contract.Legs.Single();
                    train.ContractLeg.Prototype = train;
                    train.IsPrototype = true;
                    trains.Add(train);
                }

                return trains;
            }

            private bool ContractEligibleForOnsetPhase(TimeSpan time, Contract.Contract contract)
            {
                // A contract with no phase flags, null or empty, may be placed in any phase.
                if (contract.WaveOnsetPhasePresence == null)
                {
                    return true;
                }
                
                if (contract.WaveOnsetPhasePresence.Count == 0)
                {
                    return true;
                }

                var onsetPhase = this.WaveOnsetPhases.GetPhaseOrdinal(time);
                // Phases past the contract's list are allowed, with a warning logged.
                if (onsetPhase >= contract.WaveOnsetPhasePresence.Count)
                {
                    Debug.LogWarning($"Train {contract} has lesser phases than level");
                    return true;
                }

                return contract.WaveOnsetPhasePresence[onsetPhase];
            }

            private void RegisterWaveEndedListener()
            {
                Ctx.Deps.EventManager.ChapterFinished += HandleChapterFinished;
            }
            
            public override void BeforeLevelCleared()
            {
                Ctx.Deps.EventManager.ChapterFinished -= HandleChapterFinished;
            }

            private void HandleChapterFinished(Chapter chapter)
            {
                // Other chapters are ignored; only the end of a wave advances the level.
                if (!(chapter is FinishWaveChapter))
                {
                    return;
                }
                
                if (WaveOrdinal >= MaxWaveOrdinal)
                {
                    StopLevel();
                }
                else if (Ctx.Deps.LevelController.StartSettings.ContinuationFlag == "RushHourTrial" && WaveOrdinal >= 3)
                {
                    // The trial run stops advancing from wave 3 without stopping the level.
                    return;
                }
                else
                {
                   NextWave();
                }
            }

            private void NextWave()
            {
                ++WaveOrdinal;
                InitWave(WaveOrdinal);
            }

            private void InitWave(int waveOrdinal)
            {
                Ctx.Deps.StoryController.RegisterChapter(new StartWaveChapter(waveOrdinal, fullTimetable));
                Ctx.Deps.StoryController.RegisterChapter(new FinishWaveChapter(waveOrdinal));
                // Reads WaveOrdinal rather than the parameter; both callers pass the current
                // ordinal, so the two match.
                if (Ctx.Deps.LevelController.StartSettings.ContinuationFlag == "RushHourTrial" && WaveOrdinal == 3)
                {
                    Ctx.Deps.StoryController.RegisterChapter(new RushHourTrialPassedChapter());
                }
            }

            /// <summary>
            /// Returns (waveOrdinal − 1) periods, e.g. wave 1 gives 0 and wave 3 gives 2 hours;
            /// ordinals of 1 or less give zero.
            /// </summary>
            public TimeSpan WaveOffset(int waveOrdinal)
            {
                var offset = TimeSpan.Zero;
                //wave starts with 1
                for (var i = 1; i < waveOrdinal; ++i)
                {
                    offset += WavePeriod;
                }

                return offset;
            }

            public override LevelState Save()
            {
                return new SavedWavesLevelState(this);
            }

            public HashSet<Station> UnlockedBeforeWave(int waveOrdinal)
            {
                // The first waveOrdinal entries with nulls dropped; loaded sequences can contain
                // nulls when a station reference fails to load.
                return new HashSet<Station>(unlockingSequence.Take(waveOrdinal).Where(ObjectUtils.NotNull));
            }
            public Station UnlockedInWave(int waveOrdinal)
            {
                // Returns null past the end of the sequence, which makes ItemsToConnectStation
                // return an empty change.
                if (waveOrdinal >= unlockingSequence.Count)
                {
                    return null;
                }
                return unlockingSequence[waveOrdinal];
            }

            public BalanceChange ItemsToConnectStation(ISet<Station> unlockedSoFar, Station unlockedInThisWave)
            {
                if (unlockedInThisWave == null)
                {
                    return new BalanceChange(0);
                }
                // Uses the shortest existing connection from any unlocked station to the new one;
                // First throws when no unlocked station connects.
                var connection = unlockedSoFar
                    .Select(unlocked => Ctx.Deps.TopologyRepository.StationsTopology.Connection(unlocked, unlockedInThisWave))
                    .Where(ObjectUtils.NotNull).OrderBy(connection => connection.Length).First();

                var prebuiltPrice = connection.PrebuiltPreciseLength;
                // Only the part not yet prebuilt counts, e.g. 3.47 total minus 1.2 prebuilt leaves
                // 2.27, and ×10 rounds to 23 units of the speed-index-1 track item.
                var lengthToConnect = connection.PreciseLength - prebuiltPrice;
                IBuildingItem item = Ctx.Deps.BuildingItemRepository.GetItems<TrackItem>().Single(item => item.TrackSpeedIdx == 1);
                var balanceChange = new BalanceChange(item, (int)Math.Round(lengthToConnect * 10));
                // After the track amount, 5 more of the same track item and 2 auto-signal items
                // are added to the change.
                balanceChange.UpdateInventoryChanges(item, 5);
                item = Ctx.Deps.BuildingItemRepository.GetItem<AutoSignalItem>();
                balanceChange.UpdateInventoryChanges(item, 2);
                return balanceChange;
            }
            
            [Serializable]
            public class SavedWavesLevelState : LevelState
            {
                private readonly int waveOrdinal;
                private readonly int? score;
                /// <summary>
                /// Trains and stations are stored as references and resolved again on Load.
                /// </summary>
                private readonly List<Train.Train.SavedTrainReference> fullTimetable;
                private readonly List<SavedStationReference> unlockingSequence;
                private readonly int trafficGeneratorSeed;
                private readonly InventoryState inventoryIncrement;

                private SavedWavesLevelState()
                {
                }
                
                public SavedWavesLevelState(WavesLevelScript wavesLevelScript)
                {
                    waveOrdinal = wavesLevelScript.WaveOrdinal;
                    fullTimetable = wavesLevelScript.fullTimetable.Select(train => new Train.Train.SavedTrainReference(train)).ToList();
                    unlockingSequence = wavesLevelScript.unlockingSequence.Select(station => 
                        new SavedStationReference(station)).ToList();
                    trafficGeneratorSeed = wavesLevelScript.TrafficGeneratorSeed;
                    inventoryIncrement = wavesLevelScript.InventoryIncrement;
                }
                
                public void Load(WavesLevelScript wavesLevelScript)
                {
                    wavesLevelScript.WaveOrdinal = waveOrdinal;
                    if (score != null)
                    {
                        Ctx.Deps.WavesScore.Score = score.Value;
                    }
                    wavesLevelScript.fullTimetable = fullTimetable.Select(train => train.Load()).ToList();
                    // Null station references stay as null entries, and UnlockedBeforeWave filters
                    // them out.
                    wavesLevelScript.unlockingSequence = unlockingSequence.Select(station => station?.Load()).ToList();
                    wavesLevelScript.TrafficGeneratorSeed = trafficGeneratorSeed;
                    wavesLevelScript.InventoryIncrement = inventoryIncrement;
                    // Saves without an inventory increment fall back to the current level's
                    // inventory.
                    wavesLevelScript.InventoryIncrement ??= Ctx.Deps.LevelController.CurrentLevel.Inventory;
                }
            }

            public override void Load(LevelState state)
            {
                (state as SavedWavesLevelState).Load(this);
                // Restoring the state does not subscribe to chapter events, so the wave-ended
                // listener is registered again here.
                RegisterWaveEndedListener();
            }
        }
        
        public class WaveOnsetPhases
        {
            /// <summary>
            /// Each entry holds a phase's end time and its intensity as a fraction; entries are in
            /// ascending end order.
            /// </summary>
            private List<Tuple<TimeSpan, float>> phases = new List<Tuple<TimeSpan, float>>();
            /// <summary>
            /// Works out to the sum of all phase durations, measured from 7:00.
            /// </summary>
            public TimeSpan WaveOnsetDuration => this.phases.Last().Item1 - LevelStart + WavePeriod;

            public WaveOnsetPhases(RushHourConfiguration configuration)
            {
                // Phases run back to back from 7:00, e.g. durations 30 and 45 at intensities 80
                // and 50 give (7:30, 0.8) and (8:15, 0.5).
                var from = LevelStart - WavePeriod;
                foreach (var phase in configuration.waveOnsetPhases)
                {
                    from += TimeSpan.FromMinutes(phase.duration);
                    this.phases.Add(new Tuple<TimeSpan, float>(from, phase.intensity / 100f));
                }
            }

            public float GetIntensity(TimeSpan time)
            {
                return this.GetPhase(time).Item2;
            }

            public int GetPhaseOrdinal(TimeSpan time)
            {
                var phase = this.GetPhase(time);
                return this.phases.IndexOf(phase);
            }

            private Tuple<TimeSpan, float> GetPhase(TimeSpan time)
            {
                // Picks the first phase that ends after the given time, so a time at or past the
                // last end throws.
                return this.phases.First(phase => phase.Item1 > time);
            }

            public void ReduceByIntensities(ICollection<Train.Train> timetable, ICollection<Train.Train> mandatoryTrains)
            {
                // Works on a copy so the passed collection can be cleared and refilled in place.
                var copy = new List<Train.Train>(timetable);
                timetable.Clear();
                
                foreach (var train in copy)
                {
                    if (mandatoryTrains.Contains(train))
                    {
                        timetable.Add(train);
                        continue;
                    }
                    
                    var trainStart = train.ScheduledVisits.First().From;
                    var intensity = this.GetIntensity(trainStart);
                    // An optional train stays with probability equal to the intensity of its start
                    // phase, e.g. at 0.8 a draw of 0.3 keeps it and 0.85 drops it.
                    if (!(WavesLevel.CurrentScript.TrafficGeneratorRandom.NextDouble() > intensity))
                    {
                        timetable.Add(train);
                    }
                }
            }
        }
    }
}
