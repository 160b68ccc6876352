/*
 * Holds a level's track layout in readonly fields: a character grid, station data, length and
 * speed overrides, the most common speed index and semaphores. WithUpdatedGrid swaps only the
 * grid.
 */
using System.Collections.Generic;
using System.Linq;
using static Game.LevelStorage.LevelContent;
using static Game.LevelStorage.LevelContent.Stations;

namespace Game.Level {
    public class RailNetwork {
        public readonly char[][] Grid;
        public readonly Dictionary<int, int> LengthOverrides;
        public readonly int? MostAbundantSpeedIdx;
        public readonly Dictionary<string, int> SpeedOverrides;
        public readonly List<StationData> Stations;
        public readonly Semaphores Semaphores;

        /// <summary>
        /// Rebuilt on every read, keyed by station uuid. It throws on duplicate uuids, or when
        /// Stations is null.
        /// </summary>
        public Dictionary<string, string> StationNames =>
            Stations.ToDictionary(station => station.uuid, station => station.name);

        /// <summary>
        /// Sets only Grid; every other field stays null.
        /// </summary>
        public RailNetwork(char[][] grid) {
            Grid = grid;
        }

        public RailNetwork(char[][] grid, List<StationData> stations, Dictionary<int, int> lengthOverrides,
                           int? mostAbundantSpeedIdx, Dictionary<string, int> speedOverrides, Semaphores semaphores) {
            Grid = grid;
            Stations = stations;
            LengthOverrides = lengthOverrides;
            MostAbundantSpeedIdx = mostAbundantSpeedIdx;
            SpeedOverrides = speedOverrides;
            Semaphores = semaphores;
        }

        /// <summary>
        /// The new network shares this one's station list, override dictionaries and semaphores.
        /// </summary>
        public RailNetwork WithUpdatedGrid(char[][] grid) {
            return new RailNetwork(grid, Stations, LengthOverrides, MostAbundantSpeedIdx, SpeedOverrides, Semaphores);
        }
    }
}
