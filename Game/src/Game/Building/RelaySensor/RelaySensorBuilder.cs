/*
 * Builds relay sensors as track accessories, only outside stations.
 */
using Game.Building.Sensor;
using Game.Railroad;

namespace Game.Building.RelaySensor
{
	public class RelaySensorBuilder : TrackAccessoryBuilder<RelaySensor, BoardRelaySensor, RelaySensorItem>
	{
		protected override bool BuildableInStation => false;
		protected override bool BuildableOutsideStation => true;

		protected override TrackAccessory.AccessoryType AccessoryType => TrackAccessory.AccessoryType.RelaySensor;
	}
}
