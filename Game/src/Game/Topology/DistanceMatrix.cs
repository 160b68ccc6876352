/*
 * Copies a topology graph and answers shortest-route queries on the copy with a Dijkstra-style
 * search over integer priorities. Every single-leg result is cached, including failures. Construct
 * must run before any FindRoute, because only Construct sets topologyGraph, and it also clears the
 * cache. Routes with waypoints are built by chaining single-leg searches between consecutive
 * stops.
 */
using Game.Context;
using Game.Schedule;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Game.Topology {
    public class DistanceMatrix<T> {
        private static readonly int REVERSE_LENGTH_FACTOR = 6;
        private static readonly int BIDIRECTIONAL_REVERSING_PENALTY = 1;
        private static readonly int UNIDIRECTIONAL_REVERSING_PENALTY = 4;

        private TopologyGraph<T> topologyGraph;

        public void ConstructBidirectional(TopologyGraph<T> origin) {
           Construct(origin);
        }

        /// <summary>
        /// Each original node gets a fresh node with the same Value, keyed in layer by the
        /// original. Each connection is collected once through the HashSet, even though it appears
        /// in the Neighbours of both of its ends.
        /// </summary>
        public void Construct(TopologyGraph<T> origin) {
            twoKeysDictionary.Clear();

            var originConnections = new HashSet<TopologyConnection<T>>();
            Dictionary<TopologyNode<T>, TopologyNode<T>> layer = new Dictionary<TopologyNode<T>, TopologyNode<T>>();
            foreach (TopologyNode<T> node in origin.Nodes) {
                layer[node] = new TopologyNode<T>(node.Value);
                node.Neighbours.Values.ForEach(connection => originConnections.Add(connection));
            }

            foreach (var connection in originConnections) {
                var node1 = connection.Ends[0];
                var node2 = connection.Ends[1];

                CreateConnections(layer, node1, node2, connection);
            }

            topologyGraph = new TopologyGraph<T>(new HashSet<TopologyNode<T>>(layer.Values));
        }

        /// <summary>
        /// Each direction gets its own connection object with the same precise and prebuilt
        /// lengths, so the copy can be travelled both ways. Both objects list their ends in the
        /// same order.
        /// </summary>
        private void CreateConnections(Dictionary<TopologyNode<T>, TopologyNode<T>> layer, TopologyNode<T> end1, TopologyNode<T> end2, TopologyConnection<T> topologyConnection) {
            TopologyNode<T> nonReversingHead = layer[end1];
            TopologyNode<T> otherHead = layer[end2];

            nonReversingHead.Neighbours[otherHead] = new TopologyConnection<T>(topologyConnection.PreciseLength, topologyConnection.PrebuiltPreciseLength, new[] { nonReversingHead, otherHead });
            otherHead.Neighbours[nonReversingHead] = new TopologyConnection<T>(topologyConnection.PreciseLength, topologyConnection.PrebuiltPreciseLength, new[] { nonReversingHead, otherHead });
        }

        /// <summary>
        /// Distance is the total length and Distances holds one length per leg. RouteDistances
        /// holds one length per step in Route. A searched leg's Route leaves out its starting node.
        /// </summary>
        public class RoutingResult {
            public readonly float Distance;
            public readonly List<T> Route;
            public readonly List<float> Distances;
            public readonly List<float> RouteDistances;
            public readonly HashSet<int> Waypoints; //indexes of all waypoints in Route

            public RoutingResult(float distance, List<T> route, List<float> distances, List<float> routeDistances, HashSet<int> waypoints) {
                Distance = distance;
                Route = route;
                Distances = distances;
                RouteDistances = routeDistances;
                Waypoints = waypoints;
            }
        }

        /// <summary>
        /// A null or unknown endpoint, an unknown waypoint or an empty graph gives an empty result
        /// with distance 1 instead of null. With waypoints, the stops become origin, the waypoints,
        /// then destination, and each consecutive pair is routed on its own. If any leg is
        /// unreachable, the whole call returns null.
        /// </summary>
        public RoutingResult FindRoute(T origin, T destination, List<T> waypoints = null, bool preferDirect = false) {
            if (!topologyGraph.HasNodes() ||
                origin == null || destination == null ||
                !topologyGraph.NodesIdx.ContainsKey(origin) || !topologyGraph.NodesIdx.ContainsKey(destination) ||
                (waypoints != null && waypoints.Any(w => !topologyGraph.NodesIdx.ContainsKey(w)))) {
                return new RoutingResult(1, new List<T>(), new List<float>(), new List<float>(), new HashSet<int>());
            }

            if (waypoints == null || waypoints.Count == 0) {
                if (topologyGraph.NodesIdx.ContainsKey(origin) && topologyGraph.NodesIdx.ContainsKey(destination))
                    return FindRoute(topologyGraph.NodesIdx[origin], topologyGraph.NodesIdx[destination], preferDirect);
                return new RoutingResult(1, new List<T>(), new List<float>(), new List<float>(), new HashSet<int>());
            }

            var stops = new List<T> { origin };
            stops.AddRange(waypoints);
            stops.Add(destination);

            float distance = 0;
            var route = new List<T>();
            var routeDistance = new List<float>();                        
            var distances = new List<float>();
            var waypoinIndexes = new HashSet<int>();

            for (int i = 1; i < stops.Count; i++) {
                RoutingResult subroute = FindRoute(topologyGraph.NodesIdx[stops[i - 1]], topologyGraph.NodesIdx[stops[i]], preferDirect);
                if (subroute == null)
                    return null; //probably some topology inconsistency

                distance += subroute.Distance;
                route.AddRange(subroute.Route);
                routeDistance.AddRange(subroute.RouteDistances);
                distances.Add(subroute.Distance);
                // Each leg leaves out its starting node, so the last index is the stop just
                // reached. Legs of 2 and 3 nodes give waypoint indexes 1 and 4.
                waypoinIndexes.Add(route.Count - 1);
            }

            return new RoutingResult(distance, route, distances, routeDistance, waypoinIndexes);
        }

        public RoutingResult FindRoute(T origin, T mandatoryStop, T destination) {
            return mandatoryStop == null ? FindRoute(origin, destination) : FindRoute(origin, destination, new List<T> { mandatoryStop });
        }

        /// <summary>
        /// Equal nodes give a zero-length route holding only that node. With preferDirect, a direct
        /// neighbour is returned without a search and without caching.
        /// </summary>
        public RoutingResult FindRoute(TopologyNode<T> origin, TopologyNode<T> destination, bool preferDirect = false) {
            if (origin == destination) {
                return new RoutingResult(0, new List<T>{destination.Value}, new List<float>{0}, new List<float> { 0 }, new HashSet<int> {0});
            }

            if (preferDirect && origin.Neighbours.TryGetValue(destination, out var connection)) {
                return new RoutingResult(connection.PreciseLength, new List<T> { destination.Value }, new List<float> { connection.PreciseLength }, new List<float> { connection.PreciseLength }, new HashSet<int> { 0 });
            }

            // A cache hit may be null, which means the pair is known to be unreachable.
            if (twoKeysDictionary.Contains(origin, destination))
                return twoKeysDictionary.Get(origin, destination);

            HashSet<TopologyNode<T>> visited = new HashSet<TopologyNode<T>>();

            PriorityQueue<VisitedNode> queue = new PriorityQueue<VisitedNode>();
            // Priorities are lengths in thousandths rounded to int, so a connection of 0.75 adds
            // 750 to the running distance.
            queue.Add(new VisitedNode(origin, null), 0);

            while (!queue.IsEmpty()) {
                int distance = queue.PeekPriority();

                VisitedNode visited1 = queue.Dequeue();

                // A node is marked visited when it is dequeued, not when it is queued. The same
                // node can therefore be queued more than once, and neighbours that are already
                // visited are filtered out when it is expanded.
                visited.Add(visited1.TopologyNode);

                if (visited1.TopologyNode == destination && visited1.VisitedFrom != null) {
                    var route = new List<T>();
                    var distances = new List<float>();
                    var visitedNode = visited1;

                    // The walk back stops before the origin, so Route runs from the first hop to
                    // the destination. Each step's length is read from the node's connection back
                    // to its predecessor.
                    while (visitedNode.TopologyNode != origin) {
                        route.Add(visitedNode.TopologyNode.Value);
                        distances.Add(visitedNode.TopologyNode.Neighbours[visitedNode.VisitedFrom.TopologyNode].PreciseLength);
                        visitedNode = visitedNode.VisitedFrom;
                    }

                    route.Reverse();
                    distances.Reverse();
                    // The priority is converted back from thousandths, so 2750 becomes 2.75.
                    // Waypoints stays empty for a single leg.
                    RoutingResult routingResult = new RoutingResult(distance / 1000f, route, new List<float>{distance / 1000f}, distances, new HashSet<int>());
                    twoKeysDictionary.Add(origin, destination, routingResult);
                    return routingResult;
                }

                visited1.TopologyNode.Neighbours
                    .Where(neighbour => !visited.Contains(neighbour.Key))
                    .ToList()
                    .ForEach(neighbour => queue.Add(new VisitedNode(neighbour.Key, visited1), Mathf.RoundToInt(neighbour.Value.PreciseLength * 1000) + distance));
            }


            // A null result is cached too, so repeated queries for an unreachable pair skip the
            // search until ClearCache or Construct runs.
            twoKeysDictionary.Add(origin, destination, null);

            return null;
        }

        private class VisitedNode {
            public readonly TopologyNode<T> TopologyNode;
            public readonly VisitedNode VisitedFrom;

            public VisitedNode(TopologyNode<T> topologyNode, VisitedNode visitedFrom) {
                TopologyNode = topologyNode;
                VisitedFrom = visitedFrom;
            }
        }
        private readonly Utils.TwoKeysDictionary<TopologyNode<T>, RoutingResult> twoKeysDictionary = new Utils.TwoKeysDictionary<TopologyNode<T>, RoutingResult>();

        public void ClearCache() {
            twoKeysDictionary.Clear();
        }
    }
}
