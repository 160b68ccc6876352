/*
 * Drives interactive routing: the player selects either an acting semaphore or a train waiting to
 * spawn, and the controller computes and animates the connections it may be routed or spawned to.
 * Hovering one of those connections (preselection) builds a candidate path, which the cycle input
 * can switch between alternatives. Confirming a connection creates a path through the
 * interlocking, queueing an auto route if allocation fails, or spawns the train on a free platform
 * track. Update refreshes destinations and the candidate highlight every frame while a selection
 * exists, and FixedUpdate drains the auto-route queues of Auto semaphores. All selection fields
 * are shared by these paths and reset together in ClearSelection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Game.Board;
using Game.Context;
using Game.FocusViews.Placeables;
using Game.Hud.ContextActions;
using Game.Placeables;
using Game.Railroad;
using Game.Train;
using UnityEngine;
using UnityEngine.Events;
using Utils;
using static Game.Context.Ctx;

namespace Game {
    public class RoutingController : Controller.AbstractController, IRoutingController {
        /// <summary>
        /// Connections currently offered as targets. ClearSelection sets this to null, so readers
        /// test for null or use IsNullOrEmpty.
        /// </summary>
        [SerializeField] private List<Connection> possibleDestinations;
        public Semaphore SelectedSemaphore => selectedSemaphore;
        public Train.Train TrainSelectedToSpawn => trainSelectedToSpawn;

        private Semaphore selectedSemaphore;
        private Train.Train trainSelectedToSpawn;
        /// <summary>
        /// Hovered destination. While it is non-null, mouse zooming is blocked and the cycle
        /// context action is registered.
        /// </summary>
        private Connection preselectedConnection;
        /// <summary>
        /// Alternative paths to the preselected connection, rebuilt on every candidate highlight
        /// refresh.
        /// </summary>
        private List<Path> possiblePaths;
        private Path candidatePath;
        /// <summary>
        /// True when the candidate was picked by cycling, so later refreshes keep it instead of
        /// falling back to the default path.
        /// </summary>
        private bool candidatePathSetManually;
        private Sequence highlightPossibleDestinationsSequence;
        private ContextAction cycleContextAction;
        /// <summary>
        /// These two placeables exist together; RemoveCandidatePathHighlight does nothing unless
        /// both are set.
        /// </summary>
        private TrackPathPlaceable trackPathHighlightPlaceable;
        private RepeatedPathDecorationPlaceable repeatedPathDecorationPlaceable;

        protected override void Awake() {
            base.Awake();
            // Built once so that the same instance can be registered and unregistered as
            // preselection changes.
            cycleContextAction =
                new ContextAction(
                    UnityEngine.InputSystem.InputActionReference.Create(Deps.InputActions.GameControls.CyclePaths),
                    new CachedLocalizedString(Deps.LocalizationController.UiTableReference, "keybind_CyclePaths"));
        }

        private void OnEnable() {
            Deps.EventManager.StartListening(Deps.EventManager.TrainDirectionChanged, DeallocatePath);
            Deps.EventManager.StartListening(Deps.EventManager.TrainSpawned, OnTrainSpawned);
            Deps.InputActions.GameControls.CyclePaths.performed += CyclePossiblePaths;
        }

        /// <summary>
        /// Tries endpoint 0 and then endpoint 1, each only when that endpoint is allocated. The
        /// walk starts from the endpoint with this connection as the one just traversed, so it
        /// heads away from the connection.
        /// </summary>
        public Semaphore FindAllocatingSignal(Connection connection) {
            var point = connection.EndPoints[0];

            Semaphore result = null;
            if (point != null && point.AllocationState == Node.State.Allocated)
                result = FindAllocatingSignal(point, new[] {connection});

            if (result != null)
                return result;

            point = connection.EndPoints[1];
            if (point != null && point.AllocationState == Node.State.Allocated)
                result = FindAllocatingSignal(point, new[] {connection});

            return result;
        }

        /// <summary>
        /// Returns start itself when it is an acting, allocated semaphore. Otherwise each heading
        /// connection is walked, and the walk's end point counts only if it is also an acting,
        /// allocated semaphore.
        /// </summary>
        public Semaphore FindAllocatingSignal(Point start, Connection[] headingFromConnections) {
            if (start is Semaphore {IsActing: true, AllocationState: Node.State.Allocated} currentSemaphore)
                return currentSemaphore;

            foreach (var headingFromConnection in headingFromConnections) {
                if (FindLastPointOnAllocatedPath(start, headingFromConnection) is Semaphore
                    {
                        IsActing: true, AllocationState: Node.State.Allocated
                    } foundSemaphore)
                    return foundSemaphore;
            }

            return null;
        }

        /// <summary>
        /// Walks point, connection, point along allocated track. It stops at the current point when
        /// there is no next connection, the next connection is not allocated, or the connection
        /// leads to no point. It also stops on reaching an acting semaphore that is not acting from
        /// the arriving connection, or on returning to a node already visited. Returns null when
        /// start itself is not allocated.
        /// </summary>
        private Point FindLastPointOnAllocatedPath(Point start, Connection previousConnection) {
            var currentPoint = start;
            var visitedNodes = new List<Node>();
            if (start.AllocationState != Node.State.Allocated)
                return null;

            do {
                var nextConnection = currentPoint.GetNextInPath(previousConnection);
                if (nextConnection == null)
                    return currentPoint;

                if (nextConnection.AllocationState != Node.State.Allocated)
                    return currentPoint;

                var nextTrackPoint = nextConnection.GetNextInPath(currentPoint);
                if (nextTrackPoint == null)
                    return currentPoint;

                visitedNodes.Add(currentPoint);
                visitedNodes.Add(nextConnection);
                currentPoint = nextTrackPoint;
                previousConnection = nextConnection;

                // The semaphore reached here is the walk's result and is returned after the break.
                if (currentPoint is Semaphore semaphore && !semaphore.IsActingFrom(previousConnection) &&
                    semaphore.IsActing)
                    break;
            } while (!visitedNodes.Contains(currentPoint));

            return currentPoint;
        }

        private void OnDisable() {
            Deps.EventManager.StopListening(Deps.EventManager.TrainDirectionChanged, DeallocatePath);
            Deps.EventManager.StopListening(Deps.EventManager.TrainSpawned, OnTrainSpawned);
            Deps.InputActions.GameControls.CyclePaths.performed -= CyclePossiblePaths;
        }

        private void OnDestroy() {
            // Kills the highlight tween so it does not run on after the controller is gone.
            highlightPossibleDestinationsSequence?.Kill();
            highlightPossibleDestinationsSequence = null;
        }

        private void Update() {
            if (Deps.GameController?.Loaded != true)
                return;

            // Recomputed every frame because allocation states and the shunting modifier key can
            // change. UpdatePossibleDestinations returns early when the set is unchanged, so the
            // animation is not restarted each frame.
            if (selectedSemaphore != null || trainSelectedToSpawn != null) UpdatePossibleDestinations();

            if (selectedSemaphore != null && preselectedConnection != null) UpdateCandidatePathHighlight();
        }

        protected override void FixedUpdate() {
            base.FixedUpdate();
            if (Deps.GameController?.Loaded != true)
                return;

            // For every Auto semaphore with a queued destination, asks the interlocking for a path
            // to the front of the queue. When one is found, it allocates it, tells the semaphore
            // the route is done, draws the decoration and raises PathCreated. Other semaphores are
            // skipped.
            foreach (var semaphore in Deps.NodeRepository.GetSemaphores()) {
                Path newPath = null;
                if (semaphore.Type == Semaphore.SemaphoreType.Auto && semaphore.AutoRouteQueue != null) {
                    var nextDestination = semaphore.AutoRouteQueue.First;
                    if (nextDestination != null)
                        newPath = Deps.Interlocking.GetPathFrom(semaphore, nextDestination.Value, false, false);
                }

                if (newPath != null) {
                    Deps.Interlocking.CreatePath(newPath.Origin, newPath.Destination);
                    newPath.Origin.AutoRouteDone(newPath.Destination);
                    Deps.GameBoard.CreatePathDecoration(newPath.Route);
                    Deps.EventManager.TriggerEvent(Deps.EventManager.PathCreated, newPath);
                }
            }
        }

        /// <summary>
        /// Clearing first drops any semaphore selection, so only one selection mode is active at a
        /// time.
        /// </summary>
        public void TrainSelectedForSpawn(Train.Train trainToSpawn) {
            ClearSelection();
            trainSelectedToSpawn = trainToSpawn;
            UpdatePossibleDestinations();
        }

        /// <summary>
        /// Inactive or non-acting semaphores are ignored.
        /// </summary>
        public void NodeSelectedForRoute(Semaphore newSelectedSemaphore) {
            if (!newSelectedSemaphore.Active)
                return;

            if (!newSelectedSemaphore.IsActing)
                return;

            // Reselecting the current semaphore only re-marks it on the board and keeps the
            // computed destinations.
            if (selectedSemaphore == newSelectedSemaphore) {
                selectedSemaphore.BoardSemaphore.Select();
                return;
            }

            ClearSelection();

            selectedSemaphore = newSelectedSemaphore;
            UpdatePossibleDestinations();

            selectedSemaphore?.BoardSemaphore?.Select(); // select the node itself
        }

        /// <summary>
        /// Has an effect only while a semaphore is selected. A non-null connection must be an
        /// offered destination. Passing null clears the preselection, which empties possiblePaths
        /// and so removes the candidate highlight.
        /// </summary>
        public void ConnectionPreselectedForRoute(Connection connection) {
            if (selectedSemaphore == null)
                return;

            if (connection != null && !possibleDestinations.Contains(connection))
                return;

            preselectedConnection = connection;
            Deps.CameraController.BoardCamera.MouseZoomingBlocked = preselectedConnection != null;

            if (connection != null)
                Deps.ContextActionController.RegisterContextAction(cycleContextAction);
            else
                Deps.ContextActionController.UnregisterContextAction(cycleContextAction);

            UpdateCandidatePathHighlight();
        }

        /// <summary>
        /// Picks the path to show. The default is the first path marked IsDefault, or else the
        /// first path. A candidate chosen by cycling is kept while it is still among the possible
        /// paths. Example: for paths A (default), B and C, cycling to C keeps C on later frames; if
        /// C disappears, A is shown and the manual flag is cleared.
        /// </summary>
        private void UpdateCandidatePathHighlight() {
            Path DefaultPath() {
                return possiblePaths.FirstOrDefault(path => path.IsDefault)
                       ?? possiblePaths.FirstOrDefault();
            }

            if (preselectedConnection == null)
                possiblePaths = new List<Path>();
            else
                possiblePaths = GetPossiblePaths(preselectedConnection, selectedSemaphore);

            Path pathToHighlight;
            if (candidatePath == null || !possiblePaths.Contains(candidatePath)) {
                pathToHighlight = DefaultPath();
                candidatePathSetManually = false;
            }
            else {
                pathToHighlight = candidatePathSetManually
                    ? candidatePath
                    : DefaultPath();
            }

            // object.Equals treats two nulls as equal, so nothing is redrawn when there is still
            // no path.
            if (Equals(pathToHighlight, candidatePath))
                return;

            RemoveCandidatePathHighlight();
            candidatePath = pathToHighlight;
            HighlightCandidatePath(candidatePath);
        }

        /// <summary>
        /// If the first interlocking query yields nothing, a second query is made with the extra
        /// true argument. Returns null only for a null connection.
        /// </summary>
        private List<Path> GetPossiblePaths(Connection connection, Semaphore semaphore) {
            if (connection == null)
                return null;

            var paths = Deps.Interlocking.GetPossiblePaths(semaphore, connection, ShuntingModifKeyPressed())
                .ToList();

            if (paths.Count == 0)
                paths = Deps.Interlocking.GetPossiblePaths(semaphore, connection, ShuntingModifKeyPressed(), true)
                    .ToList();

            return paths;
        }

        /// <summary>
        /// Also clears candidatePath and the manual flag, so callers that still need the path must
        /// keep their own reference first.
        /// </summary>
        private void RemoveCandidatePathHighlight() {
            if (trackPathHighlightPlaceable is null || repeatedPathDecorationPlaceable is null)
                return;

            trackPathHighlightPlaceable.Destroy();
            trackPathHighlightPlaceable = null;

            repeatedPathDecorationPlaceable.Destroy();
            repeatedPathDecorationPlaceable = null;

            candidatePath = null;
            candidatePathSetManually = false;
        }

        /// <summary>
        /// Applies the same default-path rule as the candidate highlight without touching any
        /// highlight state.
        /// </summary>
        public Path GetPathToConnection(Connection connection, Semaphore semaphore) {
            if (connection == null)
                return null;

            var paths = GetPossiblePaths(connection, semaphore);

            Path DefaultPath() {
                return paths.FirstOrDefault(path => path.IsDefault) ?? paths.FirstOrDefault();
            }

            return DefaultPath();
        }

        /// <summary>
        /// Places a track highlight and a repeated decoration, both anchored at the path origin's
        /// scaled grid point. The decoration is built from the highlight's grid points, so the
        /// track placeable must be created first. It reads selectedSemaphore, which is set whenever
        /// this runs, because preselection requires a selected semaphore.
        /// </summary>
        private void HighlightCandidatePath(Path pathToHighlight) {
            if (pathToHighlight == null)
                return;

            trackPathHighlightPlaceable = new TrackPathPlaceable(pathToHighlight.Route, 70);
            Deps.PlaceableController.PlaceCoroutine(trackPathHighlightPlaceable,
                GameBoard.ScalePoint(pathToHighlight.Origin.GridPoint));

            repeatedPathDecorationPlaceable =
                new RepeatedPathDecorationPlaceable(trackPathHighlightPlaceable.GridPoints.ToList(),
                    Deps.Colors.HighlightedColor, 2,
                    selectedSemaphore.GridPoint);

            Deps.PlaceableController.PlaceCoroutine(repeatedPathDecorationPlaceable,
                GameBoard.ScalePoint(pathToHighlight.Origin.GridPoint));
        }

        /// <summary>
        /// Confirms a destination for whichever selection mode is active and returns whether it was
        /// accepted. In semaphore mode, true is returned even when no path results.
        /// </summary>
        public bool NodeSelectedForRoute(Connection connection) {
            if (selectedSemaphore != null) {
                // Local copy, because ClearSelection below nulls the field.
                var selectedSemaphore = this.selectedSemaphore;

                if (possibleDestinations == null || !possibleDestinations.Contains(connection))
                    return false;

                // The perpetual flag is read from selectedSemaphore, so it must be evaluated
                // before ClearSelection.
                var path = CreatePath(selectedSemaphore, connection, ShuntingModifKeyPressed(),
                    HasToCreatePerpetualRoute());

                ClearSelection();

                // Chains routing: a following semaphore that is not Manual and has no perpetual
                // route is selected next, so the player can continue the route from it.
                if (path != null && path.NextSemaphore != null && path.NextSemaphore.Type !=
                    Semaphore.SemaphoreType.Manual && path.NextSemaphore.PerpetualAutoRouteTo == null)
                    NodeSelectedForRoute(path.NextSemaphore);

                return true;
            }

            if (trainSelectedToSpawn != null) {
                if (!(connection is Track platformTrack))
                    return false;

                if (platformTrack.AllocationState != Node.State.Free)
                    return false;

                if (!platformTrack.Active)
                    return false;

                if (trainSelectedToSpawn.IsReuseType) {
                    // SingleOrDefault gives null when the track has no coach yard entry and throws
                    // when it has more than one.
                    var coachYard = platformTrack.EndPoints.OfType<CoachYardEntry>().SingleOrDefault()?.CoachYard;
                    if (coachYard == null)
                        return false;

                    Deps.GameControllers.TrainSpawnController.SpawnTrainInCoachYard(trainSelectedToSpawn, coachYard);
                }
                else {
                    // A non-reuse train needs an assigned platform in its first scheduled station,
                    // and that track must have a sink.
                    if (!platformTrack.IsAssignedAsPlatform)
                        return false;

                    if (platformTrack.Platform.Station != trainSelectedToSpawn.FirstScheduled.Station)
                        return false;

                    if (!platformTrack.HasSink)
                        return false;

                    Deps.GameControllers.TrainSpawnController.SpawnManuallyAcceptedTrainInStation(trainSelectedToSpawn,
                        platformTrack.Platform.StationNumber);
                }

                ClearSelection();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Rejects null input, inactive connections and connections the interlocking does not offer
        /// in this shunting mode. With an empty auto-route queue it tries to allocate now.
        /// Otherwise, or when allocation fails, it enqueues the connection, shows a preview
        /// decoration and raises PathNotCreated; FixedUpdate allocates the route later. The steps
        /// after that run for any path that has a route, including a queued preview.
        /// </summary>
        public Path CreatePath(Semaphore semaphore, Connection connection, bool shunting,
            bool perpetual = false) {
            if (semaphore == null || connection == null)
                return null;

            if (!connection.Active)
                return null;

            var possibleConnections = Deps.Interlocking.GetPossibleDestinations(semaphore, shunting).ToList();
            if (!possibleConnections.Contains(connection))
                return null;

            Path path;
            if (semaphore.AutoRouteQueue.Count == 0) {
                if (candidatePath != null && candidatePath.Origin == semaphore &&
                    candidatePath.Destination == connection) {
                    //Use pre-created path
                    var storedPath = candidatePath;
                    RemoveCandidatePathHighlight();
                    path = Deps.Interlocking.CreatePath(storedPath, shunting);
                }
                else {
                    path = Deps.Interlocking.CreatePath(semaphore, connection, shunting);
                }
            }
            else {
                path = null;
            }

            if (path == null) {
                semaphore.EnqueueAutoRoute(connection);
                path = Deps.Interlocking.GetPathFrom(semaphore, connection, false, true);

                if (path != null)
                    Deps.GameBoard.CreatePathDecoration(path.Route);

                Deps.EventManager.TriggerEvent(Deps.EventManager.PathNotCreated, semaphore, connection);
            }

            // A perpetual route is recorded even when the path was only queued.
            if (perpetual)
                semaphore.PerpetualAutoRouteTo = connection;

            if (path?.Route == null)
                return null;

            // Refreshes every board node on the route so it shows its new allocation.
            path.Route.Select(n => n.BoardNode)
                .Where(ObjectUtils.NotNull)
                .ForEach(boardNode => { boardNode.Refresh(); });

            Deps.GameBoard.CreatePathDecoration(path.Route);
            Deps.EventManager.TriggerEvent(Deps.EventManager.PathCreated, path);

            return path;
        }

        /// <summary>
        /// Order matters. Highlights are removed while possibleDestinations is still set, since
        /// RemovePossibleDestinationHighlight reads it. The fields are nulled only after that, and
        /// zooming is unblocked only if a preselection had blocked it.
        /// </summary>
        public void ClearSelection(bool notify = false) {
            // Brings a running highlight animation to its end before the highlights are removed.
            if (highlightPossibleDestinationsSequence != null && highlightPossibleDestinationsSequence.IsPlaying())
                highlightPossibleDestinationsSequence.Complete();

            RemoveCandidatePathHighlight();
            RemovePossibleDestinationHighlight();

            if (selectedSemaphore?.BoardSemaphore != null) // deselect the node itself
                selectedSemaphore.BoardSemaphore.Deselect();

            Deps.ContextActionController.UnregisterContextAction(cycleContextAction);

            if (notify)
                Deps.EventManager.TriggerEvent(Deps.EventManager.RoutingExited);

            selectedSemaphore = null;
            possibleDestinations = null;

            if (preselectedConnection != null)
                Deps.CameraController.BoardCamera.MouseZoomingBlocked = false;

            preselectedConnection = null;
            possiblePaths?.Clear();
            trainSelectedToSpawn = null;
        }

        public void Clear() {
            ClearSelection();
        }

        /// <summary>
        /// Semaphore mode asks the interlocking. Spawn mode takes, for a normal train, the first
        /// station's tracks with a sink in reversed order, or, for a reuse train, the tracks on the
        /// coach yard's single entry (Single throws unless there is exactly one). Only free tracks
        /// are kept, mapped to their platform connection.
        /// </summary>
        private void UpdatePossibleDestinations() {
            var newPossibleDestinations = new List<Connection>();
            if (selectedSemaphore != null)
                newPossibleDestinations = Deps.Interlocking.GetPossibleDestinations(selectedSemaphore,
                    ShuntingModifKeyPressed()).ToList();
            else if (trainSelectedToSpawn != null) {
                IEnumerable<Track> possibleTracks;
                if (!trainSelectedToSpawn.IsReuseType)
                    possibleTracks = trainSelectedToSpawn.FirstScheduled.Station.Tracks.Values
                        .Where(track => track.HasSink).Reverse();
                else
                    possibleTracks = trainSelectedToSpawn.FirstScheduled.Station.CoachYard?.EndPoints
                        .OfType<CoachYardEntry>().Single()?.Connections.OfType<Track>();

                // With no coach yard the previous destinations are left untouched.
                if (possibleTracks == null)
                    return;

                possibleTracks.Where(track => track.AllocationState == Node.State.Free)
                    .Select(track => track.PlatformConnection)
                    .ForEach(newPossibleDestinations.Add);
            }

            //Set the same destinations
            if (!possibleDestinations.IsNullOrEmpty() && possibleDestinations.Count == newPossibleDestinations.Count &&
                possibleDestinations.All(newPossibleDestinations.Contains))
                return;

            RemovePossibleDestinationHighlight();
            possibleDestinations = newPossibleDestinations;
            AnimatedHighlightPossibleDestinations();
        }

        /// <summary>
        /// Each connection is highlighted at once and switched to the possible-route look by a 0.05
        /// s delayed call. The calls are joined, so they run in parallel and all switch together.
        /// </summary>
        private void AnimatedHighlightPossibleDestinations() {
            if (possibleDestinations.IsNullOrEmpty())
                return;

            highlightPossibleDestinationsSequence = DOTween.Sequence();
            possibleDestinations.ForEach(connection => {
                // In spawn mode, connections that are not free are left unhighlighted.
                if (trainSelectedToSpawn != null && connection.AllocationState != Node.State.Free)
                    return; // not free platform track

                if (connection?.BoardConnection != null) {
                    connection.BoardConnection.HighlightForRouteTo();
                    highlightPossibleDestinationsSequence.Join(DOVirtual.DelayedCall(0.05f, () => {
                        connection.BoardConnection.PossibleToRouteTo();
                    }));
                }
            });

            // Clearing the field on kill lets later null checks tell whether an animation still
            // exists.
            highlightPossibleDestinationsSequence.OnKill(() => { highlightPossibleDestinationsSequence = null; })
                .Play();
        }

        /// <summary>
        /// Shunting mode follows the secondary modifier key, read live at every call.
        /// </summary>
        private bool ShuntingModifKeyPressed() {
            return Deps.InputController.SecondaryModifKeyPressed();
        }

        /// <summary>
        /// Appends to the current targets without removing duplicates, then re-runs the highlight
        /// animation.
        /// </summary>
        public void AddPossibleDestinations(Semaphore semaphore, bool allowNonFreeNodes = false) {
            var connections = Deps.Interlocking.GetPossibleDestinations(semaphore, ShuntingModifKeyPressed(),
                allowNonFreeNodes).ToList();

            if (possibleDestinations.IsNullOrEmpty())
                possibleDestinations = connections;
            else
                possibleDestinations.AddRange(connections);

            AnimatedHighlightPossibleDestinations();
        }

        /// <summary>
        /// Only Auto semaphores of the sensor contribute.
        /// </summary>
        public void AddPossibleDestinations(Railroad.Sensor.AutoSignalSensor sensor, bool allowNonFreeNodes = false) {
            if (sensor != null)
                sensor.Semaphores.Where(s => s != null && s.Type == Semaphore.SemaphoreType.Auto)
                    .ForEach(s => { AddPossibleDestinations(s, allowNonFreeNodes); });
        }

        /// <summary>
        /// Adds every station track, with no interlocking filtering.
        /// </summary>
        public void AddPossibleDestinations(Station station, bool allowNonFreeNodes = false) {
            var connections = station.Tracks.Values.OfType<Connection>().ToList();

            if (possibleDestinations.IsNullOrEmpty())
                possibleDestinations = connections;
            else
                possibleDestinations.AddRange(connections);

            AnimatedHighlightPossibleDestinations();
        }

        /// <summary>
        /// Deselects the board nodes but leaves the list itself unchanged.
        /// </summary>
        private void RemovePossibleDestinationHighlight() {
            if (possibleDestinations.IsNullOrEmpty())
                return;

            if (highlightPossibleDestinationsSequence != null && highlightPossibleDestinationsSequence.IsPlaying())
                highlightPossibleDestinationsSequence.Complete();

            possibleDestinations.Select(node => node.BoardNode)
                .Where(ObjectUtils.NotNull)
                .ForEach(node => { node.Deselect(); });
        }

        /// <summary>
        /// Dropping the perpetual route before deallocation stops it from being recreated
        /// automatically.
        /// </summary>
        public void DeletePathFromSemaphore(Semaphore semaphore) {
            ClearSelection();
            if (semaphore.PerpetualAutoRouteTo != null)
                semaphore.PerpetualAutoRouteTo = null;

            Deps.GameControllers.ManualRoutingController.DeallocateSemaphore(semaphore);
        }

        /// <summary>
        /// Input over the UI is ignored. The cast truncates, so a value of 0.5 becomes 0 and does
        /// nothing.
        /// </summary>
        private void CyclePossiblePaths(UnityEngine.InputSystem.InputAction.CallbackContext ctx) {
            var input = ctx.ReadValue<float>();
            if (Deps.InputController.IsMouseOverUI())
                return;

            CyclePossiblePaths((int) input);
        }

        /// <summary>
        /// Only the sign of input matters, and the index wraps. Example: with three paths and the
        /// current index 2, +1 gives 3, which wraps to 0. If the candidate is not in the list,
        /// IndexOf returns -1, so +1 gives 0 and -1 wraps to the last path.
        /// </summary>
        public void CyclePossiblePaths(int input) {
            if (preselectedConnection == null)
                return;

            if (possiblePaths.Count < 2)
                return;

            if (input == 0)
                return;

            var currentIndex = possiblePaths.IndexOf(candidatePath);
            if (input > 0) {
                ++currentIndex;
                if (currentIndex >= possiblePaths.Count)
                    currentIndex = 0;
            }

            if (input < 0) {
                --currentIndex;
                if (currentIndex < 0)
                    currentIndex = possiblePaths.Count - 1;
            }

            RemoveCandidatePathHighlight();
            candidatePath = possiblePaths[currentIndex];
            // Marks the choice as manual so that Update keeps it on later frames.
            candidatePathSetManually = true;
            HighlightCandidatePath(candidatePath);
        }

        /// <summary>
        /// True only when the selected semaphore's perpetual circuit is executing; false with no
        /// selection.
        /// </summary>
        public bool HasToCreatePerpetualRoute() {
            return selectedSemaphore?.PerpetualCircuit?.Executing == true;
        }

        /// <summary>
        /// Returns a copy, so callers cannot change the internal list.
        /// </summary>
        public List<Node> GetPossibleDestinations() {
            if (possibleDestinations == null)
                return new List<Node>();

            return new List<Node>(possibleDestinations);
        }

        public bool IsPossibleDestination(Connection connection) {
            return possibleDestinations != null && possibleDestinations.Contains(connection);
        }

        /// <summary>
        /// Expects the connection at args[1] and the point at args[2]; the event is ignored if
        /// either is missing or of another type.
        /// </summary>
        private void DeallocatePath(object[] args) {
            var connection = args[1] as Connection;
            if (connection == null)
                return;

            var point = args[2] as Point;
            if (point == null)
                return;

            Deps.Interlocking.DeallocateFromConnection(connection, point);
        }

        /// <summary>
        /// Clears the selection only when the spawned train is the one selected. The cast throws if
        /// args[0] is not a Train.
        /// </summary>
        private void OnTrainSpawned(object[] args) {
            if (trainSelectedToSpawn == null)
                return;

            var train = (Train.Train) args[0];
            if (trainSelectedToSpawn == train)
                ClearSelection();
        }
    }
}
