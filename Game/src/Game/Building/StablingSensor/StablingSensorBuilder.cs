/*
 * Builds stabling sensors by tying the model, board view and item types together, and allows
 * placement only on tracks inside a station.
 */
using Game.Building.Sensor;
using Game.Context;
using Game.Railroad;

namespace Game.Building.StablingSensor {
	public class StablingSensorBuilder : TrackAccessoryBuilder<StablingSensor, BoardStablingSensor, StablingSensorItem> {
		protected override bool BuildableInStation => true;
		protected override bool BuildableOutsideStation => false;
        protected override TrackAccessory.AccessoryType AccessoryType => TrackAccessory.AccessoryType.StablingSensor;
	}
}
