/*
 * Opens a focus view for a shunting track that places one configuration placeable for the track at
 * the current interaction point in world space. It skips zooming to placeables, uses default
 * camera bounds and shows the standard focus bottom bar.
 */
using Game.Building.ShuntingTrack;
using Game.Context;
using Game.Hud.InGame.BottomBar;
using Game.Hud.InGame.BottomBar.Variants;
using Game.Placeables;
using UnityEngine;

namespace Game.FocusViews
{
    public class ShuntingTrackConfigurationFocusView : FocusView<ShuntingTrack>
    {
        private ShuntingTrackConfigurationPlaceable shuntingTrackConfigurationPlaceable;
        public override bool ZoomToPlaceables => false;
        /// <summary>
        /// A default Bounds has zero size at the origin.
        /// </summary>
        public override Bounds CameraBoundingBox => default;

        public override void PrepareView(PlaceableGroup placeableGroup)
        {
            shuntingTrackConfigurationPlaceable = new ShuntingTrackConfigurationPlaceable(Model);
            placeableGroup.Add(shuntingTrackConfigurationPlaceable,
                Ctx.Deps.InputController.GetInteractionPositionInWorldPoint());
        }

        public override BottomBarPlaceable DefaultBottomBarModel => new FocusBottomBarPlaceable();
    }
}
