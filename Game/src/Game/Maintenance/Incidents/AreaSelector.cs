using System;
using System.Collections.Generic;
using System.Linq;
using Game.Board;
using Game.Context;
using Game.Railroad;
using UnityEngine;

namespace Game.Maintenance.Incidents
{
    /// <summary>
    /// The result of resolving an area epicenter + area.
    /// </summary>
    public class AreaSelectionResult
    {
        public Node Epicenter;
        /// <summary>
        /// The depth is hops from the seeds or, for the distance flood, the hop count along the
        /// cheapest path found.
        /// </summary>
        public List<(Node node, int depth)> Area;
    }

    /// <summary>
    /// Weather epicenter selection and area flood fill. Two spread shapes share one seed walk:
    /// `Select` floods by graph hops, `SelectByDistance` by summed edge length in world units.
    /// </summary>
    public static class AreaSelector
    {
        /// <summary>
        /// The number of draws is also capped by the pool size, so a pool of 3 nodes gets at most 3
        /// draws.
        /// </summary>
        private const int MaxEpicenterAttempts = 12;

        /// <summary>
        /// Selects an epicenter and its hop-flooded area. The epicenter is drawn from an
        /// `OrderBy`-name eligible pool; an epicenter is valid when it has eligible neighbors on
        /// both sides (both ends for a connection; at least 2 eligible connections for a point);
        /// the area is flood-filled with depth == hops from the seeds. Returns null when retries
        /// exhaust or the flood never reaches `minAreaElements`.
        /// </summary>
        /// <param name="seed">Seed for the deterministic epicenter selection.</param>
        /// <param name="maxRadiusHops">Flood radius in graph hops.</param>
        /// <param name="minAreaElements">Retry while the flood finds fewer elements than this.</param>
        /// <param name="seedRadiusWorld">World units within which the epicenter's seeds are taken.</param>
        /// <param name="eligible">The occurrence's eligibility predicate.</param>
        public static AreaSelectionResult Select(int seed, int maxRadiusHops, int minAreaElements, float seedRadiusWorld, Func<Node, bool> eligible)
        {
            return SelectCore(seed, minAreaElements, seedRadiusWorld, eligible,
                seeds => FloodFill(seeds, maxRadiusHops, eligible));
        }

        /// <summary>
        /// Selects an epicenter and its distance-flooded area: total edge length in world units
        /// from the seeds. Returns null when retries exhaust or the flood finds fewer than
        /// `minAreaElements` nodes.
        /// </summary>
        /// <param name="seed">Seed for the deterministic epicenter selection.</param>
        /// <param name="maxRadiusWorld">Total edge-length budget in world units.</param>
        /// <param name="minAreaElements">Retry while the flood finds fewer elements than this.</param>
        /// <param name="seedRadiusWorld">World units within which the epicenter's seeds are taken.</param>
        /// <param name="eligible">The occurrence's eligibility predicate.</param>
        public static AreaSelectionResult SelectByDistance(int seed, float maxRadiusWorld, int minAreaElements, float seedRadiusWorld, Func<Node, bool> eligible)
        {
            return SelectCore(seed, minAreaElements, seedRadiusWorld, eligible,
                seeds => FloodFillByDistance(seeds, maxRadiusWorld, eligible));
        }

        /// <summary>
        /// Re-resolves a distance-flooded area around a given anchor point, bypassing the
        /// epicenter draw.
        /// </summary>
        /// <param name="centre">Anchor position in world units.</param>
        /// <param name="maxRadiusWorld">Total edge-length budget in world units.</param>
        /// <param name="seedRadiusWorld">World units within which the anchor's seeds are taken.</param>
        /// <param name="eligible">The occurrence's eligibility predicate.</param>
        public static List<(Node node, int depth)> ResolveArea(Vector2 centre, float maxRadiusWorld, float seedRadiusWorld, Func<Node, bool> eligible)
        {
            if (eligible == null)
            {
                return new List<(Node, int)>();
            }
            var nodeRepo = Ctx.Deps?.NodeRepository;
            if (nodeRepo == null)
            {
                return new List<(Node, int)>();
            }
            // Ordinal name order makes the seed list, and with it the flood, independent of the
            // repository's enumeration order.
            List<Node> sorted = nodeRepo.GetNodes().Where(eligible).OrderBy(n => n.Name, StringComparer.Ordinal).ToList();
            return FloodFillByDistance(CircleSeeds(sorted, centre, seedRadiusWorld), maxRadiusWorld, eligible);
        }

