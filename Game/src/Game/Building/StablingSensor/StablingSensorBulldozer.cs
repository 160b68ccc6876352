/*
 * Generic sensor bulldozing for stabling sensors, with nothing added.
 */
using Game.Building.Sensor;

namespace Game.Building.StablingSensor {

    public class StablingSensorBulldozer : SensorBulldozer<BoardStablingSensor, StablingSensorItem> {
        
    }
}
