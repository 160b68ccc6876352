/*
 * An undirected graph whose nodes are indexed by their values. Connections live on the nodes and
 * are found through that index.
 */
using System.Collections.Generic;
using System.Linq;

namespace Game.Topology {
    public class TopologyGraph<T> {
        public Dictionary<T, TopologyNode<T>> NodesIdx { get; }
        /// <summary>
        /// A new set is built on each call, so changing it leaves the graph unchanged.
        /// </summary>
        public HashSet<TopologyNode<T>> Nodes => new(NodesIdx.Values);

        public TopologyGraph(HashSet<TopologyNode<T>> nodes = null) {
            nodes ??= new HashSet<TopologyNode<T>>();
            // Two given nodes with equal values make ToDictionary throw.
            NodesIdx = nodes.ToDictionary(node => node.Value);
        }

        public TopologyNode<T> CreateNodeIfAbsent(T value) {
            if (!NodesIdx.ContainsKey(value)) {
                NodesIdx[value] = new TopologyNode<T>(value);
            }

            return NodesIdx[value];
        }

        public IEnumerable<T> Neighbours(T node) {
            if (!NodesIdx.ContainsKey(node)) return Enumerable.Empty<T>();
            return NodesIdx[node].Neighbours.Keys.Select(n => n.Value);
        }

        /// <summary>
        /// Returns null when either value is unknown or the two nodes are not adjacent.
        /// </summary>
        public TopologyConnection<T> Connection(T origin, T destination) {
            if (!NodesIdx.ContainsKey(origin)) return null;
            if (!NodesIdx.ContainsKey(destination)) return null;
            
            var destinationNode = NodesIdx[destination];
            var originNode = NodesIdx[origin];

            if (!originNode.Neighbours.ContainsKey(destinationNode)) return null;
            return originNode.Neighbours[destinationNode];
        }

        public bool HasNodes() {
            return Nodes.Count > 0;
        }
    }
}
