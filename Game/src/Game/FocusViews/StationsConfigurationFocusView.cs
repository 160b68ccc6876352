/*
 * Opens a focus view for a station that places its configuration placeable at the station sign's
 * world position rather than at the pointer, and exposes that placeable publicly. Zooming to
 * placeables is off and camera bounds are default.
 */
using Game.Building;
using Game.FocusViews.Placeables.Stations;
using Game.Placeables;
using Game.Railroad;
using UnityEngine;

namespace Game.FocusViews
{
    public class StationsConfigurationFocusView : FocusView<Station>
    {
        public override bool ZoomToPlaceables => false;
        public override Bounds CameraBoundingBox => default;

        public StationConfigurationPlaceable StationConfigurationPlaceable { get; private set; }

        public override void PrepareView(PlaceableGroup placeableGroup)
        {
            StationConfigurationPlaceable = new StationConfigurationPlaceable(Model);
            placeableGroup.Add(StationConfigurationPlaceable,
                Model.StationSign.transform.position);
        }
    }
}
