/*
 * Declares saved per-node state that Load restores onto a node, resolving references through a
 * node repository. The thirteen union entries list every concrete state type that MessagePack may
 * write for this interface.
 */
using MessagePack;
using Game.Building.RelaySensor;
using Game.Building.RoutingSensor;
using Game.Building.ShuntingSensor;
using Game.Building.ShuntingTrack;
using Game.Building.StablingSensor;
using Game.Railroad.Sensor;

namespace Game.Railroad
{
    /// <summary>
    /// Union keys are stored in save data, so existing keys must keep their numbers and a new type
    /// needs an unused key.
    /// </summary>
    [Union(0,typeof(SavedNodeState))]
    [Union(1,typeof(SavedSemaphoreState))]
    [Union(2,typeof(SavedSwitchState))]
    [Union(3,typeof(SavedAutoSignalSensorState))]
    [Union(4,typeof(SavedArrivalSensorState))]
    [Union(5, typeof(SavedRoutingSensorState))]
    [Union(6,typeof(SavedConnectionState))]
    [Union(7,typeof(SavedCoachYardState))]
    [Union(8,typeof(SavedShuntingTrackState))]
    [Union(9,typeof(SavedStablingSensorState))]
    [Union(10,typeof(SavedRelaySensorState))]
    [Union(11,typeof(SavedShuntingSensorState))]
    [Union(12,typeof(SavedPlatformState))]
    public interface ISavedNodeState
    {
        Node StateHolder { get; }
        void Load(Node toNode, INodeRepository nodeRepository);
    }
}
