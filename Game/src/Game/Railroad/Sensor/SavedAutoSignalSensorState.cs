/*
 * Save state for auto-signal sensors. It stores the single semaphore by name only for explicitly
 * configured sensors. On load it moves a non-free allocation state from the sensor onto the track
 * it belongs to, leaving the sensor Free.
 */
using System;

namespace Game.Railroad.Sensor {
    [System.Serializable]
    public class SavedAutoSignalSensorState : SavedNodeState {
        public readonly SavedNodeNameReference Semaphore;
        protected SavedAutoSignalSensorState() { }

        public SavedAutoSignalSensorState(AutoSignalSensor autoSignalSensor) : base(autoSignalSensor) {
            if(!autoSignalSensor.AreSignalsImplicit) {
                // The Semaphore getter throws when more than one semaphore is set.
                Semaphore = new SavedNodeNameReference(autoSignalSensor.Semaphore);
            }
        }

        public override void Load(Node toNode, INodeRepository nodeRepository) {
            base.Load(toNode, nodeRepository);

            if(toNode is not AutoSignalSensor autoSignalSensor) {
                return;
            }

            if(allocationState != Node.State.Free && autoSignalSensor.BelongsTo != null) {
                autoSignalSensor.BelongsTo.AllocationState = allocationState;
                toNode.AllocationState = Node.State.Free;
            }

            // Implicit sensors rebuild their signals in AssignSignals, so no saved semaphore is
            // applied.
            if(autoSignalSensor.AreSignalsImplicit) {
                return;
            }

            autoSignalSensor.Semaphore = (Semaphore)Semaphore?.GetNode();
        }
    }
}
