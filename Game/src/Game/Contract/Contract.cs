/*
 * Models a train service contract: its train type and vehicles, an ordered list of legs with their
 * schedules, how often instances repeat and how many are required or allowed, and its payments,
 * penalties and research awards. The schedule-editing methods change visits in the leg prototypes
 * and carry the change over to the contract's trains. Those trains come from the train repository,
 * grouped into runs by ordinal, and every train touched gets a schedule-changed event. The
 * correction methods rebuild each leg's origin, mandatory stop, destination, intermissions and
 * rewards, and the contract's owning station, after stations or times change. SavedContract stores
 * a contract and restores it in two steps: Load builds the contract, and LoadTrains attaches
 * trains once the contract can be found in ContractController.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using Game.Context;
using Game.Railroad;
using Game.Schedule;
using Game.Train;
using UnityEngine;
using Utils;

namespace Game.Contract
{
    /// <summary>
    /// Identity rests on Uuid alone: Equals and GetHashCode ignore every other field, so two
    /// instances with the same Uuid count as equal in sets and dictionaries.
    /// </summary>
    public class Contract : IFocusViewModel
    {
        /// <summary>
        /// Set by the constructor and reassigned by UpdateOwningStation whenever the first leg no
        /// longer visits it.
        /// </summary>
        public Station OwningStation { get; private set; }

        public TrainType TrainType { get; set; }
        /// <summary>
        /// Built from the train type in the constructor. ChangeTrainType replaces it only while the
        /// current vehicles still match the previous type.
        /// </summary>
        public List<Vehicle> TrainComposition { get; private set; } = new();
        
        public string ContractNumber { get; set; }

        /// <summary>
        /// A new GUID is generated when the constructor gets null. Equality, hashing and the saved
        /// references all look contracts up by this value.
        /// </summary>
        public readonly string Uuid;

        /// <summary>
        /// Order matters: Runs sorts trains by leg index, ResetLegServiceCodes assigns letters by
        /// index, and intermissions are measured between each leg and the next one.
        /// </summary>
        public readonly List<ContractLeg> Legs = new List<ContractLeg>();

        /// <summary>
        /// If true, trains stop at every station, not only those with platforms
        /// </summary>
        public bool StopsAtEveryStation;

        /// <summary>
        /// If set, trains will arrive to the first station of the contract within the period. Otherwise it uses default expected average speed.
        /// </summary>
        public readonly int? ExpectedAverageSpeed;

        /// <summary>
        /// Time between cycles start
        /// </summary>
        public TimeSpan Period;

        /// <summary>
        /// Number of trains which have been mandated by this contract
        /// </summary>
        public int MandatoryCount;

        /// <summary>
        /// Maximum number of trains which can be cycled by this contract at a time. Null means unlimited.
        /// </summary>
        public int? MaxCount { get; set; }

        /// <summary>
        /// The setter of ScheduledCount recomputes NextOffset. Without LastScheduledOffset it is
        /// FirstOffset plus (count + 1) periods; for example FirstOffset 0, Period 30 min and count
        /// 2 run the loop for i = 0, 1, 2, giving 90 min. With LastScheduledOffset set, the result
        /// is that offset plus one Period. A negative count skips the loop and leaves FirstOffset.
        /// Set FirstOffset and LastScheduledOffset before ScheduledCount, because NextOffset is
        /// only computed when ScheduledCount is assigned.
        /// </summary>
        private int scheduledCount = -1;

        /// <summary>
        /// Number of trains which have been scheduled or dispatched by this contract
        /// </summary>
        public int ScheduledCount { get => scheduledCount; set { scheduledCount = value; NextOffset = FirstOffset; for (var i = 0; i <= scheduledCount; i++) { NextOffset += Period; }; if (LastScheduledOffset != null) NextOffset = LastScheduledOffset.Value + Period; } }

        /// <summary>
        /// Offset of the last scheduled (or skipped) instance; once set, the next instance follows it by one period.
        /// </summary>
        public TimeSpan? LastScheduledOffset { get; set; }

        /// <summary>
        /// Uuid of the contract window the repeats must start in; null means no window.
        /// </summary>
        public string WindowUuid { get; set; }

        /// <summary>
        /// A null MaxCount makes the lifted comparison false, so skipping stays allowed for as long
        /// as the contract is active. With MaxCount 3, skipping stops once ScheduledCount reaches
        /// 2.
        /// </summary>
        public bool CanSkipNextInstance => IsActive && !(ScheduledCount >= MaxCount - 1);

        public bool IsCustom { get; set; }
       
        /// <summary>
        /// Written only by the ScheduledCount setter.
        /// </summary>
        public TimeSpan NextOffset { get; private set; }
        
        /// <summary>
        /// Research award to be used when primary upgrade has been unlocked.
        /// </summary>
        public int PrimaryResearchAward { get; set; }
        /// <summary>
        /// Research award to be used when secondary upgrade has been unlocked.
        /// </summary>
        public int SecondaryResearchAward { get; set; }

        /// <summary>
        /// Read from the train type config on every access, so it follows ChangeTrainType at once.
        /// </summary>
        public TimeSpan AwardAllowance => TrainTypeConfig.AwardAllowance(TrainType);
        
        /// <summary>
        /// Amount of money left on the table for a trainload behind schedule.
        /// </summary>
        public int DelayPenalization { get; set; }

        /// <summary>
        /// Amount of money left on the table trainload arriving/exiting on a wrong platform.
        /// </summary>
        public int WrongPlatformPenalization { get; set; }

        /// <summary>
        /// Whether braking penalization should be applied.
        /// </summary>
        public bool BrakingPenalization { get; set; }

        public ContractStatus Status { get; set; }
        
        public int MaxSpeed { get; set; }
        
        /// <summary>
        /// Date and time from the start of the game when the contract is accepted.
        /// </summary>
        public TimeSpan? Acceptation { get; set; }
        public int? WaveOccurrenceFactor { get; set; }
        public List<bool> WaveOnsetPhasePresence { get; set; }

        public bool IsOffered => Status == ContractStatus.OFFERED;
        /// <summary>
        /// Active means the status appears in ContractController.ACTIVE_STATUSES. Any status that
        /// is neither offered nor active counts as archived.
        /// </summary>
        public bool IsActive => ContractController.ACTIVE_STATUSES.Contains(Status);
        public bool IsArchived => !IsOffered && !IsActive;
        public bool IsRejectable => !IsArchived;

        /// <summary>
        /// Zero until the contract is accepted. After that it is the trains still owed times the
        /// summed actual payment of all legs, with a floor of zero. Example: MandatoryCount 5,
        /// DispatchedCount 3 and legs paying 100 and 50 give 2 × 150 = 300. Dispatching more than
        /// the mandatory count would go negative and therefore returns 0.
        /// </summary>
        public int RejectPenalization => Acceptation != null ? Math.Max(0, (MandatoryCount - DispatchedCount) * Legs.Sum(leg => leg.PaymentPerTrainActual)) : 0;

        [Obsolete("Rework to support multileg contracts")]
        public bool HasSingleLeg => Legs.Count == 1;

        [Obsolete("Rework to support multileg contracts")]
        public ContractLeg SingleLeg => HasSingleLeg ? Legs.Single() : throw new InvalidOperationException($"Contract has {Legs.Count} legs, SingleLeg can not be returned. Rework your code to support multileg contracts");

        /// <summary>
        /// Sums the payment of all legs, because one instance of the contract runs through every
        /// leg.
        /// </summary>
        public int PaymentPerInstanceActual => Legs.Sum(contractLeg => contractLeg.PaymentPerTrainActual);
        public int PaymentPerInstanceMaximum => Legs.Sum(contractLeg => contractLeg.PaymentPerTrainMaximum);
        
        /// <summary>
        /// Base for NextOffset. Load assigns it through the object initializer, after the
        /// constructor has already computed NextOffset once.
        /// </summary>
        public TimeSpan FirstOffset { get; set; } = TimeSpan.Zero;

        /// <summary>
        /// Montonically increasing number starting at 0 representing the trains dispatched. Preserved across savegames.
        /// </summary>
        public int DispatchedCount;

        /// <summary>
        /// Holds the application version at construction. Load overwrites it with the saved value,
        /// which the nested class can reach because it is private to Contract.
        /// </summary>
        private string gameVersion;

        /// <summary>
        /// Joins the leg schedules in leg order. The shifting methods take an index into this
        /// sequence and use the same index in each run's joined visits, so trains in a run must
        /// come in the same leg order.
        /// </summary>
        public IEnumerable<StationVisit> Schedule => Legs.SelectMany(leg => leg.Schedule);
        /// <summary>
        /// When no visits exist yet, falls back to the contracted stations of all legs with
        /// duplicates removed. The visit-based path keeps repeated stations.
        /// </summary>
        public IEnumerable<Station> Stations => this.Schedule.Any() ? this.Schedule.Select(stationVisit => stationVisit.Station) : Legs.SelectMany(contractLeg => contractLeg.Contracted).Distinct();

        /// <summary>
        /// Legs without a routing result add 0.
        /// </summary>
        public float LegsDistance => Legs.Sum(leg => leg.RoutingResult?.Distance ?? 0);

        public Color Color => SecondaryResearchAward > 0
                ? Ctx.Deps.Colors.Upgrade2AlternativeColor
                : Ctx.Deps.Colors.Upgrade1AlternativeColor;

        /// <summary>
        /// The ScheduledCount = 0 assignment runs while FirstOffset still holds its initial zero,
        /// so NextOffset starts at one Period. MaxSpeed takes the type default; Load may replace it
        /// afterwards.
        /// </summary>
        public Contract(string uuid, Station owningStation, TrainType trainType, string contractNumber, bool stopsAtEveryStation, TimeSpan period, int mandatoryCount, int? maxCount, int? expectedAverageSpeed)
        {
            this.Uuid = uuid ?? Guid.NewGuid().ToString();
            OwningStation = owningStation;
            this.TrainType = trainType;
            TrainComposition = TrainBuilder.ConstructVehicles(trainType);
            ContractNumber = contractNumber;
            StopsAtEveryStation = stopsAtEveryStation;
            Period = period;
            MandatoryCount = mandatoryCount;
            MaxCount = maxCount;
            Status = ContractStatus.OFFERED;
            ExpectedAverageSpeed = expectedAverageSpeed;
            ScheduledCount = 0;
            MaxSpeed = TrainTypeConfig.DefaultMaxSpeed(TrainType);
            gameVersion = Ctx.Deps.ApplicationVersion;
        }

        /// <summary>
        /// Convenience overload: zero period, one mandatory train and at most one train. Load
        /// replaces a zero period with the cycle period.
        /// </summary>
        public Contract(string uuid, Station owningStation, TrainType trainType, string contractNumber, bool stopsAtEveryStation, int expectedAverageSpeed)
            : this(uuid, owningStation, trainType, contractNumber, stopsAtEveryStation, TimeSpan.Zero, 1, 1, expectedAverageSpeed)
        {
        }

        public override string ToString()
        {
            return $"Contract #{ContractNumber} ({Uuid})";
        }

        public string ContractTrainsAbbr() => 
            $"trains {TrainTypeConfig.Prefix(TrainType)}{ContractNumber}*";

        private bool Equals(Contract other)
        {
            return Uuid.Equals(other.Uuid);
        }

        /// <summary>
        /// Requires the exact same runtime type, so an instance of a derived class never equals a
        /// base instance, even with the same Uuid.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is null) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != this.GetType()) return false;
            return Equals((Contract) obj);
        }

        public override int GetHashCode()
        {
            return Uuid.GetHashCode();
        }

        /// <summary>
        /// Starts from ExpectedAverageSpeed, or 80% of MaxSpeed when unset. Each routed leg's
        /// travel time is rounded up to whole minutes, and the speed is recomputed from total
        /// distance over total minutes. Example: base 100 and one leg of 12 give 7.2, rounded up to
        /// 8 minutes, so 720 / 8 = 90. The base is returned unchanged when no leg has a routed
        /// distance above zero.
        /// </summary>
        public int GetExpectedAverageSpeed()
        {
            var expectedAverageSpeed = ExpectedAverageSpeed ?? (int)(MaxSpeed * 0.8f);
            
            if (Legs.All(leg => leg.RoutingResult == null || leg.RoutingResult.Distance == 0))
            {
                return expectedAverageSpeed;
            }
            
            var routedLegs = Legs.Where(leg => leg.RoutingResult != null).ToList();
            var duration = routedLegs.Sum(leg => Mathf.CeilToInt((60 * leg.RoutingResult.Distance) / expectedAverageSpeed));
            return Mathf.RoundToInt((60 * routedLegs.Sum(leg => leg.RoutingResult.Distance)) / duration);
        }
        
        /// <summary>
        /// A negative improvement from any leg is returned immediately, without adding the other
        /// legs. Positive values are summed, and the result never goes below 0 otherwise.
        /// </summary>
        public int GetPossibleRewardImprovement()
        {
            int result = 0;
            
            foreach (var waypoint in Legs)
            {
                int improvement = waypoint.PossibleRewardImprovement();
                if (improvement < 0)
                {
                    return improvement;
                }

                if (improvement > 0)
                {
                    result += improvement;
                }
            }

            return result > 0
                ? result
                : 0;
        }
        
        #region Schedule and its modification
        
        /// <summary>
        /// Changes train platform target at the given station visit for both prototype (if any) and already dispatched trains with higher ordinal in contract.
        /// </summary>
        public void ChangePlatformAt (StationVisit prototypeVisit, int? platformNumber)
        {
            // A null platform number clears the platform assignment. Otherwise the number indexes
            // the station's track list.
            Track actualTrack = platformNumber.HasValue ? prototypeVisit.Station.Tracks[platformNumber.Value] : null;

            // Finds the prototype whose planned visits contain this visit. If no prototype does,
            // the event is still raised, with a null train.
            var prototype = this.Legs.SingleOrDefault(leg1 => leg1.Prototype?.ScheduledVisits.Contains(prototypeVisit) ?? false)?.Prototype;
            
            prototypeVisit.Platform = actualTrack;
            // Changing a platform does not move any times, so the prototype's current final
            // departure serves as the previous end time.
            Ctx.Deps.EventManager.TriggerTrainScheduleChanged(prototype, new []{prototypeVisit}, prototype?.ScheduledVisits.Last().To);

            // Position of the visit in the joined contract schedule. The same position selects the
            // matching visit in every run.
            var prototypeVisitIndex = this.Schedule.ToList().IndexOf(prototypeVisit);
            
            // Includes past runs too. A train already under way is updated only where the visit
            // still lies ahead.
            foreach (var run in Runs(false))
            {
                var runVisitsCount = run.SelectMany(train => train.ActualVisits).Count();
                // The count of actual visits across a run says how far it has got. Example: with 3
                // visits made, index 4 is updated, while index 2 has already happened and is left
                // alone.
                if (prototypeVisitIndex >= runVisitsCount) // not dispatched
                {
                    var updatedVisit = run.SelectMany(train => train.ScheduledVisits).Skip(prototypeVisitIndex).First();
                    var updatedVisitTrain = run.SingleOrDefault(train => train.ScheduledVisits.Contains(updatedVisit));
                    updatedVisit.Platform = actualTrack;
                    Ctx.Deps.EventManager.TriggerTrainScheduleChanged(updatedVisitTrain, new []{updatedVisit}, updatedVisitTrain?.ScheduledVisits.Last().To);
                }
            }
        }

        /// <summary>
        /// Shifts time of arrival and departure at the specified stationVisit and propagates the shift to all dispatched trains after the given visit as well as to the prototype for the rest.
        /// </summary>
        public void ShiftScheduleAt(StationVisit prototypeVisit, TimeSpan arrivalShift, TimeSpan departureShift)
        {
            // The prototype's final departure is captured before shifting, so the event reports
            // the old end time.
            var prototype = this.Legs.SingleOrDefault(leg1 => leg1.Prototype?.ScheduledVisits.Contains(prototypeVisit) ?? false)?.Prototype;
            var previousTo = prototype?.ScheduledVisits.LastOrDefault()?.To;
            
            prototypeVisit.From += arrivalShift;
            prototypeVisit.To += departureShift;
            
            Ctx.Deps.EventManager.TriggerTrainScheduleChanged(prototype, new []{prototypeVisit}, previousTo);

            // Update on dispatched trains
            var prototypeVisitIndex = this.Schedule.ToList().IndexOf(prototypeVisit);
            
            // Only runs whose first-leg train has a prepare time after the current time are
            // shifted. A count of 1 limits each run to the single matching visit.
            foreach (var run in Runs(true))
            {
                var scheduledVisits = run.SelectMany(train => train.ScheduledVisits);
                ShiftVisits(run.ToList(), scheduledVisits, arrivalShift, departureShift, prototypeVisitIndex, 1);
            }
        }

        /// <summary>
        /// Shifts time of arrivals at and departures from all stops after a specified stop.
        /// </summary>
        public void ShiftScheduleAfter(StationVisit prototypeVisit, TimeSpan shift)
        {
            // Shifts start at index + 1, so the given visit itself stays put and only the later
            // ones move.
            var schedule = this.Schedule.ToList();
            var index = schedule.IndexOf(prototypeVisit);

            // Legs without a prototype are left out, so the list holds only real trains.
            ShiftVisits(Legs.Where(leg => leg.Prototype != null).Select(leg => leg.Prototype).ToList(), schedule, shift, shift, index + 1);
            
            foreach (var run in Runs(true))
            {
                var scheduledVisits = run.SelectMany(train => train.ScheduledVisits); 
                ShiftVisits(run.ToList(), scheduledVisits, shift, shift, index + 1);
            }
        }
        
        /// <summary>
        /// Shifts time of arrivals at and departures from all stops before a specified stop.
        /// </summary>
        public void ShiftScheduleBefore(StationVisit prototypeVisit, TimeSpan shift)
        {
            // Reversing the list makes index + 1 onward the visits that come before the given one.
            // Example: for A, B, C, D and visit C, the reversed list is D, C, B, A, index 1, and B
            // and A are shifted.
            var schedule = this.Schedule.ToList();
            schedule.Reverse();
            var index = schedule.IndexOf(prototypeVisit);
            
            // Null prototypes can appear here. ShiftVisits' null-conditional lookup never matches
            // them, so such visits fall into the group with a null key.
            ShiftVisits(Legs.Select(leg => leg.Prototype).ToList(), schedule, shift, shift, index + 1);
            
            foreach (var run in Runs(true))
            {
                var scheduledVisits = run.SelectMany(train => train.ScheduledVisits).ToList();
                scheduledVisits.Reverse();
                ShiftVisits(run.ToList(), scheduledVisits, shift, shift, index + 1);
            }
        }

        /// <summary>
        /// Groups the selected visits by the train in the run that owns them, so each train gets
        /// one event listing all its shifted visits. Each event also carries that train's final
        /// departure, read before the group is shifted. Visits that no train owns are still shifted
        /// and reported with a null train. A null count means every visit from startIdx on.
        /// </summary>
        private void ShiftVisits(IEnumerable<Train.Train> run, IEnumerable<StationVisit> stationVisits, TimeSpan arrivalShift, TimeSpan departureShift, int startIdx, int? count = null)
        {
            var visitsToBeUpdated = stationVisits.Skip(startIdx);
            visitsToBeUpdated.Take(count ?? Int32.MaxValue)
                .GroupBy(visit => run.SingleOrDefault(train => train?.ScheduledVisits.Contains(visit) ?? false))
                .ForEach(grouping =>
                {
                    var train = grouping.Key;
                    var previousTo = train?.ScheduledVisits.LastOrDefault()?.To;
                     
                    grouping.ForEach(visit => visit.Shift(arrivalShift, departureShift));
                    Ctx.Deps.EventManager.TriggerTrainScheduleChanged(train, grouping.ToList(), previousTo);
                });
        }

        /// <summary>
        /// A run is one instance of the contract across all legs. The ordinals come from
        /// non-prototype trains of the first leg, filtered by prepare time when futureOnly is set.
        /// Then all trains of the contract with those ordinals are collected, sorted by leg index
        /// and grouped by ordinal, so each group's joined visits line up with Schedule.
        /// </summary>
        private IEnumerable<IGrouping<int?, Train.Train>> Runs(bool futureOnly)
        {
            var runs = Ctx.Deps.TrainRepository.GetTrainsByContractLeg(this.Legs.First())
                .Where(train => !train.IsPrototype && (!futureOnly || train.PrepareTime > Ctx.Deps.GameControllers.TimeController.CurrentTime))
                .Select(train => train.OrdinalInContract)
                .Where(ordinal => ordinal.HasValue)
                .ToHashSet();
            
            return Ctx.Deps.TrainRepository.GetTrainsByContract(this)
                .Where(train => runs.Contains(train.OrdinalInContract))
                .OrderBy(train => train.ContractLeg.Contract.Legs.IndexOf(train.ContractLeg))
                .GroupBy(train => train.OrdinalInContract);
        }

        /// <summary>
        /// Decides whether shifting the given schedule visit earlier by a certain amount requires fixing the schedule.
        /// </summary>
        /// <param name="stationVisit">The visit about to be changed.</param>
        /// <param name="shift">Shift in a time</param>
        /// <param name="keepIntermission">If set, the fixed schedule will consider that departure time of a last visit of contract leg preceding the one containing the stationVisit can be shifted accordingly. Otherwise there will be 1 minute intermission between those two trains.</param>
        /// <returns></returns>
        public bool ScheduleRequiresFixIfShiftedEarlier(StationVisit stationVisit, TimeSpan shift, bool keepIntermission = true)
        {
            // The visit must belong to exactly one leg.
            var stationVisitLeg = Legs.Single(leg => leg.Schedule.Contains(stationVisit));

            if (stationVisitLeg.Schedule.First() == stationVisit)
            {
                // The first visit of the first leg has nothing before it, so no shift can
                // conflict.
                if (stationVisitLeg == Legs.First())
                {
                    return false;
                }

                // The leg immediately before the visit's leg. If it has no visits, there is
                // nothing to collide with.
                ContractLeg precedingVisitLeg = Legs.TakeWhile(leg => leg != stationVisitLeg).Last();
                
                if (precedingVisitLeg.Schedule.Count == 0)
                {
                    return false;
                }
                
                // This compares the shifted departure of the first visit, not its arrival, with
                // the previous leg's final arrival. The margin is the stored intermission, or a
                // fixed minute when keepIntermission is false.
                if (keepIntermission)
                {
                    if (stationVisit.To + shift >= precedingVisitLeg.Schedule.Last().From + precedingVisitLeg.Intermission)
                    {
                        return false;
                    }
                }
                else
                {
                    if (stationVisit.To + shift >= precedingVisitLeg.Schedule.Last().From + TimeSpan.FromMinutes(1))
                    {
                        return false;
                    }
                }
            }
            else
            {
                StationVisit precedingVisit = stationVisitLeg.Schedule.TakeWhile(visit => visit != stationVisit).Last();
                
                if (stationVisit.From + shift >= precedingVisit.To)
                {
                    return false;
                }
            }

            return true;
        }
        
        /// <summary>
        /// Shifts time of arrivals at and departures from all stops before a specified stop keeping the arrival-to-previous-station times unchanged.
        /// It fixes first the upstream schedule so the time between departure of the previous stop and arrival of this station remains unchanged.
        /// </summary>
        public void ShiftScheduleTransitTimeFix(StationVisit stationVisit, TimeSpan shift)
        {
            // Only when the earlier shift would conflict, every visit before this one moves by the
            // same amount, in prototypes and future runs. The visit itself is not moved here.
            if (ScheduleRequiresFixIfShiftedEarlier(stationVisit, shift))
            {
                ShiftScheduleBefore(stationVisit, shift);
            }
        }

        /// <summary>
        /// Does nothing when the value is unchanged, or when there is no following leg to separate
        /// from. Otherwise every visit after this leg's last visit moves by the difference, e.g. 5
        /// → 8 min moves them 3 min later. CorrectLegsAfterModification then measures the
        /// intermissions again from the shifted schedules.
        /// </summary>
        public void SetIntermissionTime(TimeSpan newIntermission, ContractLeg adjustedLeg)
        {
            if (newIntermission == adjustedLeg.Intermission)
            {
                return;
            }
            
            if (Legs.Count < 2 || Legs.Last() == adjustedLeg)
            {
                return;
            }

            if (adjustedLeg.Schedule.Count > 0)
            {
                ShiftScheduleAfter(adjustedLeg.Schedule.Last(), newIntermission - adjustedLeg.Intermission);
            }

            adjustedLeg.Intermission = newIntermission;
            CorrectLegsAfterModification();
        }

        public void CorrectAllOriginMandatoryDestinationAfterModification(Station removedStation = null)
        {
            for (int index = 0; index < Legs.Count; index++)
            {
                CorrectOriginMandatoryDestinationAfterModification(index, removedStation);
            }
        }

        /// <summary>
        /// With removedStation set, visits at that station are deleted first. A leg that has none
        /// returns at once, with every other correction skipped. After that the origin is built
        /// from the first visit, the destination from the last waypoint, and the mandatory stop
        /// from a middle contracted visit. Routing roles are then rewritten to match.
        /// </summary>
        public void CorrectOriginMandatoryDestinationAfterModification(int contractLegIndex, Station removedStation = null)
        {
            var contractLeg = Legs[contractLegIndex];

            if (removedStation != null)
            {
                var removedVisits = contractLeg.Schedule.Where(visit => visit.Station?.Equals(removedStation) ?? false).ToList();

                if (removedVisits.Count == 0)
                {
                    return;
                }

                removedVisits.ForEach(visit => contractLeg.Schedule.Remove(visit));
            }
            var firstVisit = contractLeg.Schedule.FirstOrDefault();
            // With an empty schedule, the existing origin is kept.
            ContractedStationVisit newOrigin = firstVisit != null 
                ? new ContractedStationVisit(firstVisit.Station, firstVisit.StopDuration, firstVisit.Terminus)
                : contractLeg.Origin;
            if (firstVisit != null)
            {
                firstVisit.RoutingRole = StationVisit.ERoutingRole.Contracted;
            }

            // The destination comes from the waypoints, not the schedule, and needs at least two
            // of them. A single waypoint leaves the leg without a destination.
            var lastVisit = contractLeg.Waypoints.Count > 1 ? contractLeg.Waypoints.Last() : null;
            ContractedStationVisit newDestination = lastVisit != null ? new ContractedStationVisit(lastVisit.Station, lastVisit.StopDuration, false) : null;
            if (lastVisit != null)
            {
                lastVisit.RoutingRole = StationVisit.ERoutingRole.Contracted;
            }

            
            StationVisit mandatoryVisit = null;
            ContractedStationVisit newMandatoryStop = null;
            
            // Custom contracts never get a mandatory stop from here, so theirs ends up null.
            if (!IsCustom)
            {
                // Exactly two contracted visits means only the ends are contracted. The first
                // waypoint is then promoted, so it becomes the middle contracted visit picked
                // below.
                if (contractLeg.Schedule.Count(visit => visit.RoutingRole != null && visit.RoutingRole == StationVisit.ERoutingRole.Contracted) == 2)
                {
                    // mandatory stop changed from waypoint to be stop
                    if (contractLeg.Schedule.Count(visit => visit.RoutingRole != null && visit.RoutingRole == StationVisit.ERoutingRole.Waypoint) != 0)
                    {
                        contractLeg.Schedule.First(visit => visit.RoutingRole != null && visit.RoutingRole == StationVisit.ERoutingRole.Waypoint).RoutingRole = StationVisit.ERoutingRole.Contracted;
                    }
                }

                // Drops the first and last contracted visits and takes the earliest one between
                // them. Example: contracted at A, C and E gives C. With only two, the result is
                // null.
                mandatoryVisit = contractLeg.Schedule.Where(visit => visit.RoutingRole != null && visit.RoutingRole == StationVisit.ERoutingRole.Contracted).Skip(1).SkipLast(1).FirstOrDefault();

                if (mandatoryVisit != null)
                {
                    newMandatoryStop = new ContractedStationVisit(mandatoryVisit.Station, mandatoryVisit.StopDuration, false);
                }
            }

            // The chosen first, last and mandatory visits become Contracted. Any other visit still
            // marked Contracted becomes a Waypoint, so a leg keeps at most those three contracted
            // visits.
            foreach (var visit in contractLeg.Schedule)
            {
                if (visit == firstVisit || visit == lastVisit || visit == mandatoryVisit)
                {
                    visit.RoutingRole = StationVisit.ERoutingRole.Contracted;
                }
                else if (visit.RoutingRole == StationVisit.ERoutingRole.Contracted)
                {
                    visit.RoutingRole = StationVisit.ERoutingRole.Waypoint;
                }
            }

            // The three fields are assigned together at the end, after the routing roles agree
            // with them.
            contractLeg.Origin = newOrigin;
            contractLeg.MandatoryStop = newMandatoryStop;
            contractLeg.Destination = newDestination;
        }

        /// <summary>
        /// A single leg takes the contract number as its service code; with several legs each gets
        /// a letter suffix by index, e.g. "12A", "12B".
        /// </summary>
        public void ResetLegServiceCodes()
        {
            if (Legs.Count == 1)
            {
                Legs.Single().ServiceCode = ContractNumber;
                return;
            }

            for (var i = 0; i < Legs.Count; i++)
            {
                Legs[i].ServiceCode = $"{ContractNumber}{(char)('A' + i)}";
            }
        }

        /// <summary>
        /// After the stations of a blueprint changed: corrects origins, destinations and legs,
        /// rebuilds the schedule of the updated leg (every leg when null) through its waypoints,
        /// recalculates the rewards and stores the waypoints as the preset.
        /// </summary>
        public void GenerateWaypointsForBlueprint(ContractLeg updatedLeg)
        {
            // Corrects the leg ends and intermissions before the rebuild, because
            // RecalculateSchedule reads the corrected waypoints.
            CorrectAllOriginMandatoryDestinationAfterModification(null);
            CorrectLegsAfterModification();

            foreach (ContractLeg leg in Legs)
            {
                if (updatedLeg == null || leg == updatedLeg)
                {
                    // A copy of the previous visits; it is restored if the recalculation leaves
                    // the schedule empty.
                    List<StationVisit> extraVisits = leg.Schedule.ToList();
                    Ctx.Deps.ContractController.RecalculateSchedule(leg, leg.Waypoints, MaxSpeed);
                    if (leg.Schedule.Count == 0)
                        leg.Schedule.AddRange(extraVisits);
                }
            }

            // Runs a second time, so intermissions and the owning station reflect the rebuilt
            // times.
            CorrectLegsAfterModification();

            foreach (ContractLeg leg in Legs)
            {
                // Rewards are recalculated for every leg, but the waypoint preset is stored only
                // for the legs that were rebuilt.
                leg.RecalculateReward();
                if (updatedLeg == null || leg == updatedLeg)
                    Ctx.Deps.ContractController.SetWaypointsPreset(leg, leg.Waypoints);
            }
        }

        /// <summary>
        /// Turns each visit's current stop duration into its minimum duration.
        /// </summary>
        public void SetStationVisitsMinimalDuration()
        {
            foreach (var visit in Legs.SelectMany(contractLeg => contractLeg.Schedule))
            {
                visit.MinimalDuration = visit.StopDuration;
            }
        }

        /// <summary>
        /// The intermission of each leg except the last is the next leg's first departure minus
        /// this leg's last arrival. An overlap pushes every later visit forward and sets the
        /// intermission to 0. Example: last arrival 10:00 and next departure 9:58 give −2, so later
        /// visits move 2 min later. Then rewards are recalculated, the owning station is checked,
        /// and a contract-modified event is raised.
        /// </summary>
        public void CorrectLegsAfterModification()
        {
            var legsCount = Legs.Count;
            for (int index = 0; index < legsCount; index++)
            {
                var leg = Legs[index];
                leg.RefreshReuseType();

                if (index != legsCount - 1)
                {
                    if (leg.Schedule.Count > 0 && Legs[index + 1].Schedule.Count > 0)
                    {
                        var intermission = Legs[index + 1].Schedule.First().To - leg.Schedule.Last().From;
                        if (intermission < TimeSpan.Zero)
                        {
                            leg.Contract.ShiftScheduleAfter(leg.Schedule.Last(), -intermission);
                            intermission = TimeSpan.Zero;
                        }

                        leg.Intermission = intermission;
                    }
                }

                leg.RecalculateReward();
            }

            UpdateOwningStation();
            Ctx.Deps.EventManager.TriggerContractModified(this);
        }

        /// <summary>
        /// The current owning station is kept while the first leg still visits it. Otherwise it is
        /// the origin when there is no destination, or a random pick from origin and destination,
        /// plus the mandatory stop when there is one. Random.Range with integers excludes its upper
        /// bound, so the switch arms cover every value. Legs must not be empty.
        /// </summary>
        public void UpdateOwningStation()
        {
            if (OwningStation != null && Legs[0].Schedule.Any(schedule => schedule.Station == OwningStation))
            {
                return;
            }

            if (Legs[0].Destination == null)
            {
                OwningStation = Legs[0].Origin?.Station;
                return;
            }

            if (Legs[0].MandatoryStop == null)
            {
                OwningStation = UnityEngine.Random.Range(0, 2) switch
                {
                    0 => Legs[0].Origin.Station,
                    1 => Legs[0].Destination.Station,
                };
                return;
            }

            OwningStation = UnityEngine.Random.Range(0, 3) switch
            {
                0 => Legs[0].Origin.Station,
                1 => Legs[0].MandatoryStop.Station,
                2 => Legs[0].Destination.Station,
            };
        }

        #endregion

        public void ChangeTrainType(TrainType newTrainType)
        {
            if (TrainType == newTrainType)
            {
                return;
            }
            
            var originalType = TrainType;
            TrainType = newTrainType;
            // Commuter and urban trains always stop everywhere; any other type clears the flag.
            StopsAtEveryStation = TrainType is TrainType.COMMUTER or TrainType.URBAN;
            
            // Every type except REG keeps only the first leg. It is rebuilt with ARRIVE_EXIT reuse
            // and zero intermission, keeping its Uuid, service code, contracted stations and
            // schedule.
            if (TrainType != TrainType.REG && Legs.Count > 1) 
            {
                Legs.RemoveAll(leg => leg != Legs[0]);
                var contractLeg = new ContractLeg(Legs[0].Uuid, Legs[0].ServiceCode, Legs[0].Contract, ReuseMode.ARRIVE_EXIT, Legs[0].Origin, Legs[0].MandatoryStop, Legs[0].Destination, TimeSpan.Zero, false);
                contractLeg.Schedule.AddRange(Legs[0].Schedule);
                Legs[0] = contractLeg;
            }
            
            foreach (var contractLeg in Legs)
            {
                contractLeg.RefreshReuseType();
                // Minimum stop durations are reset: the default stop duration for commuter and
                // urban trains, zero for everything else.
                contractLeg.Schedule.ForEach(visit => visit.MinimalDuration = contractLeg.Contract.TrainType is TrainType.COMMUTER or TrainType.URBAN
                    ? TrainController.DefaultStopDuration
                    : TimeSpan.Zero);
            }

            // Vehicles and maximum speed are replaced only while they still match the previous
            // type. Values that do not match are kept.
            if (TrainTypeConfig.VehiclesMatchType(TrainComposition, originalType))
            {
                TrainComposition.Clear();
                TrainComposition.AddRange(TrainBuilder.ConstructVehicles(TrainType));
            }

            if (TrainTypeConfig.MaxSpeedMatchesType(MaxSpeed, originalType))
            {
                MaxSpeed = TrainTypeConfig.DefaultMaxSpeed(TrainType);
            }
            // Penalizations are re-rolled with RandomUtils.GaussianRounded for IC, REG, URBAN and
            // FREIGHT. Every other type gets zero.
            switch (TrainType)
            {
                case TrainType.IC:
                    DelayPenalization = RandomUtils.GaussianRounded(1000, 100);
                    WrongPlatformPenalization = RandomUtils.GaussianRounded(500, 100);
                    break;

                case TrainType.REG:
                case TrainType.URBAN:
                case TrainType.FREIGHT:
                    DelayPenalization = RandomUtils.GaussianRounded(500, 100);
                    WrongPlatformPenalization = RandomUtils.GaussianRounded(500, 100);
                    break;

                default:
                    DelayPenalization = 0;
                    WrongPlatformPenalization = 0;
                    break;
            }
            // The scoring model's defaults are applied before the leg rewards are recalculated.
            Ctx.Deps.ContractController.ApplyModeDefaults(Ctx.Deps.LevelController.CurrentLevel.LevelDefinition.ScoringModel, this);
            foreach (var contractLeg in Legs) {
                contractLeg.RecalculateReward();
            }
            Ctx.Deps.EventManager.TriggerContractModified(this);
        }
        
        /// <summary>
        /// Moves every leg visit by the same amount, so the first visit arrives at startingTime
        /// while all gaps stay the same. Example: a first arrival of 08:10 and a target of 08:00
        /// give a −10 min shift. Trains are not touched and no event is raised. An empty first leg
        /// leaves everything unchanged.
        /// </summary>
        public void ShiftScheduleTo(TimeSpan startingTime)
        {
            var firstVisit = Legs.FirstOrDefault()?.Schedule?.FirstOrDefault();
            if (firstVisit == null)
            {
                return;
            }
            
            var shift = startingTime - firstVisit.From;
            foreach (var visit in Legs.SelectMany(leg => leg.Schedule))
            {
                visit.Shift(shift, shift);
            }
        }

        #region Saving

        /// <summary>
        /// A serializable snapshot of a contract. The contract-level fields marked obsolete hold
        /// the single-leg data of saves that have no legs list. Load and LoadTrains are separate
        /// steps: LoadTrains finds the contract through ContractController, so the contract must be
        /// registered there first.
        /// </summary>
        [Serializable]
        public class SavedContract
        {
            private readonly string uuid;
            private readonly SavedStationReference owningStation;
            /// <summary>
            /// The constructor never writes this. Only a deserialized value can select the one-off
            /// handling in Load.
            /// </summary>
            private readonly ContractType contractType;
            private readonly TrainType trainType;
            private readonly List<Vehicle.SavedVehicle> trainComposition;
            /// <summary>
            /// The constructor writes only the string form. The integer is used when the string is
            /// null, both for the number and for choosing the owning station.
            /// </summary>
            public readonly string contractNumberAsString;
            public readonly int? ContractNumber;
            private readonly List<ContractLeg.SavedContractLeg> legs;
            private readonly bool stopsAtEveryStation;
            private readonly TimeSpan period;
            private readonly int mandatoryCount;
            private readonly int? maxCount;
            private readonly int primaryResearchAward;
            private readonly int secondaryResearchAward;
            private readonly int delayPenalization;
            private readonly int wrongPlatformPenalization;
            private readonly int scheduledCount;
            private readonly int dispatchedCount;
            private readonly int? expectedAverageSpeed;
            private readonly int? maxSpeed;
            private int? waveOccurrenceFactor;
            private List<bool> waveOnsetPhasePresence;
            public readonly Train.Train.SavedTrainReference currentTrain;
            private readonly ContractStatus status;
            private readonly string gameVersion;
            private bool isCustom;
            private readonly bool? brakingPenalization;
            private readonly TimeSpan? acceptation;
            private readonly TimeSpan firstOffset;
            private readonly TimeSpan? lastScheduledOffset;
            private readonly string windowUuid;

            /// <summary>
            /// Not persisted; it exists only on snapshots created from a live contract.
            /// </summary>
            [NonSerialized] [IgnoreDataMember] private readonly Contract original;
            
            [Obsolete("Backward compatibility - loading of old saves. Moved to SavedContractLeg")]
            private readonly ReuseMode reuseMode;

            [Obsolete("Backward compatibility - loading of old saves. Moved to SavedContractLeg")]
            private readonly ContractedStationVisit.SavedContractedStationVisit origin;
            [Obsolete("Backward compatibility - loading of old saves. Moved to SavedContractLeg")]
            private readonly ContractedStationVisit.SavedContractedStationVisit destination;
            [Obsolete("Backward compatibility - loading of old saves. Moved to SavedContractLeg")]
            private readonly ContractedStationVisit.SavedContractedStationVisit mandatoryStop;
            [Obsolete("Backward compatibility - loading of old saves. Moved to SavedContractLeg")]
            private readonly int paymentPerTrain;
            [Obsolete("Backward compatibility - loading of old saves. Moved to SavedContractLeg")]
            private readonly int paymentPerTrainMax;
            [Obsolete("Backward compatibility - loading of old saves. Moved to SavedContractLeg")]
            private readonly int paymentPerStationMax;
            [Obsolete("Backward compatibility - loading of old saves. Moved to SavedContractLeg")]
            public readonly Train.Train.SavedTrainReference prototype;

            [Obsolete("Backward compatibility - loading of old saves. Moved to SavedContractLeg")]
            private SavedContract()
            {
            }
            
            public SavedContract(Contract contract)
            {
                owningStation = new SavedStationReference(contract.OwningStation);
                trainType = contract.TrainType;
                trainComposition = contract.TrainComposition.Select(v => new Vehicle.SavedVehicle(v)).ToList();
                uuid = contract.Uuid;
                contractNumberAsString = contract.ContractNumber;
                legs = contract.Legs.Select(contractLeg => new ContractLeg.SavedContractLeg(contractLeg)).ToList();

                period = contract.Period;
                mandatoryCount = contract.MandatoryCount;
                scheduledCount = contract.ScheduledCount;
                maxCount = contract.MaxCount;
                expectedAverageSpeed = contract.ExpectedAverageSpeed;
                maxSpeed = contract.MaxSpeed;
                stopsAtEveryStation = contract.StopsAtEveryStation;
                status = contract.Status;
                primaryResearchAward = contract.PrimaryResearchAward;
                secondaryResearchAward = contract.SecondaryResearchAward;
                delayPenalization = contract.DelayPenalization;
                wrongPlatformPenalization = contract.WrongPlatformPenalization;
                brakingPenalization = contract.BrakingPenalization;
                acceptation = contract.Acceptation;
                firstOffset = contract.FirstOffset;
                lastScheduledOffset = contract.LastScheduledOffset;
                windowUuid = contract.WindowUuid;
                dispatchedCount = contract.DispatchedCount;

                waveOccurrenceFactor = contract.WaveOccurrenceFactor;
                waveOnsetPhasePresence = contract.WaveOnsetPhasePresence;
                isCustom = contract.IsCustom;

                original = contract;
                
                gameVersion = contract.gameVersion;
            }

            public Contract Load()
            {
                // Without a saved owning station, SelectOwningStation derives one from the
                // contracted stations.
                var owningStationImpl = owningStation?.Load() ?? SelectOwningStation();
                var contract = new Contract(uuid, owningStationImpl, trainType, (contractNumberAsString ?? ContractNumber.ToString()), stopsAtEveryStation, period, mandatoryCount, maxCount, expectedAverageSpeed)
                {
                    // MANDATORY_LOADING_ONLY loads as ACCEPTED. A missing acceptance time becomes
                    // zero for accepted, mandatory-loading and fulfilled contracts, so
                    // RejectPenalization still applies to them.
                    Status = status == ContractStatus.MANDATORY_LOADING_ONLY ? ContractStatus.ACCEPTED : status,
                    DelayPenalization = delayPenalization,
                    WrongPlatformPenalization = wrongPlatformPenalization,
                    BrakingPenalization = brakingPenalization ?? false,
                    DispatchedCount = dispatchedCount,
                    PrimaryResearchAward = primaryResearchAward,
                    SecondaryResearchAward = secondaryResearchAward,
                    Acceptation = acceptation ?? (status == ContractStatus.ACCEPTED || status == ContractStatus.MANDATORY_LOADING_ONLY || status == ContractStatus.FULFILLED ? TimeSpan.Zero : null),
                    FirstOffset = firstOffset,
                    WaveOccurrenceFactor = waveOccurrenceFactor,
                    WaveOnsetPhasePresence = waveOnsetPhasePresence,
                    IsCustom = isCustom,
                    gameVersion = this.gameVersion,
                };
                
                // One-off data gets MaxCount 1 and the cycle period. A zero period is also
                // replaced with the cycle period.
                if (contractType == ContractType.OneOff)
                {
                    contract.MaxCount = 1;
                    contract.Period = Ctx.Deps.GameControllers.TimeController.CyclePeriod;
                }

                if (contract.Period == TimeSpan.Zero)
                {
                    contract.Period = Ctx.Deps.GameControllers.TimeController.CyclePeriod;
                }
                
                // A null saved speed keeps the type default set by the constructor.
                contract.MaxSpeed = maxSpeed ?? contract.MaxSpeed;
                contract.TrainComposition = trainComposition?.Select(v => v.Load())?.ToList() ?? contract.TrainComposition;

                // Without a legs list, one leg is rebuilt from the flat fields. For URBAN the
                // maximum payment becomes the fixed part; for every other type it becomes the
                // speed-based part.
                if (legs != null)
                {
                    foreach (var contractLeg in legs)
                    {
                        contract.Legs.Add(contractLeg.Load(contract));
                    }
                }
                else
                {
                    var originImpl = origin.Load();
                    var mandatoryStopImpl = mandatoryStop?.Load();
                    var destinationImpl = destination.Load();

                    var contractLeg = new ContractLeg(null, contract.ContractNumber.ToString(), contract, reuseMode, originImpl, mandatoryStopImpl,
                        destinationImpl, TimeSpan.Zero, false)
                    {
                        PaymentPerTrainActual = paymentPerTrain,
                        PaymentPerTrainFixed = contract.TrainType == TrainType.URBAN ? paymentPerTrainMax : 0,
                        PaymentPerTrainBySpeed = contract.TrainType == TrainType.URBAN ? 0 : paymentPerTrainMax,
                        PaymentPerStationMaximum = paymentPerStationMax,
                    };
                    
                    contract.Legs.Add(contractLeg);
                }

                // LastScheduledOffset is assigned here, and FirstOffset in the initializer, before
                // ScheduledCount, because its setter computes NextOffset from both.
                contract.LastScheduledOffset = lastScheduledOffset;
                contract.WindowUuid = windowUuid;
                contract.ScheduledCount = this.scheduledCount;

                return contract;
            }

            /// <summary>
            /// The choice depends only on saved data. Example: number 7 with a mandatory stop gives
            /// 7 % 3 = 1, the mandatory stop; without one it gives 7 % 2 = 1, the destination.
            /// </summary>
            private Station SelectOwningStation()
            {
                // This heuristic should distribute the contracts between stations very well, and is reproducible
                var hash = ContractNumber ?? (Mathf.Abs(contractNumberAsString.GetHashCode()));

                return mandatoryStop == null
                    ? (hash % 2) switch
                    {
                        0 => origin?.Load().Station,
                        1 => destination?.Load()?.Station,
                    }
                    : (hash % 3) switch
                    {
                        0 => origin.Load().Station,
                        1 => mandatoryStop.Load().Station,
                        2 => destination.Load().Station,
                    };
            }

            /// <summary>
            /// Looks the contract up by Uuid, or by number when the Uuid is null. When nothing
            /// matches, it logs a warning and returns null.
            /// </summary>
            public Contract GetLoaded()
            {
                var contract = uuid != null 
                    ? Ctx.Deps.ContractController.Contracts.FirstOrDefault(c => c.Uuid == uuid)
                    : Ctx.Deps.ContractController.Contracts.FirstOrDefault(c => c.ContractNumber == ContractNumber.ToString());
                
                if (contract == null)
                {
                    Debug.LogWarning($"Contract {ContractNumber} ({uuid}) not found.");
                }
            
                return contract;
            }
            
            /// <summary>
            /// Returns true when there is nothing to attach, because the contract is missing or not
            /// active. Returns false when a leg fails to load its trains, or when data without a
            /// legs list yields no prototype.
            /// </summary>
            public bool LoadTrains()
            {
                var contract = GetLoaded();
                if (contract == null)
                {
                    return true;
                }

                if (!contract.IsActive)
                {
                    return true;
                }

                if (legs != null)
                {
                    foreach (var contractLeg in legs)
                    {
                        if (!contractLeg.LoadTrains())
                        {
                            return false;
                        }
                    }
                }
                else
                {
                    var leg = contract.Legs.Single();
                    leg.Prototype = prototype?.Load();
                    if (leg.Prototype != null)
                    {
                        // Routing roles are rebuilt for data without a legs list. The first and
                        // last visits and the first visit at the mandatory stop's station become
                        // Contracted; visits still without a role become Intermediate.
                        leg.Prototype.ScheduledVisits.First().RoutingRole = StationVisit.ERoutingRole.Contracted;
                        leg.Prototype.ScheduledVisits.Last().RoutingRole = StationVisit.ERoutingRole.Contracted;
                        if (leg.MandatoryStop != null)
                        {
                            leg.Prototype.ScheduledVisits.First(l => l.Station == leg.MandatoryStop.Station).RoutingRole = StationVisit.ERoutingRole.Contracted;   
                        }
                        leg.Prototype.ScheduledVisits.Where(visit => !visit.RoutingRole.HasValue).ForEach(visit => visit.RoutingRole = StationVisit.ERoutingRole.Intermediate);
                    }

                    leg.CurrentTrain = currentTrain?.Load(); // For unfinished trains.
                    if (leg.Prototype == null)
                    {
                        return false;
                    }
                }
            
                return true;
            }
        }

        /// <summary>
        /// Stores only the Uuid. The constructor never sets contractNumber, so the lookup by number
        /// works only with a deserialized value.
        /// </summary>
        [Serializable]
        public class SavedContractReference
        {
            private readonly string uuid;
            private readonly int contractNumber;
            
            private SavedContractReference()
            {
            }
            
            public SavedContractReference(Contract contract)
            {
                uuid = contract.Uuid;
            }
            
            public Contract Load()
            {
                var contract = uuid != null 
                    ? Ctx.Deps.ContractController.Contracts.FirstOrDefault(c => c.Uuid == uuid)
                    : Ctx.Deps.ContractController.Contracts.FirstOrDefault(c => c.ContractNumber == contractNumber.ToString());

                if (contract == null)
                {
                    Debug.LogWarning($"Contract {contractNumber} ({uuid}) not found.");
                }
            
                return contract;
            }
        }
        #endregion
        
    }
}
