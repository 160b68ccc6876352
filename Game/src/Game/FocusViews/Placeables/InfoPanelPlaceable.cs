/*
 * Lets a board placeable become an info panel: when its board object loads, a subclass-built model
 * is bound to the object's InfoPanelView, and ConvertToInfoPanel hands the placeable to the info
 * panels controller before tearing down its board state.
 */
using Game.Context;
using Game.Hud.InGame.InfoPanel;
using Game.Placeables.Items;
using UnityEngine;

namespace Game.FocusViews.Placeables
{
	public abstract class InfoPanelPlaceable : AddressablePlaceable
	{
		public InfoPanelModel Model { get; private set; }

		protected abstract InfoPanelModel CreateModel();

		protected InfoPanelPlaceable(string address) : base(address, null) { }

		public virtual void ConvertToInfoPanel(InfoPanelModel.PanelLocation newLocation = InfoPanelModel.PanelLocation.Board)
		{
			Ctx.Deps.InfoPanelsController.ConvertPlaceable(this, newLocation);

			// The controller conversion runs first, while Model is still set, because
			// CleanReferences below nulls Model.
			Object.Destroy(BoardPlaceable.GetComponent<MovableBoardPlaceable>());
			CleanReferences();
			Ctx.Deps.PlaceableController.PlaceableDestroyed(this);
		}

		protected override void CleanReferences()
		{
			base.CleanReferences();
			Model = null;
		}

		protected override void OnBoardObjectLoaded(BoardPlaceable boardPlaceable)
		{
			base.OnBoardObjectLoaded(boardPlaceable);
			
			var model = CreateModel();

			// On either early return below, Model stays null.
			if (model == null)
			{
				Debug.LogWarning($"No model for boardPlaceable: {boardPlaceable}");
				return;
			}

			var infoPanelView = boardPlaceable.GetComponent<InfoPanelView>();
			if (infoPanelView == null)
			{
				Debug.Log($"InfoPanelPlaceable should have InfoPanelView component attached");
				return;
			}
			
			infoPanelView.Init(model);
			Model = model;
		}
	}
}
