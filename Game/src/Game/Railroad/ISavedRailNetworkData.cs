/*
 * Declares serialized rail network entries, one type per node kind, used to rebuild the network.
 * Create returns a new Node, while Link and AfterLinked each take a node back; their names imply
 * the order Create, then Link, then AfterLinked.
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
	/// Keys run from 1 to 20 and are written into save data, so they must stay fixed and unique.
	/// </summary>
	[Union(1,typeof(CoachYard.SavedRailNetworkData))]
	[Union(2,typeof(AutoBlock.SavedRailNetworkData))]
	[Union(3,typeof(CoachYardEntry.SavedRailNetworkData))]
	[Union(4,typeof(Semaphore.SavedRailNetworkData))]
	[Union(5,typeof(Sink.SavedRailNetworkData))]
	[Union(6,typeof(SinkEntry.SavedRailNetworkData))]
	[Union(7,typeof(Switch.SavedRailNetworkData))]
	[Union(8,typeof(Track.SavedRailNetworkData))]
	[Union(9,typeof(TrackAccessoryContainer.SavedRailNetworkData))]
	[Union(10,typeof(TrackEnd.SavedRailNetworkData))]
	[Union(11,typeof(Tunnel.SavedRailNetworkData))]
	[Union(12,typeof(TunnelPortal.SavedRailNetworkData))]
	[Union(13,typeof(ArrivalSensor.SavedRailNetworkData))]
	[Union(14,typeof(DepartureSensor.SavedRailNetworkData))]
	[Union(15, typeof(RoutingSensor.SavedRailNetworkData))]
	[Union(16, typeof(ShuntingTrack.SavedRailNetworkData))]
	[Union(17, typeof(StablingSensor.SavedRailNetworkData))]
	[Union(18, typeof(RelaySensor.SavedRailNetworkData))]
	[Union(19, typeof(ShuntingSensor.SavedRailNetworkData))]
	[Union(20, typeof(Platform.SavedRailNetworkData))]
	public interface ISavedRailNetworkData : ISavedModelObjectData
	{
		Node Create();
		void Link(Node node);
		void AfterLinked(Node node);
		/// <summary>
		/// Default explicit implementation of the base interface's Create that forwards to the
		/// Node-returning Create, so callers holding ISavedModelObjectData get that node as an
		/// IModelObject.
		/// </summary>
		Game.Building.IModelObject ISavedModelObjectData.Create() => Create();
	}
}
