/*
 * Serializable saved state of a relay sensor: it adds the RelayTo destination, stored as a node
 * name reference, to the base auto-signal sensor state.
 */
using Game.Railroad;
using Game.Railroad.Sensor;

namespace Game.Building.RelaySensor
{
	[System.Serializable]
	public class SavedRelaySensorState : SavedAutoSignalSensorState
	{
		private SavedNodeNameReference relayTo;

		protected SavedRelaySensorState()
		{
		}

		public SavedRelaySensorState(RelaySensor relaySensor) : base(relaySensor) => relayTo = new SavedNodeNameReference(relaySensor.RelayTo as Connection);

		public override void Load(Node toNode, INodeRepository nodeRepository)
		{
			base.Load(toNode, nodeRepository);
			// States loaded onto nodes that are not relay sensors keep only the base part.
			if (toNode is not RelaySensor relaySensor) return;
			// Going through the setter reruns CheckConfiguration on the restored destination.
			relaySensor.RelayTo = (Connection) relayTo.GetNode();
		}
	}
}
