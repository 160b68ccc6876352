/*
 * Builds a maintenance depot's service route one step at a time, drawing each step on the board
 * and offering the next picks as placed buttons. Each user action (a destination pick, a reverse,
 * an exit or re-entry jump, a truncation) changes the working route's step list and then calls
 * RecomputeFromStart. That method replays every step from the depot's first auto signal and
 * rebuilds the frontier signals, the per-step path, ribbon and stub lists, and any error marker.
 * DriveFrontierSelection then turns the final frontier set into destination, reverse or
 * exit-via-sink buttons. Hovering a destination previews one of its possible paths, and the cycle
 * input steps through them. Saving sends an upsert command and returns to the depot configuration
 * view.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Board;
using Game.Building;
using Game.Context;
using Game.Configuration;
using Game.GameIcons.MissingSignal;
using Game.Hud.InGame.BottomBar;
using Game.Hud.InGame.BottomBar.Variants;
using Game.Maintenance.Routes;
using Game.Placeables;
using Game.Railroad;
using Game.Maintenance;
using Game.Shunting;
using Multiplayer.Commands.Game;
using UnityEngine;

namespace Game.FocusViews
{
    public class ServiceRouteEditorFocusView : FocusView<ServiceRouteEditorModel>
    {
        /// <summary>
        /// hasError and errorPoint record whether the last replay stopped early and where its
        /// missing-signal icon sits. Both are reset at the start of every replay and read by the
        /// reverse, exit and panel logic.
        /// </summary>
        bool hasError = false;
        Point errorPoint = null;
        
        /// <summary>
        /// Signals the next step may start from once the last step has been replayed. It is empty
        /// after an error or after a route step whose path ends with no further signal, and it can
        /// hold several signals after an exit-via-sink jump.
        /// </summary>
        readonly List<Semaphore> frontiers = new List<Semaphore>();
        /// <summary>
        /// Message from the last failing authoring call or step check. SetError only logs it; the
        /// panel shows a fixed localized text instead.
        /// </summary>
        string frontierError = null;
        
        /// <summary>
        /// Created in PrepareView or lazily by DefaultBottomBarModel. RefreshPanel returns early
        /// while this is null.
        /// </summary>
        ServiceRouteFocusBottomBarPlaceable bottomBar;
        /// <summary>
        /// Localized labels filled by callbacks started in PrepareView. They start empty so the
        /// panel can render before the lookups complete.
        /// </summary>
        string missingSignalText = "";
        string reverseStepLabel = "";
        string exitViaSinkStepLabel = "";
        string destinationFallbackLabel = "";
        
        /// <summary>
        /// At most one of each button exists at a time. Each is created in DriveFrontierSelection
        /// and torn down by its Clear method before every replay.
        /// </summary>
        ServiceRouteReverseButtonPlaceable reverseButton;
        ServiceRouteExitSinkButtonPlaceable exitSinkButton;
        
        /// <summary>
        /// Destination and re-entry buttons placed for the current frontier. Each one has three
        /// handlers attached, which ClearCandidateButtons detaches.
        /// </summary>
        readonly List<ServiceRouteDestinationButtonPlaceable> candidateButtons = new List<ServiceRouteDestinationButtonPlaceable>();
        
        /// <summary>
        /// Hover state: the button under the pointer, every possible path from its signal to its
        /// destination, and the index of the previewed path. The index means something only while
        /// hoveredPaths is non-null.
        /// </summary>
        ServiceRouteDestinationButtonPlaceable hoveredButton = null;
        List<Path> hoveredPaths = null;
        int hoveredPathIndex = 0;
        Placeables.TrackPathPlaceable hoverPreview = null;
        Placeables.RepeatedPathDecorationPlaceable hoverPreviewDecoration = null;
        /// <summary>
        /// True only while this view has switched mouse zoom off, so each clearing path turns zoom
        /// back on only when the view itself blocked it.
        /// </summary>
        bool zoomBlocked = false;
        
        /// <summary>
        /// The three per-step lists are refilled with one null per route step on each replay, so
        /// they line up with route.Steps by index. An entry stays null for a step that draws
        /// nothing (reverse, exit jump) or that the replay never reached.
        /// </summary>
        readonly List<Path> stepPaths = new List<Path>();
        
        readonly List<Placeables.TrackPathPlaceable> stepRibbons = new List<Placeables.TrackPathPlaceable>();
        readonly List<Placeables.TrackPathPlaceable> stepStubs = new List<Placeables.TrackPathPlaceable>();
        /// <summary>
        /// Bottom-bar step row under the pointer, or -1 for none.
        /// </summary>
        int hoveredStepIndex = -1;
        
        /// <summary>
        /// Signals that already have a highlight sprite in this replay, so a signal touched by
        /// several steps gets only one sprite.
        /// </summary>
        readonly HashSet<Semaphore> highlightedSignals = new HashSet<Semaphore>();

        public override bool ZoomToPlaceables => true;
        
        /// <summary>
        /// Shortcuts into the model. The working route is edited in place by every action and
        /// replayed after each edit.
        /// </summary>
        MaintenanceDepot depot => Model.Depot;
        ServiceRoute route => Model.WorkingRoute;
        
        /// <summary>
        /// Frames the depot outlet, every node of every walked step, every candidate destination
        /// and each frontier signal. When nothing is collected it falls back in turn to the outlet
        /// alone, the depot entry's board node, the depot's board node, and finally the whole board
        /// or a zero-size box.
        /// </summary>
        public override Bounds CameraBoundingBox {
            get {
                // Starts as null so the first point seeds a zero-size box; encapsulating into a
                // default Bounds would also pull in the origin.
                Bounds? bounds = null;
                void Expand(Vector3 worldPoint) {
                    if (bounds.HasValue) {
                        // Bounds is a struct, so the copy is grown and then written back.
                        Bounds value = bounds.Value;
                        value.Encapsulate(worldPoint);
                        bounds = value;
                        return;
                    }

                    bounds = new Bounds(worldPoint, Vector3.zero);
                }

                Connection outlet = depot?.Outlet;
                if (outlet != null) {
                    Expand(GameBoard.ScalePoint(outlet.EndPointGridPoints[0]));
                    Expand(GameBoard.ScalePoint(outlet.EndPointGridPoints[1]));
                }
                foreach (Path stepPath in stepPaths) {
                    if (stepPath?.Route == null) {
                        continue;
                    }
                    // Points add their grid point, coach yards their entry point and connections
                    // both end points. Other node kinds add nothing.
                    foreach (Node node in stepPath.Route) {
                        if (node is Point point) {
                            Expand(GameBoard.ScalePoint(point.GridPoint));
                        } else if (node is CoachYard yard) {
                            Expand(GameBoard.ScalePoint(yard.Entry.GridPoint));
                        } else if (node is Connection conn) {
                            Expand(GameBoard.ScalePoint(conn.EndPointGridPoints[0]));
                            Expand(GameBoard.ScalePoint(conn.EndPointGridPoints[1]));
                        }
                    }
                }
                foreach (ServiceRouteDestinationButtonPlaceable button in candidateButtons) {
                    Connection dest = button?.Destination;
                    if (dest == null) {
                        continue;
                    }
                    // Coach yards are framed by their entry point, and any other destination by
                    // all of its end points.
                    if (dest is CoachYard yard) {
                        Expand(GameBoard.ScalePoint(yard.Entry.GridPoint));
                    } else {
                        foreach (Vector2 p in dest.EndPointGridPoints) {
                            Expand(GameBoard.ScalePoint(p));
                        }
                    }
                }
                foreach (Semaphore explicitFrontier in frontiers) {
                    if (explicitFrontier != null) {
                        Expand(GameBoard.ScalePoint(explicitFrontier.GridPoint));
                    }
                }

                // Bounds.Expand grows the size by 576 on each axis, which is 288 beyond each face.
                // For example, a box from x=0 to x=1000 becomes x=-288 to x=1288.
                if (bounds.HasValue) {
                    Bounds aggregateBounds = bounds.Value;
                    aggregateBounds.Expand(576f);
                    return aggregateBounds;
                }
                if (outlet != null) {
                    Bounds outletBounds = new Bounds(GameBoard.ScalePoint(outlet.EndPointGridPoints[0]), Vector3.zero);
                    outletBounds.Encapsulate(GameBoard.ScalePoint(outlet.EndPointGridPoints[1]));
                    outletBounds.Expand(576f);
                    return outletBounds;
                }
                if (depot?.Entry?.BoardNode?.GetBounds() is Bounds entryBounds) {
                    entryBounds.Expand(576f);
                    return entryBounds;
                }
                if (depot?.BoardNode?.GetBounds() is Bounds boardBounds) {
                    boardBounds.Expand(576f);
                    return boardBounds;
                }
                // Last resort when the depot has neither an outlet nor any board node with bounds.
                return Ctx.Deps.GameBoard.BoundingBox ?? new Bounds(Vector3.zero, Vector3.zero);
            }
        }

        /// <summary>
        /// Subscribes the path-cycle input (Destroy removes the subscription) and creates the
        /// bottom bar. It then starts four localized lookups and replays the route with placeNow
        /// false, so PlaceStandalone is not called from here.
        /// </summary>
        public override void PrepareView(PlaceableGroup placeableGroup) {
            Ctx.Deps.InputActions.GameControls.CyclePaths.performed += OnCyclePaths;
            bottomBar = new ServiceRouteFocusBottomBarPlaceable(OnNameChanged, OnTruncateFrom, OnStepHoverStart, OnStepHoverEnd);
            
            string uiTable = Ctx.Deps.LocalizationController.UiTableReference;
            // The callback can run after this method returns. The destroyed check stops a late
            // string from refreshing a torn-down view.
            new Utils.CachedLocalizedString(uiTable, "shunting_sensor_missing_signal").FillLocalizedStringOnce(s => {
                missingSignalText = s;
                if (!destroyed) {
                    RefreshPanel();
                }
            });
            new Utils.CachedLocalizedString(uiTable, "train_button_reverse").FillLocalizedStringOnce(s => {
                reverseStepLabel = s;
                if (!destroyed) {
                    RefreshPanel();
                }
            });
            new Utils.CachedLocalizedString(uiTable, "service_loco_exit_via_sink_tooltip").FillLocalizedStringOnce(s => {
                exitViaSinkStepLabel = s;
                if (!destroyed) {
                    RefreshPanel();
                }
            });
            new Utils.CachedLocalizedString(uiTable, "node_auto_signal_route").FillLocalizedStringOnce(s => {
                destinationFallbackLabel = s;
                if (!destroyed) {
                    RefreshPanel();
                }
            });

            RecomputeFromStart(false);
        }

        /// <summary>
        /// Unsubscribes the input and destroys the hover preview and every button, which are placed
        /// outside the group. It then clears the group and restores mouse zoom if a hover left it
        /// blocked, before the base teardown runs.
        /// </summary>
        public override void Destroy() {
            Ctx.Deps.InputActions.GameControls.CyclePaths.performed -= OnCyclePaths;
            ClearHoverPreview();
            ClearCandidateButtons();
            ClearReverseButton();
            ClearExitSinkButton();
            PlaceableGroup?.Clear();
            bottomBar = null;
            if (zoomBlocked) {
                Ctx.Deps.CameraController.BoardCamera.MouseZoomingBlocked = false;
                zoomBlocked = false;
            }
            base.Destroy();
        }

        /// <summary>
        /// Creates the bar if it is read before PrepareView has done so, wiring the same four
        /// handlers.
        /// </summary>
        public override BottomBarPlaceable DefaultBottomBarModel => bottomBar ?? (bottomBar = new ServiceRouteFocusBottomBarPlaceable(OnNameChanged, OnTruncateFrom, OnStepHoverStart, OnStepHoverEnd));
        
        /// <summary>
        /// Secondary action: save when the route is valid, cancel otherwise.
        /// </summary>
        public override bool HandleSecondaryAction() {
            // Returns false only once the view is destroyed; otherwise the action is always
            // consumed.
            if (destroyed) {
                return false;
            }
            if (CanSave()) {
                OnSaveClicked();
            } else {
                OnCancelClicked();
            }
            return true;
        }

        /// <summary>
        /// Rebuilds all derived state by replaying route.Steps from the depot's first auto signal.
        /// Everything drawn for the previous state is removed first. Each step then advances a
        /// frontier set of signals, and the first step that no longer resolves sets the error and
        /// stops the walk. Steps after that one stay undrawn, with null entries in the per-step
        /// lists. placeNow false skips PlaceStandalone.
        /// </summary>
        void RecomputeFromStart(bool placeNow = true) {
            ClearHoverPreview();
            ClearCandidateButtons();
            // Removes the group's ribbons, stubs, icons and highlight sprites. The hover preview
            // is placed through the controller rather than the group, so it is cleared separately
            // above.
            PlaceableGroup.RemoveAll<Placeables.TrackPathPlaceable>();
            PlaceableGroup.RemoveAll<Placeables.RepeatedPathDecorationPlaceable>();
            PlaceableGroup.RemoveAll<MissingSignalIconPlaceable>();
            PlaceableGroup.RemoveAll<Placeables.NodePointSpritePlaceable>();
            ClearReverseButton();
            ClearExitSinkButton();
            // Cleared together with the sprites so that HighlightSignal adds a fresh sprite for
            // each signal this replay touches.
            highlightedSignals.Clear();

            // Marks the depot entry in the route color, but only when the entry has a board
            // object.
            if (depot?.Entry?.BoardObject != null) {
                PlaceableGroup.Add(new Placeables.NodePointSpritePlaceable(depot.Entry, RouteColor));
            }

            frontiers.Clear();
            frontierError = null;
            hasError = false;
            errorPoint = null;
            
            stepPaths.Clear();
            stepRibbons.Clear();
            stepStubs.Clear();
            // Null placeholders let the walk assign results by step index. TerminalPathBefore and
            // ApplySegmentColors rely on the lists matching the step count.
            for (int i = 0; i < route.Steps.Count; i++) {
                stepPaths.Add(null);
                stepRibbons.Add(null);
                stepStubs.Add(null);
            }
            hoveredStepIndex = -1;

            // Without a first signal no step can be walked. DriveFrontierSelection then sees an
            // empty frontier with hasError set, so it places no buttons.
            Semaphore signal = ServiceRouteAuthoring.FirstAutoSignalFromDepot(depot, out frontierError, out Point where);
            if (signal == null) {
                SetError(where);
                DriveFrontierSelection();
                RefreshPanel();
                if (placeNow) {
                    RefreshPlaceables();
                }
                return;
            }
            HighlightSignal(signal);
            // Frontier-SET model: a step walks from ONE signal to the next. Normally
            // the set has exactly ONE member (the committed signal after the last
            // step). After an exit-via-sink jump the station can carry inward
            // signals on more than one sink platform, so the set holds all of them.
            // Search + drawing try the set in order.
            List<Semaphore> frontierSet = new List<Semaphore> { signal };
            for (int i = 0; i < route.Steps.Count; i++) {
                ServiceRouteStep step = route.Steps[i];
                // Reverse: with exactly one frontier, reverse from that signal. Otherwise, reverse
                // at the terminal track of the previous step. For example, if step 0 routes to a
                // track with no signal beyond it, the set is empty, and a Reverse at step 1 uses
                // TerminalPathBefore(1), which is step 0's path.
                if (step.Kind == EServiceRouteStepKind.Reverse) {
                    Semaphore reverseFrom = frontierSet.Count == 1 ? frontierSet[0] : null;
                    Path terminal = reverseFrom == null ? TerminalPathBefore(i) : null;
                    Semaphore next = terminal != null
                        ? ServiceRouteAuthoring.ReverseFrontierAtTerminal(terminal, out frontierError, out where)
                        : ServiceRouteAuthoring.ReverseFrontierAfter(reverseFrom, out frontierError, out where);
                    frontierSet.Clear();
                    if (next == null) {
                        SetError(where);
                        break;
                    }
                    frontierSet.Add(next);
                    continue;
                }
                // ExitViaSink: the step's cell must still hold a sink track whose platform belongs
                // to a station. The frontier then becomes all of that station's inward signals.
                // Nothing is drawn, so this step's ribbon entry stays null.
                if (step.Kind == EServiceRouteStepKind.ExitViaSink) {
                    Track atDestination = Ctx.Deps.NodeRepository.GetConnectionAt(step.DestinationCell) as Track;
                    Station station = atDestination != null && atDestination.HasSink ? atDestination.Platform?.Station : null;
                    frontierSet.Clear();
                    if (station == null) {
                        frontierError = $"Step {i + 1} no longer resolves to a border platform with a station — truncate from here and re-pick.";
                        // The track's sink entry marks the error. When the cell holds no track
                        // this is null and no icon is added.
                        SetError(atDestination?.EndPoints.OfType<SinkEntry>().FirstOrDefault());
                        break;
                    }
                    frontierSet.AddRange(ServiceRouteAuthoring.InwardFrontiersOfStation(station));
                    if (frontierSet.Count == 0) {
                        frontierError = $"Step {i + 1}: no sink platform of the station has an inward auto signal — truncate from here and re-pick.";
                        SetError(atDestination.EndPoints.OfType<SinkEntry>().FirstOrDefault());
                        break;
                    }
                    continue;
                }
                // ReenterAt is valid only directly after an ExitViaSink step. Its cell must be a
                // sink platform of that same station, and the frontier narrows to the inward
                // signal of that platform.
                if (step.Kind == EServiceRouteStepKind.ReenterAt) {
                    ServiceRouteStep previous = i > 0 ? route.Steps[i - 1] : null;
                    if (previous == null || previous.Kind != EServiceRouteStepKind.ExitViaSink) {
                        frontierError = $"Step {i + 1} must directly follow an exit-via-sink jump — truncate from here and re-pick.";
                        SetError(frontierSet.Count > 0 ? frontierSet[0] : null);
                        frontierSet.Clear();
                        break;
                    }
                    Station jumpStation = StationOfJumpStep(previous);
                    Track target = Ctx.Deps.NodeRepository.GetConnectionAt(step.DestinationCell) as Track;
                    frontierSet.Clear();
                    if (jumpStation == null || target == null || !target.HasSink || target.Platform?.Station != jumpStation) {
                        frontierError = $"Step {i + 1} no longer resolves to a sink platform of the jump's station — truncate from here and re-pick.";
                        SetError(target?.EndPoints.OfType<SinkEntry>().FirstOrDefault());
                        break;
                    }
                    // The chosen platform's inward signal joins the committed set.
                    Semaphore reentry = ServiceRouteAuthoring.InwardAutoSignalFromSinkPlatform(target, out _, out where);
                    if (reentry == null) {
                        frontierError = $"Step {i + 1}: the chosen platform has no inward auto signal — truncate from here and re-pick.";
                        SetError(where);
                        break;
                    }
                    DrawPlatformSegment(i, target);
                    HighlightSignal(reentry);
                    frontierSet.Add(reentry);
                    continue;
                }

                // Any other kind is treated as a walked route step: its cell must still resolve to
                // a connection, and a path must exist from one of the frontiers.
                Connection destination = ServiceRouteAuthoring.ResolveDestinationCell(Ctx.Deps.NodeRepository, step.DestinationCell);
                if (destination == null) {
                    frontierError = $"Step {i + 1} no longer resolves to a track — truncate from here and re-pick.";
                    SetError(frontierSet.Count > 0 ? frontierSet[0] : null);
                    frontierSet.Clear();
                    break;
                }
                // The path's next signal becomes the only frontier. When the path ends without
                // one, the set empties, which is the state TerminalPathBefore later reports as a
                // terminal track.
                Path path = PathFromFrontiers(frontierSet, destination, step.PathCells);
                if (path != null) {
                    // Ribbon + stub for THIS step are drawn as soon as the step's
                    // route walks; ApplySegmentColors re-colors them afterwards.
                    stepPaths[i] = path;
                    DrawSegment(i, path, destination);
                    HighlightSignal(path.NextSemaphore);
                    frontierSet.Clear();
                    if (path.NextSemaphore != null) {
                        frontierSet.Add(path.NextSemaphore);
                    }
                } else {
                    frontierError = $"Step {i + 1} is no longer reachable from the previous signal — truncate and re-pick.";
                    SetError(frontierSet.Count > 0 ? frontierSet[0] : null);
                    frontierSet.Clear();
                    break;
                }
            }
            // Copies the final set into frontiers. It is empty after a break or a signal-less path
            // end, and it may hold several signals after an exit jump.
            frontiers.Clear();
            frontiers.AddRange(frontierSet);
            // The buttons, segment colors and panel all read the state the walk just produced, so
            // they run after it.
            DriveFrontierSelection();
            ApplySegmentColors();
            RefreshPanel();
            if (placeNow) {
                RefreshPlaceables();
            }
        }
        
        /// <summary>
        /// Marks the replay as failed and, when a point is given, adds a missing-signal icon there.
        /// Every caller stops the walk right after calling it, so it runs at most once per replay.
        /// </summary>
        void SetError(Point point) {
            hasError = true;
            errorPoint = point;
            if (frontierError != null) {
                Debug.Log($"[ServiceRouteEditor] {frontierError}");
            }
            if (point != null) {
                PlaceableGroup.Add(new MissingSignalIconPlaceable(null, point));
            }
        }
        
        /// <summary>
        /// Skips signals with no board object. HashSet.Add returns false for a signal already
        /// highlighted, which prevents a duplicate sprite.
        /// </summary>
        void HighlightSignal(Semaphore signal) {
            if (signal?.BoardObject == null) {
                return;
            }
            if (!highlightedSignals.Add(signal)) {
                return;
            }
            PlaceableGroup.Add(new Placeables.NodePointSpritePlaceable(signal, SignalHighlightColor));
        }
        
        /// <summary>
        /// Chooses the pick controls for the current end of the route. With an empty frontier, only
        /// reverse (plus exit-via-sink at a station sink track) is offered, and only at a terminal
        /// track with no error. Directly after an exit jump, one re-entry button is placed per
        /// qualifying sink platform. Otherwise one destination button is placed per distinct
        /// reachable destination, plus a reverse button unless the last step is a jump or re-entry.
        /// </summary>
        void DriveFrontierSelection() {
            if (frontiers.Count == 0) {
                // Looks only at the last step, so an empty frontier after a Reverse, a jump or an
                // error offers nothing.
                Path previousTerminal = hasError ? null : TerminalPathBefore(route.Steps.Count);
                if (previousTerminal == null) {
                    return;
                }
                // Here the reverse button is anchored on the terminal track, not on a signal.
                reverseButton = new ServiceRouteReverseButtonPlaceable(previousTerminal.Destination);
                reverseButton.PrimaryAction += OnReverseButtonClicked;
                Ctx.Deps.PlaceableController.PlaceCoroutine(reverseButton);
                // Sink border platform with a station → also offer the
                // exit-via-sink step beside the reverse button.
                if (previousTerminal.Destination is Track terminalTrack && terminalTrack.HasSink && terminalTrack.Platform?.Station != null) {
                    exitSinkButton = new ServiceRouteExitSinkButtonPlaceable(terminalTrack);
                    exitSinkButton.PrimaryAction += OnExitSinkButtonClicked;
                    Ctx.Deps.PlaceableController.PlaceCoroutine(exitSinkButton);
                }
                return;
            }
            // After an exit-via-sink jump, offer the station's sink platforms as
            // re-entry picks.
            bool afterExitSinkJump = route.Steps.Count > 0 && route.Steps[^1].Kind == EServiceRouteStepKind.ExitViaSink;
            bool afterReenterJump = route.Steps.Count > 0 && route.Steps[^1].Kind == EServiceRouteStepKind.ReenterAt;
            // If the jump's station no longer resolves, this falls through to the ordinary
            // destination search below.
            if (afterExitSinkJump) {
                Station jumpStation = StationOfJumpStep(route.Steps[^1]);
                if (jumpStation != null) {
                    // Keep every committed dock visible while the destination is chosen.
                    foreach (Semaphore committed in frontiers) {
                        HighlightSignal(committed);
                    }
                    // Deterministic order by station line key.
                    foreach (KeyValuePair<int, Track> platformEntry in jumpStation.Tracks.OrderBy(p => p.Key)) {
                        Track platform = platformEntry.Value;
                        if (platform == null || !platform.HasSink) {
                            continue;
                        }
                        // Platforms without an inward auto signal are skipped. A station where
                        // none qualify shows no pick at all.
                        Semaphore candidate = ServiceRouteAuthoring.InwardAutoSignalFromSinkPlatform(platform, out _, out _);
                        if (candidate == null) {
                            continue;
                        }
                        ServiceRouteDestinationButtonPlaceable button =
                            new ServiceRouteDestinationButtonPlaceable(candidate, platform, null, true);
                        button.OnPointerEnter += OnCandidateHover;
                        button.OnPointerExit += OnCandidateHoverEnd;
                        button.Picked += OnCandidatePicked;
                        Ctx.Deps.PlaceableController.PlaceCoroutine(button);
                        candidateButtons.Add(button);
                    }
                    return;
                }
            }
            // Pairs each possible path with the signal it starts from, so each button knows which
            // frontier reaches its destination.
            List<(Semaphore frontier, Path path)> candidates = new List<(Semaphore, Path)>();
            foreach (Semaphore currentFrontier in frontiers) {
                HighlightSignal(currentFrontier);
                foreach (Path path in Ctx.Deps.Interlocking.GetPossiblePaths(currentFrontier, false, true, false)) {
                    candidates.Add((currentFrontier, path));
                }
            }
            // One button per destination. When several frontiers or paths reach it, the first pair
            // is used, which comes from the earliest frontier in the set. Paths with a null
            // destination get no button.
            foreach (var group in candidates.GroupBy(t => t.path.Destination)) {
                if (group.Key == null) {
                    continue;
                }
                (Semaphore frontier, Path path) = group.First();
                ServiceRouteDestinationButtonPlaceable button =
                    new ServiceRouteDestinationButtonPlaceable(frontier, group.Key, path.NextSemaphore, false);
                button.OnPointerEnter += OnCandidateHover;
                button.OnPointerExit += OnCandidateHoverEnd;
                button.Picked += OnCandidatePicked;
                Ctx.Deps.PlaceableController.PlaceCoroutine(button);
                candidateButtons.Add(button);
            }
            // No reverse button right after a jump or re-entry step.
            bool reenterFrontier = afterExitSinkJump || afterReenterJump;
            if (reenterFrontier) {
                return;
            }

            // Reverse is offered from the first frontier only, even when the set holds several.
            reverseButton = new ServiceRouteReverseButtonPlaceable(frontiers[0]);
            reverseButton.PrimaryAction += OnReverseButtonClicked;
            Ctx.Deps.PlaceableController.PlaceCoroutine(reverseButton);
        }
        
        /// <summary>
        /// Loads every possible path from the button's signal to its destination, starts on the
        /// default path, draws its preview and blocks mouse zoom until the hover ends or the
        /// buttons are cleared.
        /// </summary>
        void OnCandidateHover(int index, ShuntingCommandPlaceable placeable) {
            if (destroyed) {
                return;
            }
            if (!(placeable is ServiceRouteDestinationButtonPlaceable button)) {
                return;
            }
            // A sink re-entry pick has no possible paths — no preview.
            if (button.IsReentryPick) {
                return;
            }
            if (button.ExecutedOn == null) {
                return;
            }
            hoveredButton = button;
            hoveredPaths = Ctx.Deps.Interlocking.GetPossiblePaths(button.ExecutedOn, button.Destination, false, true, false).ToList();
            // FindIndex returns -1 when no path is marked default, and Max turns that into 0.
            hoveredPathIndex = Mathf.Max(0, hoveredPaths.FindIndex(p => p.IsDefault));
            DrawHoverPreview();
            Ctx.Deps.CameraController.BoardCamera.MouseZoomingBlocked = true;
            zoomBlocked = true;
        }
        
        /// <summary>
        /// Runs for any hover exit and always lifts the zoom block.
        /// </summary>
        void OnCandidateHoverEnd(ShuntingCommandPlaceable placeable) {
            ClearHoverPreview();
            hoveredButton = null;
            hoveredPaths = null;
            Ctx.Deps.CameraController.BoardCamera.MouseZoomingBlocked = false;
            zoomBlocked = false;
        }
        
        void OnCyclePaths(UnityEngine.InputSystem.InputAction.CallbackContext ctx) {
            // Cycling needs a live hover with at least two paths to choose between.
            if (destroyed || hoveredButton == null || hoveredPaths == null || hoveredPaths.Count < 2) {
                return;
            }
            // The cast truncates toward zero, so a reading of 0.5 counts as no direction.
            int direction = (int)ctx.ReadValue<float>();
            if (direction == 0) {
                return;
            }
            // Wraps in both directions. With 3 paths and index 0, a negative direction gives ((0 -
            // 1) % 3 + 3) % 3 = 2. Adding Count first avoids the negative remainder of C#'s %
            // operator.
            hoveredPathIndex = ((hoveredPathIndex + (direction > 0 ? 1 : -1)) % hoveredPaths.Count + hoveredPaths.Count) % hoveredPaths.Count;
            DrawHoverPreview();
        }

        /// <summary>
        /// Replaces any earlier preview with a ribbon of the selected path and a repeated
        /// decoration along it, anchored at the hovered button's signal. Both are placed through
        /// the controller, so the group's RemoveAll does not touch them and ClearHoverPreview alone
        /// owns them.
        /// </summary>
        void DrawHoverPreview() {
            ClearHoverPreview();
            if (hoveredPaths == null || hoveredPaths.Count == 0) {
                return;
            }
            Path path = hoveredPaths[hoveredPathIndex];
            if (path?.Route == null) {
                return;
            }
            // sortOrder 73 (one above the committed segment drawn at 72): keeps the
            // preview above already-committed route ribbons on shared track.
            hoverPreview = new Placeables.TrackPathPlaceable(path.Route, SelectionHighlightColor, 73, 10f, false);
            Ctx.Deps.PlaceableController.PlaceCoroutine(hoverPreview);
            // Uses the ribbon's grid points, so the ribbon has to be built first.
            hoverPreviewDecoration = new Placeables.RepeatedPathDecorationPlaceable(
                hoverPreview.GridPoints.ToList(),
                SelectionHighlightColor,
                2,
                hoveredButton.ExecutedOn.GridPoint
            );
            Ctx.Deps.PlaceableController.PlaceCoroutine(hoverPreviewDecoration);
        }
        
        void ClearHoverPreview() {
            if (hoverPreview != null) {
                hoverPreview.Destroy();
                hoverPreview = null;
            }
            if (hoverPreviewDecoration != null) {
                hoverPreviewDecoration.Destroy();
                hoverPreviewDecoration = null;
            }
        }
        
        /// <summary>
        /// Appends one step for the picked button and replays the whole route.
        /// </summary>
        void OnCandidatePicked(ServiceRouteDestinationButtonPlaceable button) {
            if (destroyed) {
                return;
            }
            ClearHoverPreview();
            // A sink re-entry pick records a jump, not a walk: no path cells.
            if (button.IsReentryPick) {
                // Re-entry is recorded only directly after an exit jump, which matches the replay
                // rule, so a stale button cannot add a step that would fail at once.
                if (route.Steps.Count == 0 || route.Steps[^1].Kind != EServiceRouteStepKind.ExitViaSink) {
                    return;
                }
                route.AddReenterAt(ServiceRouteAuthoring.RobustDestinationCell(button.Destination));
                RecomputeFromStart(true);
                return;
            }
            // The previewed path is used only while the hover state is still valid. Otherwise the
            // cells are null, and the replay's PathFromFrontiers falls back to the interlocking's
            // path.
            Path selected = (hoveredPaths != null && hoveredPathIndex >= 0 && hoveredPathIndex < hoveredPaths.Count)
                ? hoveredPaths[hoveredPathIndex]
                : null;
            // Coach-yard destinations record no path cells.
            List<UnityEngine.Vector2> pathCells = selected != null && !(button.Destination is CoachYard)
                ? ServiceRouteAuthoring.PathCellsOf(selected)
                : null;
            // A cell is stored rather than the node itself; the replay resolves it back to a
            // connection each time.
            route.AddRouteTo(ServiceRouteAuthoring.RobustDestinationCell(button.Destination), pathCells);
            RecomputeFromStart(true);
        }
        
        void OnReverseButtonClicked(IShuntingCommand command) {
            DoReverse();
        }
        
        /// <summary>
        /// Appends a reverse step under the same conditions DriveFrontierSelection uses to offer
        /// the button.
        /// </summary>
        void DoReverse() {
            if (destroyed) {
                return;
            }
            // No reverse step directly after an exit/re-entry jump step.
            if (route.Steps.Count > 0 && (route.Steps[^1].Kind == EServiceRouteStepKind.ExitViaSink || route.Steps[^1].Kind == EServiceRouteStepKind.ReenterAt)) {
                return;
            }
            // With an empty frontier, a reverse is valid only at the terminal track of the last
            // step when the replay had no error.
            if (frontiers.Count == 0 && (hasError || TerminalPathBefore(route.Steps.Count) == null)) {
                return;
            }
            route.AddReverse();
            RecomputeFromStart(true);
        }
        
        void OnExitSinkButtonClicked(IShuntingCommand command) {
            DoExitViaSink();
        }
        
        /// <summary>
        /// Checks again that the last step ended on a sink track of a station, mirroring the
        /// conditions used to offer the button, before recording the jump.
        /// </summary>
        void DoExitViaSink() {
            if (destroyed) {
                return;
            }
            Connection destination = hasError ? null : TerminalPathBefore(route.Steps.Count)?.Destination;
            if (!(destination is Track track) || !track.HasSink || track.Platform?.Station == null) {
                return;
            }
            route.AddExitViaSink(ServiceRouteAuthoring.RobustDestinationCell(track));
            RecomputeFromStart(true);
        }

        /// <summary>
        /// Makes two passes over the frontiers in order: first it tries to match the recorded
        /// cells, and only if no frontier matches does it ask the interlocking for a path. So a
        /// cell match on a later frontier wins over an interlocking path from the first. An empty
        /// set returns null.
        /// </summary>
        static Path PathFromFrontiers(List<Semaphore> frontierSet, Connection destination, List<UnityEngine.Vector2> pathCells) {
            // Try the explicit path-cell match first, falling back to the
            // interlocking's path from each frontier.
            if (pathCells != null && pathCells.Count > 0) {
                foreach (Semaphore frontier in frontierSet) {
                    Path preferred = ServiceRouteAuthoring.MatchPreferredPath(frontier, destination, pathCells);
                    if (preferred != null) {
                        return preferred;
                    }
                }
            }
            foreach (Semaphore frontier in frontierSet) {
                Path path = Ctx.Deps.Interlocking.GetPathFrom(frontier, destination, false, true);
                if (path != null) {
                    return path;
                }
            }
            return null;
        }

        // The jump step's destination is a sink platform; its station is the
        // jump station.
        static Station StationOfJumpStep(ServiceRouteStep step) {
            // Returns null once the cell no longer holds a sink track.
            return Ctx.Deps.NodeRepository.GetConnectionAt(step.DestinationCell) is Track track && track.HasSink
                ? track.Platform?.Station
                : null;
        }

        /// <summary>
        /// Returns step stepIndex-1's path only when that step is a route step, was walked in this
        /// replay, and ended with no next signal. For steps [RouteTo, Reverse],
        /// TerminalPathBefore(2) is null, while TerminalPathBefore(1) is step 0's path if that path
        /// stops at a signal-less track.
        /// </summary>
        Path TerminalPathBefore(int stepIndex) {
            // Index 0 has no previous step. The stepPaths bound also covers a call made before a
            // replay has resized the list.
            if (stepIndex <= 0 || stepIndex > route.Steps.Count || stepIndex > stepPaths.Count) {
                return null;
            }
            if (route.Steps[stepIndex - 1].Kind != EServiceRouteStepKind.RouteTo) {
                return null;
            }
            Path path = stepPaths[stepIndex - 1];
            return path != null && path.NextSemaphore == null ? path : null;
        }
        
        /// <summary>
        /// A rename changes only the model and the panel, so no replay is needed.
        /// </summary>
        void OnNameChanged(string newName) {
            route.Name = newName;
            RefreshPanel();
        }
        
        /// <summary>
        /// Drops the given step and every later step, then replays. For 5 steps and index 2,
        /// RemoveRange(2, 3) leaves steps 0 and 1. Out-of-range indices are ignored.
        /// </summary>
        void OnTruncateFrom(int stepIndex) {
            if (stepIndex < 0 || stepIndex >= route.Steps.Count) {
                return;
            }
            route.Steps.RemoveRange(stepIndex, route.Steps.Count - stepIndex);
            RecomputeFromStart(true);
        }
        
        /// <summary>
        /// Brightens the segment for the hovered row; ApplySegmentColors maps rows with no drawing
        /// to an earlier segment.
        /// </summary>
        void OnStepHoverStart(int stepIndex) {
            if (destroyed) {
                return;
            }
            hoveredStepIndex = stepIndex;
            ApplySegmentColors();
        }
        
        void OnStepHoverEnd() {
            if (destroyed) {
                return;
            }
            hoveredStepIndex = -1;
            ApplySegmentColors();
        }
        
        /// <summary>
        /// Sends the working route as a saved copy in an upsert command for this depot, then
        /// switches to the depot configuration view.
        /// </summary>
        void OnSaveClicked() {
            if (!CanSave()) {
                return;
            }
            Ctx.Deps.CommandController.SendCommand(new UpsertServiceRouteCommand {
                Depot = depot,
                Route = new SavedServiceRoute(route),
            });
            Ctx.Deps.FocusViewController.ShowView(new MaintenanceDepotConfigurationFocusView(), depot);
        }
        
        void OnCancelClicked() {
            Ctx.Deps.FocusViewController.ShowView(new MaintenanceDepotConfigurationFocusView(), depot);
        }
        
        /// <summary>
        /// Needs at least one step. The replay's error state is not consulted.
        /// </summary>
        bool CanSave() {
            return route.Steps.Count > 0;
        }
        
        /// <summary>
        /// Builds one row per step. Reverse and exit rows use localized labels, while other rows
        /// show their destination's name. The status shows the missing-signal text only when the
        /// replay failed.
        /// </summary>
        void RefreshPanel() {
            if (bottomBar == null) {
                return;
            }
            List<ServiceRouteFocusBottomBarPlaceable.StepRow> stepRows = new List<ServiceRouteFocusBottomBarPlaceable.StepRow>(route.Steps.Count);
            foreach (ServiceRouteStep step in route.Steps) {
                if (step.Kind == EServiceRouteStepKind.Reverse) {
                    stepRows.Add(new ServiceRouteFocusBottomBarPlaceable.StepRow(reverseStepLabel, step.Kind));
                    continue;
                }
                if (step.Kind == EServiceRouteStepKind.ExitViaSink) {
                    stepRows.Add(new ServiceRouteFocusBottomBarPlaceable.StepRow(exitViaSinkStepLabel, step.Kind));
                    continue;
                }
                string label = DestinationLabel(step.DestinationCell);
                stepRows.Add(new ServiceRouteFocusBottomBarPlaceable.StepRow(label, step.Kind));
            }
            string status = hasError ? missingSignalText : "";
            bottomBar.SetState(route.Name ?? "", stepRows, status);
        }
        
        void RefreshPlaceables() {
            PlaceableGroup.PlaceStandalone();
        }
        
        /// <summary>
        /// Prefers the friendly name, then the name, and uses the localized fallback when the cell
        /// no longer resolves.
        /// </summary>
        string DestinationLabel(UnityEngine.Vector2 cell) {
            Connection conn = ServiceRouteAuthoring.ResolveDestinationCell(Ctx.Deps.NodeRepository, cell);
            return conn?.FriendlyName ?? conn?.Name ?? destinationFallbackLabel;
        }
        
        // Two ribbons per step:
        //   Ribbon — the step's path.
        //   Stub — the final node alone, drawn wider.
        void DrawSegment(int stepIndex, Path path, Connection destination) {
            // Sort orders 71 (ribbon) and 72 (stub).
            Placeables.TrackPathPlaceable ribbon = new Placeables.TrackPathPlaceable(path.Route, RouteColor, 71, 10f, false);
            PlaceableGroup.Add(ribbon);
            Placeables.TrackPathPlaceable stub = new Placeables.TrackPathPlaceable(new List<Node> { destination }, RouteColor, 72, 16f, false);
            PlaceableGroup.Add(stub);
            // Stored by step index so ApplySegmentColors can recolor exactly this step's pair.
            stepRibbons[stepIndex] = ribbon;
            stepStubs[stepIndex] = stub;
        }

        // The entered platform of a re-entry jump step, drawn like a
        // one-track path (ribbon + stub on the same track).
        void DrawPlatformSegment(int stepIndex, Track platform) {
            // The ribbon and the stub both cover just the platform track, at widths 10 and 16, so
            // a re-entry looks like the end of a walked step.
            Placeables.TrackPathPlaceable ribbon = new Placeables.TrackPathPlaceable(new List<Node> { platform }, RouteColor, 71, 10f, false);
            PlaceableGroup.Add(ribbon);
            Placeables.TrackPathPlaceable stub = new Placeables.TrackPathPlaceable(new List<Node> { platform }, RouteColor, 72, 16f, false);
            PlaceableGroup.Add(stub);
            stepRibbons[stepIndex] = ribbon;
            stepStubs[stepIndex] = stub;
        }
        
        void ApplySegmentColors() {
            // Only the "current" step keeps RouteColor — the last drawn step
            // normally, the hovered step's segment while hovering a row — and
            // every other step draws dim.
            int brightIndex = hoveredStepIndex >= 0 ? DrawnIndexAtOrBefore(hoveredStepIndex) : LastDrawnIndex();
            Color bright = RouteColor;
            Color dim = DimRouteColor;
            for (int i = 0; i < stepRibbons.Count; i++) {
                Color color = i == brightIndex ? bright : dim;
                if (stepRibbons[i] != null) {
                    stepRibbons[i].Color = color;
                }
                if (stepStubs[i] != null) {
                    stepStubs[i].Color = color;
                }
            }
        }

        // Index of the last step that has a drawn segment, or -1.
        int LastDrawnIndex() {
            for (int i = stepRibbons.Count - 1; i >= 0; i--) {
                if (stepRibbons[i] != null) {
                    return i;
                }
            }
            return -1;
        }

        // Index of the nearest drawn segment at or before the given step, or -1.
        int DrawnIndexAtOrBefore(int stepIndex) {
            // Min clamps a row index past the end of the list to the last entry.
            for (int i = Mathf.Min(stepIndex, stepRibbons.Count - 1); i >= 0; i--) {
                if (stepRibbons[i] != null) {
                    return i;
                }
            }
            return -1;
        }
        
        /// <summary>
        /// Detaches the handler before destroying the button, and nulls the field so the next
        /// replay can place a fresh one.
        /// </summary>
        void ClearReverseButton() {
            if (reverseButton != null) {
                reverseButton.PrimaryAction -= OnReverseButtonClicked;
                reverseButton.Destroy();
                reverseButton = null;
            }
        }

        void ClearExitSinkButton() {
            if (exitSinkButton != null) {
                exitSinkButton.PrimaryAction -= OnExitSinkButtonClicked;
                exitSinkButton.Destroy();
                exitSinkButton = null;
            }
        }

        /// <summary>
        /// Hover state refers to these buttons, so it is dropped along with them, and any zoom
        /// block set by a hover is lifted.
        /// </summary>
        void ClearCandidateButtons() {
            foreach (ServiceRouteDestinationButtonPlaceable button in candidateButtons) {
                button.OnPointerEnter -= OnCandidateHover;
                button.OnPointerExit -= OnCandidateHoverEnd;
                button.Picked -= OnCandidatePicked;
                button.Destroy();
            }
            candidateButtons.Clear();
            hoveredButton = null;
            hoveredPaths = null;
            if (zoomBlocked) {
                Ctx.Deps.CameraController.BoardCamera.MouseZoomingBlocked = false;
                zoomBlocked = false;
            }
        }
        
        /// <summary>
        /// Uses the maintenance overlay's service-loco color when a colors profile exists, and the
        /// general highlight color otherwise.
        /// </summary>
        static Color RouteColor {
            get {
                MaintenanceColorsProfile profile = Ctx.Deps.MaintenanceOverlayController?.ColorsProfile;
                return profile != null ? profile.ServiceLoco : Ctx.Deps.Colors.HighlightedColor;
            }
        }
        
        static Color DimRouteColor {
            get {
                Color c = RouteColor;
                // Scales each channel by 0.4 and keeps alpha. For example, (1, 0.5, 0, 1) becomes
                // (0.4, 0.2, 0, 1).
                return new Color(c.r * 0.4f, c.g * 0.4f, c.b * 0.4f, c.a);
            }
        }
        
        /// <summary>
        /// The hover preview and signal highlights share the general highlight color.
        /// </summary>
        static Color SelectionHighlightColor => Ctx.Deps.Colors.HighlightedColor;
        static Color SignalHighlightColor => Ctx.Deps.Colors.HighlightedColor;
    }
}
