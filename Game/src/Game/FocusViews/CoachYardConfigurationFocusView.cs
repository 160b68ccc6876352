/*
 * Shows a coach yard's configuration in focus by marking the yard's entry node with a sprite and
 * adding a configuration placeable near the interaction point. The camera gets a default empty
 * Bounds and no zoom to placeables, and the bottom bar is a plain focus bar.
 */
using Game.Context;
using Game.FocusViews.Placeables;
using Game.FocusViews.Placeables.Configuration;
using Game.Hud.InGame.BottomBar;
using Game.Hud.InGame.BottomBar.Variants;
using Game.Hud.InGame.InfoPanel.Variants;
using Game.Placeables;
using Game.Railroad;
using UnityEngine;

namespace Game.FocusViews
{
	public class CoachYardConfigurationFocusView : FocusView<CoachYard>
	{
		public override bool ZoomToPlaceables => false;

		private CoachYardConfigurationPlaceable placeable;
		
		public override Bounds CameraBoundingBox => new();

		public override void PrepareView(PlaceableGroup placeableGroup)
		{
			placeable = new CoachYardConfigurationPlaceable(Model);

			placeableGroup.Add(new NodePointSpritePlaceable(Model.Entry));
			// The placeable is placed 96 units up the y axis from the interaction's world point,
			// not at the point itself.
			placeableGroup.Add(placeable, Ctx.Deps.InputController.GetInteractionPositionInWorldPoint() + new Vector3(0, 96));
		}

		public override BottomBarPlaceable DefaultBottomBarModel => new FocusBottomBarPlaceable();
	}
}
