/*
 * Read-only view of segments: a count, lists of nodes, starts and ends, and a length per index.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Game.Railroad
{
    public interface ReadonlySegments
    {
        int Count { get; }
        List<Node> Nodes { get; }
        List<float> Starts { get; }
        List<float> Ends { get; }

        float Length(int i);
	}
}
