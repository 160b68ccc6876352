/*
 * Board marker for a routing sensor, using the same +29 offset as departure sensors. Configuring
 * opens the routing sensor view, so the sensor must be a RoutingSensor.
 */
using Game.Building.RoutingSensor.FocusView;
using Game.Context;
using Game.FocusViews.ArrivalSensor;
using Game.Railroad;
using Game.Railroad.Sensor;
using UnityEngine;

namespace Game.Board.Sensor
{
    public class BoardRoutingSensor : BoardAutoSignalSensor
    {
        public override float SensorYOffset => 29;

        public override bool OnConfigureAction()
        {
            Ctx.Deps.FocusViewController.ShowView(new RoutingSensorConfigurationFocusView(), (Building.RoutingSensor.RoutingSensor) AutoSignalSensor);
            return true;
        }
    }
}
