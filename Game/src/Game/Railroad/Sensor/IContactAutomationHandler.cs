/*
 * Handles contact automation for a train; ExecutionOrder gives each handler an ordering value.
 */
using Game.Train;

namespace Game.Railroad.Sensor
{
    public interface IContactAutomationHandler
    {
        int ExecutionOrder { get; }
        public bool TriggerContactAutomation(Train.Train train);
    }
}
