/*
 * Station-visit indicator using the waypoint prefab, positioned at the centre of the visited
 * station's waypoint marker bounds, recomputed on every read.
 */
using Game.Schedule;
using Game.Railroad;
using UnityEngine;

namespace Game.Placeables.Items
{
    public class WaypointVisitIndicatorPlaceable : StationVisitIndicatorPlaceable
    {
        public WaypointVisitIndicatorPlaceable(StationVisit stationVisit, int ordinal) : base(stationVisit, ordinal, "Assets/Prefabs/Placeables/Focus Views/Waypoint Visit Indicator View.prefab")
        {
        }

        public override Vector3 CurrentPosition => stationVisit.Station.WaypointMarker.GetBounds().center;
    }
}
