/*
 * Opens a focus view for a tunnel that draws the tunnel's bending grid points as a highlighted
 * path and places the tunnel configuration placeable at the interaction point. It uses default
 * camera bounds, no zoom to placeables and the standard focus bottom bar.
 */
using Game.Context;
using Game.FocusViews.Placeables;
using Game.FocusViews.Placeables.Configuration;
using Game.Hud.InGame.BottomBar;
using Game.Hud.InGame.BottomBar.Variants;
using Game.Placeables;
using Game.Railroad;
using UnityEngine;

namespace Game.FocusViews
{
    public class TunnelConfigurationFocusView : FocusView<Tunnel>
    {
        TunnelConfigurationPlaceable TunnelConfigurationPlaceable;
        public override bool ZoomToPlaceables => false;
        public override Bounds CameraBoundingBox => default;

        public override void PrepareView(PlaceableGroup placeableGroup)
        {
            TunnelConfigurationPlaceable = new TunnelConfigurationPlaceable(Model);
            placeableGroup.Add(new PointsPathPlaceable(Model.BendingGridPoints, Ctx.Deps.Colors.HighlightedColor, 70, 18));
            placeableGroup.Add(TunnelConfigurationPlaceable, Ctx.Deps.InputController.GetInteractionPositionInWorldPoint());
        }

        public override BottomBarPlaceable DefaultBottomBarModel => new FocusBottomBarPlaceable();
    }
}
