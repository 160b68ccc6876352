/*
 * Timeline of a single train. The Stops getter rebuilds the stop list from the train's schedule on
 * every read. As a side effect, it sets NextLegFirstStationStopIdx and TerminusIdx, so those
 * indexes are valid only after Stops has been read. For keep-type contract legs, it appends the
 * first stops of the next leg.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Schedule;
using Game.Train;
using static TrainStop;
using UnityEngine;

namespace Game.Placeables.Items {
    public class TrainTimelinePlaceable : TimelinePlaceable {
        public override List<IStopModel> Stops {
            get {
                NextLegFirstStationStopIdx = null;
                var stops = new List<IStopModel>(
                    Train.ScheduledVisits.Select(
                        visit => new StationVisitStopModel(visit, null, TimeSpan.Zero)));

                // An empty schedule gives a TerminusIdx of -1.
                TerminusIdx = stops.Count - 1;

                // Extension applies only to a keep-type leg that has a next leg and whose contract
                // is not archived.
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
                // For example, 4 own visits put the next leg's first stop at index 4. If the train
                // has finished its schedule and the next leg has at least 2 visits, a second stop
                // is added at index 5.
                NextLegFirstStationStopIdx = stops.Count;
                stops.Add(new StationVisitStopModel(nextLegVisits[0], null, TimeSpan.Zero));

                if (Train.FinishedSchedule && nextLegVisits.Count > 1) {
                    stops.Add(new StationVisitStopModel(nextLegVisits[1], null, TimeSpan.Zero));
                }

                // The terminus is marked only when the next leg is the last one; with further
                // legs, the list does not end at a terminus.
                TerminusIdx = nextTargetContractLeg.Next == null
                    ? stops.Count - 1
                    : null;

                return stops;
            }
        }

        public override StationVisit StationVisitToHighlight => Train.NextStationVisit();

        /// <summary>
        /// When the train has no next visit, this returns the visit count, one past the last index.
        /// </summary>
        public int NextVisitIdx {
            get {
                return Train.NextStationVisit() != null
                    ? Train.ScheduledVisits.IndexOf(Train.NextStationVisit())
                    : Train.ScheduledVisits.Count;
            }
        }

        public int NextVisitForDispatchingIdx {
            get {
                return Train.NextStationVisitForDispatching() != null
                    ? Train.ScheduledVisits.IndexOf(Train.NextStationVisitForDispatching())
                    : Train.ScheduledVisits.Count;
            }
        }

        public override bool WithAnimation => true;

        public override bool Animate => Train.CurrentSpeed > 0f;

        public override TimeSpan? Intermission => Train.ContractLeg?.Intermission;

        public override bool ShowUrbanTimelineSpecials => false;

        public Train.Train Train { get; }

        public bool ShuntingCommandsPresent => Train.ShuntingQueue.CurrentlyExecuted != null || Train.ShuntingQueue.Queue.Count > 0;

        public TrainTimelinePlaceable(Train.Train train) : base("Assets/Prefabs/UI/Board/Train Timeline View.prefab") {
            Train = train;
        }
    }
}
