/*
 * A waypoint is a platform tied to a station and a station number. Saving records both; loading
 * restores them, stores the owning track under that number in the station's Tracks and copies the
 * track's Active flag. Static helpers report whether any contract or live train schedule refers to
 * a station. Irreversible bulldozing unregisters the node if it is still present, removes its
 * track entry, raises the platform-bulldozed event, drops the station from every routing sensor's
 * routes and removes the station.
 */
using UnityEngine;
using Game.Context;
using Game.Railroad;
using Game.Contract;
using Game.Building.RoutingSensor;
using Game.Train;
using System;
using System.Collections.Generic;
using Game.Schedule;
using System.Linq;
using Game.Board;
using Utils;

namespace Game.Building.Waypoint
{
    using Platform = Game.Railroad.Platform;
    using Track = Game.Railroad.Track;

    public class Waypoint : Platform
    {
        public bool IsWaypointMarker => true;

        public override string GetNamePrefix()
        {
            return "Waypoint";
        }

        /// <summary>
        /// True when a contract or a train schedule references <paramref name="station"/>.
        /// </summary>
        public static bool IsReferencedBySchedules(Station station)
        {
            if (station == null) return false;
            // Contracts are checked first, and trains are only scanned when no related contract
            // exists.
            if (WaypointConfigurationPlaceable.RelatedContractsOf(Ctx.Deps.ContractController.Contracts, station).Any())
                return true;
            return IsReferencedByTrainSchedules(Ctx.Deps.TrainRepository.Trains, station);
        }

        /// <summary>
        /// True when one of the given trains has the station in its scheduled visits.
        /// </summary>
        public static bool IsReferencedByTrainSchedules(IEnumerable<Train.Train> trains, Station station)
        {
            if (station == null || trains == null) return false;
            // Disposed trains and trains with no scheduled visits never count as references.
            return trains.Any(train => !train.Disposed
                && train.ScheduledVisits != null
                && train.ScheduledVisits.Any(visit => visit.Station == station));
        }

        [Serializable]
        public class SavedRailNetworkData : TrackAccessory.SavedRailNetworkData<Waypoint>
        {

            SavedStationReference station;
            int stationNumber;

            SavedRailNetworkData() { }

            public SavedRailNetworkData(Waypoint waypoint) : base(waypoint)
            {
                station = new SavedStationReference(waypoint.Station);
                stationNumber = waypoint.StationNumber;
            }

            public override Node Create()
            {
                // The loaded waypoint starts without a board waypoint.
                return new Waypoint(gridPoint);
            }

            public override void LinkPass2(Waypoint point)
            {
                base.LinkPass2(point);

                // After the base link pass, the track is the connection the point belongs to; the
                // indexer replaces any track already stored under the same station number.
                Track track = point.BelongsTo.Connection as Track;

                point.Station = station.Load();
                point.StationNumber = stationNumber;
                point.Station.Tracks[stationNumber] = track;
                point.Active = track.Active;
            }
        }

        public override ISavedRailNetworkData GetSavedRailNetworkData()
        {
            return new SavedRailNetworkData(this);
        }

        public override ISavedNodeState GetSavedState()
        {
            return new SavedWaypointState(this);
        }

        public Waypoint(Vector2 gridPoint, BoardWaypoint boardWaypoint = null) : base(gridPoint)
        {
            BoardNode = boardWaypoint;
        }

        public override void OnBulldozedIrreversibly()
        {
            // The bulldozer has normally removed the node already (GameBoard.RemoveTrackAccessory),
            // and RemoveNode throws for an unknown node.
            if (Ctx.Deps.NodeRepository.Contains(this))
                Ctx.Deps.NodeRepository.RemoveNode(this);
            // Without a station, only the node removal happens; otherwise the track entry and
            // event come before the routing cleanup and the station's removal.
            if (Station == null) return;

            Station.Tracks.Remove(StationNumber);
            Ctx.Deps.EventManager.TriggerPlatformBulldozed(this);

            foreach (RoutingSensor.RoutingSensor routingSensor in Ctx.Deps.NodeRepository.GetNodes().OfType<RoutingSensor.RoutingSensor>())
                routingSensor.RemoveRoute(Station);

            Ctx.Deps.StationRepository.RemoveStation(Station);
        }
    }
}
