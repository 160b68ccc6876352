namespace Game.Maintenance.Routes {
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Game.Context;
    using Game.Hud.InGame.InfoPanel;
    using Multiplayer.Commands.Game;
    using Multiplayer.Commands.Game.Trains;
    using Game.Railroad;
    using Game.Train;

    using UnityEngine;

    using Utils;

    /// <summary>
    /// Service-route driver. Each tick this controller walks the active service locos
    /// (<see cref="Train.IsServiceLoco"/>) with an unfinished <see cref="Train.ActiveRouteRun"/>,
    /// reads the loco's acting signal and requests a route to the current step's destination
    /// through <see cref="RoutingController.CreatePath"/>. Reverse, sink-exit and re-entry steps
    /// have their own handlers. Afterwards it drives parked runs and fires the depots'
    /// scheduled dispatches.
    /// </summary>
    public class ServiceRouteController : IDisposable {
        /// <summary>
        /// Speed below this counts as standing still. It is used for rest checks and for stopping
        /// at coach yard entries.
        /// </summary>
        private const float RestSpeed = 0.01f;

        /// <summary>
        /// The cache is keyed by route instance. Clones used by runs get entries of their own.
        /// </summary>
        private readonly Dictionary<ServiceRoute, ServiceRoute.ResolveResult> resolveCache = new Dictionary<ServiceRoute, ServiceRoute.ResolveResult>();
        private IEventManager subscribedEventManager;

        /// <summary>
        /// Drives every active service-loco run, then the scheduled dispatches.
        /// </summary>
        public void Tick() {
            EnsureSubscribed();
            var locos = Ctx.Deps.GameControllers.TrainSpawnController.TrainsOnBoard;
            for (int i = 0; i < locos.Count; i++) {
                var loco = locos[i];
                if (loco == null || !loco.IsServiceLoco) {
                    continue;
                }
                var run = loco.ActiveRouteRun;
                if (run == null || run.Finished) {
                    continue;
                }
                DriveOne(loco, run);
            }

            TickSchedules();
        }

        private void DriveOne(Train loco, ServiceRouteRun run) {
            if (run.Steps.Count == 0 || run.CurrentStepIndex >= run.Steps.Count) {
                // Defensive: a run with no steps is malformed; finish so the loco frees up.
                FinishRun(loco, run);
                return;
            }

            var step = run.CurrentStep;

            // Steps that don't drive the loco through the normal frontier-routing path.
            switch (step.Kind) {
                case EServiceRouteStepKind.Reverse:
                    DriveReverseStep(loco, run);
                    return;

                case EServiceRouteStepKind.ExitViaSink:
                    DriveExitViaSinkStep(loco, run, step);
                    return;

                case EServiceRouteStepKind.ReenterAt:
                    DriveReenterAtStep(loco, run, step);
                    return;
            }

            DriveRouteToStep(loco, run, step);
        }

        private void DriveRouteToStep(Train loco, ServiceRouteRun run, ResolvedStep step) {
            var dest = step.Destination;
            // Arrival checks come before the route-requested guard, so a loco that arrives while
            // travelling a queued route still advances.
            if (!run.OnLastStep && dest != null && HasReached(loco, dest)) {
                // Intermediate stop reached: advance to the next step.
                AdvanceStep(run);
                return;
            }

            if (run.OnLastStep && dest != null && HasReached(loco, dest)) {
                // Arrived — conclude the run.
                FinishRun(loco, run);
                return;
            }

            if (run.RouteRequestedForCurrentStep) {
                // Already queued a route to this step's destination on the loco's signal; until
                // the run advances the loco is either travelling it, or waiting on the queue —
                // re-queuing would just grow the signal's autoRouteQueue.
                return;
            }

            // The loco only needs a route ahead at certain points. Requesting earlier would queue
            // the route on the wrong signal.
            if (!loco.NeedsRouteAhead()) {
                return;
            }

            var signal = loco.ActingSignalAhead;

            // Perpetual lap loop: the signal keeps routing the loco back onto its perpetual goal,
            // so the step cursor is moved along instead of requesting a route.
            if (signal.PerpetualAutoRouteTo != null) {
                // The signal's perpetual goal is this step's destination, so the lap itself will
                // deliver the loco there. Arrival is detected by the HasReached checks above.
                if (signal.PerpetualAutoRouteTo == dest) {
                    return;
                }

                // One skip per signal; the guard is released when the step advances.
                if (ReferenceEquals(run.PerpetualSkipTakenAt, signal)) {
                    return;
                }

                var lapNodes = LapPathNodes(signal);

                // Skip every routed step whose destination already lies on the lap path this
                // signal is riding.
                int skip = run.CurrentStepIndex;
                while (skip < run.Steps.Count) {
                    var candidate = run.Steps[skip];
                    // The scan stops at the first step that is not a routed step, has no
                    // destination, is the lap goal itself or lies off the lap. Only a contiguous
                    // run of on-lap steps is skipped.
                    if (candidate.Kind != EServiceRouteStepKind.RouteTo || candidate.Destination == null
                        || candidate.Destination == signal.PerpetualAutoRouteTo || !lapNodes.Contains(candidate.Destination)) {
                        break;
                    }
                    skip++;
                }

                // Here no step could be skipped, because the current destination is not on the lap
                // path. The cursor still moves on by exactly one step and stamps the signal, so
                // the same signal cannot trigger this branch again on the next tick.
                if (skip == run.CurrentStepIndex) {
                    if (run.OnLastStep) {
                        FinishRun(loco, run);
                        return;
                    }
                    AdvanceStep(run);
                    run.PerpetualSkipTakenAt = signal;
                    return;
                }

                // Here every remaining step lies on the lap, so the run is over. For example, with
                // 5 steps, a cursor at 2 and steps 2 to 4 all on the lap, skip reaches 5 and the
                // run finishes without any further routing.
                if (skip >= run.Steps.Count) {
                    FinishRun(loco, run);
                    return;
                }
                // Each skipped step goes through AdvanceStep, so the per-step flags are reset for
                // every one of them, not just the last.
                while (run.CurrentStepIndex < skip) {
                    AdvanceStep(run);
                }
                // This is stamped after advancing, because AdvanceStep clears
                // PerpetualSkipTakenAt.
                run.PerpetualSkipTakenAt = signal;
                return;
            }

            // When the signal the loco is acting from is itself the destination, no route from it
            // to itself is requested.
            if (ReferenceEquals(signal.ActingFrom, dest)) {
                return;
            }

            // When the operator authored the cells of the route, prefer the routable candidate
            // whose geometry contains those cells.
            var preferred = step.PathCells is { Count: > 0 }
                ? ServiceRouteAuthoring.MatchPreferredPath(
                    signal,
                    step.Destination,
                    step.PathCells)
                : null;
            if (preferred != null) {
                // A preferred path that cannot be used right now, or a signal that already has
                // queued routes, means the loco waits. It does not fall back to an unconstrained
                // route, which could leave the authored cells.
                if (!preferred.CanUseForRouting(false, false, false) || signal.AutoRouteQueue.Count > 0) {
                    return;
                }

                var boundPath = Ctx.Deps.Interlocking.CreatePath(
                    preferred,
                    false);
                // A pending route counts as requested even when CreatePath returned null, because
                // the signal will hand the loco that route later.
                if (boundPath != null || signal.AutoRouteQueue.Count > 0) {
                    run.RouteRequestedForCurrentStep = true;
                }
                return;
            }

            var path = Ctx.Deps.RoutingController.CreatePath(signal, step.Destination, false, false) != null;
            // The destination may already sit in the signal's auto-route queue from an earlier
            // request. That also counts, so the step is not re-queued.
            var queued = path || signal.AutoRouteQueue.Count > 0 || signal.AutoRouteQueue.Contains(step.Destination);
            if (queued) {
                run.RouteRequestedForCurrentStep = true;
                return;
            }

            // No route to the step's destination from the loco's current frontier. Wait until the
            // loco is at rest, then try to catch the step cursor up before failing the run.
            if (loco.CurrentSpeed >= RestSpeed) {
                if (!run.AwaitingRestAtFrontier) {
                    // Logged once per wait, not every tick.
                    run.AwaitingRestAtFrontier = true;
                    Debug.Log(
                        $"[ServiceRoute] Run for loco '{loco.ReportingNumber}': no route to step " +
                        $"{run.CurrentStepIndex} ('{step.Destination?.Name}') from frontier '{signal?.Name}' — " +
                        "waiting for the loco to come to rest before deciding.");
                }
                return;
            }
            // The cursor is first caught up to a later destination the loco has already reached,
            // then to a later step that is still routable. The run fails only when neither exists.
            if (TryCatchUpStrandedCursor(loco, run, signal)) {
                return;
            }
            if (TryCatchUpByRoutability(loco, run, signal)) {
                return;
            }
            FailRun(loco, run, signal, step.Destination);
        }

        private static bool HasReached(Train loco, Connection destination) {
            // Reached when the loco occupies the destination, or stands at a coach yard's entry.
            return loco.OccupiedNodes.Contains(destination)
                || IsStoppedAtCoachYardDestination(loco, destination);
        }

        /// <summary>
        /// A coach yard is not occupied by the loco, so standing at its entry counts as arrival.
        /// </summary>
        private static bool IsStoppedAtCoachYardDestination(Train loco, Connection destination) =>
            destination is CoachYard yard
            && ReferenceEquals(loco.HeadsTowards, yard.Entry)
            && loco.CurrentSpeed < RestSpeed;

        /// <summary>
        /// A route step drifts stale when the loco moved past it and already occupies a later
        /// step's destination while the step cursor still labels an earlier one. If a later
        /// step's destination (not part of the start occupancy) has been reached, catch the
        /// cursor up to it instead of failing the run.
        /// </summary>
        private static bool TryCatchUpStrandedCursor(Train loco, ServiceRouteRun run, Semaphore signal) {
            // Only destinations the loco truly has reached, and only nodes off the run's
            // start occupancy: the loco's own body stood there at dispatch.
            int target = -1;
            // The scan stops at the first non-RouteTo step, so it never jumps past a reverse,
            // sink-exit or re-entry step.
            for (int i = run.CurrentStepIndex + 1; i < run.Steps.Count; i++) {
                var s = run.Steps[i];
                if (s.Kind != EServiceRouteStepKind.RouteTo || s.Destination == null) {
                    break;
                }
                // Start-occupancy nodes are excluded because the loco stood on them at dispatch.
                // Counting them would let a later step look reached before the loco ever moved.
                if (!run.StartOccupancy.Contains(s.Destination) && HasReached(loco, s.Destination)) {
                    target = i;
                    break;
                }
            }
            if (target < 0) {
                return false;
            }
            Debug.Log(
                $"[ServiceRoute] Run for loco '{loco.ReportingNumber}': step cursor was stranded on " +
                $"step {run.CurrentStepIndex} ('{run.CurrentStep.Destination?.Name}') behind the loco's " +
                $"real frontier '{signal?.Name}' — catching the cursor up to step {target} " +
                $"('{run.Steps[target].Destination?.Name}') without moving the loco.");
            while (run.CurrentStepIndex < target) {
                AdvanceStep(run);
            }
            return true;
        }

        /// <summary>
        /// The nodes of the first possible path from a signal to its perpetual goal — the lap
        /// path its loco is riding.
        /// </summary>
        private static HashSet<Node> LapPathNodes(Semaphore signal) {
            // An empty set is returned when there is no goal or no possible path, which means no
            // step gets skipped.
            var nodes = new HashSet<Node>();
            var goal = signal.PerpetualAutoRouteTo;
            if (goal == null) {
                return nodes;
            }

            // Only the first path is taken, so the lap nodes follow whatever order
            // GetPossiblePaths returns.
            var path = Ctx.Deps.Interlocking.GetPossiblePaths(signal, goal, false, true, false).FirstOrDefault();
            if (path?.Route != null) {
                nodes.UnionWith(path.Route);
            }
            return nodes;
        }

        /// <summary>
        /// Last resort before failing: a later step may route from the loco's real frontier even
        /// when the one the cursor labels does not. If, at rest, a later destination still routes
        /// from the frontier, catch the cursor up to that step. The loco is not moved.
        /// </summary>
        private static bool TryCatchUpByRoutability(Train loco, ServiceRouteRun run, Semaphore signal) {
            if (signal == null) {
                return false;
            }
            // At rest only — the caller gates on the same speed.
            if (loco.CurrentSpeed >= RestSpeed) {
                return false;
            }

            for (int i = run.CurrentStepIndex + 1; i < run.Steps.Count; i++) {
                var s = run.Steps[i];
                if (s.Kind != EServiceRouteStepKind.RouteTo || s.Destination == null) {
                    break; // only contiguous routable-destination steps are worth scanning
                }
                // Never on a start-occupancy node: the loco stood there at dispatch.
                if (!run.StartOccupancy.Contains(s.Destination)
                    && Ctx.Deps.Interlocking.GetPossiblePaths(signal, s.Destination, false, true, false).Any()) {
                    Debug.Log(
                        $"[ServiceRoute] Run for loco '{loco.ReportingNumber}': step cursor on step " +
                        $"{run.CurrentStepIndex} ('{run.CurrentStep.Destination?.Name}') is unroutable from the " +
                        $"loco's frontier '{signal.Name}', at which the loco is at rest — catching the cursor up " +
                        $"to the first routable later step {i} ('{s.Destination?.Name}') without moving the loco.");
                    while (run.CurrentStepIndex < i) {
                        AdvanceStep(run);
                    }
                    return true;
                }
            }
            return false;
        }

        private static void FailRun(Train loco, ServiceRouteRun run, Semaphore signal, Connection destination) {
            // Log, notify the player and conclude the run.
            Debug.LogWarning(
                $"[ServiceRoute] Run for loco '{loco.ReportingNumber}' aborted: signal '{signal?.Name}' cannot allocate or queue a route to '{destination?.Name}' (no path — bad/stale step). Stopping the loco.");
            string uiTable = (string)Ctx.Deps.LocalizationController.UiTableReference;
            string title = new CachedLocalizedString(uiTable, "disruption_title_generic").GetLocalizedString();
            string body = new CachedLocalizedString(uiTable, "service_route_failed_notification_body")
                .GetLocalizedString(loco.ReportingNumber);
            Ctx.Deps.UI.InfoPanelsController.ShowNotificationInfoPanel(
                title,
                body,
                null,
                null,
                15,
                InfoPanelModel.PanelLocation.Preferred);

            FinishRun(loco, run);
        }

        private void DriveReverseStep(Train loco, ServiceRouteRun run) {
            if (!run.ReverseRequested) {
                // The heading at the first tick of the step is captured once. The step completes
                // only when the heading differs from that captured value.
                run.ReverseFromHeadsTowards = loco.HeadsTowards;
                run.ReverseRequested = true;
            }

            // HeadsTowards flips when ReverseAsap takes effect. Until then the waypoint (entry
            // direction) has not changed.
            bool finished = run.ReverseFromHeadsTowards != null
                && loco.HeadsTowards != run.ReverseFromHeadsTowards;

            if (!finished) {
                // Ask again unless a reverse is already pending or the loco cannot reverse.
                if (!loco.StopAndReverse && !loco.ReverseOnceStopped && loco.CanReverse()) {
                    loco.ReverseAsap(true);
                }
                return;
            }

            run.ReverseRequested = false;
            run.ReverseFromHeadsTowards = null;

            if (run.OnLastStep) {
                FinishRun(loco, run);
                return;
            }

            AdvanceStep(run);
        }

        private void DriveExitViaSinkStep(Train loco, ServiceRouteRun run, ResolvedStep step) {
            // The loco has left the board and parked at a sink, which completes the exit. Unless
            // this is the last step, it is re-entered right away from the step's station.
            if (loco.ParkedAtSink != null && !loco.OnBoard) {
                if (run.OnLastStep) {
                    FinishRun(loco, run);
                    return;
                }

                TryReenterFromPark(loco, run, step);
                return;
            }

            if (!run.SinkExitRequested) {
                run.SinkExitRequested = true;
                // The exit is only requested on this tick. The following ticks wait on the
                // ExitViaSink flag.
                loco.ExitViaSink = true;
                return;
            }

            // Do not advance while the sink exit is still pending; wait until the loco
            // actually parks (handled above).
            if (loco.ExitViaSink) {
                return;
            }

            if (run.OnLastStep) {
                FinishRun(loco, run);
                return;
            }

            AdvanceStep(run);
        }

        private static void DriveReenterAtStep(Train loco, ServiceRouteRun run, ResolvedStep step) {
            // An on-board loco means the re-entry already happened, for example through a summon
            // on the tick before.
            if (loco.OnBoard) {
                if (run.OnLastStep) {
                    FinishRun(loco, run);
                    return;
                }
                AdvanceStep(run);
                return;
            }

            var designated = step.Destination as Track;
            var nextIndex = run.CurrentStepIndex + 1;
            var nextStep = nextIndex < run.Steps.Count ? run.Steps[nextIndex] : null;
            // The next step's destination is only used when that step is a RouteTo. Otherwise the
            // platform is not checked for onward routability.
            var nextDestination = nextStep != null && nextStep.Kind == EServiceRouteStepKind.RouteTo ? nextStep.Destination : null;

            // If no designated platform qualifies yet, the run waits and retries every tick.
            if (designated == null || !IsEligibleReentryPlatform(designated, nextDestination)) {
                return;
            }

            SummonParkedServiceLocoCommand.Summon(loco, designated);
            if (run.OnLastStep) {
                FinishRun(loco, run);
                return;
            }
            AdvanceStep(run);
        }

        private static void TryReenterFromPark(Train loco, ServiceRouteRun run, ResolvedStep step) {
            var station = step.Station;
            if (station == null) {
                return;
            }

            // The caller only gets here when the current step is not the last, so the step after
            // the cursor always exists and this index stays in range.
            var nextStep = run.Steps[run.CurrentStepIndex + 1];
            Connection nextDestination;

            if (nextStep.Kind == EServiceRouteStepKind.ReenterAt) {
                var designated = nextStep.Destination as Track;
                var followUp = run.CurrentStepIndex + 2 < run.Steps.Count ? run.Steps[run.CurrentStepIndex + 2] : null;
                var followUpDestination = followUp != null && followUp.Kind == EServiceRouteStepKind.RouteTo ? followUp.Destination : null;

                if (designated == null || !IsEligibleReentryPlatform(designated, followUpDestination)) {
                    return;
                }
                SummonParkedServiceLocoCommand.Summon(loco, designated);
                // Two advances happen here: the first moves past the sink-exit step and the second
                // past the re-entry step that the summon has just carried out. The run may end
                // between them if the re-entry step was the last one.
                AdvanceStep(run);
                if (run.OnLastStep) {
                    FinishRun(loco, run);
                    return;
                }
                AdvanceStep(run);
                return;
            }
            nextDestination = nextStep.Kind == EServiceRouteStepKind.RouteTo ? nextStep.Destination : null;
            // Platforms are tried in key order, so the same free platform is chosen on every peer.
            foreach (var kv in station.Tracks.OrderBy(p => p.Key)) {
                var track = kv.Value;
                if (!IsEligibleReentryPlatform(track, nextDestination)) {
                    continue;
                }
                SummonParkedServiceLocoCommand.Summon(loco, track);
                AdvanceStep(run);
                return;
            }
        }

        private static bool IsEligibleReentryPlatform(Track track, Connection nextDestination) {
            if (track == null) {
                return false;
            }
            // The platform must be active and operational and must have a sink the loco can enter
            // from.
            if (!track.Active || !Building.ConstructionGate.IsOperational(track) || !track.HasSink) {
                return false;
            }
            // Only a free platform can take the loco.
            if (track.AllocationState != Node.State.Free) {
                return false;
            }

            // The platform needs an inward auto signal from its sink.
            var signal = ServiceRouteAuthoring.InwardAutoSignalFromSinkPlatform(track, out _, out _);
            if (signal == null) {
                return false;
            }

            // A platform is rejected if the loco could not route from it to the next step's
            // destination, so a summon never strands the loco there.
            if (nextDestination != null
                && !Ctx.Deps.Interlocking.GetPossiblePaths(signal, nextDestination, false, true, false).Any()) {
                // The next step is unroutable from this platform.
                return false;
            }

            return true;
        }

        /// <summary>
        /// Every per-step flag is reset, so the new step starts clean. A new flag must be added
        /// here too.
        /// </summary>
        private static void AdvanceStep(ServiceRouteRun run) {
            run.CurrentStepIndex++;
            run.RouteRequestedForCurrentStep = false;
            run.ReverseRequested = false;
            run.ReverseFromHeadsTowards = null;
            run.SinkExitRequested = false;
            run.PerpetualSkipTakenAt = null;
            run.AwaitingRestAtFrontier = false;
        }

        /// <summary>
        /// Detaching the run makes the loco free for FreeStabledLoco, and ReconcileRuns drops the
        /// run from its depot on the next schedule tick.
        /// </summary>
        private static void FinishRun(Train loco, ServiceRouteRun run) {
            run.Finished = true;
            loco.ActiveRouteRun = null;
        }

        /// <summary>
        /// Concludes the run of a loco that was stabled with the run still attached, so a stale
        /// run never keeps the loco from being dispatchable.
        /// </summary>
        public void FinishRunOnStabled(Train loco) {
            var run = loco?.ActiveRouteRun;
            if (run == null) {
                return;
            }
            Debug.Log(
                $"[ServiceRoute] Loco '{loco.ReportingNumber}' was stabled with run step " +
                $"{run.CurrentStepIndex} of {run.Steps.Count} still attached — concluding the run so the " +
                $"loco stays dispatchable.");
            FinishRun(loco, run);
        }

        // --- Scheduling phase ------------------------------------------------------------------

        /// <summary>
        /// Walks every depot's authored routes on the game clock
        /// (<see cref="ITimeController.CurrentTime"/>) and dispatches due trips through
        /// <see cref="DispatchServiceRouteCommand"/>.
        /// </summary>
        public void TickSchedules() {
            EnsureSubscribed();
            var depots = EnumerateDepots();
            // With no depots, neither parked runs nor schedules are driven.
            if (depots.Count == 0) {
                return;
            }
            // Save-restored runs materialize first; dead runs are dropped.
            for (int i = 0; i < depots.Count; i++) {
                // Materializing runs before reconciling lets a restored run that is already stale
                // be dropped in the same tick.
                MaterializePendingRuns(depots[i]);
                ReconcileRuns(depots[i]);
            }

            // Parked drivers keep progressing every tick.
            for (int i = 0; i < depots.Count; i++) {
                var list = depots[i].Runs;
                for (int r = 0; r < list.Count; r++) {
                    DriveParkedRun(list[r]);
                }
            }

            // Only the dispatch authority issues scheduled dispatches.
            if (!IsDispatchAuthority()) {
                return;
            }

            var now = Ctx.Deps.GameControllers.TimeController.CurrentTime;
            for (int i = 0; i < depots.Count; i++) {
                var depot = depots[i];
                var routes = depot.Routes;
                for (int r = 0; r < routes.Count; r++) {
                    TryDispatchScheduled(depot, routes[r], now);
                }
            }
        }

        /// <summary>
        /// Drives a parked (off-board, at a sink) run through its sink-exit or re-entry step.
        /// </summary>
        private void DriveParkedRun(ServiceRouteRun run) {
            if (run == null || run.Finished) {
                return;
            }
            var loco = run.Loco;
            // Only off-board locos parked at a sink are handled here. On-board runs are driven by
            // Tick.
            if (loco == null || loco.OnBoard || loco.ParkedAtSink == null) {
                return;
            }
            if (run.Steps.Count == 0 || run.CurrentStepIndex >= run.Steps.Count) {
                return;
            }

            var step = run.CurrentStep;
            if (step.Kind == EServiceRouteStepKind.ExitViaSink) {
                DriveExitViaSinkStep(loco, run, step);
                return;
            }
            if (step.Kind == EServiceRouteStepKind.ReenterAt) {
                DriveReenterAtStep(loco, run, step);
            }
            // Any other kind can't be pending while parked.
        }

        /// <summary>
        /// Drops runs that are finished or no longer the loco's active run so the depot
        /// registry never grows with dead entries.
        /// </summary>
        private static void ReconcileRuns(MaintenanceDepot depot) {
            var runs = depot.Runs;
            // The list is walked backwards, so RemoveAt does not shift entries that have not been
            // visited yet.
            for (int i = runs.Count - 1; i >= 0; i--) {
                var run = runs[i];
                // A run whose loco has moved on to another run, or to none, is dropped even if it
                // is not marked finished.
                if (run == null || run.Finished || run.Loco == null || !ReferenceEquals(run.Loco.ActiveRouteRun, run)) {
                    runs.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// One-shot after a save load: rebuilds the depot's saved runs for service locos that
        /// are still on board or parked at a sink.
        /// </summary>
        private static void MaterializePendingRuns(MaintenanceDepot depot) {
            var pending = depot.PendingRuns;
            if (pending == null) {
                return;
            }
            // The pending list is cleared before materializing, so a failure partway through never
            // replays it.
            depot.PendingRuns = null;
            for (int i = 0; i < pending.Count; i++) {
                MaterializeRun(depot, pending[i]);
            }
        }

        private static void MaterializeRun(MaintenanceDepot depot, SavedServiceRouteRun saved) {
            if (saved == null || saved.Route == null || string.IsNullOrEmpty(saved.LocoUuid)) {
                return;
            }
            var loco = Ctx.Deps.TrainRepository?.GetTrainByUuid(saved.LocoUuid);
            // Only service locos that are on board or parked at a sink get a run back. Locos that
            // are stabled or missing are skipped.
            if (loco == null || !loco.IsServiceLoco || (!loco.OnBoard && loco.ParkedAtSink == null)) {
                return; // non-service identity or already stabled/removed — nothing to drive
            }
            // If the loco already has a run, that run is only registered with the depot and no
            // second run is built from the save.
            if (loco.ActiveRouteRun != null) {
                if (!depot.Runs.Contains(loco.ActiveRouteRun)) {
                    depot.Runs.Add(loco.ActiveRouteRun);
                }
                return;
            }
            var route = saved.Route.ToServiceRoute();
            route.OwningDepot = depot;

            var result = route.Resolve();
            if (result.Success) {
                // The run resumes at the saved step index against the freshly resolved steps.
                var run = new ServiceRouteRun(loco, result.Steps, saved.StepIndex) { Route = route };
                loco.ActiveRouteRun = run;
                depot.Runs.Add(run);
                return;
            }

            // The saved snapshot no longer resolves. A parked driver is left parked; the
            // player can summon it manually.
            if (!loco.OnBoard) {
                Debug.LogWarning(
                    $"[ServiceRoute] A run snapshot no longer resolves and its loco '{loco.ReportingNumber}' " +
                    "is parked off-board — leaving it parked (manual summon).");
                return;
            }
            // Fallback: a boarded loco is routed back to the depot outlet.
            var outlet = depot.Outlet;
            if (outlet != null) {
                var run = new ServiceRouteRun(
                    loco,
                    new List<ResolvedStep> { ResolvedStep.RouteTo(outlet, null) },
                    0
                ) { Route = route };
                loco.ActiveRouteRun = run;
                depot.Runs.Add(run);
                return;
            }
            Debug.LogWarning(
                $"[ServiceRoute] Could not recover out-of-depot loco '{loco.ReportingNumber}' " +
                "(run snapshot unresolvable and no depot outlet). The loco is owned by the existing sink/stop logic.");
        }

        /// <summary>
        /// Per-route fire logic. Uses <see cref="ServiceRouteSchedule.LastFiredOffset"/> and
        /// <see cref="ServiceRoute.ActiveBlock"/> and emits at most one dispatch per
        /// invocation per route. A route that fails to resolve is parked once with a single
        /// notice; nothing re-dispatches or re-notifies it until it is re-authored.
        /// </summary>
        private void TryDispatchScheduled(MaintenanceDepot depot, ServiceRoute route, TimeSpan now) {
            if (route == null) {
                return;
            }
            // Per-route enable gate: disabled routes neither fire nor keep a block.
            if (!route.Enabled) {
                ClearBlock(route);
                return;
            }

            var schedule = route.Schedule;
            // Without auto-dispatching there is nothing to fire and no block to keep.
            if (schedule == null || !schedule.IsAutoDispatching) {
                ClearBlock(route);
                return;
            }
            // A parked route stays silent until ClearBlock resets the flag. That happens when the
            // route is disabled or its auto-dispatch is turned off.
            if (route.AutoDispatchParked) {
                return; // broken route — stays silent until re-authored
            }

            // On the first tick with auto-dispatch, the last fired offset is seeded to the most
            // recent slot at or before now. That slot then counts as already fired.
            if (!schedule.BaselineSeeded) {
                schedule.BaselineSeeded = true;
                schedule.LastFiredOffset = schedule.LatestSlotAtOrBefore(now);
                if (schedule.LastFiredOffset.HasValue) {
                    // If no slot has passed yet, nothing was seeded, and the dispatch check below
                    // can fire the first slot in this same tick.
                    return; // the current slot predates enabling — never fires retroactively
                }
            }

            var due = schedule.SlotToFire(now, schedule.LastFiredOffset);
            if (!due.HasValue) {
                ClearBlock(route);
                return;
            }

            // Resolution is memoised per route instance, so a route that stays unresolvable costs
            // one Resolve until the next interlocking change or board clear.
            if (!ResolveCached(route).Success) {
                ParkAsBroken(route, due.Value);
                return;
            }

            var loco = FreeStabledLoco(depot);
            if (loco == null) {
                RecordBlock(route, due.Value, EServiceRouteBlockReason.NoLoco, depot);
                return;
            }

            var outlet = depot.Outlet;
            // The outlet must be free before a loco is released through it. Otherwise the slot is
            // blocked and retried on the next tick.
            if (outlet == null || outlet.AllocationState != Node.State.Free) {
                RecordBlock(route, due.Value, EServiceRouteBlockReason.OutletBusy, depot);
                return;
            }

            IssueDispatchCommand(depot, route, loco);
            // The slot is marked fired once the command has been sent, so the next call moves on
            // to a later slot. At most one dispatch is issued per route per call.
            schedule.LastFiredOffset = due.Value;

            // A dispatch that came too late for its block still reports the missed slot.
            if (ServiceRouteDispatchDecision.MissedBy(route.ActiveBlock, due.Value)) {
                MaybeNotifyMissed(route, route.ActiveBlock.Reason);
            }
            // Clearing here also resets the notified reason, so a later block can notify again.
            ClearBlock(route);
        }

        /// <summary>
        /// Decides (see <see cref="ServiceRouteDispatchDecision"/>) whether the block record
        /// must be reset, notified and/or logged for this slot.
        /// </summary>
        private void RecordBlock(ServiceRoute route, TimeSpan slot, EServiceRouteBlockReason reason, MaintenanceDepot depot) {
            var before = route.ActiveBlock;
            var same = before != null && before.Slot == slot && before.Reason == reason;
            // Reapplying the same slot and reason changes nothing, because this runs every tick.
            // The only exception is an Unresolvable block that has not been notified yet, which is
            // still evaluated.
            if (same && (reason != EServiceRouteBlockReason.Unresolvable || before.Notified)) {
                return; // no state change — this runs every tick
            }

            // The skip is logged only when a new slot is first blocked. A change of reason within
            // the same slot updates the block but is not logged again.
            var firstTickOfSlot = before == null || before.Slot != slot;
            var verdict = ServiceRouteDispatchDecision.Evaluate(before, slot, reason);
            route.ActiveBlock = verdict.Block;

            if (firstTickOfSlot) {
                Debug.Log(
                    $"[ServiceRoute] Skipping scheduled dispatch of route '{route.Name ?? route.Uuid}' " +
                    $"for slot {slot}: {BlockDetail(reason, depot)}. Will retry next tick.");
            }
            if (verdict.NotifyMissed) {
                MaybeNotifyMissed(route, verdict.MissedReason);
            }
        }

        private static string BlockDetail(EServiceRouteBlockReason reason, MaintenanceDepot depot) {
            switch (reason) {
                case EServiceRouteBlockReason.NoLoco:
                    return $"no free stabled loco at depot '{depot.Name}'";
                case EServiceRouteBlockReason.OutletBusy:
                    return $"depot '{depot.Name}' outlet not free";
                default:
                    return reason.ToString();
            }
        }

        private static void ClearBlock(ServiceRoute route) {
            route.ActiveBlock = null;
            route.NotifiedBlockReason = null;
            route.AutoDispatchParked = false;
        }

        private static void ParkAsBroken(ServiceRoute route, TimeSpan slot) {
            route.ActiveBlock = new ServiceRouteDispatchBlock(slot, EServiceRouteBlockReason.Unresolvable) { Notified = true };
            // Notified is set on the block before the notice goes out, so RecordBlock's same-slot
            // check treats this block as already handled.
            NotifyOncePerReason(route, EServiceRouteBlockReason.Unresolvable, () => NotifyUnresolvable(route));
            route.AutoDispatchParked = true;
            Debug.Log(
                $"[ServiceRoute] Route '{route.Name ?? route.Uuid}' is unresolvable (broken) — " +
                "parked; it will not re-dispatch or re-notify until re-authored.");
        }

        /// <summary>
        /// Notifies about a missed slot at most once per reason until the block is cleared.
        /// </summary>
        private static void MaybeNotifyMissed(ServiceRoute route, EServiceRouteBlockReason reason) {
            NotifyOncePerReason(route, reason, () => NotifyMissed(route, reason));
        }

        private static void NotifyOncePerReason(ServiceRoute route, EServiceRouteBlockReason reason, Action fire) {
            // Only one reason is remembered. Alternating reasons would notify again on each
            // change.
            if (route.NotifiedBlockReason == reason) {
                return;
            }
            fire();
            route.NotifiedBlockReason = reason;
        }

        private static void IssueDispatchCommand(MaintenanceDepot depot, ServiceRoute route, Train loco) {
            Ctx.Deps.CommandController.SendCommand(new DispatchServiceRouteCommand {
                Depot = depot,
                RouteUuid = route.Uuid,
                TrainUuid = loco.Uuid
            });
        }

        private static void NotifyUnresolvable(ServiceRoute route) {
            string uiTable = (string)Ctx.Deps.LocalizationController.UiTableReference;
            string title = new CachedLocalizedString(uiTable, "disruption_title_generic").GetLocalizedString();
            string body = new CachedLocalizedString(uiTable, "service_route_unresolvable_notification_body")
                .GetLocalizedString(route.Name ?? route.Uuid);
            Ctx.Deps.UI.InfoPanelsController.ShowNotificationInfoPanel(
                title, body, null, null, 15,
                InfoPanelModel.PanelLocation.Preferred);
        }

        private static void NotifyMissed(ServiceRoute route, EServiceRouteBlockReason reason) {
            string uiTable = (string)Ctx.Deps.LocalizationController.UiTableReference;
            string title = new CachedLocalizedString(uiTable, "disruption_title_generic").GetLocalizedString();
            string suffix = new CachedLocalizedString(uiTable, ServiceRouteDispatchDecision.ReasonLabelKey(reason)).GetLocalizedString();
            string body = new CachedLocalizedString(uiTable, "service_route_missed_notification_body")
                .GetLocalizedString(route.Name ?? route.Uuid, suffix);
            Ctx.Deps.UI.InfoPanelsController.ShowNotificationInfoPanel(
                title, body, null, null, 15,
                InfoPanelModel.PanelLocation.Preferred);
        }

        /// <summary>
        /// Manual dispatch ignoring the schedule: takes the first free stabled loco of the
        /// owning depot, checks the outlet, resolves live and issues the dispatch command.
        /// The schedule is left untouched.
        /// </summary>
        public bool RunNow(ServiceRoute route) {
            if (route == null) {
                return false;
            }
            var depot = route.OwningDepot;
            if (depot == null) {
                Debug.LogWarning($"[ServiceRoute] RunNow: route '{route.Name ?? route.Uuid}' has no owning depot.");
                return false;
            }
            var loco = FreeStabledLoco(depot);
            if (loco == null) {
                return false;
            }
            var outlet = depot.Outlet;
            if (outlet == null || outlet.AllocationState != Node.State.Free) {
                return false;
            }
            if (!route.Resolve().Success) {
                return false;
            }

            // RunNow resolves live rather than through the cache, so a manual dispatch sees the
            // current board.
            IssueDispatchCommand(depot, route, loco);
            // Deliberately leaves the schedule and any active block untouched.
            return true;
        }

        /// <summary>
        /// True if at least one stabled service loco at this depot has no active run.
        /// Null depot returns false.
        /// </summary>
        public bool HasDispatchableLoco(MaintenanceDepot depot) {
            return depot != null && FreeStabledLoco(depot) != null;
        }

        /// <summary>
        /// Executes a dispatch command: releases the loco from the depot and starts its run,
        /// provided service automation has been researched.
        /// </summary>
        public void ExecuteReplicatedDispatch(MaintenanceDepot depot, ServiceRoute route, Train loco) {
            if (depot == null || route == null || loco == null) {
                return;
            }
            var research = Ctx.Deps.ResearchController;
            // A missing research controller does not block the dispatch. Only a controller that
            // reports the research as not done does.
            if (research != null && !research.HasResearched(ResearchController.Research.ServiceAutomation)) {
                return;
            }
            // The loco must leave the depot first, because StartRun rejects any loco that is not
            // on board.
            if (!depot.DispatchTrain(loco)) {
                Debug.LogWarning(
                    $"[ServiceRoute] ExecuteReplicatedDispatch: DispatchTrain refused loco '{loco.ReportingNumber}' " +
                    $"for route '{route.Name ?? route.Uuid}'.");
                return;
            }
            if (!StartRun(route, loco)) {
                Debug.LogError(
                    $"[ServiceRoute] Dispatched loco '{loco.ReportingNumber}' for route '{route.Name ?? route.Uuid}' " +
                    "but StartRun failed — loco is on board with no run.");
            }
        }

        /// <summary>
        /// The first stabled service loco at the depot without an active run, or null.
        /// </summary>
        private static Train FreeStabledLoco(MaintenanceDepot depot) {
            var stabled = depot.StabledTrains;
            for (int i = 0; i < stabled.Count; i++) {
                var loco = stabled[i];
                // The first match in stabled order wins, so a manual and a scheduled dispatch pick
                // the same loco.
                if (loco != null && loco.IsServiceLoco && loco.ActiveRouteRun == null) {
                    return loco;
                }
            }
            return null;
        }

        private static List<MaintenanceDepot> EnumerateDepots() {
            return Ctx.Deps.NodeRepository?.GetMaintenanceDepots() ?? new List<MaintenanceDepot>();
        }

        /// <summary>
        /// Only the host (or a single-player game, or a missing <see cref="IGameController"/>)
        /// issues scheduled dispatches.
        /// </summary>
        private static bool IsDispatchAuthority() {
            var gc = Ctx.Deps.NetworkClientController;
            // A missing game controller counts as single-player, so dispatches are still fired.
            return gc == null || !gc.IsMultiplayer() || Ctx.Deps.NetworkServerController.IsHost;
        }

        /// <summary>
        /// Memoised <see cref="ServiceRoute.Resolve"/> keyed by route instance. The cache
        /// is invalidated on every InterlockingChanged and BoardCleared event, so a cached
        /// answer never outlives a board change.
        /// </summary>
        private ServiceRoute.ResolveResult ResolveCached(ServiceRoute route) {
            ServiceRoute.ResolveResult result;
            if (!resolveCache.TryGetValue(route, out result)) {
                result = route.Resolve();
                resolveCache[route] = result;
            }
            return result;
        }

        /// <summary>
        /// Drops every memoised route resolution. Subscribed to
        /// <see cref="IEventManager.InterlockingChanged"/> and
        /// <see cref="IEventManager.BoardCleared"/>.
        /// </summary>
        public void InvalidateResolveCache() {
            resolveCache.Clear();
        }

        /// <summary>
        /// Drops only one route's memoised resolution.
        /// </summary>
        public void EvictResolveCache(ServiceRoute route) {
            if (route == null) {
                return;
            }
            resolveCache.Remove(route);
        }

        private void EnsureSubscribed() {
            var em = Ctx.Deps?.EventManager;
            // The subscription follows the current event manager. When that instance changes, the
            // handlers move to the new one and are never added twice.
            if (ReferenceEquals(em, subscribedEventManager)) {
                return;
            }
            Unsubscribe();
            if (em == null) {
                return;
            }
            em.InterlockingChanged += InvalidateResolveCache;
            em.BoardCleared += InvalidateResolveCache;
            subscribedEventManager = em;
        }

        private void Unsubscribe() {
            if (subscribedEventManager == null) {
                return;
            }
            subscribedEventManager.InterlockingChanged -= InvalidateResolveCache;
            subscribedEventManager.BoardCleared -= InvalidateResolveCache;
            subscribedEventManager = null;
        }

        public void Dispose() {
            Unsubscribe();
            resolveCache.Clear();
        }

        /// <summary>
        /// Clones <paramref name="route"/>, resolves the clone against the current board and
        /// registers the resulting run as the loco's active run and with the owning depot.
        /// Returns false on invalid input or a resolution failure.
        ///
        /// The run executes the clone, so later edits of the original route never affect a
        /// loco that is already out.
        /// </summary>
        public bool StartRun(ServiceRoute route, Train loco) {
            if (route == null) {
                Debug.LogError("[ServiceRoute] StartRun: route is null.");
                return false;
            }
            if (loco == null) {
                Debug.LogError($"[ServiceRoute] StartRun: no loco for route '{route.Name ?? route.Uuid}'.");
                return false;
            }
            if (!loco.IsServiceLoco) {
                Debug.LogError($"[ServiceRoute] StartRun: train '{loco.ReportingNumber}' is not a service loco.");
                return false;
            }
            if (!loco.OnBoard) {
                Debug.LogError(
                    $"[ServiceRoute] StartRun: loco '{loco.ReportingNumber}' is not on board — dispatch it from the depot first."
                );
                return false;
            }
            var owningDepot = route.OwningDepot;
            if (owningDepot == null) {
                Debug.LogError($"[ServiceRoute] StartRun: route '{route.Name ?? route.Uuid}' has no owning depot.");
                return false;
            }

            // The run executes a clone, never the live authored instance.
            var runRoute = route.Clone();
            runRoute.OwningDepot = owningDepot;

            var result = runRoute.Resolve();
            if (!result.Success) {
                Debug.LogWarning(
                    $"[ServiceRoute] StartRun: route '{route.Name ?? route.Uuid}' did not resolve: {result.FailureReason}");
                return false;
            }

            var runtimeRun = new ServiceRouteRun(loco, result.Steps, 0) { Route = runRoute };
            loco.ActiveRouteRun = runtimeRun;
            // Register with the depot's run list (restored ones are added by MaterializeRun).
            owningDepot.Runs.Add(runtimeRun);
            return true;
        }
    }
}
