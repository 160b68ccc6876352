/*
 * Keeps the catalogue of signal-to-signal train paths, grouped by origin, plus the chosen default
 * path for each origin and destination pair, and allocates, releases and queries them.
 * InterlockingBuilder fills the catalogue by depth-first search from semaphores, either for all of
 * them on a background task in Build or for a single origin on demand through EnsureKeyWithSearch.
 * After paths are added they are sorted shortest first and the stored defaults are re-matched to
 * the new Path objects by node name. CreatePath records the chosen path as default, marks its
 * nodes Allocated and sets switches and the origin's route, and the deallocation methods free
 * nodes forward along a route until an occupied one. SavedInterlocking saves and restores only the
 * defaults.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Controller;
using Game.Context;
using Utils;

namespace Game.Railroad
{
    public class Interlocking : AbstractController, IInterlocking
    {
        /// <summary>
        /// Nested dictionary of origins and destinations of paths.
        /// </summary>
        private readonly Dictionary<Node, List<Path>> possiblePaths = new Dictionary<Node, List<Path>>();
        
        /// <summary>
        /// Chosen path per origin and destination pair; GetPathFrom tries it before any other path
        /// for that pair.
        /// </summary>
        private readonly TwoKeysDictionary<Node, Path> defaultPaths = new TwoKeysDictionary<Node, Path>();

        public Dictionary<Node, List<Path>> PossiblePaths => possiblePaths;

        /// <summary>
        /// Set by Build while the background search runs and cleared once its results are added.
        /// </summary>
        public bool RebuildInFlight { get; set; }

        public void MatchDefaultPaths()
        {
            // Copied first because the dictionary is cleared before the loop.
            List<Path> oldDefaults = defaultPaths.ToList();
            defaultPaths.Clear();
            foreach (Path defaultPath in oldDefaults)
            {
                // After a rebuild the old paths refer to replaced node objects, so each node is
                // looked up again by name.
                var refreshedRoute = defaultPath.Route.Select(node => Ctx.Deps.NodeRepository.GetNodeByName(node.Name)).ToList();
                // A default whose route contains a node that no longer exists is dropped.
                if (!refreshedRoute.All(ObjectUtils.NotNull))
                {
                    continue;
                }
                var origin = refreshedRoute.First();
                if (!possiblePaths.ContainsKey(origin))
                {
                    continue;
                }
                // Only a newly built path with exactly the same node sequence inherits the default
                // flag; if none exists the default is lost.
                var trainPath = possiblePaths[origin].FirstOrDefault(p => p.Route.SequenceEqual(refreshedRoute));
                if (trainPath != null)
                {
                    trainPath.IsDefault = true;
                    defaultPaths.Add(trainPath.Origin, trainPath.Destination, trainPath);
                }
            }
        }
        
        /// <summary>
        /// The default paths as their routes' node names, sorted, so two peers can compare them.
        /// </summary>
        public string GetDefaultPathsDigest()
        {
            // Each route becomes names joined by ">" and the routes are sorted with ordinal
            // comparison and joined by ";", e.g. "A>B>C;D>E", giving the same text regardless of
            // culture or dictionary order.
            return string.Join(";", defaultPaths.Select(path => string.Join(">", path.Route.Select(node => node.Name)))
                .OrderBy(route => route, System.StringComparer.Ordinal));
        }

        public IEnumerable<Path> GetPossiblePaths(Semaphore origin, bool shunting = false, bool allowNonFreeNodes = false, bool allowInactiveNodes = false)
        {
            // May run a path search for this origin on first use.
            EnsureKeyWithSearch(origin);
            return possiblePaths[origin].Where(path => path.Origin == origin 
                                                        && path.CanUseForRouting(shunting, allowNonFreeNodes, allowInactiveNodes));
        }

        public IEnumerable<Path> GetPossiblePaths(Semaphore origin, Connection destination, bool shunting, bool allowNonFreeNodes = false, bool allowInactiveNodes = false)
        {
            return GetPossiblePaths(origin, shunting, allowNonFreeNodes, allowInactiveNodes).Where(path => path.Destination == destination);
        }

        public IEnumerable<Connection> GetPossibleDestinations(Semaphore origin, bool shunting = false, bool allowNonFreeNodes = false, bool allowInactiveNodes = false)
        {
            return GetPossiblePaths(origin, shunting, allowNonFreeNodes, allowInactiveNodes).Select(path => path.Destination).Distinct();
        }

        public IEnumerable<Path> GetPathsTo(Semaphore destination)
        {
            // Scans all origins' lists for paths whose next signal is the given semaphore.
            return possiblePaths.Values.SelectMany(list => list).Where(path => path.NextSemaphore != null && path.NextSemaphore.Equals(destination));
        }

        public Path GetPathFrom(Semaphore origin, Node destination, bool shunting, bool allowNonFreeNodes = false)
        {
            if (origin == null || destination == null)
            {
                return null;
            }
            EnsureKeyWithSearch(origin);
            // The default path wins when usable; otherwise the first usable path in list order is
            // returned, which after sorting is the shortest one; inactive nodes are never allowed
            // here.
            if (defaultPaths.Contains(origin, destination))
            {
                Path path = defaultPaths.Get(origin, destination);
                if (path.CanUseForRouting(shunting, allowNonFreeNodes, false))
                {
                    return path;
                }
            }
            foreach (Path path in possiblePaths[origin])
            {
                if (path.Destination == destination && path.CanUseForRouting(shunting, allowNonFreeNodes, false))
                {
                    return path;
                }
            }
            return null;
        }

        public Path CreatePath(Semaphore origin, Connection destination, bool shunting = false)
        {
            var path = GetPathFrom(origin, destination, shunting);
            return CreatePath(path, shunting);
        }

        public Path CreatePath(Path path, bool shunting)
        {
            if (path == null)
            {
                return null;
            }
            // Checked again with non-free and inactive nodes disallowed, whatever the caller
            // passed to GetPathFrom.
            if (!path.CanUseForRouting(shunting, false, false))
            {
                return null;
            }
            // The path is recorded as default before its nodes are allocated.
            RegisterOverride(path);
            AllocatePath(path);
            path.Origin.CurrentRouteTo = path.Destination;
            if (shunting)
            {
                // In shunting the destination track is marked Shunting, replacing the Allocated
                // state AllocatePath gave it.
                Track destinationTrack = path.Destination as Track;
                destinationTrack.AllocationState = Node.State.Shunting;
                destinationTrack.UpdateShunting();
            }
            
            return path;
        }

        private static void AllocatePath(Path path)
        {
            for (int i = 0; i < path.Route.Count; i++)
            {
                Node node = path.Route[i];
                // Every node, including the origin and destination, becomes Allocated.
                node.AllocationState = Node.State.Allocated;

                switch (node)
                {
                    case Switch switchNode:
                        // Routes start with a semaphore and alternate connections and points, so a
                        // switch always has a preceding connection.
                        Node origin = path.Route[i - 1];
                        // A switch at the end of the route joins its incoming connection to the
                        // destination.
                        Node next = i + 1 >= path.Route.Count ? path.Destination : path.Route[i + 1];
                        switchNode.SetConnected((Connection)origin, (Connection)next);
                        break;
                    // The origin at index 0 is skipped; a signal further on that does not face the
                    // incoming connection stops acting and its board view is redrawn.
                    case Semaphore semaphore when i != 0:
                        var previousNode = path.Route[i - 1];
                        if (!semaphore.IsActingFrom((Connection) previousNode))
                        {
                            semaphore.IsActing = false;
                            semaphore.BoardSemaphore.Refresh();
                        }
                        break;
                }
            }
        }

        public Path DeallocatePath(Semaphore semaphore)
        {
            if (!semaphore.IsActing)
            {
                return null;
            }
            // The route up to the next signal; freeing stops at its first occupied node.
            List<Node> path = semaphore.PathToNextSemaphore();
            bool allNodesFree = DeallocateNodes(path);
            // Nothing could be freed because the first node is occupied, so no path is reported.
            if (allNodesFree)
            {
                return null;
            }
            // Reports the whole route to the next signal, ending at its last connection, with no
            // next semaphore.
            return new Path(semaphore, path.OfType<Connection>().Last(), path, null);
        }

        public void DeallocateFromConnection(Connection from, Point towards)
        {
            Semaphore towardsSemaphore = towards as Semaphore;
            // A signal that acts from the connection we come from guards that direction, so
            // nothing beyond it is released.
            if (towardsSemaphore != null && towardsSemaphore.ActingFrom == from)
            {
                return;
            }
            // Keeps the leading run of nodes that are Allocated or are non-acting semaphores.
            var toDeallocate = towards
                .PathToNextSemaphore(from)
                .TakeWhile((node, idx) => node is Semaphore semaphore && !semaphore.IsActing || node.AllocationState == Node.State.Allocated)
                .ToList();
            // Stop at a switch that contains the required path part in its selection (regardless of whether it is the current switch selection)
            toDeallocate = toDeallocate.TakeWhile((node, idx) => !(node is Switch switchNode) || switchNode.Connected.Contains(idx == 0 ? from : toDeallocate[idx - 1])).ToList();
            DeallocateNodes(toDeallocate);
        }

        /// <summary>
        /// Deallocates all nodes in given <paramref name="path"/> up until a node that is still occupied.
        /// </summary>
        /// <param name="path"></param>
        /// <returns>true if <paramref name="path"/> contained no node before the first occupied one
        /// </returns>
        private static bool DeallocateNodes(IEnumerable<Node> path)
        {
            // Collects the prefix of the path before the first Occupied node.
            var toDeallocate = new List<Node>();
            foreach (var node in path)
            {
                if (node.AllocationState == Node.State.Occupied)
                {
                    break;
                }
                toDeallocate.Add(node);
            }

            // True means no node could be freed.
            if (toDeallocate.Count == 0)
            {
                return true;
            }
                
            toDeallocate = toDeallocate.Where(node => node.AllocationState != Node.State.Occupied).ToList();
            
            // Allocated and Free nodes end up Free; nodes in other states, such as Shunting, are
            // left as they are.
            toDeallocate.Where(node => node.AllocationState == Node.State.Allocated || node.AllocationState == Node.State.Free)
                        .ForEach(node => node.AllocationState = Node.State.Free);
            
            // A shunting track still holding exactly one train becomes Occupied and refreshes its
            // shunting state.
            toDeallocate.OfType<Track>()
                         .Where(track => track.AllocationState == Node.State.Shunting && track.Trains.Count == 1)
                         .ForEach(track =>
                                  {
                                      track.AllocationState = Node.State.Occupied;
                                      track.UpdateShunting();
                                  });

            return false;
        }

        private void RegisterOverride(Path path)
        {
            // Looks up the current choice for a normal train; if it is already this path, the
            // defaults stay unchanged.
            Path defaultPath = GetPathFrom(path.Origin, path.Destination, false);
            if (path == defaultPath)
            {
                return;
            }
            // Clears the flag on every path for the pair, then marks only this one.
            possiblePaths[path.Origin].Where(p => p.Destination == path.Destination)
                .ForEach(p => p.IsDefault = false);
            defaultPaths.Add(path.Origin, path.Destination, path);
            path.IsDefault = true;
        }

        private void EnsureKey(Node origin)
        {
            if (possiblePaths.ContainsKey(origin))
            {
                return;
            }
            // Gives the origin an empty list so lookups on it are valid.
            possiblePaths[origin] = new List<Path>();
        }

        public void EnsureKeyWithSearch(Node origin)
        {
            if (possiblePaths.ContainsKey(origin))
            {
                return;
            }
            // Only semaphores are searched; any other node, or a semaphore with no paths found,
            // gets an empty list, so the search is not repeated on later calls.
            if (origin is Semaphore semaphore)
            {
                new InterlockingBuilder().AddPathsFrom(semaphore);
                if (possiblePaths.ContainsKey(origin))
                {
                    SortPaths(possiblePaths[origin]);
                    return;
                }
            }
            EnsureKey(origin);
        }

        public void AddPath(Path path)
        {
            EnsureKey(path.Origin);
            // Appends without checking for an equal path already in the list.
            possiblePaths[path.Origin].Add(path);
        }

        public void SortPaths()
        {
            foreach (List<Path> paths in possiblePaths.Values)
            {
                SortPaths(paths);
            }
        }

        private void SortPaths(List<Path> paths)
        {
            // Math.Sign turns the length difference into a comparer result, e.g. lengths 12.5 and
            // 30 give -1, so shorter paths come first.
            paths.Sort((p1, p2) => Math.Sign(p1.Length - p2.Length));
        }
        
        public void Clear()
        {
            // Default paths are kept, so MatchDefaultPaths can re-apply them after a rebuild.
            possiblePaths.Clear();
        }

        public bool AreStationsConnected(Station station1, Station station2)
        {
            // Breadth-first search over signals reachable from station1; the visited set keeps
            // loops from repeating work.
            HashSet<Semaphore> visitedSemaphores = new HashSet<Semaphore>();
            Queue<Semaphore> toDo = new Queue<Semaphore>();
            // Starts from every semaphore at an end of any of station1's tracks.
            station1.Tracks.Values.SelectMany(track => track.EndPoints).OfType<Semaphore>().ForEach(semaphore => toDo.Enqueue(semaphore));
            while (toDo.Count > 0)
            {
                var semaphore = toDo.Dequeue();
                if (!visitedSemaphores.Add(semaphore))
                {
                    continue;
                }
                // Non-free nodes are allowed, so current traffic does not affect the answer.
                foreach (var path in GetPossiblePaths(semaphore, false, true, false))
                {
                    Connection destination = path.Destination;
                    // Found when a path ends on a track whose platform belongs to station2.
                    if (destination is Track destinationTrack && destinationTrack.Platform?.Station == station2)
                    {
                        return true;
                    }
                    // Otherwise the signals at either end of the destination are searched next.
                    if (destination.EndPoints[0] is Semaphore semaphore0)
                    {
                        toDo.Enqueue(semaphore0);
                    }
                    if (destination.EndPoints[1] is Semaphore semaphore1)
                    {
                        toDo.Enqueue(semaphore1);
                    }
                }
            }
            return false;
        }

        [Serializable]
        public class SavedInterlocking
        {
            /// <summary>
            /// Only defaults are saved; the possible paths come from the builder.
            /// </summary>
            private readonly List<Path.SavedPath> defaultPaths;

            private SavedInterlocking()
            {
            }

            public SavedInterlocking(Interlocking interlocking)
            {
                defaultPaths = interlocking.defaultPaths.Select(path => new Path.SavedPath(path)).ToList();
            }
            
            public void Load(Interlocking interlocking)
            {
                // Saved paths that fail to load, or that were not default, are skipped.
                defaultPaths.Select(path => path.Load()).Where(ObjectUtils.NotNull)
                        .Where(path => path.IsDefault)
                        .ForEach(path => interlocking.defaultPaths.Add(path.Origin, path.Destination, path));
            }
        }
    }

    public class InterlockingBuilder
    {
        private List<Path> FindPaths()
        {
            var paths = new List<Path>();
            
            var semaphores = Ctx.Deps.NodeRepository.GetSemaphores();
            foreach (var semaphore in semaphores)
            {
                // Standby semaphores are skipped by the full build, but AddPathsFrom still
                // searches one when asked directly.
                if (semaphore.Type == Semaphore.SemaphoreType.Standby)
                {
                    continue;
                }

                paths.AddRange(FindPathsFrom(semaphore));
            }

            return paths;
        }

        public void AddPathsFrom(Semaphore semaphore)
        {
            AddPaths(FindPathsFrom(semaphore));
        }
        
        private List<Path> FindPathsFrom(Semaphore origin)
        {
            // A semaphore that acts from no connection has no paths.
            if (origin.ActingFrom == null)
            {
                return new List<Path>();
            }
            // The search starts along the connection the semaphore gives after ActingFrom, heading
            // to that connection's far point.
            var incomingConnection = origin.GetNextInPath(origin.ActingFrom);
            if (incomingConnection == null)
            {
                return new List<Path>();
            }
            var point = incomingConnection.OppositePoint(origin);
            var route = new List<Node> {origin};
            // The origin is marked on route so the search never returns through it.
            var pointsEnRoute = new HashSet<Point> {origin};
            var result = new List<Path>();
            DepthFirstSearch(incomingConnection, point, route, pointsEnRoute, result);
            return result;
        }

        public System.Threading.Tasks.Task Build()
        {
            // Clears only the possible paths; defaults survive for re-matching.
            Ctx.Deps.Interlocking.Clear();
            Ctx.Deps.Interlocking.RebuildInFlight = true;
            // The search runs on the thread pool; adding the results runs on the caller's
            // synchronization context, which must exist when Build is called.
            return System.Threading.Tasks.Task.Run(FindPaths).ContinueWith(pathFindingTask =>
                                                                           {
                                                                               AddPaths(pathFindingTask.Result);
                                                                               Ctx.Deps.Interlocking.RebuildInFlight = false;
                                                                           }, System.Threading.Tasks.TaskScheduler.FromCurrentSynchronizationContext());
        }

        /**
         * Performs a depth-first search from a node containing Semaphore
         */
        private void DepthFirstSearch(Connection incomingConnection, Point point, IList<Node> route, ISet<Point> pointsEnRoute, List<Path> result)
        {
            // Both checks use the connection the search arrived on.
            var destinationForRouting = point.IsDestinationForRouting(incomingConnection);
            var bfsTerminal = point.IsBfsTerminal(incomingConnection);
            
            // The route alternates connections and points; the path is recorded before the point
            // is added, so its last node is the destination connection.
            route.Add(incomingConnection);
            if (destinationForRouting)
            {
                AddPath(route, point, result);
            }
            route.Add(point);
            pointsEnRoute.Add(point);

            // A terminal point ends this branch, though a path to it may already have been
            // recorded.
            if (!bfsTerminal)
            {
                foreach (var connection in point.GetDirections(incomingConnection))
                {
                    if (connection == null) continue;
                
                    var oppositePoint = connection.OppositePoint(point);

                    // Unattached ends and points already on the current route are skipped, which
                    // prevents cycles.
                    if (oppositePoint == null || pointsEnRoute.Contains(oppositePoint)) continue;
                
                    DepthFirstSearch(connection, oppositePoint, route, pointsEnRoute, result);
                }
            }

            // Backtracks by removing the point and its incoming connection, restoring route and
            // pointsEnRoute to their state on entry.
            pointsEnRoute.Remove(point);
            route.RemoveAt(route.Count - 1);
            route.RemoveAt(route.Count - 1);
        }

        private void AddPath(IList<Node> route, Point searchEndPoint, List<Path> result)
        {
            // Copied because route keeps changing as the search continues.
            var routeCopy = new List<Node>(route);
            var path = new Path((Semaphore) routeCopy.First(),
                                (Connection) routeCopy.Last(),
                                routeCopy,
                                searchEndPoint as Semaphore);
            result.Add(path);
        }

        private void AddPaths(List<Path> paths)
        {
            // Snapshot of origins present before adding; paths for an origin already filled, e.g.
            // by an on-demand search during a rebuild, are not added again.
            HashSet<Node> existingOrigins = new HashSet<Node>(Ctx.Deps.Interlocking.PossiblePaths.Keys);
            foreach (var path in paths)
            {
                if (!existingOrigins.Contains(path.Origin))
                {
                    Ctx.Deps.Interlocking.AddPath(path);
                }
            }

            // Sorting and default matching cover every origin, not only the new ones.
            Ctx.Deps.Interlocking.SortPaths();
            Ctx.Deps.Interlocking.MatchDefaultPaths();

            // Listeners are notified on the next frame, after the catalogue is complete.
            Ctx.Deps.EventManager.TriggerInterlockingChangedInNextFrame();
        }
    }
}
