// Stand-in for Unity (UnityEngine): 2D colliders and Physics2D queries (box colliders as world quads; overlap, circle and ray tests computed for real; bodies touch other colliders (collision enter messages) but are not moved by physics). Unity is not on these machines; see README.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Collider2D : Behaviour
    {
        // The physics world: every collider made (by AddComponent or Instantiate).
        internal static readonly List<Collider2D> World = new List<Collider2D>();

        public Collider2D()
        {
            World.Add(this);
        }

        public bool isTrigger { get; set; }
        public Vector2 offset { get; set; }

        public Bounds bounds
        {
            get
            {
                Vector2[] quad = WorldQuad();
                var b = new Bounds(quad[0], Vector3.zero);
                foreach (Vector2 p in quad)
                {
                    b.Encapsulate(p);
                }
                return b;
            }
        }

        internal virtual Vector2[] WorldQuad()
        {
            Vector2 p = transform.TransformPoint(offset);
            return new[] { p, p, p, p };
        }

        internal bool IsLive => enabled && gameObject != null && gameObject.activeInHierarchy;

        public int OverlapCollider(ContactFilter2D contactFilter, List<Collider2D> results)
        {
            results.Clear();
            Vector2[] mine = WorldQuad();
            foreach (Collider2D other in Physics2D.LiveColliders())
            {
                if (other != this && contactFilter.Accepts(other) && Physics2D.QuadsOverlap(mine, other.WorldQuad()))
                {
                    results.Add(other);
                }
            }
            return results.Count;
        }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = Vector2.one;

        internal override Vector2[] WorldQuad()
        {
            Vector2 h = size * 0.5f;
            return new Vector2[]
            {
                transform.TransformPoint(offset + new Vector2(-h.x, -h.y)),
                transform.TransformPoint(offset + new Vector2(h.x, -h.y)),
                transform.TransformPoint(offset + new Vector2(h.x, h.y)),
                transform.TransformPoint(offset + new Vector2(-h.x, h.y))
            };
        }
    }

    public struct ContactFilter2D
    {
        public bool useTriggers;
        public bool useLayerMask;
        public LayerMask layerMask;

        internal bool Accepts(Collider2D c)
        {
            return (!useLayerMask || (layerMask.value & (1 << c.gameObject.layer)) != 0) && (useTriggers || !c.isTrigger);
        }
    }

    public struct RaycastHit2D
    {
        public Collider2D collider { get; internal set; }
        public Vector2 point { get; internal set; }
        public Vector2 normal { get; internal set; }
        public float distance { get; internal set; }
        public float fraction { get; internal set; }

        public static implicit operator bool(RaycastHit2D hit) => hit.collider != null;
    }

    // A body that physics moves: its colliders (on its object and below) touch the other colliders.
    public class Rigidbody2D : Component
    {
    }

    public class Collision2D
    {
        public Collider2D collider { get; internal set; }
    }

    public static class Physics2D
    {
        public const int DefaultRaycastLayers = ~(1 << 2);

        internal static IEnumerable<Collider2D> LiveColliders()
        {
            Collider2D.World.RemoveAll(c => c.destroyed);
            return Collider2D.World.Where(c => c.gameObject != null && !c.gameObject.isAsset && c.IsLive).ToList();
        }

        // The pairs of colliders that touched at the last physics step.
        private static HashSet<(Collider2D, Collider2D)> contacts = new HashSet<(Collider2D, Collider2D)>();

        // The physics step (after FixedUpdate): two colliders that are no triggers, at least one of them on a body, and
        // that start to overlap send OnCollisionEnter2D to both sides (to each collider's object and its body's object).
        // A collider whose object (or a parent) has been handed to Destroy is out of the simulation from then on, though
        // the object itself stays until the end of the frame.
        internal static void Simulate()
        {
            var touching = new HashSet<(Collider2D, Collider2D)>();
            // Triggers are dropped here, so no OnTriggerEnter2D is ever sent, and only the enter
            // message exists, with no stay or exit; Unity sends all of these.
            List<Collider2D> solid = LiveColliders().Where(c => !c.isTrigger && !c.destroyQueued && !c.gameObject.SelfAndAncestors(true).Any(g => g.destroyQueued)).ToList();
            var bodies = solid.ToDictionary(c => c, c => c.GetComponentInParent<Rigidbody2D>());
            if (contacts.Count == 0 && bodies.Values.All(b => b == null))
            {
                return;
            }
            var quads = new Dictionary<Collider2D, Vector2[]>();
            Vector2[] Quad(Collider2D c) => quads.TryGetValue(c, out Vector2[] q) ? q : quads[c] = c.WorldQuad();
            foreach (Collider2D a in solid.Where(c => bodies[c] != null))
            {
                foreach (Collider2D b in solid)
                {
                    bool seen = bodies[b] != null && touching.Contains((b, a));
                    if (bodies[b] != bodies[a] && !seen && QuadsOverlap(Quad(a), Quad(b)))
                    {
                        touching.Add((a, b));
                    }
                }
            }
            foreach ((Collider2D a, Collider2D b) in touching.Where(p => !contacts.Contains(p) && !contacts.Contains((p.Item2, p.Item1))).ToList())
            {
                CollisionEnter(a, bodies[a], b);
                CollisionEnter(b, bodies[b], a);
            }
            contacts = touching;
        }

        private static void CollisionEnter(Collider2D self, Rigidbody2D body, Collider2D other)
        {
            var collision = new Collision2D { collider = other };
            foreach (GameObject go in new[] { self.gameObject, body?.gameObject }.Distinct().Where(g => g != null))
            {
                foreach (MonoBehaviour script in go.GetComponents<MonoBehaviour>())
                {
                    PlayerLoop.CallMessage(script, "OnCollisionEnter2D", new object[] { collision });
                }
            }
        }

        /// <summary>
        /// Each query reads every collider's shape from its transform at call time, so a move made
        /// this frame shows at once; in Unity, with transform auto-sync off by default, queries see
        /// collider poses from the last physics step or the last SyncTransforms call.
        /// </summary>
        private static IEnumerable<Collider2D> InMask(int layerMask) => LiveColliders().Where(c => (layerMask & (1 << c.gameObject.layer)) != 0);

        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius, int layerMask = DefaultRaycastLayers)
        {
            return InMask(layerMask).Where(c => CircleTouches(c.WorldQuad(), point, radius)).ToArray();
        }

        public static int OverlapCircleNonAlloc(Vector2 point, float radius, Collider2D[] results, int layerMask = DefaultRaycastLayers)
        {
            int n = 0;
            foreach (Collider2D c in InMask(layerMask))
            {
                if (n >= results.Length)
                {
                    break;
                }
                if (CircleTouches(c.WorldQuad(), point, radius))
                {
                    results[n++] = c;
                }
            }
            return n;
        }

        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            var best = new RaycastHit2D();
            float bestT = float.PositiveInfinity;
            Vector2 dir = direction.normalized;
            foreach (Collider2D c in InMask(layerMask))
            {
                Vector2[] quad = c.WorldQuad();
                float t;
                Vector2 normal;
                if (Contains(quad, origin))
                {
                    t = 0f;
                    normal = -dir;
                }
                else if (dir == Vector2.zero || !RayHitsQuad(quad, origin, dir, out t, out normal))
                {
                    continue;
                }
                if (t <= distance && t < bestT)
                {
                    bestT = t;
                    best = new RaycastHit2D
                    {
                        collider = c,
                        point = origin + dir * t,
                        normal = normal,
                        distance = t,
                        fraction = float.IsInfinity(distance) ? 0f : t / MathF.Max(distance, 1e-6f)
                    };
                }
            }
            return best;
        }

        private static float Cross(Vector2 a, Vector2 b) => a.x * b.y - a.y * b.x;

        internal static bool Contains(Vector2[] quad, Vector2 p)
        {
            bool? sign = null;
            for (int i = 0; i < quad.Length; i++)
            {
                float c = Cross(quad[(i + 1) % quad.Length] - quad[i], p - quad[i]);
                if (MathF.Abs(c) < 1e-6f)
                {
                    continue;
                }
                if (sign == null)
                {
                    sign = c > 0f;
                }
                else if (sign != c > 0f)
                {
                    return false;
                }
            }
            return sign != null || PointOnSegment(quad[0], quad[2], p) || PointOnSegment(quad[1], quad[3], p);
        }

        private static bool PointOnSegment(Vector2 a, Vector2 b, Vector2 p) => DistanceToSegment(a, b, p) < 1e-5f;

        private static float DistanceToSegment(Vector2 a, Vector2 b, Vector2 p)
        {
            Vector2 ab = b - a;
            float len = ab.sqrMagnitude;
            float t = len > 0f ? Mathf.Clamp01(Vector2.Dot(p - a, ab) / len) : 0f;
            return (a + ab * t - p).magnitude;
        }

        private static bool CircleTouches(Vector2[] quad, Vector2 center, float radius)
        {
            if (Contains(quad, center))
            {
                return true;
            }
            for (int i = 0; i < quad.Length; i++)
            {
                if (DistanceToSegment(quad[i], quad[(i + 1) % quad.Length], center) <= radius)
                {
                    return true;
                }
            }
            return false;
        }

        // How far apart (in world units) two shapes may be and still only touch: float rounding of their corners.
        private const float Touch = 1e-3f;

        internal static bool QuadsOverlap(Vector2[] a, Vector2[] b)
        {
            return !HasSeparatingAxis(a, b) && !HasSeparatingAxis(b, a);
        }

        private static bool HasSeparatingAxis(Vector2[] a, Vector2[] b)
        {
            for (int i = 0; i < a.Length; i++)
            {
                Vector2 edge = a[(i + 1) % a.Length] - a[i];
                if (edge.sqrMagnitude < 1e-12f)
                {
                    continue;
                }
                Vector2 axis = new Vector2(-edge.y, edge.x).normalized;
                float minA = float.MaxValue, maxA = float.MinValue, minB = float.MaxValue, maxB = float.MinValue;
                foreach (Vector2 p in a)
                {
                    float d = Vector2.Dot(p, axis);
                    minA = MathF.Min(minA, d);
                    maxA = MathF.Max(maxA, d);
                }
                foreach (Vector2 p in b)
                {
                    float d = Vector2.Dot(p, axis);
                    minB = MathF.Min(minB, d);
                    maxB = MathF.Max(maxB, d);
                }
                // Boxes that only touch (along an edge or at a corner) do not overlap, as in Unity.
                if (maxA <= minB + Touch || maxB <= minA + Touch)
                {
                    return true;
                }
            }
            return false;
        }

        private static bool RayHitsQuad(Vector2[] quad, Vector2 origin, Vector2 dir, out float tHit, out Vector2 normal)
        {
            tHit = float.PositiveInfinity;
            normal = Vector2.zero;
            for (int i = 0; i < quad.Length; i++)
            {
                Vector2 a = quad[i];
                Vector2 e = quad[(i + 1) % quad.Length] - a;
                float denom = Cross(dir, e);
                if (MathF.Abs(denom) < 1e-9f)
                {
                    continue;
                }
                float t = Cross(a - origin, e) / denom;
                float u = Cross(a - origin, dir) / denom;
                if (t >= 0f && u >= 0f && u <= 1f && t < tHit)
                {
                    tHit = t;
                    normal = new Vector2(e.y, -e.x).normalized;
                    if (Vector2.Dot(normal, dir) > 0f)
                    {
                        normal = -normal;
                    }
                }
            }
            return !float.IsPositiveInfinity(tHit);
        }
    }
}
