using System.Collections.Generic;
using Game.Level;
using Game.Railroad;
using UnityEngine;

namespace Game.Maintenance
{
    /// <summary>
    /// Lays the start-of-level track picture onto the network — a high-condition baseline with
    /// contiguous lower-condition islands.
    /// </summary>
    public static class StartingDegradationSeeder
    {
        /// <summary>
        /// Per-difficulty tuning picked by GetParams; the values are the Low, Normal and High
        /// constants below.
        /// </summary>
        private readonly struct LevelParams
        {
            public readonly float BaselineWear;
            public readonly float BaselineNoise;
            public readonly float Density;
            public readonly int MinIslands;
            public readonly int SpacingHops;
            public readonly float CoverageTarget;
            public readonly float CenterCondition;
            public readonly float Floor;

            public LevelParams(float baselineWear, float baselineNoise, float density, int minIslands, int spacingHops, float coverageTarget, float centerCondition, float floor)
            {
                BaselineWear = baselineWear;
                BaselineNoise = baselineNoise;
                Density = density;
                MinIslands = minIslands;
                SpacingHops = spacingHops;
                CoverageTarget = coverageTarget;
                CenterCondition = centerCondition;
                Floor = floor;
            }
        }

        /// <param name="Node">The claimed track element.</param>
        /// <param name="Island">Island index — claiming wavefront — so the penalty falloff stays inside one island.</param>
        /// <param name="Hop">Hop distance from the island's origin along the claiming wavefront.</param>
        private readonly struct Claim
        {
            public readonly Node Node;
            public readonly int Island;
            public readonly int Hop;

            public Claim(Node node, int island, int hop)
            {
                Node = node;
                Island = island;
                Hop = hop;
            }
        }

        // Baseline band: condition = 1 - wear + noise, clamped to [floor, 0.995].
        private const float LowBaselineWear = 0.03f;
        private const float LowBaselineNoise = 0.02f;
        private const float NormalBaselineWear = 0.07f;
        private const float NormalBaselineNoise = 0.025f;
        private const float HighBaselineWear = 0.12f;
        private const float HighBaselineNoise = 0.03f;
        private const float MaxBaselineCondition = 0.995f;

        private const float LowDensity = 0.6f;
        private const int LowMinIslands = 1;
        private const int LowSpacingHops = 12;
        private const float LowCoverageTarget = 0.15f;
        private const float LowCenterCondition = 0.65f;
        private const float LowFloor = 0.45f;

        private const float NormalDensity = 1.0f;
        private const int NormalMinIslands = 2;
        private const int NormalSpacingHops = 16;
        private const float NormalCoverageTarget = 0.35f;
        private const float NormalCenterCondition = 0.45f;
        private const float NormalFloor = 0.3f;

        private const float HighDensity = 1.6f;
        private const int HighMinIslands = 3;
        private const int HighSpacingHops = 20;
        private const float HighCoverageTarget = 0.55f;
        private const float HighCenterCondition = 0.25f;
        private const float HighFloor = 0.15f;

        // Island count grows with network size: one island per 80 eligible elements, scaled by the
        // level's density and clamped to [MinIslands, MaxIslands].
        private const float NodesPerIsland = 80f;
        private const int MaxIslands = 12;

        // Seed placement: re-draw a seed that lies within an earlier seed's spacing disc; if all
        // retries fail, the last draw is kept.
        private const int SeedRejectionAttempts = 20;

        // Island noise: added to the falloff value so a few island nodes sit slightly off the curve.
        private const float IslandNoiseAmplitude = 0.08f;

