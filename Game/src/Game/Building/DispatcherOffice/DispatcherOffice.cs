/*
 * A dispatcher office is an office whose contracts depend on research and on the assigned
 * station's train-type weights. It saves its grid point and a station reference through
 * SavedDispatcherOffice, and Load rebuilds it from them.
 */
using System.Collections.Generic;
using Game.Building.Office;
using Game.Context;
using MessagePack;
using UnityEngine;

namespace Game.Building.DispatcherOffice
{
    public class DispatcherOffice : ContractOffice
    {
        /// <summary>
        /// Each clause needs its research and a positive weight for that train type at the station.
        /// Since &amp;&amp; binds tighter than ||, any one clause is enough. With no station, each
        /// comparison is on a null value and gives false.
        /// </summary>
        public override bool ContractPossibleByStation
        {
            get
            {
                if (Ctx.Deps.ResearchController.HasResearched(ResearchController.Research.RegionalContracts) &&
                    Station?.Weights[global::Game.Contract.TrainType.REG] > 0 ||
                    Ctx.Deps.ResearchController.HasResearched(ResearchController.Research.OneTimeContractsFr) &&
                    Station?.Weights[global::Game.Contract.TrainType.FREIGHT] > 0 ||
                    Ctx.Deps.ResearchController.HasResearched(ResearchController.Research.UrbanContracts) &&
                    Station?.Weights.GetValueOrDefault(global::Game.Contract.TrainType.URBAN) > 0
                )
                    return true;

                return false;
            }
        }

        public DispatcherOffice(Vector2 gridPoint, Railroad.Station station = null) : base(gridPoint,
            station)
        { }

        [System.Serializable]
        public class SavedDispatcherOffice : SavedOffice
        {
            private SavedDispatcherOffice()
            {
            } // Needed for deserialization

            public SavedDispatcherOffice(DispatcherOffice dispatcherOffice) : base(dispatcherOffice)
            {
            }

            public DispatcherOffice Load()
            {
                // A save made with no station yields a null reference here, so the office is
                // rebuilt unassigned.
                var station = stationReference?.Load();
                return new DispatcherOffice(gridPoint, station);
            }
        }
    }
}
