/*
 * Keeps the level's stations in two dictionaries, one keyed by name and one by level char, and
 * AddStation, RemoveStation, SetStations and Clear change both together. RenameStation rekeys only
 * the name map. The nested saved classes persist stations. SavedStationRepository holds one
 * SavedStationFull per station. On load, LoadItems creates and registers the stations, then
 * LoadState applies each station's flags and colour by looking the station up in this repository,
 * so LoadItems has to run first. PlaceStationsSigns is a coroutine that places the signs for
 * registered stations and waits until all of them are done.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using static Game.LevelStorage.LevelContent.Stations;
using Game.Placeables;
using Game.Railroad;
using UnityEngine;

namespace Game
{
    public class StationRepository : Controller.AbstractController, IStationRepository
    {
        /// <summary>
        /// Keyed by Name. RenameStation moves a station to its new key here, while its entry in
        /// stationsByRef keeps the same LevelChar key.
        /// </summary>
        private Dictionary<string, Station> stations = new Dictionary<string, Station>();
        /// <summary>
        /// Keyed by LevelChar. GetNextChar checks this map to find a char that no station uses yet.
        /// </summary>
        private Dictionary<char, Station> stationsByRef = new Dictionary<char, Station>();
        
        public bool InitializedByLoad { get; set; } = false;
        public bool StationNamesLocalized { get; set; } = false;
        
        /// <summary>
        /// The chars a station may use as its level char. IsStationChar tests membership and
        /// GetNextChar scans them for the first free one.
        /// </summary>
        private static readonly ISet<char> stationChars = new HashSet<char>(
            "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZàáâãäåæçèéêëìíîïðñòóôõöøùúûüýþÿāăąćĉċčďđēĕėęěĝğġģĥħĩīĭįıĳĵķĸĺļľŀłńņňŋōŏőŕŗřśŝşšţťŧũūŭůűųŵŷźżžſ".ToArray());
        
        /// <summary>
        /// Clear resets this to 0, so the next read of NextStationIndex after a Clear returns 0
        /// again.
        /// </summary>
        private int nextStationIndex = 0;
        /// <summary>
        /// Each read returns the current index and advances it, so two reads give 0 then 1.
        /// </summary>
        public int NextStationIndex => nextStationIndex++;

        public void SetStations(Dictionary<char, Station> stationsByRef)
        {
            // Both maps are rebuilt from the values, so the char keys of the argument are ignored;
            // a duplicate name or LevelChar throws.
            stations = stationsByRef.Values.ToDictionary(station => station.Name);
            this.stationsByRef = stationsByRef.Values.ToDictionary(station => station.LevelChar);
        }

        /// <summary>
        /// Dictionary.Add throws on a duplicate key. If only the LevelChar is taken, the station
        /// has already been added to the name map when the throw happens.
        /// </summary>
        public void AddStation(Station station)
        {
            stations.Add(station.Name, station);
            stationsByRef.Add(station.LevelChar, station);
        }

        /// <summary>
        /// TryGetValue leaves the out value at its default when the name is missing, so an unknown
        /// name returns null.
        /// </summary>
        public Station? GetStationByName(string name)
        {
            stations.TryGetValue(name, out Station station);
            return station;
        }

        public Station? GetStationByRef(char name)
        {
            // Throws KeyNotFoundException for an unknown char despite the nullable return type.
            return stationsByRef[name];
        }

        /// <summary>
        /// Changes Name, LocalizedName, the name key and the sign text, and leaves LevelChar and
        /// the char map as they are.
        /// </summary>
        public void RenameStation(Station station, string name)
        {
            // Compared before trimming, so " A" renamed to "A" still goes through a remove and
            // re-add.
            if (station.Name == name)
                return;
            
            name = name.Trim();
            Debug.Log("Renaming station: " + station.Name + " -> " + name);
            stations.Remove(station.Name);
            station.Name = name;
            station.LocalizedName = name;
            // Throws if another station already has the trimmed name; by then the old key is
            // already removed.
            stations.Add(name, station);
            // A station without a placed sign only gets its data renamed.
            if (station.StationSign != null)
                station.StationSign.SetName(name);
        }

        public bool ContainStation(string name)
        {
            return stations.ContainsKey(name);
        }

        /// <summary>
        /// Removing a key that is absent does nothing. The StationRemoved event fires after both
        /// maps have dropped the station.
        /// </summary>
        public void RemoveStation(Station station)
        {
            stations.Remove(station.Name);
            stationsByRef.Remove(station.LevelChar);
            Deps.EventManager.TriggerEvent(Deps.EventManager.StationRemoved, station);
        }

        /// <summary>
        /// InitializedByLoad is reset here, but StationNamesLocalized keeps its value.
        /// </summary>
        public void Clear()
        {
            stations.Clear();
            stationsByRef.Clear();
            nextStationIndex = 0;
            InitializedByLoad = false;
        }
        
        /// <summary>
        /// Returns the live dictionary, so later adds, removes and renames show through the
        /// returned view.
        /// </summary>
        public IReadOnlyDictionary<string, Station> GetStationMap()
        {
            return stations;
        }
        
        public IReadOnlyDictionary<char, Station> GetStationRefMap()
        {
            return stationsByRef;
        }
        
        /// <summary>
        /// Returns the live value collection. Adding or removing stations while a caller enumerates
        /// it makes the enumeration throw InvalidOperationException.
        /// </summary>
        public IEnumerable<Station> GetStations()
        {
            return stations.Values;
        }

        public int GetStationsCount()
        {
            return stations.Count();
        }

        public static bool IsStationChar(char nextChar)
        {
            return stationChars.Contains(nextChar);
        }
        
        /// <summary>
        /// Returns the first free char in the set's enumeration order, or '\0' when every char is
        /// taken.
        /// </summary>
        public char GetNextChar()
        {
            return stationChars.FirstOrDefault(c => !stationsByRef.ContainsKey(c));
        }

        /// <summary>
        /// Snapshot of one station. stationData rebuilds the station, and the name, auto flags and
        /// colour index are applied to it later by LoadState.
        /// </summary>
        [Serializable]
        public class SavedStationFull
        {
            private readonly StationData stationData;
            private readonly string name;
            private readonly bool autoAccept;
            private readonly bool autoReverse;
            private readonly int? stationColorIndex;
            
            // LEGACY
            public string Uuid => stationData.uuid;
            /// <summary>
            /// Read from stationData rather than from the name field that the constructor also
            /// fills.
            /// </summary>
            public string Name => stationData.name;
            
            // Serialization
            private SavedStationFull() { }

            public SavedStationFull(Station station)
            {
                this.stationData = new StationData(station);
                this.name = station.Name;
                this.autoAccept = station.AutoAccept;
                this.autoReverse = station.AutoReverse;
                this.stationColorIndex = station.StationColorIndex;
            }

            /// <summary>
            /// Builds a new station from stationData without registering it. LoadItems adds the
            /// result to the repository.
            /// </summary>
            public Station Create()
            {
                return stationData.CreateStation();
            }

            public Station LoadState()
            {
                // Saves with stationData resolve the station by its level char; otherwise by saved
                // name. Either must already be registered by LoadItems.
                Station station = stationData != null 
                    ? Context.Ctx.Deps.StationRepository.GetStationByRef(stationData.LevelChar)! 
                    : Context.Ctx.Deps.StationRepository.GetStationByName(name)!;
                station.AutoAccept = autoAccept;
                station.AutoReverse = autoReverse;
                // A null colour index leaves the station's current colour as it is.
                if (stationColorIndex != null)
                    station.StationColorIndex = (int) stationColorIndex;
                return station;
            }
        }

        // Serializable structure containing station data to be persistently stored.
        [Serializable]
        public class SavedStationRepository
        {
            /// <summary>
            /// A null value counts as false, because StationDataSaved checks for == true.
            /// </summary>
            private bool? stationDataSaved;
            private readonly List<SavedStationFull> savedStations;
            private bool stationNamesLocalized;
            
            // LEGACY
            public bool StationDataSaved => stationDataSaved == true;
            /// <summary>
            /// Maps each saved Uuid to its Name. ToDictionary throws if two saved stations share a
            /// Uuid.
            /// </summary>
            public Dictionary<string, string> StationNames => savedStations.ToDictionary(station => station.Uuid, station => station.Name);

            // Serialization
            private SavedStationRepository() { }

            public SavedStationRepository(IStationRepository stationRepository)
            {
                stationDataSaved = true;
                savedStations = stationRepository.GetStations().Select(station => new SavedStationFull(station)).ToList();
                stationNamesLocalized = stationRepository.StationNamesLocalized;
            }

            /// <summary>
            /// InitializedByLoad is set only after every saved station was created and added. The
            /// early return leaves it unchanged.
            /// </summary>
            public void LoadItems(StationRepository stationRepository)
            {
                // LEGACY
                if (!StationDataSaved)
                    return;
                
                foreach (SavedStationFull station in savedStations)
                {
                    stationRepository.AddStation(station.Create());
                }

                stationRepository.InitializedByLoad = true;
            }
            
            /// <summary>
            /// Unlike LoadItems, this has no StationDataSaved check. It copies the localized flag
            /// and then applies each saved station's settings.
            /// </summary>
            public void LoadState(IStationRepository stationRepository)
            {
                stationRepository.StationNamesLocalized = stationNamesLocalized;
                foreach (SavedStationFull station in savedStations)
                {
                    station.LoadState();
                }
            }
            
            /// <summary>
            /// Starts one placement task for each registered station whose sign placeable reports
            /// CanPlace, then keeps the coroutine alive until they finish.
            /// </summary>
            public IEnumerator PlaceStationsSigns(StationRepository stationRepository)
            {
                // LEGACY
                if (!StationDataSaved)
                    yield break;
                
                List<Task<GameObject?>> placingTasks = new List<Task<GameObject?>>();
                foreach (Station station in stationRepository.GetStations())
                {
                    StationSignPlaceable placeable = new StationSignPlaceable(station);
                    if (placeable.CanPlace())
                        placingTasks.Add(Context.Ctx.Deps.PlaceableController.PlaceTask(placeable, null));
                }

                // WhenAll over an empty list completes at once, so the wait ends immediately when
                // no sign could be placed. A faulted task also counts as completed, and the
                // coroutine does not rethrow its exception.
                Task<GameObject?[]> allFinished = Task.WhenAll(placingTasks);
                // Waits frame by frame in the coroutine instead of blocking the main thread on the
                // tasks.
                yield return new WaitUntil(() => allFinished.IsCompleted);
            }
        }
    }
}
