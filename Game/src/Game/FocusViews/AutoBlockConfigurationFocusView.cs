/*
 * Shows an auto block's configuration in focus: PrepareView builds one configuration placeable for
 * the model and highlights the model's bending grid points as a path. The camera gets an empty
 * default Bounds and no zoom to placeables, and the bottom bar is a plain focus bar.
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
	public class AutoBlockConfigurationFocusView : FocusView<AutoBlock>
	{
		private AutoBlockConfigurationPlaceable AutoBlockConfigurationPlaceable;

		public override bool ZoomToPlaceables => false;

		public override Bounds CameraBoundingBox => new();

		public override void PrepareView(PlaceableGroup placeableGroup)
		{
			AutoBlockConfigurationPlaceable = new AutoBlockConfigurationPlaceable(Model);

			placeableGroup.Add(new PointsPathPlaceable(Model.BendingGridPoints, Ctx.Deps.Colors.HighlightedColor));
			// The configuration placeable is anchored at the world point where the interaction
			// happened, not at the block itself.
			placeableGroup.Add(AutoBlockConfigurationPlaceable, Ctx.Deps.InputController.GetInteractionPositionInWorldPoint());
		}
		
		public override BottomBarPlaceable DefaultBottomBarModel => new FocusBottomBarPlaceable();
	}
}
