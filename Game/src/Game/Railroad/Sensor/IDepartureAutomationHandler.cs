/*
 * Handles departure automation for a train, returning a bool result.
 */
using Game.Train;

namespace Game.Railroad.Sensor
{
    public interface IDepartureAutomationHandler
    {
        public bool TriggerDepartureAutomation(Train.Train train);
    }
}
