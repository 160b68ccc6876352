/*
 * Canvas placeable for a train stop that hands its stop model to the TrainStop component once the
 * prefab has loaded.
 */
using Game.Placeables;
using Game.Placeables.Items;

namespace Game.FocusViews.Placeables {
	public class TrainStopPlaceable : AddressablePlaceable, IFocusViewCollisionDynamicPlaceable {
		public override bool UsingCanvas => true;
		private readonly TrainStop.IStopModel stopModel;

		public TrainStopPlaceable(TrainStop.IStopModel stopModel) : base("Assets/Prefabs/Placeables/Train Stop View.prefab") {
			this.stopModel = stopModel;
		}

		protected override void OnBoardObjectLoaded(BoardPlaceable boardPlaceable) {
			base.OnBoardObjectLoaded(boardPlaceable);

			// The loaded object is refreshed after it gets the model so it shows that model's
			// data.
			boardPlaceable.gameObject.GetComponentInChildren<TrainStop>().SetTrainStop(stopModel);
			boardPlaceable.Refresh();
		}
	}
}
