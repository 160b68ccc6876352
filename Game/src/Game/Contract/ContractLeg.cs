/*
 * Models one leg of a contract: its contracted origin, optional mandatory stop and destination,
 * its timetable and the payments it earns. The timetable is the prototype train's visits once a
 * prototype exists, and a preliminary list before that. ComputeSchedule builds a timetable by
 * searching a route and timing each segment, and RecalculateReward turns the schedule's speed
 * against an optimal run into a per-train payment. Waypoint edits go through the contract
 * controller, then shift later legs and re-price every leg of the contract. Saving and loading
 * take two steps: SavedContractLeg.Load rebuilds the leg, and LoadTrains later resolves its train
 * references through the shared Ctx.Deps services.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using FMODUnity;
using Game.Context;
using Game.Railroad;
using Game.Schedule;
using Game.Time;
using Game.Topology;
using Game.Train;
using UnityEngine;
using Utils;

namespace Game.Contract
{
    /// <param name="uuid">Stable, unique identifier for a contract leg that persists between sessions.</param>
    public class ContractLeg
    {
        /// <summary>
        /// Identity of the leg; Equals and GetHashCode compare only this value, and saved
        /// references find the leg again by it.
        /// </summary>
        public readonly string Uuid;

        /// <summary>
        /// Combined with the train type prefix and an ordinal digit in TrainNumber.
        /// </summary>
        public string ServiceCode;

        public readonly Contract Contract;

        /// <summary>
        /// Incoming and outgoing trains per contract
        /// </summary>
        public ReuseMode ReuseMode { get; private set; }

        /// <summary>
        /// Origin and Destination may be null; ComputeSchedule, RefreshReuseType and Contracted
        /// each handle a missing end separately.
        /// </summary>
        public ContractedStationVisit Origin { get; set; }
        public ContractedStationVisit Destination { get; set; }

        /// <summary>
        /// Optional; when null it is left out of the contracted list and of the routing endpoints.
        /// </summary>
        public ContractedStationVisit MandatoryStop { get; set; }
        /// <summary>
        /// Filled only while no prototype exists; the Schedule property switches to the prototype's
        /// visits as soon as Prototype is set, so entries here are then no longer read.
        /// </summary>
        private readonly List<StationVisit> preliminarySchedule = new List<StationVisit>();

        /// <summary>
        /// Internal stops are already in codified.
        /// </summary>
        public List<StationVisit> Schedule => Prototype?.ScheduledVisits ?? this.preliminarySchedule;

        /// <summary>
        /// Builds a new list on every read, so inserting or removing entries changes nothing until
        /// it is passed to a schedule recalculation.
        /// </summary>
        public List<StationVisit> Waypoints => Schedule.Where((visit) =>
                visit.RoutingRole == StationVisit.ERoutingRole.Waypoint ||
                visit.RoutingRole == StationVisit.ERoutingRole.Contracted
            ).ToList();

        /// <summary>
        /// Lists origin, mandatory stop and destination in that order, with missing ones dropped,
        /// so it holds zero to three stations.
        /// </summary>
        public List<Station> Contracted => new List<Station>() {
            this.Origin?.Station, this.MandatoryStop?.Station, this.Destination?.Station
        }.Where(ObjectUtils.NotNull).ToList();

        /// <summary>
        /// Gap before the next leg; ComputeSchedule adds the previous leg's value to find this
        /// leg's departure, and REG pricing uses it in minutes.
        /// </summary>
        public TimeSpan Intermission { get; set; }

        /// <summary>
        /// Result of ComputeReward, or the per-station price for URBAN; stays between 500 and
        /// PaymentPerTrainMaximum unless the computed reward is zero.
        /// </summary>
        public int PaymentPerTrainActual { get; set; }
        /// <summary>
        /// Upper bound for the clamp in ComputeReward.
        /// </summary>
        public int PaymentPerTrainMaximum => PaymentPerTrainFixed + PaymentPerTrainBySpeed;
        public int PaymentPerTrainFixed { get; set; }
        public int PaymentPerTrainBySpeed { get; set; }
        /// <summary>
        /// Used only for URBAN, where it is multiplied by a station count.
        /// </summary>
        public int PaymentPerStationMaximum { get; set; }

        public DistanceMatrix<Station>.RoutingResult RoutingResult { get; set; }
        /// <summary>
        /// Immutable copy of nomimal train (per contract). Never advances, never passes beyond terminus, does not stop at intermediate stations.
        /// Do not change anything about this, do not replace.
        /// </summary>
        public Train.Train Prototype { get; set; }

        /// <summary>
        /// Actual train that is run by player. Can be either another train reference, maintaining the same number and advancing through schedule,
        /// or prototype reference. Meanwhile keeps track of the schedule of the prototype train by keeping stale timestamps.
        /// </summary>
        public Train.Train CurrentTrain { get; set; }

        /// <summary>
        /// Arrive and reuse are the two halves of the mode, and keep and exit are the other axis;
        /// each ReuseMode value sets exactly one from each pair.
        /// </summary>
        public bool IsArriveType => !IsReuseType;
        public bool IsKeepType => ReuseMode == ReuseMode.ARRIVE_KEEP || ReuseMode == ReuseMode.REUSE_KEEP;
        public bool IsReuseType => ReuseMode == ReuseMode.REUSE_EXIT || ReuseMode == ReuseMode.REUSE_KEEP;
        public bool IsExitType => ReuseMode == ReuseMode.ARRIVE_EXIT || ReuseMode == ReuseMode.REUSE_EXIT;

        private bool? dispatchReversed;
        /// <summary>
        /// Reads null for non-reuse legs and for bidirectional train types, and false when never
        /// set; writes are dropped for non-reuse legs.
        /// </summary>
        public bool? DispatchReversed
        {
            get
            {
                if (!IsReuseType) return null;
                if (TrainTypeConfig.Bidirectional(Contract.TrainType)) return null;
                return dispatchReversed ?? false;
            }
            set
            {
                if (!IsReuseType) return;
                dispatchReversed = value;
            }
        }

        /// <summary>
        /// Collects the legs before this one and takes the last, so the first leg gets null.
        /// </summary>
        public ContractLeg Previous => Contract.Legs.TakeWhile(leg => leg != this).LastOrDefault();
        /// <summary>
        /// Skips to this leg and then takes the first leg after it; the last leg gets null.
        /// </summary>
        public ContractLeg Next => Contract.Legs.SkipWhile(leg => leg != this).FirstOrDefault(leg => leg != this);

        /// <summary>
        /// First scheduled visit of the prototype moved by the contract's next offset; null without
        /// a prototype.
        /// </summary>
        public TimeSpan? NextScheduling => Prototype != null ? Prototype.FirstScheduled.From + Contract.NextOffset : null;
        public TimeSpan? NextPrepareTime => NextTrain?.PrepareTime;
        public TimeSpan? NextArrival => NextTrain?.FirstScheduled?.From;
        /// <summary>
        /// Picks the last timetable train of this leg that is not yet initialized; NextPrepareTime
        /// and NextArrival are null when there is none.
        /// </summary>
        public Train.Train NextTrain => Ctx.Deps.Timetable.ByContractLeg(this).LastOrDefault(c => !c.Initialized);

        /// <summary>
        /// Recomputes a schedule at the expected average speed, or 80 % of max speed when none is
        /// set, ignoring the layout, and subtracts the time spent at stops. Example: the computed
        /// run starts at 10:00, ends at 11:00 and has 5 minutes of stops, giving 55 minutes.
        /// </summary>
        private TimeSpan TravelTimeOptimal
        {
            get
            {
                // Custom contracts must keep their own waypoints; other contracts route only
                // through the contracted stations.
                List<StationVisit> required = Contract.IsCustom ? Waypoints : null;
                List<StationVisit> computed = ComputeSchedule(Contract.ExpectedAverageSpeed ?? (int)(Contract.MaxSpeed * 0.8f), true, required);
                // A missing or single-visit schedule has no travel, so the optimal time is zero.
                if (computed == null || computed.Count <= 1) return TimeSpan.Zero;
                TimeSpan stopsTime = computed.Aggregate(TimeSpan.Zero, (total, stop) => total + (stop.To - stop.From));
                return computed.Last().To - computed.First().From - stopsTime;
            }
        }
        /// <summary>
        /// Whole schedule span minus the summed stop durations. Example: a 60 minute span with
        /// stops of 2 and 3 minutes gives 55 minutes.
        /// </summary>
        public TimeSpan TravelTimeBySchedule => ScheduleDuration - TimeSpan.FromMinutes(ScheduledStopsDurations);

        /// <summary>
        /// Zero for an empty or single-visit schedule, otherwise last departure minus first
        /// arrival.
        /// </summary>
        public TimeSpan ScheduleDuration => Schedule.Count <= 1 ? TimeSpan.Zero : Schedule.Last().To - Schedule.First().From;
        public double ScheduledStopsDurations => Schedule.Sum(stop => (stop.To - stop.From).TotalMinutes);

        public bool HasValidRoute { get; private set; }

        /// <summary>
        /// A null uuid gets a fresh GUID, so new legs always have an identity; hasValidRoute is
        /// taken as given until a schedule computation sets it.
        /// </summary>
        public ContractLeg(string uuid, string serviceCode, Contract contract, ReuseMode reuseMode, ContractedStationVisit origin, ContractedStationVisit mandatoryStop, ContractedStationVisit destination, TimeSpan intermission, bool hasValidRoute = false)
        {
            Uuid = uuid ?? Guid.NewGuid().ToString();
            ServiceCode = serviceCode;
            Contract = contract;
            ReuseMode = reuseMode;
            Origin = origin;
            MandatoryStop = mandatoryStop;
            Destination = destination;
            Intermission = intermission;
            HasValidRoute = hasValidRoute;
        }

        /// <summary>
        /// Only the last digit of the ordinal is appended: ordinal 12 gives prefix + service code +
        /// "2".
        /// </summary>
        public string TrainNumber(int ordinalInContract) => TrainTypeConfig.Prefix(Contract.TrainType) + ServiceCode + ordinalInContract % 10;

        /// <summary>
        /// Among finished trains of this leg, keeps the one with the highest ordinal; the null seed
        /// loses the first comparison, ties go to the later train, and the result is null when none
        /// has finished.
        /// </summary>
        public Train.Train LastFinished => Ctx.Deps.TrainRepository.GetTrainsByContractLeg(this)
            .Where(train => train.FinishedSchedule)
            .Aggregate((Train.Train)null, (t1, t2) => t1?.OrdinalInContract > t2.OrdinalInContract ? t1 : t2);

        /// <summary>
        /// Recomputes the base payments where allowed, then sets the actual payment: URBAN is
        /// priced per station, every other type by the speed factor.
        /// </summary>
        public void RecalculateReward()
        {
            // Base payments are rebuilt from the routed distance only for custom contracts or in
            // the editor; otherwise the existing values remain and only the actual payment below
            // changes.
            if (Contract.IsCustom || Ctx.Deps.CurrentMode == GameMode.Editor)
            {
                List<Station> required = Waypoints.Select(visit => visit.Station).ToList();
                RoutingResult = Ctx.Deps.TopologyRepository.DetermineRouting(Origin?.Station, Destination?.Station, required);
                // With no routing result the previous base payments are left unchanged.
                if (RoutingResult != null)
                    switch (Contract.TrainType)
                    {
                        case TrainType.FREIGHT:
                            PaymentPerTrainFixed = 0;
                            // Freight and IC pay only the speed-dependent part, proportional to
                            // routed distance and passed through Ceiling with a step of 1000.
                            PaymentPerTrainBySpeed = ((int)(2000f * RoutingResult.Distance * 1f)).Ceiling(1000);
                            PaymentPerStationMaximum = 0;
                            break;
                        case TrainType.IC:
                            PaymentPerTrainFixed = 0;
                            PaymentPerTrainBySpeed = ((int)(2600f * RoutingResult.Distance * 1f)).Ceiling(1000);
                            PaymentPerStationMaximum = 0;
                            break;
                        // REG is the one type with a fixed part, derived from the intermission
                        // minutes, plus a distance part at 850 per unit of distance.
                        case TrainType.REG:
                            int costPerKm = 850;
                            PaymentPerTrainFixed = (MathUtils.Ceiling(Intermission.TotalMinutes * 100.00, 500));
                            PaymentPerTrainBySpeed = (MathUtils.Ceiling(RoutingResult.Distance * costPerKm + Intermission.TotalMinutes, 500));
                            PaymentPerStationMaximum = 0;
                            break;
                        case TrainType.COMMUTER:
                            PaymentPerTrainFixed = 0;
                            PaymentPerTrainBySpeed = ((Mathf.RoundToInt(1000f * RoutingResult.Distance)).Ceiling(1000));
                            PaymentPerStationMaximum = 0;
                            break;
                        case TrainType.URBAN:
                            PaymentPerTrainFixed = 0;
                            PaymentPerTrainBySpeed = 0;
                            // URBAN pays only per station; the two per-train parts are set to zero
                            // here and later overwritten with the station price.
                            PaymentPerStationMaximum = MathUtils.Ceiling(1500.0, 800);
                            break;
                        default:
                            break;
                    }
            }

            // URBAN returns early in both branches, so UpdateReward never runs for it.
            if (Contract.TrainType == TrainType.URBAN)
                if (Contract.Status == ContractStatus.OFFERED && !Contract.Schedule.Any())
                {
                    // An offered URBAN contract without a schedule is priced on every active
                    // station in the game, as no route has been chosen yet.
                    int stopCount = Ctx.Deps.StationRepository.GetStations().Where(station => station.Active).Distinct().Count();
                    int price = PaymentPerStationMaximum * stopCount;
                    PaymentPerTrainActual = price;
                    PaymentPerTrainFixed = price;
                    return;
                }
                else
                {
                    // Otherwise the price counts distinct stations in this leg's schedule, so a
                    // station visited twice is paid once.
                    int stopCount = Schedule.Select(visit => visit.Station).Distinct().Count();
                    int price = PaymentPerStationMaximum * stopCount;
                    PaymentPerTrainActual = price;
                    PaymentPerTrainFixed = price;
                    return;
                }
            // Factor 1.0 with at most one waypoint; otherwise optimal over scheduled travel time,
            // capped at 1. Example: 40 optimal against 50 scheduled minutes gives 0.8.
            double speedFactor = Waypoints.Count <= 1 ? 1.0 : Math.Min(1.0, TravelTimeOptimal / TravelTimeBySchedule);
            UpdateReward(speedFactor);
        }

        private void UpdateReward(double speedFactor)
        {
            PaymentPerTrainActual = ComputeReward(speedFactor);
        }

        /// <summary>
        /// The speed part is scaled and passed through Ceiling with a step of 100, then added to
        /// the fixed part. A zero total stays zero; anything else is clamped, so with a 3000
        /// maximum, 200 becomes 500 and 3400 becomes 3000.
        /// </summary>
        private int ComputeReward(double speedFactor)
        {
            int reward = this.PaymentPerTrainFixed + MathUtils.Ceiling(this.PaymentPerTrainBySpeed * speedFactor, 100);
            if (reward == 0) return 0;
            return Math.Clamp(reward, 500, PaymentPerTrainMaximum);
        }

        /// <summary>
        /// Returns visit sectionIdx and the next one; callers must keep sectionIdx below Count - 1.
        /// </summary>
        public (StationVisit, StationVisit) SectionEndpoints(List<StationVisit> timetable, int sectionIdx)
        {
            StationVisit from = timetable[sectionIdx];
            StationVisit to = timetable[sectionIdx + 1];
            return (from, to);
        }

        /// <summary>
        /// Minutes are truncated to whole minutes before dividing; zero minutes gives null.
        /// Example: 30 distance units in 20 minutes gives 90.
        /// </summary>
        public int? AverageSpeedBySchedule(int sectionIdx, float preciseDistance)
        {
            int timeMinutes = (int)TransferTimeBySchedule(sectionIdx).TotalMinutes;
            if (timeMinutes == 0) return null;
            return Mathf.RoundToInt(60f * preciseDistance / timeMinutes);
        }

        /// <summary>
        /// Time from departure at the section's start to arrival at its end, excluding both stops.
        /// </summary>
        public TimeSpan TransferTimeBySchedule(int sectionIdx)
        {
            var (from, to) = SectionEndpoints(Schedule, sectionIdx);
            return to.From - from.To;
        }

        public TimeSpan TransferTimeByActualRun(int sectionIdx)
        {
            // Uses the latest finished train and falls back to the prototype when no train has
            // finished.
            Train.Train trainController = LastFinished ?? Prototype;
            var (@from, to) = SectionEndpoints(trainController.ActualVisits, sectionIdx);
            return to.From - @from.To;
        }

        /// <summary>
        /// Inserts a waypoint at the station directly after the given visit (first when the visit
        /// is not a waypoint), then rebuilds the schedule and the contract's reward.
        /// </summary>
        public void AddWaypoint(StationVisit after, Station waypoint)
        {
            // Works on a fresh copy of the waypoint list, so the schedule is untouched until
            // RecalculateScheduleWithWaypoints applies it.
            List<StationVisit> currentWaypoints = Waypoints;
            // IndexOf returns -1 for a visit not in the list, which makes the insert index 0.
            int idx = currentWaypoints.IndexOf(after) + 1;
            // The new stop gets the default stop duration only when the contract stops everywhere,
            // otherwise it is a pass-through.
            TimeSpan stopDuration = Contract.StopsAtEveryStation ? TrainController.DefaultStopDuration : TimeSpan.Zero;
            currentWaypoints.Insert(idx, new StationVisit(TimeSpan.Zero, stopDuration, waypoint, null, false) {
                RoutingRole = StationVisit.ERoutingRole.Waypoint
            });
            RecalculateScheduleWithWaypoints(currentWaypoints);
        }

        public void RemoveWaypoint(StationVisit waypoint)
        {
            List<StationVisit> currentWaypoints = Waypoints;
            currentWaypoints.Remove(waypoint);
            RecalculateScheduleWithWaypoints(currentWaypoints);
        }

        /// <summary>
        /// Rebuilds the schedule through the waypoints, keeps them as the preset when that works,
        /// shifts the following legs by the change of the gap to the next leg and recalculates the
        /// reward of every leg.
        /// </summary>
        private void RecalculateScheduleWithWaypoints(List<StationVisit> currentWaypoints)
        {
            // Measures the gap between this leg's last departure and the next leg's first arrival
            // before rebuilding; with no next leg or an empty schedule it falls back to
            // Intermission.
            TimeSpan interval = Next?.Schedule.FirstOrDefault()?.From - Schedule.LastOrDefault()?.To ?? Intermission;
            // The waypoints become the saved preset only when the controller reports a successful
            // recalculation.
            if (Ctx.Deps.ContractController.RecalculateSchedule(this, currentWaypoints)) {
                Ctx.Deps.ContractController.SetWaypointsPreset(this, currentWaypoints);
            }

            TimeSpan? newInterval = Next?.Schedule.FirstOrDefault()?.From - Schedule.LastOrDefault()?.To;
            // When the rebuilt schedule changes the gap, later visits are shifted by the
            // difference to restore it. Example: a 10 minute gap that shrinks to 4 shifts them by
            // 6 minutes.
            if (newInterval != null && newInterval != interval) {
                Contract.ShiftScheduleAfter(Schedule.Last(), interval - newInterval.Value);
            }

            // Every leg is re-priced, as the shift may have changed other legs' schedules too.
            foreach (ContractLeg leg in Contract.Legs) {
                leg.RecalculateReward();
            }
        }

        /// <summary>
        /// Estimates extra payment from rescheduling to the last finished run's times: 0 when no
        /// run has finished, -1 when any section ran more than a minute slower than planned,
        /// otherwise the non-negative reward difference.
        /// </summary>
        public int PossibleRewardImprovement()
        {
            Train.Train trainController = LastFinished;
            if (trainController == null) return 0;
            TimeSpan timeAct = TimeSpan.Zero;
            TimeSpan timeCurr = TimeSpan.Zero;
            for (int i = 0; i < Schedule.Count - 1; i++)
            {
                var (from, to) = SectionEndpoints(trainController.ActualVisits, i);
                TimeSpan deltaAct = to.From - from.To;
                TimeSpan deltaCurrent = TransferTimeBySchedule(i);
                if ((deltaAct - deltaCurrent) > TimeSpan.FromMinutes(1)) return -1;
                // Actual section times are rounded up to whole minutes, matching the minute
                // granularity of the schedule.
                timeAct += TimeController.CeilToNextMinute(deltaAct, TimeSpan.Zero);
                timeCurr += deltaCurrent;
            }
            // Both factors use the same optimal time, so only the actual and scheduled travel
            // totals differ between the two rewards.
            double speedFactorAct = Math.Min(1.0, TravelTimeOptimal / timeAct);
            double speedFactorCurr = Math.Min(1.0, TravelTimeOptimal / timeCurr);
            int rewardImprovement = ComputeReward(speedFactorAct) - ComputeReward(speedFactorCurr);
            return Math.Max(0, rewardImprovement);
        }

        /// <summary>
        /// Turns a routed distance and speed into minutes. Average platform length over all tracks
        /// of the route's stations is divided by 1000 and used as a per-station distance term.
        /// </summary>
        public TimeSpan TransferTime(DistanceMatrix<Station>.RoutingResult routing, int speed, float? preciseDistance = null)
        {
            float routeDistance = routing.RouteDistances.Sum();
            float averagePlatformLenght = routing.Route.Any() ?
            routing.Route.SelectMany(station => station.Tracks.Values).Average(track => track.Length) / 1000f : 0f;
            if (!Contract.StopsAtEveryStation)
            {
                // A non-stop run uses the precise distance minus one platform length, or, without
                // a precise distance, the routed sum plus one platform length, then 60 × distance
                // / speed rounded up by Ceiling.
                int commonTravelTime = Utils.MathUtils.Ceiling(60f * ((preciseDistance - averagePlatformLenght) ?? (routeDistance + averagePlatformLenght)) / speed, 1);

                int atStationTime = 0;

                return TimeSpan.FromMinutes(commonTravelTime + atStationTime);
            }
            else
            {
                // Stopping everywhere adds one minute for each station after the first.
                int atStationTime = routing.Route.Count - 1;
                float distanceCorrection = 1f;
                if (preciseDistance != null && routeDistance != 0)
                {
                    // Scales each routed section so the sections sum to the precise distance less
                    // one platform per station. Example: 22 precise, 3 stations with 0.2 platforms
                    // and 20 routed gives (22 - 0.6) / 20 = 1.07.
                    float preciseDistanceCount = preciseDistance.Value - routing.Route.Count * averagePlatformLenght;
                    distanceCorrection = preciseDistanceCount / routeDistance;
                }
                // Each section is timed and rounded separately, so the total can exceed rounding
                // the summed distance once.
                int commonTravelTime = routing.RouteDistances.Sum(distance =>
                    MathUtils.Ceiling(60f * (distanceCorrection * distance + averagePlatformLenght) / speed, 1));

                return TimeSpan.FromMinutes(commonTravelTime + atStationTime);
            }
        }

        /// <param name="ignoreLayout">
        /// If set to true, the computed schedule ignores the trains in service as long as there is a path,
        /// and computation is much faster. Used in the contracts screen.
        /// </param>
        public List<StationVisit> ComputeSchedule(int speed, bool ignoreLayout, List<StationVisit> waypoints = null)
        {
            // Returns an empty or partial list and clears HasValidRoute when the route cannot be
            // built; HasValidRoute becomes true only after the full loop.
            List<StationVisit> timetable = new List<StationVisit>();
            if (Origin == null)
            {
                HasValidRoute = false;
                // Without an origin there is nothing to route, and the current schedule is
                // returned.
                return this.Schedule ?? timetable;
            }
            ContractLeg prevContractLeg = Previous;
            // Departure follows the previous leg: its last arrival plus its intermission, minus
            // this origin's stop so that the origin stop ends at that time. The first leg starts
            // at the current time rounded up to a minute.
            TimeSpan departure = prevContractLeg?.Schedule.LastOrDefault()?.From + prevContractLeg?.Intermission - this.Origin.Duration ??
                                 Ctx.Deps.GameControllers.TimeController.CurrentTime.CeilToNextMinute(TimeSpan.Zero);
            if (departure < prevContractLeg?.Schedule.LastOrDefault()?.To)
                // prevent putting timeout at first stop
                departure = prevContractLeg.Schedule.Last().To;
            // URBAN legs without waypoints skip route search and get just origin and destination,
            // the destination arriving one minute after the origin arrival.
            if (Contract.TrainType == TrainType.URBAN && (waypoints == null || waypoints.Count == 0))
            {
                var end = Origin;
                timetable.Add(new StationVisit(departure, departure + end.Duration, end.Station, null, end.IsTerminus)
                {
                    MinimalDuration = end.Duration,
                    RoutingRole = StationVisit.ERoutingRole.Contracted
                });
                if (Destination == null) { HasValidRoute = false; return timetable; }
                departure = departure.Add(TimeSpan.FromMinutes(1));
                var end2 = Destination;
                timetable.Add(new StationVisit(departure, departure + end2.Duration, end2.Station, null, end2.IsTerminus)
                {
                    MinimalDuration = end2.Duration,
                    RoutingRole = StationVisit.ERoutingRole.Contracted
                });
                return timetable;
            }

            bool inEditor = Ctx.Deps.CurrentMode == GameMode.Editor;
            // Contracted stations are built with relative times; custom contracts and the editor
            // get zero minimal durations so stops can be shortened freely.
            List<StationVisit> contractedStations = new List<ContractedStationVisit>() { Origin, MandatoryStop, Destination }
                .Where(ObjectUtils.NotNull).Select(contracted => new StationVisit(TimeSpan.Zero, contracted.Duration, contracted.Station, null, contracted.IsTerminus)
                {
                    RelativeTimes = true,
                    MinimalDuration = Contract.IsCustom || inEditor ? TimeSpan.Zero : contracted.Duration,
                    RoutingRole = StationVisit.ERoutingRole.Contracted
                }).ToList();
            // Given waypoints are cloned and used only when their contracted entries match the
            // leg's contracted stations in number and order; on a match the minimal durations are
            // copied over, otherwise the plain contracted list is routed.
            if (waypoints != null)
            {
                waypoints = waypoints.Select(w => w.Clone()).ToList();
                var wContracted = waypoints.Where(w => w.RoutingRole == StationVisit.ERoutingRole.Contracted).ToList();
                if (contractedStations.Count != wContracted.Count)
                    waypoints = contractedStations;
                if (!wContracted.Zip(contractedStations, (w, c) =>
                {
                    if (w.Station != c.Station)
                        return false;
                    w.MinimalDuration = c.MinimalDuration;
                    return true;
                }).All(match => match))
                    waypoints = contractedStations;
            }
            else
                waypoints = contractedStations;

            List<RouteSegment> route = null;
            // Track search runs only when the layout matters, with platforms cleared; when it
            // finds nothing or is skipped, topology search is the fallback.
            if (!ignoreLayout)
                route = new RouteOnTracksSearch(waypoints.Select(stationVisit =>
                {
                    var copy = stationVisit.Clone(); copy.Platform = null; return copy;
                }).ToList()).Search(speed); // pathfinding only with max length of the route, not with the final platform
            if (route == null)
                route = new RouteOnTopologySearch(waypoints).Search(speed);
            if (route == null) { HasValidRoute = false; return timetable; }
            // Index of the next waypoint still to be matched; the origin counts as the first one.
            int matchingStops = 0; // how many stops in the rute are to passangers in the timetable
            timetable.Add(new StationVisit(departure, departure + Origin.Duration, Origin.Station, route.First().From.Connection, Origin.IsTerminus)
            {
                MinimalDuration = Contract.IsCustom || inEditor ? TimeSpan.Zero : Origin.Duration,
                RoutingRole = StationVisit.ERoutingRole.Contracted
            });
            // A first segment with no target means origin and destination are adjacent platforms,
            // so the origin alone is the timetable.
            if (route.First().To == null) return timetable; // very short route between adjacent platforms, contracted stops are equal
            departure += Origin.Duration;
            matchingStops++;
            // Each segment adds its travel time. A segment ending at the next expected waypoint
            // takes that waypoint's role, stop and terminus flag; any other station becomes an
            // intermediate stop or pass-through.
            foreach (RouteSegment segment in route)
            {
                Station station = segment.To.Station;
                departure += segment.TravelTime;
                StationVisit.ERoutingRole role;
                TimeSpan stopDuration;
                bool terminus;
                if (waypoints[matchingStops].Station == station)
                {
                    role = waypoints[matchingStops].RoutingRole ?? StationVisit.ERoutingRole.Waypoint;
                    stopDuration = waypoints[matchingStops].StopDuration;
                    terminus = waypoints[matchingStops].Terminus;
                    matchingStops++;
                }
                else
                {
                    role = StationVisit.ERoutingRole.Intermediate;
                    stopDuration = Contract.StopsAtEveryStation ? TrainController.DefaultStopDuration : TimeSpan.Zero;
                    terminus = false;
                }

                if (stopDuration > TimeSpan.Zero)
                {
                    // Arrival at a real stop is rounded up to the whole minute, and the stop
                    // duration is added after that.
                    departure = departure.CeilToNextMinute(TimeSpan.Zero);
                    timetable.Add(new StationVisit(departure, departure + stopDuration, station, segment.To.Connection, terminus)
                    {
                        MinimalDuration = Contract.IsCustom || inEditor ? TimeSpan.Zero : stopDuration,
                        RoutingRole = role
                    });
                    departure += stopDuration;
                }
                else
                {
                    //-30s to make sure it is in minutes, even after data manipulating ops, e.g. write to json that rounds it up to integral seconds
                    TimeSpan arriveDepartTime = matchingStops == waypoints.Count - 1 ? departure.CeilToNextMinute(TimeSpan.FromSeconds(-30)) : departure.CeilToNextMinute(TimeSpan.Zero);
                    timetable.Add(new StationVisit(arriveDepartTime, arriveDepartTime, station, segment.To.Connection, terminus)
                    {
                        MinimalDuration = Contract.IsCustom || inEditor ? TimeSpan.Zero : stopDuration,
                        RoutingRole = role
                    });
                }
            }
            HasValidRoute = true;
            return timetable;
        }

        [Serializable]
        public class SavedContractLegReference
        {
            /// <summary>
            /// Only the uuid is stored; the leg itself is found again after loading.
            /// </summary>
            private readonly string uuid;

            private SavedContractLegReference() { } // For serializer

            public SavedContractLegReference(ContractLeg contractLeg)
            {
                this.uuid = contractLeg?.Uuid;
            }

            public ContractLeg Load(IContractController contractController)
            {
                // A reference saved from a null leg loads as null without a warning.
                if (uuid == null) return null;
                // Searches the legs of every contract, so it must run after all contracts are
                // loaded.
                ContractLeg result = contractController.Contracts.SelectMany(contract => contract.Legs).FirstOrDefault(contractLeg => contractLeg.Uuid == uuid);
                if (result == null) Debug.LogWarning($"ContractLeg {uuid} not found.");
                return result;
            }
        }

        [Serializable]
        public class SavedContractLeg
        {
            private readonly string uuid;
            private readonly string serviceCode;

            private readonly ReuseMode reuseMode;
            private readonly bool? dispatchReversed;

            private readonly ContractedStationVisit.SavedContractedStationVisit origin;
            private readonly ContractedStationVisit.SavedContractedStationVisit destination;
            private readonly ContractedStationVisit.SavedContractedStationVisit mandatoryStop;

            private readonly TimeSpan intermission;

            /// <summary>
            /// Saved only when the leg has no prototype; otherwise the schedule is restored from
            /// the prototype train.
            /// </summary>
            private readonly List<StationVisit.SavedStationVisit> schedule;
            public readonly Train.Train.SavedTrainReference prototype;
            public readonly Train.Train.SavedTrainReference currentTrain;

            private readonly int paymentPerTrain;
            /// <summary>
            /// Fallback source for the split payments when the nullable fixed and by-speed values
            /// are absent.
            /// </summary>
            private readonly int paymentPerTrainMax;
            private readonly int? paymentPerTrainFixed;
            private readonly int? paymentPerTrainBySpeed;
            private readonly int paymentPerStationMax;

            private readonly bool hasValidRoute;

            /// <summary>
            /// Kept out of serialization; links this save object to the leg it was made from.
            /// </summary>
            [NonSerialized] [IgnoreDataMember] private readonly ContractLeg original;

            private SavedContractLeg() { } // For serializer

            public SavedContractLeg(ContractLeg contractLeg)
            {
                this.uuid = contractLeg.Uuid;
                this.serviceCode = contractLeg.ServiceCode;
                this.reuseMode = contractLeg.ReuseMode;
                this.dispatchReversed = contractLeg.DispatchReversed;
                this.origin = new(contractLeg.Origin);
                this.destination = new(contractLeg.Destination);
                // The mandatory stop stays null in the save when the leg has none, and Load then
                // keeps it null.
                if (contractLeg.MandatoryStop != null) this.mandatoryStop = new(contractLeg.MandatoryStop);
                this.intermission = contractLeg.Intermission;
                if (contractLeg.Prototype == null)
                    this.schedule = contractLeg.Schedule.Select(visit => new StationVisit.SavedStationVisit(visit)).ToList();
                this.prototype = new(contractLeg.Prototype);
                this.currentTrain = new(contractLeg.CurrentTrain);

                this.paymentPerTrain = contractLeg.PaymentPerTrainActual;
                this.paymentPerTrainFixed = contractLeg.PaymentPerTrainFixed;
                this.paymentPerTrainBySpeed = contractLeg.PaymentPerTrainBySpeed;
                this.paymentPerStationMax = contractLeg.PaymentPerStationMaximum;
                this.hasValidRoute = contractLeg.HasValidRoute;
                this.original = contractLeg;
            }

            public ContractLeg Load(Contract contract)
            {
                // Origin and destination are loaded without a null check, so a save needs both.
                var origin = this.origin.Load();
                var destination = this.destination.Load();
                var mandatoryStop = this.mandatoryStop?.Load();
                var contractLeg = new ContractLeg(uuid, serviceCode, contract, reuseMode, origin, mandatoryStop, destination, intermission, hasValidRoute)
                {
                    DispatchReversed = this.dispatchReversed,
                    Prototype = this.prototype.Load(),
                    CurrentTrain = this.currentTrain.Load(),
                    PaymentPerTrainActual = this.paymentPerTrain,
                    PaymentPerTrainFixed = this.paymentPerTrainFixed ?? (contract.TrainType == TrainType.URBAN ? this.paymentPerTrainMax : 0),
                    PaymentPerTrainBySpeed = this.paymentPerTrainBySpeed ?? (contract.TrainType == TrainType.URBAN ? 0 : this.paymentPerTrainMax),
                    PaymentPerStationMaximum = this.paymentPerStationMax,
                    HasValidRoute = hasValidRoute,
                };
                if (this.schedule != null)
                {
                    // In the editor, visits whose station cannot be resolved are dropped; in play
                    // all loaded visits are kept.
                    var loaded = Ctx.Deps.CurrentMode == GameMode.Editor ?
                        this.schedule.Select((visit) => visit.Load()).Where((visit) => visit?.Station != null) :
                        this.schedule.Select((visit) => visit.Load());
                    // Schedule resolves to the prototype's visits when a prototype was loaded,
                    // otherwise to the preliminary list.
                    contractLeg.Schedule.AddRange(loaded);
                }
                return contractLeg;
            }

            /// <summary>
            /// Looks up the live leg by uuid among all contracts and warns with service code and
            /// uuid when it is missing.
            /// </summary>
            public ContractLeg GetLoaded()
            {
                var found = Ctx.Deps.ContractController.Contracts.SelectMany(contract => contract.Legs).FirstOrDefault(c => c.Uuid == uuid);
                if (found == null) Debug.LogWarning($"ContractLeg {this.serviceCode} ({this.uuid}) not found.");
                return found;
            }

            /// <summary>
            /// Second loading step, run after the leg exists: reassigns the train references and
            /// returns false only when a non-null saved prototype fails to resolve.
            /// </summary>
            public bool LoadTrains()
            {
                var leg = GetLoaded();

                leg.Prototype = this.prototype?.Load();
                leg.CurrentTrain = this.currentTrain?.Load();
                if (this.prototype?.IsNullReference == false && leg.Prototype == null) return false;

                // When no prototype visit has a routing role, the ends and the mandatory stop are
                // marked Contracted and every other visit Intermediate.
                if (leg.Prototype?.ScheduledVisits.Any((v) => v.RoutingRole != null) == false)
                {
                    leg.Prototype.ScheduledVisits.First().RoutingRole = StationVisit.ERoutingRole.Contracted;
                    leg.Prototype.ScheduledVisits.Last().RoutingRole = StationVisit.ERoutingRole.Contracted;
                    if (leg.MandatoryStop != null)
                        leg.Prototype.ScheduledVisits.First((l) => l.Station == leg.MandatoryStop.Station).RoutingRole = StationVisit.ERoutingRole.Contracted;
                    leg.Prototype.ScheduledVisits.Where((visit) => visit.RoutingRole == null).ForEach((visit) => visit.RoutingRole = StationVisit.ERoutingRole.Intermediate);
                }

                // Fills an unset dispatch direction from the cab layout: both ends with a control
                // post or neither gives null; only the first gives the inverse of
                // VehiclesInOriginalOrder; only the last gives VehiclesInOriginalOrder.
                if (leg.IsReuseType && leg.dispatchReversed == null && leg.Prototype != null)
                    leg.DispatchReversed =
                        leg.Prototype.Vehicles.First().HasControlPost && leg.Prototype.Vehicles.Last().HasControlPost ? null
                        : leg.Prototype.Vehicles.First().HasControlPost ? !leg.Prototype.VehiclesInOriginalOrder
                        : leg.Prototype.Vehicles.Last().HasControlPost ? leg.Prototype.VehiclesInOriginalOrder : null;
                return true;
            }
        }

        private bool Equals(ContractLeg other)
        {
            // Equality rests only on Uuid, consistent with GetHashCode below.
            return Uuid.Equals(other.Uuid);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != GetType()) return false;
            return Equals((ContractLeg)obj);
        }

        public override int GetHashCode()
        {
            return Uuid.GetHashCode();
        }

        // Determines reuse type based on station contracts
        // Sets the reuse type for every contract leg using sane default. Should be called only before leg params are set up,
        // and before the initial save.
        public ReuseMode RefreshReuseType()
        {
            // With a missing end the mode is left unchanged and ARRIVE_EXIT is only returned.
            if (this.Origin == null || this.Destination == null) return ReuseMode.ARRIVE_EXIT;
            bool first = this.Contract.Legs.First() == this;
            bool last = this.Contract.Legs.Last() == this;
            // In a chain of legs the first leg keeps its train; it arrives from outside only when
            // its origin is a border station. The last leg exits only at a border destination, and
            // middle legs always reuse and keep.
            if (this.Contract.Legs.Count > 1)
            {
                if (first)
                    this.ReuseMode = (this.Origin.Station.BorderStation ? ReuseMode.ARRIVE_KEEP : ReuseMode.REUSE_KEEP);
                else if (last)
                    this.ReuseMode = (this.Destination.Station.BorderStation ? ReuseMode.REUSE_EXIT : ReuseMode.REUSE_KEEP);
                else
                    this.ReuseMode = ReuseMode.REUSE_KEEP;
            }
            else
            {
                // A single leg arrives when its origin is a border station and exits when its
                // destination is one, giving the four combinations.
                if (this.Origin.Station.BorderStation)
                    this.ReuseMode = (this.Destination.Station.BorderStation ? ReuseMode.ARRIVE_EXIT : ReuseMode.ARRIVE_KEEP);
                else
                    this.ReuseMode = (this.Destination.Station.BorderStation ? ReuseMode.REUSE_EXIT : ReuseMode.REUSE_KEEP);
            }
            return this.ReuseMode;
        }
    }
}