        private static AreaSelectionResult SelectCore(int seed, int minAreaElements, float seedRadiusWorld, Func<Node, bool> eligible, Func<List<Node>, List<(Node node, int depth)>> flood)
        {
            if (eligible == null)
            {
                return null;
            }
            var nodeRepo = Ctx.Deps?.NodeRepository;
            if (nodeRepo == null)
            {
                return null;
            }
            // Sorting before drawing makes the same seed pick the same epicenter however the
            // repository orders its nodes.
            List<Node> sorted = nodeRepo.GetNodes().Where(eligible).OrderBy(n => n.Name, StringComparer.Ordinal).ToList();
            if (sorted.Count == 0)
            {
                return null;
            }
            var rng = new System.Random(seed);
            // Draws happen with replacement, so the same node can be drawn again and some nodes
            // are never tried.
            int retries = Math.Min(MaxEpicenterAttempts, sorted.Count);
            for (int attempt = 0; attempt < retries; attempt++)
            {
                Node epicenter = sorted[rng.Next(sorted.Count)];
                if (!HasEligibleNeighborsBothSides(epicenter, eligible))
                {
                    continue;
                }
                // The epicenter itself is in the pool at distance 0, so it is always among its own
                // seeds when the radius is not negative.
                List<Node> seeds = CircleSeeds(sorted, WorldPosition(epicenter), seedRadiusWorld);
                List<(Node node, int depth)> area = flood.Invoke(seeds);
                // If the area stays too small, another epicenter is drawn; the next attempt
                // continues the same random sequence.
                if (area.Count < minAreaElements)
                {
                    continue;
                }
                return new AreaSelectionResult { Epicenter = epicenter, Area = area };
            }
            return null;
        }

        /// <summary>
        /// Nodes inside `seedRadiusWorld` of `centre`, in the order of the candidate pool.
        /// </summary>
        private static List<Node> CircleSeeds(List<Node> candidates, Vector2 centre, float seedRadiusWorld)
        {
            var seeds = new List<Node>();
            // A negative radius squares to a positive value, so it acts like the same positive
            // radius.
            float radiusSq = seedRadiusWorld * seedRadiusWorld;
            for (int i = 0; i < candidates.Count; i++)
            {
                Node candidate = candidates[i];
                if ((WorldPosition(candidate) - centre).sqrMagnitude <= radiusSq)
                {
                    seeds.Add(candidate);
                }
            }
            return seeds;
        }

        public static Vector2 WorldPosition(Node node)
        {
            if (node is Point point)
            {
                return GameBoard.ScalePoint2D(point.GridPoint);
            }
            if (node is Connection connection)
            {
                Vector2[] ends = connection.EndPointGridPoints;
                // A connection sits at the midpoint of its first two end points, or at its single
                // end; with no ends it falls back to the origin.
                return GameBoard.ScalePoint2D(ends != null && ends.Length >= 2
                    ? (ends[0] + ends[1]) * 0.5f
                    : (ends != null && ends.Length == 1 ? ends[0] : Vector2.zero));
            }
            return Vector2.zero;
        }

        /// <summary>
        /// Two-sided validity: a connection needs an eligible neighbor at each end; a point
        /// needs at least 2 eligible neighbor connections.
        /// </summary>
        private static bool HasEligibleNeighborsBothSides(Node node, Func<Node, bool> eligible)
        {
            if (node is Connection conn)
            {
                // Both ends must exist and be eligible; a connection with a null end never
                // qualifies.
                return conn.EndPoints[0] != null && eligible(conn.EndPoints[0])
                    && conn.EndPoints[1] != null && eligible(conn.EndPoints[1]);
            }
            if (node is Point pt)
            {
                // A point qualifies only when at least 2 of its connections are eligible, so a
                // dead end or an isolated point is rejected.
                return pt.Connections.Count(c => c != null && eligible(c)) >= 2;
            }
            return false;
        }

