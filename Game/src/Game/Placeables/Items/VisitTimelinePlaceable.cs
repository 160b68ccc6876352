/*
 * Timeline of a train's schedule centred on one chosen station visit. It is built from the same
 * stop list as the train timeline: the train's own visits, extended by the next keep-type contract
 * leg's first stops. The highlighted visit is fixed at construction and stays settable, whereas
 * the train timeline always highlights the next visit. Reading Stops also sets
 * NextLegFirstStationStopIdx and TerminusIdx.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Schedule;
using static TrainStop;
using UnityEngine;

namespace Game.Placeables.Items {
    public class VisitTimelinePlaceable : TimelinePlaceable {
        public override List<IStopModel> Stops {
            get {
                NextLegFirstStationStopIdx = null;
                var stops = new List<IStopModel>(
                    Train.ScheduledVisits.Select(
                        visit => new StationVisitStopModel(visit, null, TimeSpan.Zero)));

                // An empty schedule gives a TerminusIdx of -1, before any extension.
                TerminusIdx = stops.Count - 1;

                if (Train.ContractLeg?.IsKeepType != true) {
                    return stops;
                }

                var nextTargetContractLeg = Train.ContractLeg.Next;
                if (nextTargetContractLeg == null) {
                    return stops;
                }

                if (Train.ContractLeg.Contract.IsArchived) {
                    return stops;
                }

                var nextLegVisits = Train.NextLegTrain.ScheduledVisits;
                // The next leg starts right after the own visits. A second stop from it is added
                // only once the train has finished its schedule.
                NextLegFirstStationStopIdx = stops.Count;
                stops.Add(new StationVisitStopModel(nextLegVisits[0], null, TimeSpan.Zero));

                if (Train.FinishedSchedule && nextLegVisits.Count > 1) {
                    stops.Add(new StationVisitStopModel(nextLegVisits[1], null, TimeSpan.Zero));
                }

                // Null when further legs follow, so no stop is drawn as the terminus.
                TerminusIdx = nextTargetContractLeg.Next == null
                    ? stops.Count - 1
                    : null;

                return stops;
            }
        }

        public sealed override StationVisit StationVisitToHighlight { get; set; }

        /// <summary>
        /// When there is no next visit, this returns the visit count, one past the last index.
        /// </summary>
        public int NextVisitIdx {
            get {
                return Train.NextStationVisit() != null
                    ? Train.ScheduledVisits.IndexOf(Train.NextStationVisit())
                    : Train.ScheduledVisits.Count;
            }
        }

        /// <summary>
        /// IndexOf returns -1 when the highlighted visit is not in the train's schedule.
        /// </summary>
        public int HighlightedVisitIdx => Train.ScheduledVisits.IndexOf(StationVisitToHighlight);

        public override bool WithAnimation => true;

        public override bool Animate => Train.CurrentSpeed > 0f;

        public override TimeSpan? Intermission => Train.ContractLeg?.Intermission;

        public override bool ShowUrbanTimelineSpecials => false;

        public Train.Train Train { get; }

        public VisitTimelinePlaceable(Train.Train train, StationVisit stationVisit) : base("Assets/Prefabs/UI/Board/Visit Timeline View.prefab") {
            StationVisitToHighlight = stationVisit;
            Train = train;
        }
    }
}
