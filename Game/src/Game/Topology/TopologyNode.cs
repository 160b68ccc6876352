/*
 * Graph nodes and the weighted edges between them. Adding an edge writes one shared connection
 * object into both nodes' neighbour maps, and a repeat edge replaces the old one only when it is
 * shorter.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;

namespace Game.Topology {
    public class TopologyNode<T> {
        public T Value;

        public Dictionary<TopologyNode<T>, TopologyConnection<T>> Neighbours =
            new Dictionary<TopologyNode<T>, TopologyConnection<T>>();

        public TopologyNode([NotNull] T value) {
            if (value == null) throw new ArgumentNullException(nameof(value));
            Value = value;
        }

        public void AddConnection(TopologyNode<T> otherNode, float preciseLength, float prebuiltLength) {
            if (Neighbours.ContainsKey(otherNode)) {
                // Equal or longer lengths are ignored, so the first shortest edge is kept.
                if (Neighbours[otherNode].PreciseLength <= preciseLength) return;
            }
                
            var connection = new TopologyConnection<T>(preciseLength, prebuiltLength, new[]{ this, otherNode });
            Neighbours[otherNode] = connection;
            otherNode.Neighbours[this] = connection;
        }

        public override string ToString() {
            return "TopologyNode<T>-" + Value;
        }
    }

    public class TopologyConnection<T> {
        /// <summary>
        /// The node that added the edge comes first, the other node second.
        /// </summary>
        public readonly TopologyNode<T>[] Ends;
        
        public readonly float PreciseLength;
        public readonly float PrebuiltPreciseLength;
        
        /// <summary>
        /// Math.Round rounds halves to even by default, so 2.5 gives 2 and 3.5 gives 4.
        /// </summary>
        public int Length => (int)Math.Round(PreciseLength);
        public int PrebuiltLength => (int)Math.Round(PrebuiltPreciseLength);
        

        public TopologyConnection(float preciseLength, float prebuiltPreciseLength, TopologyNode<T>[] ends) {
            Ends = ends;
            PreciseLength = preciseLength;
            PrebuiltPreciseLength = prebuiltPreciseLength;
        }
    }
}
