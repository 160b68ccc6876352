/*
 * Holds per-level data that is stored as one JSON line through Unity's JsonUtility.
 * WriteLevelContent writes only the rush hour configuration. ParseLevelContent reads a line back
 * and accepts an older key name. Each nested class turns live game objects into a serializable
 * snapshot, and most can rebuild or apply that state later through controllers and repositories
 * reached via Ctx.Deps. The fields marked obsolete can still be filled when older JSON that
 * contains them is parsed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Castle.Core.Internal;
using Game.Board.Build;
using Game.Building;
using Game.Context;
using Game.Contract;
using Game.Level;
using Game.Level.Waves;
using Game.Railroad;
using static Game.Score.Wallet;
using Game.Train;
using UnityEngine;

namespace Game.LevelStorage {
    [Serializable]
    public class LevelContent {
        [Obsolete("Loaded from binary attachment (aka SavedGame for level)")]
        public InventoryState inventoryState;
        [Obsolete("Loaded from binary attachment (aka SavedGame for level)")]
        public AvailableResearchState availableResearchState;
        /// <summary>
        /// This is the only field that WriteLevelContent fills; the other fields are set only by
        /// the backward-compatibility constructor or by parsing JSON that contains them.
        /// </summary>
        public RushHourConfiguration rushHourConfiguration;
        [Obsolete("Loaded from binary attachment (aka SavedGame for level)")]
        public Semaphores semaphores;
        [Obsolete("Loaded from binary attachment (aka SavedGame for level)")]
        public Stations stations;

        // needed for json deserialization in unity
        private LevelContent() { }
        
        /// <summary>
        /// Fills all five sections at once, so one object can carry the full older layout.
        /// </summary>
        [Obsolete("For backward compatibility only")]
        public LevelContent(
            InventoryState inventoryState,
            AvailableResearchState availableResearchState,
            RushHourConfiguration rushHourConfiguration,
            Semaphores semaphores,
            Stations stations) {
            this.inventoryState = inventoryState;
            this.availableResearchState = availableResearchState;
            this.rushHourConfiguration = rushHourConfiguration;
            this.semaphores = semaphores;
            this.stations = stations;
        }

        /// <summary>
        /// Leaves the four obsolete sections unset, which is how WriteLevelContent builds what it
        /// writes.
        /// </summary>
        public LevelContent(RushHourConfiguration rushHourConfiguration) {
            this.rushHourConfiguration = rushHourConfiguration;
        }

        /// <summary>
        /// AppendLine ends the JSON with a newline, so each level content takes a line of its own,
        /// which is the unit ParseLevelContent reads back.
        /// </summary>
        public static void WriteLevelContent(
            System.Text.StringBuilder output,
            RushHourConfiguration rushHourConfiguration) {
            var levelContent = new LevelContent(rushHourConfiguration);
            output.AppendLine(JsonUtility.ToJson(levelContent));
        }

        /// <summary>
        /// Any line that does not start with "{" gives null, so callers can probe lines that may
        /// not be JSON. The argument must not be null, because StartsWith is called on it.
        /// </summary>
        public static LevelContent ParseLevelContent(string levelContentLine) {
            if (!levelContentLine.StartsWith("{"))
                return null;
            // A plain text replace maps the older key onto the semaphores field. It also changes
            // the text wherever it appears, including inside string values.
            levelContentLine = levelContentLine.Replace("semaphoreContent", "semaphores");
            return JsonUtility.FromJson<LevelContent>(levelContentLine);
        }

        [Serializable]
        public class InventoryState {
            public List<InventoryItem> inventory;
            public InventoryState() { }
            /// <summary>
            /// A null or empty dictionary leaves inventory null rather than an empty list.
            /// </summary>
            public InventoryState(Dictionary<IBuildingItem, int> inventory) {
                if (inventory.IsNullOrEmpty()) {
                    return;
                }

                this.inventory = inventory
                    .Select(inventoryItem =>
                        new InventoryItem(inventoryItem.Key, inventoryItem.Value))
                    .ToList();
            }

            /// <summary>
            /// Records presence only: every item gets amount 0.
            /// </summary>
            public InventoryState(IEnumerable<IBuildingItem> presence) {
                inventory = presence.Select(inventoryItem => new InventoryItem(inventoryItem, 0)).ToList();
            }

            /// <summary>
            /// Clearing first makes the stored inventory replace the controller's contents;
            /// ApplyStateIncrement alone adds on top of what is already there.
            /// </summary>
            public void ApplyState(IInventoryController inventoryController) {
                inventoryController.Clear();
                ApplyStateIncrement(inventoryController);
            }

            public void ApplyStateIncrement(IInventoryController target) {
                if (inventory.IsNullOrEmpty())
                    return;
                // Each entry is resolved to an item by Load, then fetched again from the
                // repository by that item's Id before it is added with its amount.
                inventory
                    .Select(inventoryItem => inventoryItem.Load())
                    .ForEach(inventoryItem => target.AddItem(
                        Ctx.Deps.BuildingItemRepository.GetItem(inventoryItem.Key.Id),
                        inventoryItem.Value));
            }

            /// <summary>
            /// Same walk as the controller overload, but it records each item and amount as an
            /// inventory change on the balance instead.
            /// </summary>
            public void ApplyStateIncrement(BalanceChange target) {
                if (inventory.IsNullOrEmpty())
                    return;
                inventory
                    .Select(inventoryItem => inventoryItem.Load())
                    .ForEach(inventoryItem => target.UpdateInventoryChanges(
                        Ctx.Deps.BuildingItemRepository.GetItem(inventoryItem.Key.Id),
                        inventoryItem.Value));
            }

            /// <summary>
            /// Only membership is applied: amounts are ignored, and the set absorbs duplicates.
            /// </summary>
            public void ApplyPresence(ISet<IBuildingItem> target) {
                if (inventory.IsNullOrEmpty())
                    return;
                inventory
                    .Select(inventoryItem => inventoryItem.Load())
                    .ForEach(inventoryItem => target.Add(
                        Ctx.Deps.BuildingItemRepository.GetItem(inventoryItem.Key.Id)));
            }

            protected bool Equals(InventoryState other) {
                if (inventory == other.inventory) return true;
                // A null list on only one side is not equal. A shared reference, including both
                // null, counts as equal.
                if (inventory == null || other.inventory == null) return false;
                // SequenceEqual compares items pairwise with InventoryItem.Equals, so order
                // matters: [a:1, b:2] does not equal [b:2, a:1].
                return inventory.SequenceEqual(other.inventory);
            }

            public override bool Equals(object obj) {
                if (ReferenceEquals(null, obj)) return false;
                if (ReferenceEquals(this, obj)) return true;
                if (obj.GetType() != GetType()) return false;
                return Equals((InventoryState)obj);
            }

            public override int GetHashCode() {
                return inventory != null ? inventory.GetHashCode() : 0;
            }
        }

        [Serializable]
        public class InventoryItem {
            /// <summary>
            /// Stores only the item's Id; Load turns it back into an item.
            /// </summary>
            public string itemId;
            public int amount;

            // needed for json deserialization in unity
            private InventoryItem() { }
            public InventoryItem(IBuildingItem inventoryItem, int count) {
                this.itemId = inventoryItem.Id;
                this.amount = count;
            }

            /// <summary>
            /// The lookup runs on every call, so the building item repository in Ctx.Deps must be
            /// ready before Load is used.
            /// </summary>
            public KeyValuePair<IBuildingItem, int> Load() => 
                new KeyValuePair<IBuildingItem, int>(Ctx.Deps.BuildingItemRepository.GetItem(this.itemId), this.amount);

            protected bool Equals(InventoryItem other) {
                return itemId == other.itemId && amount == other.amount;
            }

            public override bool Equals(object obj) {
                if (ReferenceEquals(null, obj)) return false;
                if (ReferenceEquals(this, obj)) return true;
                if (obj.GetType() != GetType()) return false;
                return Equals((InventoryItem)obj);
            }

            public override int GetHashCode() {
                // Built from the same two fields that Equals compares, so equal items hash alike.
                return HashCode.Combine(itemId, amount);
            }
        }

        [Serializable]
        public class AvailableResearchState {
            public List<ResearchItemState> researchItemStates;

            // needed for json deserialization in unity
            private AvailableResearchState() { }

            /// <summary>
            /// A null or empty list leaves researchItemStates null, and ApplyState then changes
            /// nothing.
            /// </summary>
            public AvailableResearchState(List<ResearchController.ResearchItem> researchItemStates) {
                if (researchItemStates.IsNullOrEmpty())
                    return;
                this.researchItemStates = researchItemStates
                    .Select(researchItem => new ResearchItemState(researchItem))
                    .ToList();
            }
            
            /// <summary>
            /// For each stored entry, finds the controller's research item with the same id and
            /// overrides its initial locked and researched flags. Null entries and ids with no
            /// match are skipped. SingleOrDefault throws if two controller items share an id. Items
            /// with no stored entry keep their state.
            /// </summary>
            public void ApplyState(IResearchController researchController, string compatibleWithVersion, ScoringModel scoringModel) {
                ISet<ResearchController.ResearchItem> configuredExplicitly = new HashSet<ResearchController.ResearchItem>();
            
                researchItemStates?.ForEach(researchItem => {
                    if (researchItem == null)
                        return;
                    var foundItem = researchController.ResearchItems
                        .SingleOrDefault(item => item.Id == researchItem.id);
                    if (foundItem == null)
                        return;
                    researchController.OverrideInitialResearchState(foundItem, researchItem.locked, researchItem.researched);
                    configuredExplicitly.Add(foundItem);
                });
            }
        }

        [Serializable]
        public class ResearchItemState {
            public string id;
            public bool researched;
            public bool locked;

            // needed for json deserialization in unity
            private ResearchItemState() { }
            
            /// <summary>
            /// Snapshots the item's id and its current researched and locked flags.
            /// </summary>
            public ResearchItemState(ResearchController.ResearchItem researchItem) {
                this.id = researchItem.Id;
                this.researched = researchItem.Researched;
                this.locked = researchItem.Locked;
            }
        }

        [Serializable]
        public class RushHourConfiguration {
            /// <summary>
            /// Both lists start empty, so an instance built in code never holds null lists.
            /// </summary>
            public List<WavesModeTrainSettings> trainsConfigurations = new List<WavesModeTrainSettings>();
            public List<WaveOnsetPhase> waveOnsetPhases = new List<WaveOnsetPhase>();
            
            /// <summary>
            /// Copies each train entry onto the contract whose ContractNumber equals the entry's
            /// trainReportingNumber. Entries with factor -1 and entries with no matching contract
            /// are skipped. SingleOrDefault throws if two contracts share a number. The onset
            /// phases are installed on the current waves script only outside Editor mode.
            /// </summary>
            public void ApplyState() {
                trainsConfigurations?.ForEach(trainSettings => {
                    if (trainSettings.waveOccurrenceFactor == -1)
                        return;
                    Contract.Contract contract = Ctx.Deps.ContractController.Contracts
                        .SingleOrDefault(c => c.ContractNumber == trainSettings.trainReportingNumber);
                    if (contract == null)
                        return;
                    contract.WaveOccurrenceFactor = trainSettings.waveOccurrenceFactor;
                    contract.WaveOnsetPhasePresence = trainSettings.onsetPhasePresence;
                });
                if (Ctx.Deps.CurrentMode != GameMode.Editor) {
                    WavesLevel.CurrentScript.WaveOnsetPhases = new WavesLevel.WaveOnsetPhases(this);
                }
            }
        }

        [Serializable]
        public class WavesModeTrainSettings {
            public string trainReportingNumber;
            public int waveOccurrenceFactor;
            public List<bool> onsetPhasePresence;

            [Obsolete("Moved to contracts")]
            public WavesModeTrainSettings(Train.Train train) {
                this.trainReportingNumber = train.ReportingNumber;
                // A train with no occurrence factor is stored as -1, which
                // RushHourConfiguration.ApplyState skips.
                this.waveOccurrenceFactor = train.WaveOccurrenceFactor ?? -1;
                this.onsetPhasePresence = train.WaveOnsetPhasePresence;
            }
        }

        [Serializable]
        public class WaveOnsetPhase {
            /// <summary>
            /// Duration is stored in minutes as a double; for example 90 seconds becomes 1.5, and
            /// Duration turns it back into a TimeSpan.
            /// </summary>
            public double duration;
            public int intensity;

            public TimeSpan Duration => TimeSpan.FromMinutes(duration);

            public WaveOnsetPhase(TimeSpan duration, int intensity) {
                this.duration = duration.TotalMinutes;
                this.intensity = intensity;
            }
        }

        [Serializable]
        [Obsolete("Saved inside node repository into a savegame")]
        public class Semaphores {
            public List<SemaphoreRotation> semaphores;

            // needed for json deserialization in unity
            private Semaphores() { }

            /// <summary>
            /// A null or empty list leaves semaphores null, so GetSemaphoreDirection returns
            /// GridDirection.Zero for every cell.
            /// </summary>
            public Semaphores(List<Semaphore> semaphoreList) {
                if (semaphoreList == null || !semaphoreList.Any())
                    return;
                this.semaphores = semaphoreList
                    .Select(semaphore => new SemaphoreRotation(semaphore))
                    .ToList();
            }
            
            /// <summary>
            /// Finds the first stored rotation whose float grid point equals the given column and
            /// row exactly, then converts its azimuth to a direction.
            /// </summary>
            public GridDirection GetSemaphoreDirection(int semaphoreColumn, int semaphoreRow) {
                if (semaphores.IsNullOrEmpty()) {
                    return GridDirection.Zero;
                }
                var facingAzimuth = semaphores
                    .FirstOrDefault(s => s.gridPoint.x == semaphoreColumn && s.gridPoint.y == semaphoreRow)
                    ?.facingAzimuth;
            
                if (facingAzimuth == null) {
                    Debug.LogError("This shouldnt happen");
                }
            
                return GridDirection.AzimuthToDirection(facingAzimuth);
            }
            
            [Serializable]
            public class SemaphoreRotation {
                /// <summary>
                /// The grid position is compared against integer column and row values when the
                /// direction is looked up.
                /// </summary>
                public Vector2 gridPoint;
                public float facingAzimuth;
                // needed for json deserialization in unity
                private SemaphoreRotation() {
                }

                /// <summary>
                /// The facing is chosen in order. An explicit non-zero GridDirection gives the
                /// facing directly. If there is none, a semaphore with ActingFrom takes the azimuth
                /// from ActingFrom.AzimuthFrom(semaphore). Otherwise the rear's azimuth is snapped
                /// to a grid direction and reversed, so the semaphore faces away from its rear.
                /// </summary>
                public SemaphoreRotation(Semaphore semaphore) {
                    this.gridPoint = semaphore.GridPoint;
                    if (semaphore.GridDirection == null || semaphore.GridDirection.IsZero) {
                        if (semaphore.ActingFrom != null) {
                            this.facingAzimuth = semaphore.ActingFrom.AzimuthFrom(semaphore);
                            return;
                        }
                        this.facingAzimuth = GridDirection
                            .AzimuthToDirection(semaphore.Rear.AzimuthFrom(semaphore))
                            .Opposite()
                            .GetAzimuth()
                            .Value;
                        return;
                    }                   
                    this.facingAzimuth = semaphore.GridDirection.GetAzimuth().Value;
                }
            }
        }

        [Serializable]
        public class Stations {
            public List<StationData> stations;
            private Stations() { }
            /// <summary>
            /// A null list leaves stations null, while an empty list gives an empty list.
            /// </summary>
            public Stations(List<Station> stationsList) {
                if (stationsList == null)
                    return;
                stations = stationsList
                    .Select(station => new StationData(station))
                    .ToList();
            }
                
            [Serializable]
            public class StationData {
                public string uuid;
                public string name;
                /// <summary>
                /// Starts as an empty list so the Station constructor can add platforms without a
                /// null check.
                /// </summary>
                public List<PlatformData> platformsData = new List<PlatformData>();
                public Vector2? gridPoint;
                public bool mayBeInitial;
                public int freight;
                public int ic;
                public int com;
                public int? reg;
                public int? urban;
                public int stationColorIndex;
                public bool stationSignOffsetApplied;

                /// <summary>
                /// Single requires uuid to be exactly one character and throws otherwise.
                /// </summary>
                public char LevelChar => uuid.ToCharArray().Single();

                private StationData() {
                }
                public StationData(Station station) {
                    // The station's single level character is kept as a one-character string.
                    uuid = station.LevelChar.ToString();
                    name = station.Name;
                    gridPoint = station.GridPoint;
                    mayBeInitial = station.MayBeInitial;
                    // TryGetValue leaves freight, ic and com at 0 when a weight is missing, while
                    // reg and urban below stay null so CreateStation can derive them.
                    station.Weights.TryGetValue(TrainType.FREIGHT, out freight);
                    station.Weights.TryGetValue(TrainType.IC, out ic);
                    station.Weights.TryGetValue(TrainType.COMMUTER, out com);
                    if (station.Weights.TryGetValue(TrainType.REG, out var sReg))
                        reg = sReg;
                    if (station.Weights.TryGetValue(TrainType.URBAN, out var sUrban))
                        urban = sUrban;
                    stationColorIndex = station.StationColorIndex;
                    // Only tracks with a value are kept, each as its platform number key plus the
                    // track's name.
                    station.Tracks
                        .Where(track => track.Value != null)
                        .ForEach(track => platformsData.Add(new PlatformData(track.Key, track.Value.Name)));

                    // Marks data built here as already carrying the sign offset, so CreateStation
                    // adds no shift to it.
                    stationSignOffsetApplied = true;
                }

                /// <summary>
                /// Missing weights are derived before the station is built. reg becomes (ic + com)
                /// / 2 with integer division, so ic 3 and com 4 give 3. urban becomes com. Because
                /// ??= writes back into the fields, later calls reuse these values.
                /// </summary>
                public Station CreateStation() {
                    reg ??= (ic + com) / 2;
                    urban ??= com;
                    
                    // Only the first character of uuid is used as the station's level character.
                    var station = new Station(name, uuid[0], mayBeInitial,
                        new Dictionary<TrainType, int> {
                            {TrainType.FREIGHT, freight},
                            {TrainType.IC, ic},
                            {TrainType.COMMUTER, com},
                            {TrainType.REG, reg.Value},
                            {TrainType.URBAN, urban.Value},
                        }, false, false);
                    // Data without the flag, which stays false when the JSON lacks it, is shifted
                    // half a cell in x: (2, 5) becomes (2.5, 5). A null gridPoint stays null
                    // through the lifted addition.
                    station.GridPoint = gridPoint + (stationSignOffsetApplied ? Vector2.zero : new Vector2(.5f, 0));
                    station.StationColorIndex = stationColorIndex;
                    return station;
                }
            }

            [Serializable]
            public class PlatformData {
                public int platformNum;
                public string trackRef;

                private PlatformData() {
                }
                public PlatformData(int platformNum, string trackRef) {
                    this.platformNum = platformNum;
                    this.trackRef = trackRef;
                }
            }
        }
    }
}
