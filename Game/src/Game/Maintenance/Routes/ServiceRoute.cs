/*
 * Models a maintenance service route as an ordered list of cell-based steps plus a dispatch
 * schedule. Resolve turns those steps into track objects. It looks each step's cell up in the node
 * repository and returns either one ResolvedStep per step or a failure naming the first step that
 * does not fit. ServiceRouteStep is the authored form that stores grid cells, and ResolvedStep is
 * the form that holds connections and stations. ServiceRouteSchedule works out dispatch slots at
 * FirstOffset plus whole multiples of Period. It skips any slot that is not later than the last
 * fired offset the caller passes in.
 */
using System;
using System.Collections.Generic;
using Game.Context;
using Game.Railroad;
using UnityEngine;

namespace Game.Maintenance.Routes
{
    public class ServiceRoute
    {
        public string Uuid;

        public string Name;

        public readonly List<ServiceRouteStep> Steps = new List<ServiceRouteStep>();

        public ServiceRouteSchedule Schedule = new ServiceRouteSchedule();

        public bool Enabled = true;

        /// <summary>
        /// Resolve fails while OwningDepot is null, and neither Clone nor ToServiceRoute assigns
        /// it, so a copied or restored route needs its depot set before it can resolve.
        /// </summary>
        public MaintenanceDepot OwningDepot;

        /// <summary>
        /// These runtime fields are not copied by Clone or by SavedServiceRoute.
        /// </summary>
        [NonSerialized] public ServiceRouteDispatchBlock ActiveBlock;
        [NonSerialized] public EServiceRouteBlockReason? NotifiedBlockReason;
        [NonSerialized] public bool AutoDispatchParked;

        /// <summary>
        /// The parameterless constructor makes a new GUID; the string overload keeps the given id,
        /// which Clone and ToServiceRoute rely on to keep identity across copies.
        /// </summary>
        public ServiceRoute()
        {
            Uuid = Guid.NewGuid().ToString();
        }

        public ServiceRoute(string uuid)
        {
            Uuid = uuid;
        }

        /// <summary>
        /// Each Add helper appends its step to the end of Steps, so the order of calls is the order
        /// in which Resolve checks the steps.
        /// </summary>
        public ServiceRouteStep AddRouteTo(Vector2 destinationCell, List<Vector2> pathCells = null)
        {
            var step = ServiceRouteStep.RouteTo(destinationCell, pathCells);
            Steps.Add(step);
            return step;
        }

        public ServiceRouteStep AddReverse()
        {
            var step = ServiceRouteStep.Reverse();
            Steps.Add(step);
            return step;
        }

        public ServiceRouteStep AddExitViaSink(Vector2 terminalCell)
        {
            var step = ServiceRouteStep.ExitViaSink(terminalCell);
            Steps.Add(step);
            return step;
        }

        public ServiceRouteStep AddReenterAt(Vector2 platformCell)
        {
            var step = ServiceRouteStep.ReenterAt(platformCell);
            Steps.Add(step);
            return step;
        }

        /// <summary>
        /// Steps are deep-copied, including their path lists. ServiceRouteSchedule.Clone carries
        /// only FirstOffset and Period, so the clone starts with no fired offset, no depot and no
        /// runtime block state.
        /// </summary>
        public ServiceRoute Clone()
        {
            var clone = new ServiceRoute(Uuid)
            {
                Name = Name,
                Enabled = Enabled,
                Schedule = Schedule?.Clone() ?? new ServiceRouteSchedule()
            };
            foreach (var step in Steps)
                clone.Steps.Add(step.Clone());
            return clone;
        }

