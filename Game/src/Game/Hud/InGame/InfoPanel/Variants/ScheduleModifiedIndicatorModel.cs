/*
 * Snapshots a contract's schedule when the panel is created: a copy of every leg's station visits
 * and the payment per instance. The panel can then tell whether the schedule was edited, show how
 * the payment changed and undo the edits. ScheduleDiffers and Revert both walk the legs and visits
 * by index against the snapshot. Revert moves times and platforms back, recalculates each leg's
 * reward and then runs the onRevert callback. GetSavedState throws, so this model cannot be saved.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Contract;
using Game.Context;
using Game.Schedule;

namespace Game.Hud.InGame.InfoPanel.Variants
{
    public class ScheduleModifiedIndicatorModel : InfoPanelModel
    {
        private readonly Contract.Contract contract;
        /// <summary>
        /// Indexed [leg][visit] in the same order as contract.Legs and each leg's Schedule;
        /// ScheduleDiffers and Revert match by position, so the contract's leg and visit counts
        /// must not exceed the snapshot's.
        /// </summary>
        private readonly List<List<StationVisit>> originalSchedule;
        private readonly Action onRevert;
        public override Type ViewType => typeof(ScheduleModifiedIndicatorView);

        public int PaymentPerInstanceOriginal { get; }
        public int PaymentPerInstanceActual => contract.PaymentPerInstanceActual;
        /// <summary>
        /// Example: original 1000 and actual 1200 give 200; the value is negative when the payment
        /// drops.
        /// </summary>
        public int PaymentPerInstanceChange => PaymentPerInstanceActual - PaymentPerInstanceOriginal;
        public bool PanelShown { get; set; }
        
        /// <summary>
        /// Returns at the first visit whose From, To or Platform differs; Station and Terminus are
        /// not compared.
        /// </summary>
        public bool ScheduleDiffers
        {
            get
            {
                for (var i = 0; i < contract.Legs.Count; i++)
                {
                    var leg = contract.Legs[i];
                    for (var j = 0; j < leg.Schedule.Count; j++)
                    {
                        var originalVisit = originalSchedule[i][j];
                        var scheduledVisit = leg.Schedule[j];
                        if (scheduledVisit.From != originalVisit.From)
                        {
                            return true;
                        }
                        if (scheduledVisit.To != originalVisit.To)
                        {
                            return true;
                        }
                        if (scheduledVisit.Platform != originalVisit.Platform)
                        {
                            return true;
                        }
                    }
                }

                return false;
            }
        }

        public override bool HasHint => true;
        public override bool HasSettings => false;
        public override bool CanExpand => false;
        public override string PanelIcon => null;

        public override PanelLocation PreferredInstantiateLocation => InfoPanelModel.PanelLocation.Right;

        public ScheduleModifiedIndicatorModel(Contract.Contract contract, PanelLocation panelLocation, PanelOwnership panelOwnership,
            Action onRevert) : base(panelLocation, panelOwnership)
        {
            this.contract = contract;
            // A null callback becomes a no-op, so Revert can call it without a check.
            this.onRevert = onRevert ?? (() => { });

            // Each visit is rebuilt with new StationVisit, so the snapshot holds its own objects
            // rather than the contract's visits.
            originalSchedule = this.contract.Legs
                .Select(leg => leg.Schedule
                    .Select(scheduledVisit => new StationVisit(scheduledVisit.From,
                        scheduledVisit.To,
                        scheduledVisit.Station,
                        scheduledVisit.Platform, 
                        scheduledVisit.Terminus))
                    .ToList())
                .ToList();
            // The payment baseline is fixed here; PaymentPerInstanceChange measures against it.
            PaymentPerInstanceOriginal = this.contract.PaymentPerInstanceActual;
        }

        public void Revert()
        {
            for (var i = 0; i < contract.Legs.Count; i++)
            {
                var leg = contract.Legs[i];
                for (var j = 0; j < leg.Schedule.Count; j++)
                {
                    var originalVisit = originalSchedule[i][j];
                    var scheduledVisit = leg.Schedule[j];
                    if (scheduledVisit.From != originalVisit.From || scheduledVisit.To != originalVisit.To)
                    {
                        // Shifts by the difference between original and current; for example, a
                        // current From of 10 against an original 8 gives a From shift of -2.
                        contract.ShiftScheduleAt(scheduledVisit, originalVisit.From - scheduledVisit.From, originalVisit.To - scheduledVisit.To);
                    }
                    if (scheduledVisit.Platform != originalVisit.Platform)
                    {
                        // The platform is restored from the original visit's PlatformNumber, while
                        // the comparison above uses Platform.
                        contract.ChangePlatformAt(scheduledVisit, originalVisit.PlatformNumber);
                    }
                }
                // Runs once per leg after its visits are restored, even if nothing in that leg
                // changed.
                leg.RecalculateReward();
            }
            // The callback runs only after every leg has been reverted.
            onRevert();
        }

        public override SavedInfoPanelModel GetSavedState()
        {
            throw new InvalidOperationException("ContractModifiedModel can not be saved");
        }
    }
}