        /// <summary>Writes the start-of-level state onto every non-destroyed element that has a condition.</summary>
        /// <param name="allNodes">The full network node list (nodes and connections).</param>
        public static void Seed(IReadOnlyList<Node> allNodes, StartingDegradation level, System.Random rng)
        {
            if (level == StartingDegradation.Off)
            {
                return;
            }

            // Eligible: has a condition and is not destroyed.
            var eligible = new List<Node>();
            var eligibleSet = new HashSet<Node>();
            foreach (var node in allNodes)
            {
                if (!node.HasCondition || node.Destroyed)
                {
                    continue;
                }

                eligible.Add(node);
                eligibleSet.Add(node);
            }

            if (eligible.Count == 0)
            {
                return;
            }

            LevelParams p = GetParams(level);

            // 1. Baseline band: one draw per eligible node, in allNodes order.
            foreach (var node in eligible)
            {
                // Example for Normal: 1 - 0.07 + noise in [-0.025, 0.025] gives [0.905, 0.955],
                // well inside the clamp range [0.3, 0.995].
                float c = 1f - p.BaselineWear + NextNoise(rng, p.BaselineNoise);
                node.Condition = Mathf.Clamp(c, p.Floor, MaxBaselineCondition);
            }

            // 2. Seeds: random eligible node, re-drawn up to 20 times while it lies within SpacingHops
            //    of an earlier seed; if all retries fail, the overlapping seed is kept.
            int islandCount = Mathf.Clamp(
                Mathf.RoundToInt(eligible.Count / NodesPerIsland * p.Density),
                p.MinIslands,
                MaxIslands);
            var seeds = new List<Node>(islandCount);
            var claimed = new HashSet<Node>();
            for (int i = 0; i < islandCount; i++)
            {
                Node candidate = eligible[rng.Next(eligible.Count)];
                // claimed holds every node within SpacingHops of an earlier seed, so the first
                // seed is never re-drawn.
                for (int attempt = 0; attempt < SeedRejectionAttempts && claimed.Contains(candidate); attempt++)
                {
                    candidate = eligible[rng.Next(eligible.Count)];
                }

                seeds.Add(candidate);
                // The spacing disc may contain nodes that are not eligible; those are only ever
                // drawn as seeds if they are also in the eligible list.
                foreach (var entry in BfsDistances(candidate, p.SpacingHops))
                {
                    claimed.Add(entry.Key);
                }
            }

            // 3. Interleaved hop-banded wavefronts, one step per island in turn. A connection counts
            //    as one hop and is claimed like a node. Islands can overlap — first claim wins. Growth
            //    stops once the eligible coverage target is reached or no wavefront can grow.
            int target = Mathf.CeilToInt(p.CoverageTarget * eligible.Count);
            var allClaims = new List<Claim>();
            var islandHops = new int[islandCount];
            var claimedAny = new HashSet<Node>();
            var frontiers = new List<Node>[islandCount];

            // Seeds claim first; a seed already claimed by an earlier island starts no wavefront.
            int deepest = 0;
            for (int i = 0; i < islandCount; i++)
            {
                frontiers[i] = new List<Node>();
                Node seed = seeds[i];
                // A seed repeated by an overlapping draw keeps its first island; the later island
                // has an empty frontier and never grows.
                if (claimedAny.Add(seed))
                {
                    allClaims.Add(new Claim(seed, i, 0));
                    if (eligibleSet.Contains(seed))
                    {
                        // deepest counts only claimed eligible nodes, so connections without a
                        // condition do not count toward the target.
                        deepest++;
                    }

                    frontiers[i].Add(seed);
                }
            }

            int hop = 0;

            while (deepest < target)
            {
                bool anyProgress = false;
                hop++;
                for (int i = 0; i < islandCount; i++)
                {
                    var frontier = frontiers[i];
                    if (frontier.Count == 0)
                    {
                        continue;
                    }

                    var next = new List<Node>();
                    foreach (var node in frontier)
                    {
                        foreach (var n in GetGraphNeighbors(node))
                        {
                            // HashSet.Add returns false for a node that is already claimed, which
                            // makes the first claim win across all islands.
                            if (!claimedAny.Add(n))
                            {
                                continue;
                            }

                            allClaims.Add(new Claim(n, i, hop));
                            // After the loop this is the outermost hop each island reached; an
                            // island that never grew stays at zero.
                            islandHops[i] = hop;
                            if (eligibleSet.Contains(n))
                            {
                                deepest++;
                            }

                            next.Add(n);
                        }
                    }

                    frontiers[i] = next;
                    if (next.Count > 0)
                    {
                        anyProgress = true;
                    }
                }

                // Stops the loop when every frontier is empty; without this, a network smaller
                // than the target would loop forever.
                if (!anyProgress) // territory exhausted before the target
                {
                    break;
                }
            }

            // 4. Post-pass, claim order: condition rises from the center condition at the seed to the
            //    baseline at the island's outermost hop, plus noise; the lower of this and the baseline wins.
            foreach (var claim in allClaims)
            {
                if (!eligibleSet.Contains(claim.Node))
                {
                    continue;
                }

                // Max(1, …) avoids dividing by zero for an island of only its seed, which gets t =
                // 0 and so the center condition.
                float t = (float)claim.Hop / Mathf.Max(1, islandHops[claim.Island]);
                // Example for Normal: a node at hop 3 of an island 6 hops deep gets t = 0.5 and
                // 0.45 + (0.93 - 0.45) * 0.5 = 0.69 before noise.
                float c = Mathf.Lerp(p.CenterCondition, 1f - p.BaselineWear, t);
                c += NextNoise(rng, IslandNoiseAmplitude);
                // Taking the lower value means an island never raises a node above its baseline;
                // the upper clamp of 1 allows slightly more than the baseline cap.
                claim.Node.Condition = Mathf.Clamp(Mathf.Min(claim.Node.Condition, c), p.Floor, 1f);
            }
        }

