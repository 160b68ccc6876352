/*
 * Board marker for a departure sensor, offset 29 units the opposite way from arrival sensors.
 * Configuring it opens the routing sensor view with the sensor cast to DepartureSensor.
 */
using Game.Building.RoutingSensor;
using Game.Building.RoutingSensor.FocusView;
using Game.Context;
using Game.Railroad;
using Game.Railroad.Sensor;

namespace Game.Board.Sensor
{
    public class BoardDepartureSensor : BoardAutoSignalSensor
    {

        public override float SensorYOffset => 29;

        public override bool OnConfigureAction()
        {
            Ctx.Deps.FocusViewController.ShowView<Building.RoutingSensor.RoutingSensor>(new RoutingSensorConfigurationFocusView(), (DepartureSensor) AutoSignalSensor);
            return true;
        }
    }
}
