/*
 * Declares access to a station topology graph that coroutines build step by step, either from
 * interlocking or from the grid, with progress reported along the way. Routing queries return
 * distance-matrix results.
 */
using System.Collections;
using Game.Railroad;
using Game.Topology;

namespace Game {
    public interface ITopologyRepository {
        bool Initialized { get; }

        Progress? TopologyConstructionProgress { get; }

        TopologyGraph<Station> StationsTopology { get; }

        DistanceMatrix<Station>.RoutingResult DetermineRouting(Station originStation, Station mandatoryStop, Station destinationStation);

        DistanceMatrix<Station>.RoutingResult DetermineRouting(Station originStation, Station destinationStation, System.Collections.Generic.List<Station> waypoints, bool preferDirect = false);

        DistanceMatrix<Station>.RoutingResult GetCachedRouting(Station origin, Station destination);

        IEnumerator ConstructStationsTopologyFromInterlocking();

        IEnumerator ConstructStationsTopologyFromGrid();

        public readonly struct Progress {
            public readonly int Done;
            public readonly int Total;

            /// <summary>
            /// Completion means Done equals Total, so a Progress of 0 out of 0 already counts as
            /// completed.
            /// </summary>
            public bool IsCompleted => Done == Total;

            public Progress(int done, int total) {
                this.Done = done;
                this.Total = total;
            }
        }

        void Clear();
    }
}