        /// <summary>
        /// Steps are checked in order and the first failure ends the method with a reason that
        /// names the route (Name, or Uuid when Name is null) and the step index. On success there
        /// is one ResolvedStep per authored step, in the same order.
        /// </summary>
        public ResolveResult Resolve()
        {
            if (OwningDepot == null)
                return ResolveResult.Fail($"Service route '{Name ?? Uuid}' has no owning depot.");

            var repo = Ctx.Deps.NodeRepository;
            if (repo == null)
                return ResolveResult.Fail("NodeRepository unavailable; cannot resolve service route.");

            var resolved = new List<ResolvedStep>(Steps.Count);
            for (int i = 0; i < Steps.Count; i++)
            {
                var step = Steps[i];
                // Reverse needs no lookup and has no destination.
                if (step.Kind == EServiceRouteStepKind.Reverse)
                {
                    resolved.Add(ResolvedStep.Reverse());
                    continue;
                }

                if (step.Kind == EServiceRouteStepKind.ExitViaSink)
                {
                    // The exit cell must hold a Track that has a sink and whose platform belongs
                    // to a station. That station is stored on the resolved step so the following
                    // ReenterAt can be checked against it.
                    if (!(repo.GetConnectionAt(step.DestinationCell) is Track exitTrack)
                        || !exitTrack.HasSink || exitTrack.Platform?.Station == null)
                        return ResolveResult.Fail(
                            $"Service route '{Name ?? Uuid}' step {i} (ExitViaSink {step.DestinationCell}) does not resolve to a border platform with a station.");
                    resolved.Add(ResolvedStep.ExitViaSink(exitTrack, exitTrack.Platform.Station));
                    continue;
                }

                if (step.Kind == EServiceRouteStepKind.ReenterAt)
                {
                    // ReenterAt is valid only when the previous resolved entry is an ExitViaSink.
                    // For example, steps [ExitViaSink, Reverse, ReenterAt] fail at step 2. The
                    // re-entry track must also have a sink and belong to the same Station as that
                    // exit.
                    var previous = resolved.Count > 0 ? resolved[resolved.Count - 1] : null;
                    if (previous == null || previous.Kind != EServiceRouteStepKind.ExitViaSink)
                        return ResolveResult.Fail(
                            $"Service route '{Name ?? Uuid}' step {i} (ReenterAt {step.DestinationCell}) does not directly follow an ExitViaSink step.");
                    if (!(repo.GetConnectionAt(step.DestinationCell) is Track reentryTrack)
                        || !reentryTrack.HasSink
                        || reentryTrack.Platform?.Station != previous.Station)
                        return ResolveResult.Fail(
                            $"Service route '{Name ?? Uuid}' step {i} (ReenterAt {step.DestinationCell}) does not resolve to a sink platform of the preceding jump's station.");
                    resolved.Add(ResolvedStep.ReenterAt(reentryTrack));
                    continue;
                }

                // Any other kind is handled as RouteTo. The cell is matched against coach yard
                // entries first and then against the connection at that cell, and PathCells are
                // passed through without being checked.
                var destination = ServiceRouteAuthoring.ResolveDestinationCell(repo, step.DestinationCell);
                if (destination == null)
                    return ResolveResult.Fail(
                        $"Service route '{Name ?? Uuid}' step {i} (RouteTo {step.DestinationCell}) resolves to no connection.");
                resolved.Add(ResolvedStep.RouteTo(destination, step.PathCells));
            }

            return ResolveResult.Ok(resolved);
        }

        /// <summary>
        /// On success, Steps is filled and FailureReason is null; on failure, Steps is null and
        /// FailureReason holds the message.
        /// </summary>
        public sealed class ResolveResult
        {
            public readonly bool Success;
            public readonly List<ResolvedStep> Steps;
            public readonly string FailureReason;

            private ResolveResult(bool success, List<ResolvedStep> steps, string failureReason)
            {
                Success = success;
                Steps = steps;
                FailureReason = failureReason;
            }

            public static ResolveResult Ok(List<ResolvedStep> steps) => new ResolveResult(true, steps, null);

            public static ResolveResult Fail(string reason) => new ResolveResult(false, null, reason);
        }
    }

    public class ServiceRouteStep
    {
        public EServiceRouteStepKind Kind;

        /// <summary>
        /// For Reverse steps this is Vector2.zero; for ExitViaSink it is the terminal cell, and for
        /// ReenterAt it is the platform cell.
        /// </summary>
        public Vector2 DestinationCell;

        /// <summary>
        /// Only the RouteTo factory accepts path cells; the other factories pass null.
        /// </summary>
        public List<Vector2> PathCells;

        public ServiceRouteStep() { } 

        public ServiceRouteStep(EServiceRouteStepKind kind, Vector2 destinationCell, List<Vector2> pathCells = null)
        {
            Kind = kind;
            DestinationCell = destinationCell;
            PathCells = pathCells;
        }