        private static LevelParams GetParams(StartingDegradation level)
        {
            switch (level)
            {
                case StartingDegradation.Low:
                    return new LevelParams(LowBaselineWear, LowBaselineNoise, LowDensity, LowMinIslands, LowSpacingHops, LowCoverageTarget, LowCenterCondition, LowFloor);
                case StartingDegradation.High:
                    return new LevelParams(HighBaselineWear, HighBaselineNoise, HighDensity, HighMinIslands, HighSpacingHops, HighCoverageTarget, HighCenterCondition, HighFloor);
                default: // Normal — None is short-circuited in Seed
                    return new LevelParams(NormalBaselineWear, NormalBaselineNoise, NormalDensity, NormalMinIslands, NormalSpacingHops, NormalCoverageTarget, NormalCenterCondition, NormalFloor);
            }
        }

        /// <summary>One uniform draw in [-amplitude, +amplitude], from the injected rng.</summary>
        private static float NextNoise(System.Random rng, float amplitude)
        {
            // Example: amplitude 0.08 maps NextDouble in [0, 1) to [-0.08, 0.08).
            return (float)(rng.NextDouble() * (2f * amplitude) - amplitude);
        }

        /// <summary>Graph-hop distances from <paramref name="origin"/> (origin = 0) over the node+connection graph, capped at <paramref name="maxHops"/>.</summary>
        private static Dictionary<Node, int> BfsDistances(Node origin, int maxHops)
        {
            var distances = new Dictionary<Node, int> { [origin] = 0 };
            var queue = new Queue<Node>();
            queue.Enqueue(origin);
            while (queue.Count > 0)
            {
                var node = queue.Dequeue();
                int d = distances[node];
                // Nodes at maxHops are recorded but not expanded, so the result holds every node
                // within maxHops hops.
                if (d >= maxHops)
                {
                    continue;
                }

                foreach (var next in GetGraphNeighbors(node))
                {
                    if (distances.ContainsKey(next))
                    {
                        continue;
                    }

                    distances[next] = d + 1;
                    queue.Enqueue(next);
                }
            }

            return distances;
        }

        /// <summary>A point's connections; a connection's non-null endpoints.</summary>
        private static IEnumerable<Node> GetGraphNeighbors(Node node)
        {
            if (node is Point point)
            {
                foreach (var connection in point.Connections)
                {
                    yield return connection;
                }
            }
            else if (node is Connection connection)
            {
                // Null endpoints are skipped, so a connection missing an end counts only the
                // endpoint that is present.
                if (connection.EndPoints[0] != null)
                {
                    yield return connection.EndPoints[0];
                }

                if (connection.EndPoints[1] != null)
                {
                    yield return connection.EndPoints[1];
                }
            }
        }
    }
}
