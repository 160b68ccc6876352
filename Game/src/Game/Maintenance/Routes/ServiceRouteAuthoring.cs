/*
 * Helpers for authoring service routes on the track graph. The frontier methods walk outward from
 * a depot outlet, a signal, the end of a terminal path, or a sink platform. They follow track with
 * exactly one onward connection until they meet the first signal that is acting from the
 * connection just walked, and they return that signal only if it is an auto signal. Dead ends,
 * switches, revisited connections and non-auto signals instead set an error message and, in most
 * cases, the point where the walk stopped. The cell helpers map connections to grid cells stored
 * in steps and back, and MatchPreferredPath finds the interlocking path that fits a stored cell
 * sequence.
 */
using System.Collections.Generic;
using System.Linq;
using Game.Context;
using Game.Railroad;
using UnityEngine;

namespace Game.Maintenance.Routes
{
    public static class ServiceRouteAuthoring
    {
        /// <summary>
        /// Same as the three-argument overload but discards the failure point.
        /// </summary>
        public static Semaphore FirstAutoSignalFromDepot(MaintenanceDepot depot, out string error)
        {
            return FirstAutoSignalFromDepot(depot, out error, out _);
        }

        public static Semaphore FirstAutoSignalFromDepot(MaintenanceDepot depot, out string error,
                                                         out Point failurePoint)
        {
            error = null;
            failurePoint = null;
            if (depot == null)
            {
                error = "No depot.";
                return null;
            }
            // The walk starts on Outlet with Entry as the point already passed, so OppositePoint
            // yields the outlet's far end.
            var exit = depot.Entry;
            var outlet = depot.Outlet;
            if (exit == null || outlet == null)
            {
                error = $"Depot '{depot.DepotName}' has no outlet track.";
                return null;
            }

            Connection connection = outlet;
            Point cameFrom = exit;
            var visited = new HashSet<Connection>();
            // If the walk revisits a connection, visited.Add returns false and the loop ends with
            // the generic error below.
            while (connection != null && visited.Add(connection))
            {
                var far = connection.OppositePoint(cameFrom);
                if (far == null)
                {
                    error = "Outlet leads nowhere (dead end at the depot exit).";
                    failurePoint = cameFrom;
                    return null;
                }

                // A signal counts only when it is acting from the connection just traversed; a
                // signal facing the other way is passed like any other point.
                if (far is Semaphore sema && sema.IsActingFrom(connection))
                {
                    if (sema.Type == Semaphore.SemaphoreType.Auto)
                        return sema;
                    error = $"The first signal out of depot '{depot.DepotName}' is not an auto signal — " +
                            $"place an auto signal governing the depot exit.";
                    failurePoint = sema;
                    return null;
                }

                // Exactly one onward connection keeps the walk going. None is a dead end, and more
                // than one is a switch the walk cannot choose between, so both stop with the far
                // point as failurePoint.
                var onwards = far.GetDirections(connection).Where(c => c != null).ToList();
                if (onwards.Count == 0)
                {
                    error = $"No auto signal is reachable from depot '{depot.DepotName}' before a " +
                            $"dead end — place an auto signal governing the depot exit.";
                    failurePoint = far;
                    return null;
                }
                if (onwards.Count > 1)
                {
                    error = $"A switch diverts the route before any auto signal out of depot " +
                            $"'{depot.DepotName}' — place an auto signal governing the depot exit " +
                            $"(before the switch).";
                    failurePoint = far;
                    return null;
                }
                cameFrom = far;
                connection = onwards[0];
            }

            // Reached when the connection becomes null or the walk loops back on itself.
            error = $"No auto signal is reachable from depot '{depot.DepotName}'.";
            failurePoint = cameFrom;
            return null;
        }

        /// <summary>
        /// Asks the interlocking for a path from the frontier to the destination and returns that
        /// path's NextSemaphore. It returns null when either argument, the interlocking or the path
        /// is missing.
        /// </summary>
        public static Semaphore NextFrontierAfter(Semaphore frontier, Connection destination)
        {
            if (frontier == null || destination == null)
                return null;
            var route = Ctx.Deps.Interlocking?.GetPathFrom(frontier, destination, false, false);
            return route?.NextSemaphore;
        }

