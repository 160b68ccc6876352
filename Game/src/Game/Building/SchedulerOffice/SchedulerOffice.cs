/*
 * Office model for custom contracts. It allows contracts at any station, becomes interactable once
 * either custom-contract research is done, and always starts with at least six contract slots,
 * padding the list with nulls. The saved form restores only the grid point and the station.
 */
namespace Game.Building.SchedulerOffice;

using System;
using Office;
using UnityEngine;

public class SchedulerOffice : ContractOffice {
    public override bool ContractPossibleByStation => true;

    /// <summary>
    /// Either research unlocks interaction; this matches the condition SchedulerOfficeItem uses.
    /// </summary>
    public bool Interactable =>
        Context.Ctx.Deps.ResearchController.HasResearched(
            ResearchController.Research.CustomContracts) ||
        Context.Ctx.Deps.ResearchController.HasResearched(
            ResearchController.Research.CustomContractsAlt);

    public SchedulerOffice(Vector2 gridPoint, Railroad.Station station = null) : base(
        gridPoint, station) {
        // Example: with 2 contracts, 4 null slots are added. With 6 or more, the loop does
        // nothing.
        int missingSlots = 6 - Contracts.Count;
        for (int i = 0; i < missingSlots; i++) {
            Contracts.Add(null);
        }
    }

    [Serializable]
    public class SavedSchedulerOffice : Office.SavedOffice {
        private SavedSchedulerOffice() { }

        public SavedSchedulerOffice(SchedulerOffice schedulerOffice) : base(schedulerOffice) { }

        /// <summary>
        /// The station is null when no reference was saved. The constructor pads the slots again.
        /// </summary>
        public SchedulerOffice Load() {
            Railroad.Station station = stationReference?.Load();
            return new SchedulerOffice(gridPoint, station);
        }
    }
}
