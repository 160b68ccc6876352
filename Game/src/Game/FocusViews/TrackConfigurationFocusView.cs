/*
 * Opens a focus view for a track that draws the track's bending grid points as a highlighted path
 * and places the configuration placeable near the pointer. The view uses default camera bounds, no
 * zoom to placeables and the standard focus bottom bar.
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
    public class TrackConfigurationFocusView : FocusView<Track>
    {
        TrackConfigurationPlaceable TrackConfigurationPlaceable;
        public override bool ZoomToPlaceables => false;
        public override Bounds CameraBoundingBox => default;

        public override void PrepareView(PlaceableGroup placeableGroup)
        {
            TrackConfigurationPlaceable = new TrackConfigurationPlaceable(Model);
            placeableGroup.Add(
                new PointsPathPlaceable(Model.BendingGridPoints, Ctx.Deps.Colors.HighlightedColor, 70, 18));
            // The placeable sits 96 world units above the interaction point on the y axis instead
            // of directly on it.
            placeableGroup.Add(TrackConfigurationPlaceable,
                Ctx.Deps.InputController.GetInteractionPositionInWorldPoint() + new Vector3(0, 96, 0));
        }

        public override BottomBarPlaceable DefaultBottomBarModel => new FocusBottomBarPlaceable();
    }
}
