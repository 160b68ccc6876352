/*
 * Focus view for a Semaphore that does not zoom to placeables and shows the focus variant of the
 * bottom bar. It queues a node-point sprite at the default position and then a configuration
 * placeable 96 units above the interaction point.
 */
using Game.FocusViews.Placeables;
using Game.FocusViews.Placeables.Configuration;
using Game.Hud.InGame.BottomBar;
using Game.Hud.InGame.BottomBar.Variants;
using Game.Railroad;
using UnityEngine;

namespace Game.FocusViews
{
    public class SemaphoreConfigurationFocusView : FocusView<Semaphore>
    {
        private SemaphoreConfigurationPlaceable placeable;

        public override bool ZoomToPlaceables => false;

        public override Bounds CameraBoundingBox => new Bounds();

        public override void PrepareView(PlaceableGroup placeableGroup)
        {
            placeable = new SemaphoreConfigurationPlaceable(Model);
            
            placeableGroup.Add(new NodePointSpritePlaceable(Model));
            // Queued after the sprite, so a Place pass spawns the sprite first.
            placeableGroup.Add(placeable, Context.Ctx.Deps.InputController.GetInteractionPositionInWorldPoint() + Vector3.up * 96);
        }

        public override BottomBarPlaceable DefaultBottomBarModel => new FocusBottomBarPlaceable();
    }
}
