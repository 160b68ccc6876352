/*
 * Restores the times and platforms of every visit in every leg of a contract to a saved snapshot.
 * The snapshot is sent as one saved-visit list per leg, without a count. The receiver reads as
 * many lists as its own copy of the contract has legs, so both sides must agree on the leg count.
 * Run shifts and re-platforms the current visits to match the snapshot, then recalculates each
 * leg's reward.
 */
using System.Collections.Generic;
using System.Linq;
using Game.Contract;
using Game.Context;
using Game.Schedule;
using Mirror;
using Newtonsoft.Json;
using Utils.Extensions;

namespace Multiplayer.Commands.Game.Contracts
{
    /// <summary>
    /// A command that is sent when the commander wants to revert contract legs to a previous saved state.
    /// </summary>
    [CommandName("revertContractSchedule")]
    public class RevertContractScheduleCommand : AbstractCommand
    {
        public Contract Contract;
        /// <summary>
        /// Indexed by leg and then by visit, in step with Contract.Legs and each leg's Schedule.
        /// </summary>
        public List<List<StationVisit>> OriginalSchedule;

        public override void NetworkSerialize(NetworkWriter writer)
        {
            writer.WriteContractReference(Contract);
            foreach (var leg in OriginalSchedule) {
                writer.WriteSavedStationVisits(leg.Select(v => new StationVisit.SavedStationVisit(v)).ToList());
            }
        }

        public override void NetworkDeserialize(NetworkReader reader)
        {
            Contract = reader.ReadContractReference();
            OriginalSchedule = new List<List<StationVisit>>();
            // An unresolved contract stops reading here and leaves the list empty, so Validate
            // then fails.
            if (Contract == null) {
                return;
            }
            foreach (var leg in Contract.Legs) {
                OriginalSchedule.Add(reader.ReadSavedStationVisits().Select(v => v.Load()).ToList());
            }
        }

        /// <summary>
        /// Each saved leg needs at least as many visits as the current one; extra saved visits are
        /// ignored by Run.
        /// </summary>
        public override bool Validate() =>
            Contract != null &&
            OriginalSchedule != null &&
            OriginalSchedule.Count == Contract.Legs.Count &&
            Contract.Legs.Select((leg, i) => OriginalSchedule[i] != null && OriginalSchedule[i].Count >= leg.Schedule.Count).All(matches => matches);

        public override void Run()
        {
            for (var i = 0; i < Contract.Legs.Count; ++i) {
                var leg = Contract.Legs[i];
                for (var j = 0; j < leg.Schedule.Count; ++j) {
                    var originalVisit = OriginalSchedule[i][j];
                    var schedVisit = leg.Schedule[j];

                    // The shift is the saved value minus the current one; for example, saved From
                    // 5 less than current From gives a shift of -5. Each visit is read again after
                    // the shifts to earlier visits, so every difference is measured against the
                    // current state.
                    if (schedVisit.From != originalVisit.From || schedVisit.To != originalVisit.To) {
                        Contract.ShiftScheduleAt(schedVisit, originalVisit.From - schedVisit.From, originalVisit.To - schedVisit.To);
                    }

                    if (schedVisit.Platform != originalVisit.Platform) {
                        // Compares Platform but applies PlatformNumber from the saved visit.
                        Contract.ChangePlatformAt(schedVisit, originalVisit.PlatformNumber);
                    }
                }

                // Called once per leg, after all of that leg's visits have been restored.
                leg.RecalculateReward();
            }
        }
    }
}
