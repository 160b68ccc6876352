/*
 * Model for a speed label covering one section of a contract leg, or several sections
 * cumulatively. The constructor fixes distance, ordinals, anchor point and order number, and takes
 * the start station and colour from the schedule. Every speed and time is recomputed from the leg
 * on each read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Board;
using Game.Contract;
using Game.Context;
using Game.Placeables;
using Game.Placeables.Items;
using Game.Railroad;
using UIElements;
using UnityEngine;
using Utils;

namespace Game.FocusViews.Placeables.OfferedContract
{
    public class AverageSpeedPlaceable : AddressablePlaceable, IFocusViewCollisionDynamicPlaceable
    {
        private readonly ContractLeg contractLeg;

        /// <summary>
        /// Section ordinals covered by this label. The list must hold at least one entry, since
        /// First, Last, Single and Aggregate throw on an empty list.
        /// </summary>
        private readonly List<int> pathOrdinals;

        public override bool UsingCanvas => true;

        public Color Color { get; }
        public float Distance { get; }
        public int OrderNumber { get; }
        public bool IsCumulative => pathOrdinals.Count > 1;

        public Station FromStation { get; }

        /// <summary>
        /// Distance is in metres, hence the division by 1000: 12000 m over 0.2 h gives 60 km/h. A
        /// cumulative label with a schedule time of zero or less yields null; a single section asks
        /// the leg directly.
        /// </summary>
        public double? ScheduleAverageSpeed =>
            IsCumulative
                ? ScheduleTravelTime.TotalHours <= 0
                    ? null
                    : Distance / 1000 / ScheduleTravelTime.TotalHours
                : (double?)contractLeg.AverageSpeedBySchedule(pathOrdinals.Single(), Distance / 1000);

        public double ActualAverageSpeed => Distance / 1000 / ActualTravelTime.TotalHours;

        /// <summary>
        /// When ScheduleAverageSpeed is null, the lifted comparison is false, so no alert is
        /// raised.
        /// </summary>
        public bool UnreachableSpeedAlert =>
            ScheduleAverageSpeed > contractLeg.Contract.MaxSpeed;

        public TimeSpan ScheduleTravelTime => pathOrdinals.Select(pathOrdinal => contractLeg.TransferTimeBySchedule(pathOrdinal)).Aggregate((t1, t2) => t1 + t2);

        public TimeSpan ActualTravelTime => pathOrdinals.Select(pathOrdinal => contractLeg.TransferTimeByActualRun(pathOrdinal)).Aggregate((t1, t2) => t1 + t2);

        /// <summary>
        /// True when the prototype has as many actual visits as the schedule has entries, or when
        /// another train of the leg has finished its schedule.
        /// </summary>
        public bool ShowActual => ((contractLeg.Prototype != null) && (contractLeg.Prototype.ActualVisits.Count == contractLeg.Schedule.Count)) || ActualFromLastRun;
        public bool ActualFromLastRun =>
            Ctx.Deps.TrainRepository
                .GetTrainsByContractLeg(contractLeg)
                .Any(train => train != contractLeg.Prototype && train.FinishedSchedule);
        public bool ActualTimeShorter => ActualTravelTime <= ScheduleTravelTime;
        public Vector3 TrackPoint { get; private set; }

        public AverageSpeedPlaceable(ContractLeg contractLeg, float distance, List<int> pathOrdinals, Vector3 trackPoint, int orderNumber) : base("Assets/Prefabs/Placeables/Focus Views/Offered Contract/Average Speed View.prefab")
        {
            this.contractLeg = contractLeg;
            this.Distance = distance;
            this.pathOrdinals = pathOrdinals;
            this.OrderNumber = orderNumber;
            TrackPoint = trackPoint;

            // from, to
            (var startVisit, _) = contractLeg.SectionEndpoints(this.contractLeg.Schedule, this.pathOrdinals.First());
            this.FromStation = startVisit.Station;
            (_, var finalVisit) = contractLeg.SectionEndpoints(this.contractLeg.Schedule, pathOrdinals.Last());
            this.Color = Colors.GetStationColor(finalVisit.Station);
        }
    }
}
