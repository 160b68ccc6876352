#nullable enable

using System.Collections.Generic;
using System.Linq;
using Game.Railroad;

namespace Game.Building.Waypoint {
    using Track = Game.Railroad.Track;

    /// <summary>
    /// Construction worker for building waypoints via the generic track accessory pipeline.
    /// Builds create a backing one-track Station + Waypoint pair inside the chosen accessory's
    /// container; demolition relies on the standard Sensor path.
    /// </summary>
    public class WaypointBuilder : Sensor.TrackAccessoryBuilder<Game.Building.Waypoint.Waypoint, BoardWaypoint, WaypointItem> {
        protected override bool BuildableInStation => false;

        protected override bool BuildableOutsideStation => true;

        protected override Railroad.TrackAccessory.AccessoryType AccessoryType =>
            Railroad.TrackAccessory.AccessoryType.Waypoint;

        /// <summary>
        /// Runs the base topology checks first; a failure there is returned unchanged, so the
        /// waypoint-specific rules below only narrow an otherwise buildable point.
        /// </summary>
        protected override void EvaluatePointTopology(out bool canBuild, out Utils.CachedLocalizedString buildingMessage) {
            base.EvaluatePointTopology(out canBuild, out buildingMessage);

            if (!canBuild) {
                return;
            }

            // Waypoints attach only to plain track; any other expanded node, including no node at
            // all, is rejected with the topology message.
            if (ExpandedNode is not Railroad.Track track) {
                canBuild = false;
                buildingMessage = CantBuildByTopologyMessage;
                return;
            }

            // A track already assigned as a station platform cannot also host a waypoint.
            if (track.IsAssignedAsPlatform) {
                canBuild = false;
                buildingMessage = LsPointImpossible;
                return;
            }

            // Disallow placing a second waypoint accessory on the same track.
            var alreadyHasWaypoint = track.TrackAccessoryContainers.Values.Any(container =>
                container.TrackAccessories.Any(accessory => accessory is Game.Building.Waypoint.Waypoint));
            if (alreadyHasWaypoint) {
                canBuild = false;
                buildingMessage = Deps.LocalizationController.LsAlreadyBuilt;
                return;
            }

            // When reusing an inventory item we already own a station, so skip the
            // global waypoint-station name cap.
            var initialWaypoint = initializedWith as Game.Building.Waypoint.Waypoint;
            // A fresh station is needed only when there is no carried-over station, so only then
            // must a free waypoint char exist; 0 means none is left.
            if (initialWaypoint == null || initialWaypoint.Station == null) {
                var nextChar = Deps.StationRepository.GetNextChar();
                if (nextChar == 0) {
                    canBuild = false;
                    buildingMessage = CantBuildByTopologyMessage;
                }
            }
        }

        /// <summary>
        /// The accessory is built by the base first, so the container's connection is already set
        /// when the backing station is attached.
        /// </summary>
        protected override Game.Building.Waypoint.Waypoint BuildInTrackAccessoryContainer(TrackAccessoryContainer container) {
            var waypoint = base.BuildInTrackAccessoryContainer(container);
            this.CreateBackingStation(waypoint, container.Connection as Game.Railroad.Track);
            return waypoint;
        }

        /// <summary>
        /// Reuses the station carried over from a demolished waypoint when we have one,
        /// moving it onto slot 1 of the new track. Otherwise creates a fresh station.
        /// </summary>
        private void CreateBackingStation(Game.Building.Waypoint.Waypoint waypoint, Track? track) {
            // Moves the carried-over station onto this track under slot 1, dropping its old slot
            // so the station keeps a single track.
            var initialWaypoint = initializedWith as Game.Building.Waypoint.Waypoint;
            if (initialWaypoint != null && initialWaypoint.Station != null) {
                var station = initialWaypoint.Station;
                station.Tracks.Remove(initialWaypoint.StationNumber);
                station.Tracks[1] = track!;
                waypoint.StationNumber = 1;
                waypoint.Station = station;
                return;
            }

            // New waypoint stations are flagged as waypoints, can't be initial, don't auto-accept
            // and start with colour index -1.
            var newStation = new Station(this.NextFreeStationName(), Deps.StationRepository.GetNextChar()) {
                IsWaypoint = true,
                MayBeInitial = false,
                Weights = new(),
                AutoAccept = false,
                StationColorIndex = -1,
            };
            // Slot 1 is the only track of a waypoint station; the waypoint's StationNumber must
            // match it.
            newStation.Tracks[1] = track!;
            Deps.StationRepository.AddStation(newStation);
            waypoint.StationNumber = 1;
            waypoint.Station = newStation;
        }

        /// <summary>
        /// Returns the first unused "Waypoint N" name counting from 1, e.g. with "Waypoint 1" and
        /// "Waypoint 2" taken it returns "Waypoint 3". The loop ends only once a free name turns
        /// up.
        /// </summary>
        private string NextFreeStationName() {
            var i = 1;
            while (true) {
                var candidate = "Waypoint " + i;
                if (!Deps.StationRepository.ContainStation(candidate)) {
                    return candidate;
                }
                i++;
            }
        }

    }
}
