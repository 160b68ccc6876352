/*
 * Focus view for a Platform that keeps the camera from zooming to placeables and adds one
 * configuration placeable 96 units above the current interaction point. The placeable is kept in a
 * property so other code can reach it after PrepareView.
 */
using Game.FocusViews.Placeables.Stations;
using Game.Hud.InGame.BottomBar;
using Game.Placeables;
using Game.Railroad;
using UnityEngine;

namespace Game.FocusViews
{
    public class PlatformsConfigurationFocusView: FocusView<Platform>
    {
        public override bool ZoomToPlaceables => false;

        public override Bounds CameraBoundingBox => new Bounds();
        
        public PlatformConfigurationPlaceable PlatformConfigurationPlaceable { get; private set; }
        
        public override void PrepareView(PlaceableGroup placeableGroup)
        {
            PlatformConfigurationPlaceable = new PlatformConfigurationPlaceable(Model);
            placeableGroup.Add(PlatformConfigurationPlaceable,
                Context.Ctx.Deps.InputController.GetInteractionPositionInWorldPoint() + new Vector3(0, 96, 0));
        }
    }
}
