using Game.Board.Build;
using Game.Context;
using Game.Railroad;
using Game.Schedule;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using static Game.Topology.TopologySearch<System.Collections.Generic.List<UnityEngine.Vector2>>;

namespace Game.Topology {
    public class RouteOnTopologySearch {
        private readonly List<StationVisit> waypoints;

        public RouteOnTopologySearch(List<StationVisit> waypoints) {
            this.waypoints = waypoints;
        }

        /// <summary>
        /// Turns station visits into rail segments. Each consecutive pair of stations is routed
        /// through the topology repository, and every hop of that routing becomes one
        /// platform-to-platform segment. If any pair has no route, the result is null.
        /// </summary>
        public List<RouteSegment> Search(int speedKmph) {
            List<RouteSegment> railRoute = new List<RouteSegment>();
            for (int i = 1; i < waypoints.Count; i++) {
                Station origin = waypoints[i - 1].Station;
                Station destination = waypoints[i].Station;
                var routing = Ctx.Deps.TopologyRepository.DetermineRouting(origin, destination, null, true);
                if (routing == null || routing.Route.Count == 0)
                    return null;

                for (var j = 0; j < routing.Route.Count; j++) {
                    // At each station the platform comes from an active track first, then from the
                    // lowest key.
                    Platform platformStart = origin.Tracks.OrderByDescending(pair => pair.Value.Active)
                        .ThenBy(pair => pair.Key).First().Value.Platform;
                    Station nextStation = routing.Route[j];
                    Platform platformEnd = nextStation.Tracks.OrderByDescending(pair => pair.Value.Active)
                        .ThenBy(pair => pair.Key).First().Value.Platform;
                    // The topology distance is scaled by 1000 and half of each platform's
                    // connection length is added. The time divides by the speed and multiplies by
                    // 3.6, so 1000 at 60 km/h gives 60 seconds.
                    float length = routing.RouteDistances[j] * 1000 + platformStart.Connection.PlatformConnection.Length / 2f + platformEnd.Connection.PlatformConnection.Length / 2f;
                    var time = TimeSpan.FromSeconds(length / speedKmph * 3.6f);

                    railRoute.Add(new RouteSegment(platformStart, platformEnd, length, time, null));
                    // Moving origin forward makes the next hop start at the station this hop
                    // reached.
                    origin = nextStation;
                }
            }

            return railRoute;
        }
    }
}
