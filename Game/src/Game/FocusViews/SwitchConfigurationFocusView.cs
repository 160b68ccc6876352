/*
 * Opens a focus view for a switch that places a switch configuration placeable at the interaction
 * point. When the switch has a board representation, it first adds a highlighted path along the
 * board track line's world positions. The standard focus bottom bar is used.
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
    public class SwitchConfigurationFocusView : FocusView<Switch>
    {
        private SwitchConfigurationPlaceable placeable;
        public override bool ZoomToPlaceables => false;
        public override Bounds CameraBoundingBox => default;

        public override void PrepareView(PlaceableGroup placeableGroup)
        {
            placeable = new SwitchConfigurationPlaceable(Model);
            // Switches without a board representation get only the configuration placeable, with
            // no highlighted line.
            if (Model.BoardSwitch != null)
            {
                placeableGroup.Add(new PointsPathPlaceable(Model.BoardSwitch.BoardTrackLine.GetWorldPositions(),
                    Ctx.Deps.Colors.HighlightedColor, 70, 18));
            }

            placeableGroup.Add(placeable, Ctx.Deps.InputController.GetInteractionPositionInWorldPoint());
        }

        public override BottomBarPlaceable DefaultBottomBarModel => new FocusBottomBarPlaceable();
    }
}