        public static Semaphore ReverseFrontierAfter(Semaphore frontier,
                                                     out string error, out Point failurePoint)
        {
            error = null;
            failurePoint = null;
            if (frontier == null)
            {
                error = "No frontier to reverse from.";
                return null;
            }
            // Starting on ActingFrom with the signal itself as cameFrom makes the first
            // OppositePoint the far end away from the signal.
            var current = frontier.ActingFrom;
            if (current == null)
            {
                error = "Cannot reverse here — the signal has no connection in front of it.";
                failurePoint = frontier;
                return null;
            }
            return WalkToReverseAutoSignal(current, frontier, out error, out failurePoint);
        }

        public static Semaphore ReverseFrontierAtTerminal(Path terminalPath,
                                                          out string error, out Point failurePoint)
        {
            error = null;
            failurePoint = null;
            var current = terminalPath?.Destination;
            if (current == null)
            {
                error = "No terminal path to reverse at.";
                return null;
            }
            var route = terminalPath.Route;
            // The point before the last route entry is taken as the point where the path entered
            // its destination; a route shorter than two entries fails here with failurePoint left
            // null.
            var point = route != null && route.Count >= 2 ? route[route.Count - 2] as Point : null;
            if (point == null)
            {
                error = "Cannot reverse here — the terminal path has no entry point.";
                return null;
            }
            // Using the end opposite the entry point as cameFrom makes the walk head back toward
            // the entry point, which reverses the direction of travel.
            Point cameFrom = current.OppositePoint(point);
            return WalkToReverseAutoSignal(current, cameFrom, out error, out failurePoint);
        }

        public static Semaphore InwardAutoSignalFromSinkPlatform(Track platform,
                                                                 out string error, out Point failurePoint)
        {
            error = null;
            failurePoint = null;
            if (platform == null)
            {
                error = "No platform to enter from.";
                return null;
            }
            SinkEntry sink = null;
            // Only the first SinkEntry end point is used. The walk then starts on the platform
            // with the sink as cameFrom, so it heads inward away from the sink.
            foreach (var endPoint in platform.EndPoints)
            {
                if (endPoint is SinkEntry se)
                {
                    sink = se;
                    break;
                }
            }
            if (sink == null)
            {
                error = $"Platform '{platform.Name}' has no sink end point.";
                return null;
            }
            return WalkToReverseAutoSignal(platform, sink, out error, out failurePoint);
        }

        public static List<Semaphore> InwardFrontiersOfStation(Station station)
        {
            var result = new List<Semaphore>();
            if (station == null)
                return result;
            // Tracks are visited in key order, so the result follows that order. Platforms without
            // a sink are skipped and their errors are discarded. A signal shared by several
            // platforms is added only once.
            foreach (var kvp in station.Tracks.OrderBy(p => p.Key))
            {
                var track = kvp.Value;
                if (track == null || !track.HasSink)
                    continue;
                var sig = InwardAutoSignalFromSinkPlatform(track, out _, out _);
                if (sig != null && !result.Contains(sig))
                    result.Add(sig);
            }
            return result;
        }

        /// <summary>
        /// Follows the same walk rules as FirstAutoSignalFromDepot, with messages phrased for the
        /// reverse direction.
        /// </summary>
        private static Semaphore WalkToReverseAutoSignal(Connection current, Point cameFrom,
                                                         out string error, out Point failurePoint)
        {
            error = null;
            failurePoint = null;
            var visited = new HashSet<Connection>();
            while (current != null && visited.Add(current))
            {
                var far = current.OppositePoint(cameFrom);
                if (far == null)
                {
                    error = "Reverse leads nowhere (dead end behind the loco).";
                    failurePoint = cameFrom;
                    return null;
                }

                if (far is Semaphore sema && sema.IsActingFrom(current))
                {
                    if (sema.Type == Semaphore.SemaphoreType.Auto)
                        return sema;
                    error = "The first signal after reversing is not an auto signal — place an " +
                            "auto signal governing the reverse direction.";
                    failurePoint = sema;
                    return null;
                }

                var onwards = far.GetDirections(current).Where(c => c != null).ToList();
                if (onwards.Count == 0)
                {
                    error = "No auto signal is reachable after reversing before a dead end.";
                    failurePoint = far;
                    return null;
                }
                if (onwards.Count > 1)
                {
                    error = "A switch diverts the route after reversing before any auto signal — " +
                            "place an auto signal governing the reverse direction (before the switch).";
                    failurePoint = far;
                    return null;
                }
                cameFrom = far;
                current = onwards[0];
            }

            error = "No auto signal is reachable after reversing.";
            failurePoint = cameFrom;
            return null;
        }

        /// <summary>
        /// Takes the midpoint of the first two end point grid points, so at least two are required;
        /// ends (2,3) and (4,3) give (3,3).
        /// </summary>
        public static Vector2 DestinationCell(Connection connection)
        {
            var ends = connection.EndPointGridPoints;
            return (ends[0] + ends[1]) * 0.5f;
        }

