/*
 * Focus view for one waypoint. PrepareView adds a point sprite in the colour of the waypoint's
 * station and a configuration panel near the current interaction point. The camera does not zoom
 * to these placeables and gets an empty bounding box.
 */
using Game.Board;
using Game.Board.Build;
using Game.Building;
using Game.Building.Waypoint;
using Game.Context;
using Game.FocusViews.Placeables;
using Game.Hud.InGame;
using Game.Hud.InGame.BottomBar;
using Game.Hud.InGame.BottomBar.Variants;
using Game.Placeables;
using Game.Placeables.Items;
using UnityEngine;

namespace Game.FocusViews
{
    public class WaypointConfigurationFocusView : FocusView<Game.Building.Waypoint.Waypoint>
    {
        private WaypointConfigurationPlaceable waypointConfigurationPlaceable;

        public override bool ZoomToPlaceables => false;
        public override Bounds CameraBoundingBox => new Bounds();

        public override void PrepareView(PlaceableGroup placeableGroup)
        {
            placeableGroup.Add(new NodePointSpritePlaceable(Model, Colors.GetStationColor(Model.Station)));
            waypointConfigurationPlaceable = new WaypointConfigurationPlaceable(Model);
            // The panel is placed 96 world units above the point the player interacted with, so it
            // sits over that spot instead of covering it.
            placeableGroup.Add(waypointConfigurationPlaceable, Ctx.Deps.InputController.GetInteractionPositionInWorldPoint() + Vector3.up * 96);
        }

        public override BottomBarPlaceable DefaultBottomBarModel => new FocusBottomBarPlaceable();
    }
}
