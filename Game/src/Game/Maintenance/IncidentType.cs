/*
 * Defines a flags enum of random incident categories and, in Game.Railroad, the MessagePack union
 * interface for saved rail-network objects. Each saved type is tagged with a fixed integer key
 * from 1 through 26, which MessagePack writes with the object so that it can pick the concrete
 * type when reading the data back. Create turns loaded data into an IModelObject.
 */
using System;
using Game.Building;
using Game.Building.Office;
using Game.Building.PerpetualCircuit;
using Game.Building.RelaySensor;
using Game.Building.RoutingSensor;
using Game.Building.ShuntingCircuit;
using Game.Building.ShuntingSensor;
using Game.Building.ShuntingTrack;
using Game.Building.StablingSensor;
using Game.Building.Waypoint;
using Game.Railroad.Sensor;
using MessagePack;
using Serilog;

namespace Game.Maintenance
{
  /// <summary>
  /// Each category has its own bit, so values combine with | and are tested with &amp;; for
  /// example, Weather | TrainBreakdown is 1 + 8 = 9.
  /// </summary>
  [Flags]
  public enum RandomIncidentTypes
  {
    None = 0,
    Weather = 1 << 0,
    Electrical = 1 << 1,
    LateArrivals = 1 << 2,
    TrainBreakdown = 1 << 3,
    /// <summary>
    /// All is the union of the four bits, which is 15, and it is written out explicitly, so a new
    /// category is only part of All if it is added here too.
    /// </summary>
    All = Weather | Electrical | LateArrivals | TrainBreakdown
  }
}

namespace Game.Railroad
{
  /// <summary>
  /// Union keys are written into the serialized data, so an existing key must keep mapping to the
  /// same type, and a new saved type needs a key that is not yet used. Otherwise, data written
  /// earlier is read back as the wrong type.
  /// </summary>
  [Union(1, typeof(CoachYard.SavedRailNetworkData))]
  [Union(2, typeof(AutoBlock.SavedRailNetworkData))]
  [Union(3, typeof(CoachYardEntry.SavedRailNetworkData))]
  [Union(4, typeof(Semaphore.SavedRailNetworkData))]
  [Union(5, typeof(Sink.SavedRailNetworkData))]
  [Union(6, typeof(SinkEntry.SavedRailNetworkData))]
  [Union(7, typeof(Switch.SavedRailNetworkData))]
  [Union(8, typeof(Track.SavedRailNetworkData))]
  [Union(9, typeof(TrackAccessoryContainer.SavedRailNetworkData))]
  [Union(10, typeof(TrackEnd.SavedRailNetworkData))]
  [Union(11, typeof(Tunnel.SavedRailNetworkData))]
  [Union(12, typeof(TunnelPortal.SavedRailNetworkData))]
  [Union(13, typeof(ArrivalSensor.SavedRailNetworkData))]
  [Union(14, typeof(DepartureSensor.SavedRailNetworkData))]
  [Union(15, typeof(RoutingSensor.SavedRailNetworkData))]
  [Union(16, typeof(ShuntingTrack.SavedRailNetworkData))]
  [Union(17, typeof(StablingSensor.SavedRailNetworkData))]
  [Union(18, typeof(RelaySensor.SavedRailNetworkData))]
  [Union(19, typeof(ShuntingSensor.SavedRailNetworkData))]
  [Union(20, typeof(Platform.SavedRailNetworkData))]
  [Union(21, typeof(OfficeNetworkDataWrapper))]
  [Union(22, typeof(ShuntingCircuit.SavedShuntingCircuit))]
  [Union(23, typeof(PerpetualCircuit.SavedPerpetualCircuit))]
  [Union(24, typeof(MaintenanceDepot.SavedRailNetworkData))]
  [Union(25, typeof(MaintenanceDepotEntry.SavedRailNetworkData))]
  [Union(26, typeof(Waypoint.SavedRailNetworkData))]
  public interface ISavedModelObjectData
  {
    /// <summary>
    /// Turns the deserialized data back into a model object.
    /// </summary>
    IModelObject Create();
  }
}
