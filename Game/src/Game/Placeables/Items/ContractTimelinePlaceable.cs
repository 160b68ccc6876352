/*
 * Timeline for one contract leg. It picks a waypoint model for custom contracts that have a
 * schedule and the contracted-stops model otherwise, then sets the terminus to the last visit
 * index, for example 3 for four visits or -1 for none.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Contract;
using static Game.Hud.Schedule.TrainStops;

namespace Game.Placeables.Items
{
    public class ContractTimelinePlaceable : TimelinePlaceable
    {
        private readonly ContractLeg contractLeg;
        
        private readonly StopsModel contractedStopsModel;
        
        /// <summary>
        /// Builds a new list on every access.
        /// </summary>
        public override List<TrainStop.IStopModel> Stops => contractedStopsModel.StationVisits.ToList();
        
        public override bool ShowUrbanTimelineSpecials => contractLeg.Contract.TrainType == TrainType.URBAN;

        public ContractTimelinePlaceable(ContractLeg contractLeg) :
            base("Assets/Prefabs/UI/Board/Contract Timeline View.prefab")
        {
            this.contractLeg = contractLeg;
            contractedStopsModel = contractLeg.Contract.IsCustom && contractLeg.Schedule.Any()
                ? (StopsModel) new ContractLegWaypointsModel(contractLeg, null, null)
                : new ContractedStopsModel(contractLeg);

            TerminusIdx = contractedStopsModel.StationVisits.Count() - 1;
        }
    }
}
