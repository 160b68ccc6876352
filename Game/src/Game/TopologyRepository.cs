/*
 * Builds and holds a weighted graph of stations and the distance matrix derived from it, which the
 * routing queries read. The graph comes from one of three sources: a grid search through
 * ReachableStationsSearch, a shortest-path search over interlocking paths that starts at each
 * station's track-end semaphores, or a list of saved connections. Each source then constructs the
 * distances from the graph and sets Initialized. The two construction methods are coroutines that
 * yield so the work spreads over several frames. Routing results for plain origin–destination
 * pairs are memoised, and Clear discards the graph, the matrix, the cache and the progress
 * together.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Game.Railroad;
using Game.Topology;
using UnityEngine;
using Utils;
using Debug = UnityEngine.Debug;

namespace Game
{
    public class TopologyRepository : Controller.AbstractController, ITopologyRepository
    {
        /// <summary>
        /// Set true only once distances have been built from a new graph, and set false by Clear.
        /// </summary>
        public bool Initialized { get; private set; }
        /// <summary>
        /// Null before the grid construction starts and after Clear. Only the grid construction
        /// updates it. The interlocking construction never touches it.
        /// </summary>
        public ITopologyRepository.Progress? TopologyConstructionProgress { get; private set; }
        /// <summary>
        /// Null after Clear until one of the construction methods or SavedTopologyRepository.Load
        /// rebuilds it.
        /// </summary>
        public TopologyGraph<Station> StationsTopology { get; private set; }

        /// <summary>
        /// Filled from StationsTopology by ConstructDistances, and swapped for a fresh, empty
        /// matrix by Clear.
        /// </summary>
        private DistanceMatrix<Station> Distances = new DistanceMatrix<Station>();
        private TwoKeysDictionary<Station, DistanceMatrix<Station>.RoutingResult> distancesCache = new TwoKeysDictionary<Station, DistanceMatrix<Station>.RoutingResult>();

        /// <summary>
        /// With a mandatory stop, the route is required to pass through that station. Otherwise the
        /// direct origin-to-destination overload is used. Either call may return null.
        /// </summary>
        public DistanceMatrix<Station>.RoutingResult? DetermineRouting(Station origin, Station? mandatoryStop, Station destination)
        {
            return mandatoryStop != null
                ? Distances.FindRoute(origin, mandatoryStop, destination)
                : Distances.FindRoute(origin, destination);
        }
        
        public DistanceMatrix<Station>.RoutingResult? DetermineRouting(Station origin, Station destination,
            List<Station> waypoints, bool preferDirect)
        {
            return Distances.FindRoute(origin, destination, waypoints, preferDirect);
        }
        
        /// <summary>
        /// A cache miss calls the four-argument overload with null waypoints and preferDirect
        /// false, then stores that result for the pair.
        /// </summary>
        public DistanceMatrix<Station>.RoutingResult GetCachedRouting(Station origin, Station destination)
        {
            // A result computed once is reused even after topology changes until Clear is called.
            if (!distancesCache.Contains(origin, destination))
                distancesCache.Add(origin, destination, DetermineRouting(origin, destination, null, false));

            return distancesCache.Get(origin, destination);
        }

        /// <summary>
        /// Explores stations one after another, timing each exploration under the station's name.
        /// The search result is read only after every station has been explored, and then it
        /// replaces StationsTopology.
        /// </summary>
        public IEnumerator ConstructStationsTopologyFromGrid()
        {
            Debug.Log("ConstructStationsTopologyFromGrid started");
            TopologyConstructionProgress = null;
            ReachableStationsSearch topologySearch = new ReachableStationsSearch();
            List<Station> allStations = Deps.StationRepository.GetStations().ToList();
            // Counts the tracks of all stations. For example, stations with 2, 1 and 0 tracks give
            // 3, so the progress total is 6. With no tracks the total is 0.
            int platformCount = allStations.SelectMany(s => s.Tracks).Count();
            int done = 0;
            // The total is twice the platform count, matching the progress callbacks expected from
            // the search.
            TopologyConstructionProgress = new ITopologyRepository.Progress(done, platformCount * 2);
            foreach (Station station in allStations)
            {
                StopwatchUtils.Restart(station.Name);
                // Each callback increments done and replaces the progress with a new object
                // instead of mutating the old one.
                yield return topologySearch.ExploreFrom(station, () => TopologyConstructionProgress = new ITopologyRepository.Progress(++done, platformCount * 2));
                StopwatchUtils.Stop(station.Name);
            }
            StationsTopology = topologySearch.Result;
            // Distances need the finished graph, and Initialized is set only after both exist.
            ConstructDistances();
            Initialized = true;
            Debug.Log("ConstructStationsTopologyFromGrid finished");
        }

        /// <summary>
        /// Starts from an empty graph so each station's search adds edges from scratch. Distances
        /// are built once, after the last station.
        /// </summary>
        public IEnumerator ConstructStationsTopologyFromInterlocking()
        {
            StationsTopology = new TopologyGraph<Station>();
            foreach (Station station in Deps.StationRepository.GetStations())
            {
                yield return ExploreReachableStationsInInterlocking(station);
            }

            ConstructDistances();
            Initialized = true;
        }

        /// <summary>
        /// Shortest-first search over interlocking paths from one station. The first platform track
        /// reached through each branch becomes an edge. Queue priorities are the total distance
        /// times 1000, cast to int, so a distance of 2.5 gets priority 2500.
        /// </summary>
        private IEnumerator ExploreReachableStationsInInterlocking(Station station)
        {
            // Maps each connection to the entry that first reached it. Here only the presence of a
            // key is checked.
            Dictionary<Connection, VisitedPath> visited = new Dictionary<Connection, VisitedPath>();
            PriorityQueue<VisitedPath> toDo = new PriorityQueue<VisitedPath>();
            // Seeds the search with every path leaving a semaphore at the end of any of this
            // station's tracks, all at distance zero.
            station.Tracks.Values.SelectMany(track => track.EndPoints)
                .OfType<global::Game.Railroad.Semaphore>()
                .SelectMany(semaphore => Deps.Interlocking.GetPossiblePaths(semaphore, false, true, true))
                .ForEach(path => toDo.Add(new VisitedPath(path, null, new List<AutoBlock>(), 0f), (int) (path.Length * 1000)));
            // The node is created before the search, so a station from which no path leaves still
            // appears in the graph.
            TopologyNode<Station> stationNode = StationsTopology.CreateNodeIfAbsent(station);

            while (!toDo.IsEmpty())
            {
                // Yields to the next frame when this frame's budget is used so long searches do
                // not stall rendering.
                if (IsEnoughForFrame)
                    yield return null;

                VisitedPath visitedPath = toDo.Dequeue();

                Connection connection = visitedPath.Path.Destination;
                // The queue orders by distance, so the first time a connection is taken it is
                // reached by the shortest path; later ones are dropped.
                if (visited.ContainsKey(connection))
                    continue;
                
                visited.Add(connection, visitedPath);

                if (visitedPath.Path.Destination is global::Game.Railroad.Track track && track.IsAssignedAsPlatform)
                {
                    Station otherStation = track.Platform.Station;
                    // Both length arguments of AddConnection get the same computed distance. These
                    // are the two values that SavedTopologyConnection stores as preciseLength and
                    // prebuildPreciseLength.
                    TopologyNode<Station> otherStationNode = StationsTopology.CreateNodeIfAbsent(otherStation);
                    // Excludes the length of the destination platform and divides by 1000; e.g.
                    // 5300 reached with a 300 platform gives 5.
                    float distance = (visitedPath.DestinationDistance - visitedPath.Path.Destination.Length) / 1000;
                    // Exploration stops at a platform; trains are not routed through another
                    // station.
                    stationNode.AddConnection(otherStationNode, distance, distance);
				}
                else
                {
                    // add new paths to the queue

                    Semaphore? semaphore = visitedPath.Path.NextSemaphore;
                    // A path with no next semaphore ends that branch without adding new entries.
                    if (semaphore != null)
                    {
                        // Child entries inherit the parent's autoblocks and distance. For example,
                        // 4 reached so far plus a path of length 1.5 gives a distance of 5.5 and a
                        // priority of 5500.
                        Deps.Interlocking.GetPossiblePaths(semaphore, false, true, true).ForEach(path => toDo.Add(
                            new VisitedPath(path, visitedPath, visitedPath.AutoBlocksEnRoute, visitedPath.DestinationDistance),
                            (int) ((visitedPath.DestinationDistance + path.Length) * 1000)));
                    }
                }
            }

            // Yields once more after the queue is empty, so every station costs at least one frame
            // of the calling coroutine.
            yield return null;
        }
        
        private void ConstructDistances()
        {
            Distances.Construct(StationsTopology);
        }
        
        /// <summary>
        /// Everything built from the topology is dropped, so routing after this needs a new
        /// construction or load.
        /// </summary>
        public void Clear()
        {
            StationsTopology = null;
            Distances = new DistanceMatrix<Station>();
            distancesCache.Clear();
            Initialized = false;
            TopologyConstructionProgress = null;
        }

        // ----------------------------------- PRIVATE PART -------------------------------------
        
        private class VisitedPath : IComparable<VisitedPath>
        {
            public readonly Path Path;
            private readonly VisitedPath? VisitedFrom;
            public readonly HashSet<AutoBlock> AutoBlocksEnRoute;
            /// <summary>
            /// Distance from the search's starting semaphore to the far end of Path, including
            /// Path's own length.
            /// </summary>
            public readonly float DestinationDistance;
            /// <summary>
            /// A new random value for each instance, read only by CompareTo to break ties.
            /// </summary>
            private readonly string guid;

            public VisitedPath(Path path, VisitedPath? visitedFrom, IEnumerable<AutoBlock> autoBlocksEnRoute, float originDistance)
            {
                Path = path;
                VisitedFrom = visitedFrom;
                // Merges the path's own autoblocks with those already passed so each entry holds
                // every block from the origin.
                AutoBlocksEnRoute = new HashSet<AutoBlock>(path.Route.OfType<AutoBlock>());
                autoBlocksEnRoute.ForEach(autoBlock => AutoBlocksEnRoute.Add(autoBlock));
                // For example, an origin distance of 3 and a path length of 2 give 5.
                DestinationDistance = originDistance + path.Length;
                guid = Guid.NewGuid().ToString();
            }

            private bool Equals(VisitedPath other)
            {
                // Equality and hash use the Path only, unlike CompareTo which also uses the guid.
                return ReferenceEquals(Path, other.Path);
            }

            public override int GetHashCode()
            {
                return Path.GetHashCode();
            }
            
            public int CompareTo(VisitedPath? other)
            {
                // Ordered by total distance; ties are broken by the random guid so distinct paths
                // never compare equal.
                float distanceComp = DestinationDistance - other.DestinationDistance;
                if (distanceComp != 0) 
                    return Math.Sign(distanceComp);
                
                return guid.CompareTo(other.guid);
            }

            public override bool Equals(object obj)
            {
                if (ReferenceEquals(null, obj)) return false;
                if (ReferenceEquals(this, obj)) return true;
                if (obj.GetType() != GetType()) return false;
                return Equals((VisitedPath) obj);
            }

            public override string ToString()
            {
                return $"{Path.Origin}->{Path.Destination}[{DestinationDistance}]";
            }
        }
        
        // Serializable structure containing topology data to be persistently stored.
        [Serializable]
        public class SavedTopologyRepository
        {
            /// <summary>
            /// One entry for each distinct graph connection, holding both station ends and the two
            /// lengths.
            /// </summary>
            private List<SavedTopologyConnection> topologyConnections;

            // Serialization
            private SavedTopologyRepository() { }

            /// <summary>
            /// Needs a built topology, because StationsTopology.Nodes is read directly.
            /// </summary>
            public SavedTopologyRepository(ITopologyRepository topologyRepository)
            {
                // Distinct stops a connection stored in both end nodes from being saved twice.
                topologyConnections = topologyRepository.StationsTopology.Nodes
                                                        .SelectMany(node => node.Neighbours.Values)
                                                        .Distinct()
                                                        .Select(connection => new SavedTopologyConnection(connection))
                                                        .ToList();
            }

            /// <summary>
            /// Replaces any current graph with one built only from the saved connections. A station
            /// without any saved connection gets no node.
            /// </summary>
            public void Load(TopologyRepository topologyRepository)
            {
                topologyRepository.StationsTopology = new TopologyGraph<Station>();
                foreach (SavedTopologyConnection connection in topologyConnections)
                    connection.Load(topologyRepository.StationsTopology);
                
                // Distances are rebuilt from the loaded graph, not saved.
                topologyRepository.ConstructDistances();
                
                topologyRepository.Initialized = true;
            }
        }

        [Serializable]
        public class SavedTopologyConnection
        {
            private SavedStationReference station1;
            private SavedStationReference station2;
            private float preciseLength;
            private float prebuildPreciseLength;

            // Serialization
            private SavedTopologyConnection() { }

            public SavedTopologyConnection(SavedStationReference station1, SavedStationReference station2, float preciseLength, float prebuildPreciseLength)
            {
                this.station1 = station1;
                this.station2 = station2;
                this.preciseLength = preciseLength;
                this.prebuildPreciseLength = prebuildPreciseLength;
            }
            
            /// <summary>
            /// Ends[0] and Ends[1] become station1 and station2, in that order, and Load later
            /// joins them from station1's node.
            /// </summary>
            public SavedTopologyConnection(TopologyConnection<Station> connection)
            {
                station1 = new SavedStationReference(connection.Ends[0].Value);
                station2 = new SavedStationReference(connection.Ends[1].Value);
                preciseLength = connection.PreciseLength;
                prebuildPreciseLength = connection.PrebuiltPreciseLength;
            }
            
            public void Load(TopologyGraph<Station> stationTopology)
            {
                // Both ends are resolved through SavedStationReference.Load. CreateNodeIfAbsent
                // reuses the node of a station already added by an earlier connection.
                TopologyNode<Station> node1 = stationTopology.CreateNodeIfAbsent(station1.Load());
                TopologyNode<Station> node2 = stationTopology.CreateNodeIfAbsent(station2.Load());
                
                // The two lengths are restored in the same order in which the second constructor
                // read them from the connection.
                node1.AddConnection(node2, preciseLength, prebuildPreciseLength);
            }
        }
    }
}
