/*
 * Handles arrival automation for a train, returning a bool result.
 */
using Game.Train;

namespace Game.Railroad.Sensor
{
    public interface IArrivalAutomationHandler
    {
        public bool TriggerArrivalAutomation(Train.Train train);
    }
}
