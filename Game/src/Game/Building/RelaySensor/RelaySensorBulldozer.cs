/*
 * Bulldozer for relay sensors, using the shared sensor bulldozer behavior.
 */
using Game.Building.Sensor;

namespace Game.Building.RelaySensor
{
	public class RelaySensorBulldozer : SensorBulldozer<BoardRelaySensor, RelaySensorItem>
	{
	}
}
