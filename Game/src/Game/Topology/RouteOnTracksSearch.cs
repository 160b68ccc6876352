/*
 * Finds the quickest track route that visits a list of station visits in order, using a
 * Dijkstra-style search ordered by whole seconds of travel time. It starts from the first
 * waypoint's platform, or from every platform of that station. It expands along bending
 * connections at a speed capped by both the train and the track. It stops at the first dequeued
 * platform whose chain of predecessors matches every waypoint. ProcessDestinationReached walks
 * that chain back and cuts it into one RouteSegment per pair of consecutive platforms.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Railroad;
using Game.Schedule;
using UnityEngine;
using Utils;

namespace Game.Topology {
    public class RouteOnTracksSearch {
        private readonly List<StationVisit> waypoints;

        /// <summary>
        /// States whose travel time exceeds ten hours are dropped when dequeued.
        /// </summary>
        private TimeSpan SearchLimit => TimeSpan.FromHours(10);

        public RouteOnTracksSearch(List<StationVisit> waypoints) {
            this.waypoints = waypoints;
        }

        public List<RouteSegment> Search(int maxSpeedKmph = int.MaxValue) {
            var waypointsList = new List<Platform>();
            if (waypoints.First().Platform != null) {
                waypointsList.Add(waypoints.First().Platform.Platform);
            } else {
                waypointsList.AddRange(waypoints.First().Station.Tracks
                    .OrderBy(t => t.Key).Select(t => t.Value.Platform));
            }
            
            
            // A single waypoint needs no travel: the result is one segment with only a From
            // platform, zero length and no path.
            if (waypoints.Count == 1) {
                return new List<RouteSegment>() {
                    new RouteSegment(waypointsList.First(), null, 0, TimeSpan.Zero, null)
                };
            }
            
            var visited = new HashSet<VisitedPoint>();
            var toDo = new PriorityQueue<VisitedPoint>();
            
            foreach (var waypoint in waypointsList) {
                if (waypoint == null) continue;
                var point = new VisitedPoint(waypoint, null, 0, 0, TimeSpan.Zero, null);
                toDo.Add(point, 0);
            }

            while (!toDo.IsEmpty()) {
                var visitedPoint = toDo.Dequeue();
                // VisitedPoint equality ignores time. Once a state has been dequeued at its
                // cheapest time, dearer copies of it are discarded here.
                if (visitedPoint.TravelTime > SearchLimit || visited.Contains(visitedPoint)) continue;
                
                visited.Add(visitedPoint);
                
                if (visitedPoint.Point is Platform platform) {
                    // The match is checked before expanding, so the search ends at the first
                    // matching platform in travel-time order.
                    if (MatchingSequence(visitedPoint)) {
                        return ProcessDestinationReached(visitedPoint);
                    }
                    
                    // A platform's own bending connection can be left through either of its end
                    // points.
                    if (platform.Connection.PlatformConnection is IBendingConnection) {
                        foreach (var nextPoint in platform.Connection.PlatformConnection.EndPoints) {
                            Enqueue(nextPoint, platform.Connection.PlatformConnection);
                        }
                    }
                }
                
                foreach (var connection in visitedPoint.Point.Connections) {
                    // At a switch, a connection is skipped if its azimuth from the switch lies
                    // within 90 degrees of the arriving line's azimuth there, as given by
                    // AzimuthAt with false.
                    if (visitedPoint.Point is Switch && 
                        MathUtils.SmallerAngleDifference(connection.AzimuthFrom(visitedPoint.Point), visitedPoint.VisitedThrough.AzimuthAt(visitedPoint.Point.GridPoint, false)) <= 90) 
                        continue;
                    if (connection is not IBendingConnection) continue;

                    // A connection assigned as a platform leads to its Platform node. Its edge
                    // length then comes from the sub line, not from connection.Length.
                    if (connection is IPlatformConnection pc && pc.IsAssignedAsPlatform) {
                        Enqueue(pc.Platform, connection);
                    } else {
                        var nextPoint = connection.OppositePoint(visitedPoint.Point);
                        Enqueue(nextPoint, connection, connection.Length);
                    }
                }

                void Enqueue(Point nextPoint, Connection connection, float? length = null) {
                    if (nextPoint == null) return;
                    if (connection is not IBendingConnection bc) return;
                    
                    var visitedThrough = bc.BendingLine.SubLine(visitedPoint.Point.GridPoint, nextPoint.GridPoint);

                    var edgeLength = length ?? visitedThrough.Length;
                    // Dividing by 3.6 turns km/h into per-second units. For example, 72 km/h gives
                    // 20, so an edge of 500 on track allowing 30 takes 25 seconds. The default
                    // maximum leaves only the track limit.
                    var speed = Math.Min(maxSpeedKmph / 3.6f, connection.MaxSpeed);
                    var edgeTime = TimeSpan.FromSeconds(edgeLength / speed);
                    var edgeVertex = new VisitedPoint(
                        nextPoint,
                        visitedPoint,
                        SectionIdx(visitedPoint),
                        visitedPoint.Distance + edgeLength,
                        visitedPoint.TravelTime + edgeTime,
                        visitedThrough
                    );
                
                    // The priority is truncated to whole seconds, so edges that differ by less
                    // than a second can tie.
                    toDo.Add(edgeVertex, edgeVertex.IntTravelTime);
                }
            }

            return null;
        }

        /// <summary>
        /// Walks back from the destination, matching waypoints from last to first and passing over
        /// any platform that does not match the waypoint being sought. For waypoints A and B and a
        /// chain B, X, A read back from the end: B matches index 1, X matches nothing, A matches
        /// index 0, and the index drops below zero.
        /// </summary>
        bool MatchingSequence(VisitedPoint destination) {
            var waypointIndex = waypoints.Count - 1;
            for (var current = destination; current != null; current = current.VisitedFrom) {
                if (current.Point is not Platform pf) continue;
                var platform = pf.Connection;

                if (PlatformMatchesWaypoint(platform, waypointIndex)) waypointIndex--;
                    
                if (waypointIndex < 0) return true;
            }

            return false;
        }

        bool PlatformMatchesWaypoint(IPlatformConnection platform, int idx) {
            var waypoint = waypoints[idx];
            
            // A visit with no chosen platform accepts any assigned platform of its station;
            // otherwise only the same platform connection matches.
            if (waypoints[idx].Platform == null) {
                return (platform.IsAssignedAsPlatform && platform.Platform.Station == waypoint.Station);
            } else {
                return platform == waypoint.Platform.PlatformConnection;
            }
        }

        List<RouteSegment> ProcessDestinationReached(VisitedPoint destination) {
            var route = new List<RouteSegment>();
            
            var destPlatform = (Platform) destination.Point;
            // Entries collected here hold distance and time accumulated from the start, and the
            // destination entry has no path.
            route.Add(new RouteSegment(null, destPlatform, destination.Distance, destination.TravelTime, null));
            
            var currentPath = new List<Vector2>(destination.VisitedThrough.AllGridPoints);
            for (var current = destination.VisitedFrom; current != null; current = current.VisitedFrom) {
                if (current.Point is Platform previousPlatform) {
                    // The grid points gathered since the later platform are reversed and stored on
                    // this earlier platform, and collection restarts.
                    currentPath.Reverse();
                    route.Add(new RouteSegment(null, previousPlatform, current.Distance, current.TravelTime, currentPath));
                    currentPath = new List<Vector2>();
                }

                if (current.VisitedThrough != null) {
                    currentPath = BendingLine.JoinGridPoints(currentPath, current.VisitedThrough.AllGridPoints);
                }
            }
            
            route.Reverse();

            // Consecutive entries become segments by difference. Entries at 0/0 s, 300/20 s and
            // 800/50 s give segments of 300 in 20 s and 500 in 30 s, and each segment takes the
            // earlier entry's path.
            return route
                .Zip(route.Skip(1), (from, to) => new RouteSegment(from.To, to.To, to.Length - from.Length, 
                    to.TravelTime - from.TravelTime, from.Path)) 
                .ToList();
        }

        private int SectionIdx(VisitedPoint visitedPoint) {
            // The stage rises only when the predecessor is a platform matching the waypoint at the
            // current stage, either as the exact platform or, when none is set, by station.
            if (visitedPoint.Point is not Platform platform) return visitedPoint.SectionIdx;

            var waypoint = waypoints[visitedPoint.SectionIdx];
            
            if (waypoint.Platform != null && platform == waypoint.Platform.Platform) {
                return visitedPoint.SectionIdx + 1;
            }
            if (waypoint.Platform == null && platform.Station == waypoint.Station) {
                return visitedPoint.SectionIdx + 1;
            }
            
            return visitedPoint.SectionIdx;
        }

        class VisitedPoint {
            public Point Point { get; }
            public VisitedPoint VisitedFrom { get; }
            
            public int SectionIdx { get; } 
            public TimeSpan TravelTime { get; }
            public float Distance { get; }
            
            public BendingLine VisitedThrough { get; }
            
            public int IntTravelTime => (int) TravelTime.TotalSeconds;
            
            public VisitedPoint(Point point, VisitedPoint visitedFrom, int sectionIdx, float distance, TimeSpan travelTime, BendingLine visitedThrough) {
                Point = point;
                VisitedFrom = visitedFrom;
                SectionIdx = sectionIdx;
                TravelTime = travelTime;
                Distance = distance;
                VisitedThrough = visitedThrough;
            }
            
            /// <summary>
            /// Equality uses the point, the predecessor's point and the section index, the same
            /// fields GetHashCode combines.
            /// </summary>
            public override bool Equals(object obj)
            {
                if (obj == null) return false;
                if (ReferenceEquals(this, obj)) return true;
                if (obj.GetType() != GetType()) return false;
                var other = (VisitedPoint) obj;
                
                return Point == other.Point &&
                       VisitedFrom.Point == other.VisitedFrom.Point &&
                       SectionIdx == other.SectionIdx;
            }

            public override int GetHashCode() {
                return HashCode.Combine(Point, VisitedFrom?.Point, SectionIdx);
            }
        }
    }
    
    public readonly struct RouteSegment {
        public readonly Platform From;
        public readonly Platform To;
        public readonly float Length;
        public readonly TimeSpan TravelTime;
        public readonly List<Vector2> Path;

        public RouteSegment(Platform from, Platform to, float length, TimeSpan travelTime, List<Vector2> path) {
            To = to;
            From = from;
            Length = length;
            TravelTime = travelTime;
            Path = path;
        }
    }

}