        public static ServiceRouteStep RouteTo(Vector2 destinationCell, List<Vector2> pathCells = null)
        {
            return new ServiceRouteStep(EServiceRouteStepKind.RouteTo, destinationCell, pathCells);
        }

        public static ServiceRouteStep Reverse()
        {
            return new ServiceRouteStep(EServiceRouteStepKind.Reverse, Vector2.zero, null);
        }

        public static ServiceRouteStep ExitViaSink(Vector2 terminalCell)
        {
            return new ServiceRouteStep(EServiceRouteStepKind.ExitViaSink, terminalCell, null);
        }

        public static ServiceRouteStep ReenterAt(Vector2 platformCell)
        {
            return new ServiceRouteStep(EServiceRouteStepKind.ReenterAt, platformCell, null);
        }

        /// <summary>
        /// The path list is copied, so changing one step's path does not change the clone's path.
        /// </summary>
        public ServiceRouteStep Clone()
        {
            return new ServiceRouteStep(Kind, DestinationCell,
                PathCells != null ? new List<Vector2>(PathCells) : null);
        }
    }

    /// <summary>
    /// Destination is the RouteTo target, the exit track or the re-entry track, and it is null for
    /// Reverse; Station is set only for ExitViaSink.
    /// </summary>
    public class ResolvedStep
    {
        public readonly EServiceRouteStepKind Kind;
        public readonly Connection            Destination;   
        public readonly List<Vector2>         PathCells;     
        public readonly Station               Station;       

        private ResolvedStep(EServiceRouteStepKind kind, Connection destination, List<Vector2> pathCells,
                             Station station = null)
        {
            Kind = kind;
            Destination = destination;
            PathCells = pathCells;
            Station = station;
        }

        public static ResolvedStep RouteTo(Connection destination, List<Vector2> pathCells = null)
        {
            return new ResolvedStep(EServiceRouteStepKind.RouteTo, destination, pathCells);
        }

        public static ResolvedStep Reverse()
        {
            return new ResolvedStep(EServiceRouteStepKind.Reverse, null, null);
        }

        public static ResolvedStep ExitViaSink(Track terminalTrack, Station station)
        {
            return new ResolvedStep(EServiceRouteStepKind.ExitViaSink, terminalTrack, null, station);
        }


        public static ResolvedStep ReenterAt(Track platform)
        {
            return new ResolvedStep(EServiceRouteStepKind.ReenterAt, platform, null);
        }
    }

    /// <summary>
    /// Period is clamped by StepPeriod to the range 30 minutes to 24 hours and moves in 30-minute
    /// steps. A schedule made with the parameterless constructor has zero FirstOffset and zero
    /// Period, so it is not auto-dispatching.
    /// </summary>
    public class ServiceRouteSchedule
    {
        public const int StepMinutes = 30;
        public static readonly TimeSpan MinPeriod = TimeSpan.FromMinutes(StepMinutes);
        public static readonly TimeSpan MaxPeriod = TimeSpan.FromHours(24);
        public static readonly TimeSpan DefaultPeriod = TimeSpan.FromHours(2);
        public static readonly TimeSpan DefaultFirstOffset = TimeSpan.FromHours(6);
        public static readonly TimeSpan Day = TimeSpan.FromHours(24);

        public TimeSpan FirstOffset;

        public TimeSpan Period;

        /// <summary>
        /// LastFiredOffset and BaselineSeeded are kept across saves as LastFiredOffsetTicks by
        /// SavedServiceRouteSchedule, but Clone drops both.
        /// </summary>
        [NonSerialized] public TimeSpan? LastFiredOffset;

        [NonSerialized] public bool BaselineSeeded;

        public ServiceRouteSchedule() { }

        public ServiceRouteSchedule(TimeSpan firstOffset, TimeSpan period)
        {
            FirstOffset = firstOffset;
            Period = period;
        }

        public ServiceRouteSchedule Clone() => new ServiceRouteSchedule(FirstOffset, Period);

        /// <summary>
        /// A zero or negative Period makes SlotToFire and NextSlotAfter return null.
        /// </summary>
        public bool IsAutoDispatching => Period > TimeSpan.Zero;

