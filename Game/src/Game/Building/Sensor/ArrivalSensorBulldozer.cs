/*
 * Reuses the generic sensor bulldozer for arrival sensors and adds no behaviour.
 */
using Game.Board.Sensor;
using Game.Railroad.Sensor;

namespace Game.Building.Sensor
{
    public class ArrivalSensorBulldozer : SensorBulldozer<BoardArrivalSensor, ArrivalSensorItem>
    {
    }
}
