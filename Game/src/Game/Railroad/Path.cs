/*
 * Models a route from an origin semaphore to a destination connection as an ordered list of nodes.
 * It derives a length from the nodes, checks whether the route can be used right now, and saves or
 * restores itself through node references. Restoring returns the matching path the interlocking
 * already holds, not a new object.
 */
using System.Collections.Generic;
using System.Linq;
using Game.Context;
using Game.Train;
using Utils;

namespace Game.Railroad
{
    public class Path
    {
        public readonly Semaphore Origin;
        public readonly Connection Destination;
        public readonly Semaphore? NextSemaphore;
        public readonly List<Node> Route;
        public readonly float Length;
        public bool IsDefault = false;

        public Path(Semaphore origin, Connection destination, List<Node> route, Semaphore? nextSemaphore)
        {
            Origin = origin;
            Destination = destination;
            Route = route;
            NextSemaphore = nextSemaphore;

            // Length is the sum of connection lengths, plus 1 for each interior switch whose
            // neighbours are not at 180 degrees. For example, tracks of 10 and 5 joined by a
            // switch at a non-180 angle give 16.
            var length = Route.OfType<Connection>().Sum(track => track.Length);
            length += Route.Select((node, i) =>
            {
                if (i == 0)
                    return 0;
                if (i >= Route.Count - 1)
                    return 0;
                return node is Switch ? (node as Switch)!.Angle(Route[i - 1] as Connection, Route[i + 1] as Connection) == 180 ? 0 : 1 : 0;
            }).Sum();
            Length = length;
        }

        public bool CanUseForRouting(bool shunting, bool allowNonFreeNodes, bool allowInactiveNodes)
        {
            // Checks every node except the last, each against the node before it. The first node
            // is checked with no predecessor.
            for (int i = 0; i < Route.Count - 1; i++)
            {
                Node? reason = (i == 0 ? null : Route[i - 1]);
                if (!Route[i].CanEnter(reason, allowNonFreeNodes, allowInactiveNodes))
                    return false;
            }
            
            // The last node is checked only when not shunting. This needs at least two nodes in
            // the route.
            if (!shunting && !Route.Last().CanEnter(Route[Route.Count - 2], allowNonFreeNodes, allowInactiveNodes))
                return false;
            for (int i = 0; i < Route.Count; i++)
            {
                if (!Ctx.Deps.NodeRepository.Contains(Route[i]))
                    return false;
            }

            // A shunting route also needs a destination track that is neither Operational nor
            // Allocated. Every train on that track must be stopped, which holds when the track has
            // no trains.
            if (!shunting) return true;
            if (Destination is not Track destinationTrack)
                return false;

            var allocationState = destinationTrack.AllocationState;
            if (allocationState == Node.State.Operational || allocationState == Node.State.Allocated)
                return false;

            return destinationTrack.Trains.All(train => train.CurrentSpeed == 0 && train.TargetSpeed == 0);
        }

        public bool ContainsInSequence(Point point, Connection connection) =>
            new[] { Origin }.Concat(Route).SkipWhile(node => node != point).Skip(1).FirstOrDefault() == connection;

        private bool Equals(Path other)
        {
            return Equals(Origin, other.Origin) && Equals(Destination, other.Destination) && Route.SequenceEqual(other.Route);
        }

        public override bool Equals(object? obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != GetType()) return false;
            return Equals((Path)obj);
        }

        public override int GetHashCode()
        {
            // Hashes only the origin and destination. Equal paths share both, so equal paths still
            // hash the same.
            unchecked
            {
                return ((Origin != null ? Origin.GetHashCode() : 0) * 397) ^
                       (Destination != null ? Destination.GetHashCode() : 0);
            }
        }

        public override string ToString() => "Path " + Length;

        [System.Serializable]
        public class SavedPath
        {
            private readonly IReadOnlyList<SavedNodeReference> route;
            private bool isDefault;

            private SavedPath()
            {
            }

            public SavedPath(Path path)
            {
                // Saves each node by its name reference.
                route = path.Route.Select(node => new SavedNodeNameReference(node)).ToList();
                isDefault = path.IsDefault;
            }

            public Path? Load()
            {
                var loadedRoute = route.Select(node => node.GetNode()).ToList();
                // If any saved node no longer resolves, nothing is restored.
                if (!loadedRoute.All(ObjectUtils.NotNull))
                    return null;

                var origin = loadedRoute.First();
                var destination = loadedRoute.Last();
                
                // Makes sure the interlocking has searched the paths from the first saved node
                // before they are looked up.
                Ctx.Deps.Interlocking.EnsureKeyWithSearch(origin);
                var path = Ctx.Deps.Interlocking.PossiblePaths[origin].FirstOrDefault(path => path.Destination == destination && path.Route.SequenceEqual(loadedRoute));
                if (path == null)
                    return null;
                // Sets the flag on the interlocking's shared instance, so every holder of that
                // path sees the change.
                path.IsDefault = isDefault;

                return path;
            }
        }
    }
}
