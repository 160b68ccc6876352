/*
 * Configures the generic track accessory builder for arrival sensors. They can be placed only
 * outside stations, and each one built is tagged with the arrival sensor type.
 */
using Game.Board.Sensor;
using Game.Railroad;
using Game.Railroad.Sensor;

namespace Game.Building.Sensor 
{
    public class ArrivalSensorBuilder : TrackAccessoryBuilder<ArrivalSensor, BoardArrivalSensor, ArrivalSensorItem>
    {
        protected override bool BuildableInStation => false;
        protected override bool BuildableOutsideStation => true;
        protected override TrackAccessory.AccessoryType AccessoryType => TrackAccessory.AccessoryType.ArrivalSensor;
    }
}