        /// <summary>
        /// Slots fall at FirstOffset + k*Period for k &gt;= 0, and integer division rounds down to
        /// the last whole period. With FirstOffset 6h, Period 2h and currentTime 11h30, elapsed is
        /// 5h30 and stepsTaken is 2, so the slot is 10h. Before FirstOffset the result is null, and
        /// with a non-positive Period it is FirstOffset itself.
        /// </summary>
        public TimeSpan? LatestSlotAtOrBefore(TimeSpan currentTime)
        {
            if (currentTime < FirstOffset)
                return null;

            if (Period <= TimeSpan.Zero)
                return FirstOffset; 

            long elapsed = (currentTime - FirstOffset).Ticks;
            long periodTicks = Period.Ticks;
            long stepsTaken = elapsed / periodTicks;
            return FirstOffset + TimeSpan.FromTicks(stepsTaken * periodTicks);
        }

        /// <summary>
        /// Only the latest slot is considered, so several missed slots collapse into one. With a
        /// last fired offset of 10h, a time of 11h30 gives slot 10h, which is not later, so the
        /// result is null; at 12h the result is 12h.
        /// </summary>
        public TimeSpan? SlotToFire(TimeSpan currentTime, TimeSpan? lastFiredOffset)
        {
            if (!IsAutoDispatching)
                return null;

            var slot = LatestSlotAtOrBefore(currentTime);
            if (slot == null)
                return null;                                 

            if (lastFiredOffset != null && slot.Value <= lastFiredOffset.Value)
                return null;                                 

            return slot;
        }

        public bool IsDueAt(TimeSpan currentTime, TimeSpan? lastFiredOffset) =>
            SlotToFire(currentTime, lastFiredOffset) != null;

        /// <summary>
        /// From zero or less, stepping up jumps to the 2h default and stepping down stays at zero.
        /// Otherwise the 30-minute step is clamped, so 30 minutes stepped down gives 0, which is
        /// clamped back to 30 minutes; a positive period never reaches zero this way.
        /// </summary>
        public static TimeSpan StepPeriod(TimeSpan current, int direction)
        {
            int sign = Math.Sign(direction);
            if (current <= TimeSpan.Zero)
                return sign > 0 ? DefaultPeriod : TimeSpan.Zero;

            var next = current + TimeSpan.FromMinutes(StepMinutes * sign);
            if (next < MinPeriod) return MinPeriod;
            if (next > MaxPeriod) return MaxPeriod;
            return next;
        }

        /// <summary>
        /// The double modulo wraps the result into [0, 24h) even when it is negative; for example,
        /// 0 stepped down gives -30 minutes, which becomes 23h30.
        /// </summary>
        public static TimeSpan StepFirstOffset(TimeSpan current, int direction)
        {
            int sign = Math.Sign(direction);
            long dayTicks = Day.Ticks;
            var next = current + TimeSpan.FromMinutes(StepMinutes * sign);
            return TimeSpan.FromTicks(((next.Ticks % dayTicks) + dayTicks) % dayTicks);
        }

        /// <summary>
        /// Returns the first slot strictly after the later of now and lastFired. With FirstOffset
        /// 6h, Period 2h and now 10h, elapsed is 4h and stepsTaken is 2+1, so the result is 12h; a
        /// reference that sits exactly on a slot gets the next slot. A reference before FirstOffset
        /// returns FirstOffset.
        /// </summary>
        public TimeSpan? NextSlotAfter(TimeSpan now, TimeSpan? lastFired)
        {
            if (!IsAutoDispatching)
                return null;

            var reference = now;
            if (lastFired != null && lastFired.Value > reference)
                reference = lastFired.Value;

            if (FirstOffset > reference)
                return FirstOffset;

            long elapsed = (reference - FirstOffset).Ticks;
            long periodTicks = Period.Ticks;
            long stepsTaken = elapsed / periodTicks + 1;
            return FirstOffset + TimeSpan.FromTicks(stepsTaken * periodTicks);
        }

        /// <summary>
        /// Same double-modulo wrap as StepFirstOffset; for example, -1h maps to 23h.
        /// </summary>
        public static TimeSpan TimeOfDay(TimeSpan absolute)
        {
            long dayTicks = Day.Ticks;
            return TimeSpan.FromTicks(((absolute.Ticks % dayTicks) + dayTicks) % dayTicks);
        }

        public void ResetFiredBookkeeping()
        {
            LastFiredOffset = null;
            BaselineSeeded = false;
        }
    }
}