        /// <summary>
        /// A coach yard maps to its entry grid point, which ResolveDestinationCell checks first, so
        /// the yard comes back from that cell.
        /// </summary>
        public static Vector2 RobustDestinationCell(Connection connection)
        {
            if (connection is CoachYard yard && yard.Entry != null)
                return yard.Entry.GridPoint;
            return InteriorCellOf(connection);
        }

        /// <summary>
        /// A coach yard whose entry sits on the cell takes priority over whatever connection
        /// GetConnectionAt reports there.
        /// </summary>
        public static Connection ResolveDestinationCell(INodeRepository nodeRepository, Vector2 cell)
        {
            if (nodeRepository == null)
                return null;
            var yards = nodeRepository.GetCoachYards();
            if (yards != null)
                foreach (var yard in yards)
                {
                    if (yard?.Entry != null && yard.Entry.GridPoint == cell)
                        return yard;
                }
            return nodeRepository.GetConnectionAt(cell);
        }

        /// <summary>
        /// Returns one cell per Connection in route order and skips non-connection nodes, which is
        /// the index-by-index layout MatchPreferredPath expects. A null path or route gives an
        /// empty list.
        /// </summary>
        public static List<Vector2> PathCellsOf(Path path)
        {
            var cells = new List<Vector2>();
            if (path?.Route == null)
                return cells;
            foreach (var node in path.Route)
            {
                if (node is Connection conn)
                    cells.Add(InteriorCellOf(conn));
            }
            return cells;
        }

        /// <summary>
        /// Looks for a cell that the repository maps back to this same connection. It tries grid
        /// points other than the two bending end points first, then midpoints between consecutive
        /// grid points. If neither matches, it uses the first interior candidate it saw, and
        /// failing that the end point midpoint. Connections without a bending line use the midpoint
        /// directly.
        /// </summary>
        private static Vector2 InteriorCellOf(Connection connection)
        {
            var line = (connection as IBendingConnection)?.BendingLine;
            if (line == null || line.BendingGridPoints == null || line.BendingGridPoints.Count == 0)
                return DestinationCell(connection);

            var all = line.AllGridPoints;
            var ep0 = line.BendingGridPoints[0];
            var ep1 = line.BendingGridPoints[line.BendingGridPoints.Count - 1];
            var fallback = DestinationCell(connection);
            bool sawInterior = false;
            INodeRepository repo = Ctx.Deps.NodeRepository;

            foreach (var g in all)
            {
                if (g == ep0 || g == ep1)
                    continue;
                if (!sawInterior)
                {
                    fallback = g;
                    sawInterior = true;
                }
                if (repo != null && repo.GetConnectionAt(g) == connection)
                    return g;
            }

            // Each probe is the midpoint between neighbouring grid points; for example, (1,1) and
            // (2,1) give (1.5,1).
            for (int i = 0; i + 1 < all.Count; i++)
            {
                var probe = (all[i] + all[i + 1]) * 0.5f;
                if (!sawInterior)
                {
                    fallback = probe;
                    sawInterior = true;
                }
                if (repo != null && repo.GetConnectionAt(probe) == connection)
                    return probe;
            }

            return fallback;
        }

        /// <summary>
        /// Returns the first candidate path whose connection count equals the number of cells and
        /// whose connection at each index is the one GetConnectionAt finds at the cell with that
        /// index. It returns null when inputs, the interlocking or the repository are missing, or
        /// when no candidate matches.
        /// </summary>
        public static Path MatchPreferredPath(Semaphore from, Connection dest, IReadOnlyList<Vector2> cells)
        {
            if (from == null || dest == null || cells == null || cells.Count == 0)
                return null;
            var interlocking = Ctx.Deps.Interlocking;
            INodeRepository repo = Ctx.Deps.NodeRepository;
            if (interlocking == null || repo == null)
                return null;

            var possible = interlocking.GetPossiblePaths(from, dest, false, true, false);

            foreach (var path in possible)
            {
                if (path?.Route == null)
                    continue;
                var conns = path.Route.OfType<Connection>().ToList();
                if (conns.Count != cells.Count)
                    continue;

                bool match = true;
                for (int i = 0; i < conns.Count; i++)
                {
                    if (repo.GetConnectionAt(cells[i]) != conns[i])
                    {
                        match = false;
                        break;
                    }
                }
                if (match)
                    return path;
            }
            return null;
        }
    }
}