        private static List<(Node node, int depth)> FloodFill(List<Node> seeds, int maxRadiusHops, Func<Node, bool> eligible)
        {
            var orderedArea = new List<(Node, int)>();
            var discovered = new Dictionary<Node, int>();
            var queue = new Queue<Node>();
            foreach (Node seed in seeds)
            {
                // Seeds that are null or repeated are skipped, so each node appears in the area at
                // most once.
                if (seed == null || discovered.ContainsKey(seed))
                {
                    continue;
                }
                discovered[seed] = 0;
                orderedArea.Add((seed, 0));
                queue.Enqueue(seed);
            }
            while (queue.Count > 0)
            {
                Node current = queue.Dequeue();
                int depth = discovered[current];
                // Nodes at the maximum depth are kept but not expanded. With maxRadiusHops 0 the
                // area is just the seeds.
                if (depth >= maxRadiusHops)
                {
                    continue;
                }
                foreach (Node neighbor in EligibleNeighborsSorted(current, eligible))
                {
                    // In a breadth-first walk the first discovery is the shortest in hops, so
                    // later ones are ignored.
                    if (discovered.ContainsKey(neighbor))
                    {
                        continue;
                    }
                    int neighborDepth = depth + 1;
                    discovered[neighbor] = neighborDepth;
                    orderedArea.Add((neighbor, neighborDepth));
                    queue.Enqueue(neighbor);
                }
            }
            return orderedArea;
        }

        /// <summary>
        /// This is a label-correcting walk with a FIFO queue rather than Dijkstra, so a node is
        /// re-queued whenever a cheaper cost to it is found.
        /// </summary>
        private static List<(Node node, int depth)> FloodFillByDistance(List<Node> seeds, float maxRadiusWorld, Func<Node, bool> eligible)
        {
            var bestCost = new Dictionary<Node, float>();
            var depthFor = new Dictionary<Node, int>();
            var queue = new Queue<Node>();
            var queued = new HashSet<Node>();
            foreach (Node seed in seeds)
            {
                if (seed == null || bestCost.ContainsKey(seed))
                {
                    continue;
                }
                bestCost[seed] = 0f;
                depthFor[seed] = 0;
                queue.Enqueue(seed);
                queued.Add(seed);
            }
            while (queue.Count > 0)
            {
                Node current = queue.Dequeue();
                queued.Remove(current);
                float cost = bestCost[current];
                int depth = depthFor[current];
                foreach (Node neighbor in EligibleNeighborsSorted(current, eligible))
                {
                    // Edges longer than the remaining budget are pruned. For example, with a
                    // budget of 10, a cost of 6 and an edge of 5, the neighbor is skipped.
                    float nextCost = cost + EdgeLength(current, neighbor);
                    if (nextCost > maxRadiusWorld)
                    {
                        continue;
                    }
                    // Only a strict improvement is accepted, so ties keep their first cost and
                    // depth and the loop is sure to end.
                    if (bestCost.TryGetValue(neighbor, out float knownCost) && nextCost >= knownCost)
                    {
                        continue;
                    }
                    bestCost[neighbor] = nextCost;
                    depthFor[neighbor] = depth + 1;
                    // A node already waiting in the queue is not added twice; it will read its
                    // updated cost when it is dequeued.
                    if (queued.Add(neighbor))
                    {
                        queue.Enqueue(neighbor);
                    }
                }
            }
            var orderedArea = new List<(Node, int)>(bestCost.Count);
            // The output follows the dictionary's enumeration order, not the order of discovery or
            // distance.
            foreach (KeyValuePair<Node, float> entry in bestCost)
            {
                orderedArea.Add((entry.Key, depthFor[entry.Key]));
            }
            return orderedArea;
        }

        /// <summary>
        /// World distance between two adjacent nodes.
        /// </summary>
        private static float EdgeLength(Node a, Node b)
        {
            return (WorldPosition(a) - WorldPosition(b)).magnitude;
        }

        /// <summary>
        /// Structural neighbors (a point's connections, a connection's end points), filtered by
        /// eligibility and ordered by name for determinism.
        /// </summary>
        private static IEnumerable<Node> EligibleNeighborsSorted(Node node, Func<Node, bool> eligible)
        {
            IEnumerable<Node> raw;
            switch (node)
            {
                case Point point:
                    // The connections are not checked for null here; the Where below drops null
                    // ones.
                    raw = point.Connections.Cast<Node>();
                    break;
                case Connection conn:
                {
                    var buffer = new List<Node>(2);
                    if (conn.EndPoints[0] != null)
                    {
                        buffer.Add(conn.EndPoints[0]);
                    }
                    if (conn.EndPoints[1] != null)
                    {
                        buffer.Add(conn.EndPoints[1]);
                    }
                    raw = buffer;
                    break;
                }
                default:
                    return Enumerable.Empty<Node>();
            }
            // Sorting neighbors by name keeps the discovery order, and so the depths when costs
            // tie, deterministic.
            return raw.Where(n => n != null && eligible(n)).OrderBy(n => n.Name, StringComparer.Ordinal);
        }
    }
}
