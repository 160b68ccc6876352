/*
 * A platform sensor that starts departure automation for trains leaving its station. Contact
 * triggering is skipped when the train's next automated visit is this same station and it is not
 * transferring for its next leg; the explicit departure trigger skips that check. Both triggers go
 * through TriggerAutomation, which needs a station, an Auto semaphore and an eligible train, then
 * hands the train and its leg to ContinueAutomation. Signals are always implicit. TowardsPoint is
 * cleared after every configuration update, so direction never limits which trains are eligible.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Game.Context;
using Game.Schedule;
using Game.Train;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace Game.Railroad.Sensor {
    public class DepartureSensor : Game.Building.RoutingSensor.RoutingSensor, IDepartureAutomationHandler {
        protected override bool ReverseIfNeeded => true;

        Station Station => (BelongsTo?.Connection as IPlatformConnection)?.Platform.Station;

        public DepartureSensor(Vector2 gridPoint) : base(gridPoint) {}

        public DepartureSensor(Vector2 gridPoint, Game.Board.Sensor.BoardAutoSignalSensor boardSensor)
            : base(gridPoint, boardSensor) {}

        public override bool TriggerContactAutomation(Train.Train train) {
            // A train whose next automated stop is this station is about to stop here, not depart,
            // so contact does nothing.
            if(train.NextStationVisitForAutomation()?.Station == Station && !train.TransferringForNextLeg) {
                return false;
            }

            return TriggerAutomation(train);
        }

        public bool TriggerDepartureAutomation(Train.Train train) => TriggerAutomation(train);

        bool TriggerAutomation(Train.Train train) {
            if(Station == null) {
                return false;
            }

            if(!AreSignalsOk()) {
                return false;
            }

            if(!IsTrainEligible(train)) {
                return false;
            }

            var leg = train.NextStationVisitForAutomation();
            // A transferring train whose next leg is at this same station is passed on with a null
            // leg.
            if(train.TransferringForNextLeg && Station == leg.Station) {
                leg = null;
            }

            return ContinueAutomation(train, leg);
        }

        public override bool AreSignalsImplicit => true;

        public override int ExecutionOrder => 96;

        public override string GetNamePrefix() { return "Departure sensor"; }

        protected override void UpdateConfiguration() {
            base.UpdateConfiguration();
            // Cleared after the base update so that IsTrainEligible always ignores direction for
            // departure sensors.
            TowardsPoint = null;
        }

        public override void AssignToConnection(Connection connection) {
            base.AssignToConnection(connection);

            // The cast throws InvalidCastException on a connection that is not a platform
            // connection; the name joins the station's localized name and the platform number.
            var platform = (IPlatformConnection)connection;
            FriendlyName = $"{platform.Platform.Station.LocalizedName} sensor #{platform.Platform.StationNumber}";
        }

        public override IEnumerable<IConfigTransferable> NeighboursForConfigPaste() {
            // Paste neighbours are the config-transferable accessories on every track of the
            // station, this sensor included.
            return Station.Tracks.Values.SelectMany(track => track.Platform.BelongsTo.TrackAccessories.OfType<IConfigTransferable>());
        }

        public override ISavedRailNetworkData GetSavedRailNetworkData() { return new SavedRailNetworkData(this); }

        [System.Serializable]
        public class SavedRailNetworkData : AutoSignalSensor.SavedRailNetworkData<DepartureSensor> {
            SavedRailNetworkData() { }

            public SavedRailNetworkData(DepartureSensor departureSensor) : base(departureSensor) {}

            /// <summary>
            /// Only the grid point is needed here; the base LinkPass1 relinks the semaphores.
            /// </summary>
            public override Node Create() { return new DepartureSensor(gridPoint); }
        }
    }
}
