using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Game.Building;
using Game.Building.RelaySensor;
using Game.Building.RoutingSensor;
using Game.Building.ShuntingSensor;
using Game.Building.ShuntingTrack;
using Game.Building.StablingSensor;
using Game.Building.Wall;
using Game.Board.Build;
using Game.Board.Sensor;
using Game.Context;
using Game.Controller;
using Game.LevelStorage;
using Game.Railroad;
using Game.Placeables;
using UnityEngine;
using UnityEngine.Serialization;
using Utils;
using Sensor_ArrivalSensor = Game.Railroad.Sensor.ArrivalSensor;
using Sensor_DepartureSensor = Game.Railroad.Sensor.DepartureSensor;

namespace Game.Board
{
    public class GameBoard : AbstractController, IGameBoard
    {
        public const float ScaleRatioX = 96.0f;

        public const float ScaleRatioY = 96.0f;

        /// <summary>
        /// Shared by every GameBoard and both lookups, so lookups must not run concurrently or
        /// re-enter each other while the buffer is being read.
        /// </summary>
        private static Collider2D[] hitColliders = new Collider2D[50];

        [Header("Prefabs")] public BoardTrack TrackPrefab;

        public BoardSemaphore SemaphorePrefab;

        public BoardAutoBlock AutoBlockPrefab;

        public BoardSwitch SwitchPrefab;

        public StationSign StationSignPrefab;

        public BoardSinkEntry SinkEntryPrefab;

        public BoardSink SinkPrefab;

        public BoardTunnelPortal TunnelPortalPrefab;

        public BoardTunnel TunnelPrefab;

        public BoardWall WallPrefab;

        public GameObject Diamonds;

        public PathDecoration PathDecoration;

        public BoardCoachYardEntry CoachYardEntryPrefab;

        public BoardCoachYard CoachYardPrefab;

        public BoardMaintenanceDepotEntry MaintenanceDepotEntryPrefab;

        public BoardMaintenanceDepot MaintenanceDepotPrefab;

        [Header("Misc")] [SerializeField] private CanvasGroup gameBoardGroup;

        public Colors Colors;

        [SerializeField] private GameBoardBuilder builder;

        private static int tracksLayerNum;

        [Header("Sensors")] [SerializeField] private BoardRelaySensor RelaySensorPrefab;
        [SerializeField] private BoardRoutingSensor RoutingSensorPrefab;
        [SerializeField] private BoardArrivalSensor ArrivalSensorPrefab;
        [SerializeField] private BoardDepartureSensor DepartureSensorPrefab;
        [SerializeField] private BoardStablingSensor StablingSensorPrefab;
        [SerializeField] private BoardShuntingTrack ShuntingTrackPrefab;
        [SerializeField] [FormerlySerializedAs("TurnaroundSensorPrefab")] private BoardShuntingSensor shuntingSensorPrefab;

        [SerializeField] private BoardPlatform platformPrefab;
        [SerializeField] private Game.Building.Waypoint.BoardWaypoint waypointPrefab;

        public GameBoardBuilder Builder => builder;
        public Transform Transform => transform;

        /// <summary>
        /// Covers objects on the board and in the placeable holder, skipping cleared ones and ones
        /// with zero extents. Null when nothing is left.
        /// </summary>
        public Bounds? BoundingBox => GetComponentsInChildren<IBoardObject>()
            .Concat(Deps.PlaceableController.PlaceableHolder.GetComponentsInChildren<IBoardObject>())
            .Where(boardObject => !boardObject.IsCleared)
            .Select(boardObject => boardObject.GetBounds())
            .Where(bounds => bounds.extents != Vector3.zero)
            .ToList() is { Count: > 0 } allBounds
            ? allBounds.Aggregate((b1, b2) =>
            {
                b1.Encapsulate(b2);
                return b1;
            })
            : null;

        protected override void Awake()
        {
            base.Awake();
            Colors = Deps.Colors;
            tracksLayerNum = LayerMask.NameToLayer("Tracks");
            Deps.EventManager.MainMenuVisibilityChanged += OnMainMenuVisibilityChanged;
        }

        private void OnDestroy() => Deps.EventManager.MainMenuVisibilityChanged -= OnMainMenuVisibilityChanged;

        private void OnMainMenuVisibilityChanged(bool shown)
        {
            gameBoardGroup.interactable = !shown;
            gameBoardGroup.blocksRaycasts = !shown;
        }

        #region Cleanup methods

        /// <summary>
        /// Clear all board elements from the screen and destroy them
        /// </summary>
        public void ClearBoard()
        {
            Debug.Log($"Clearing the board!");

            // Board nodes are cleared without animation before the objects are destroyed, and the
            // repository is emptied last.
            Deps.NodeRepository?.GetNodes().Select(node => node.BoardNode).Where(Utils.ObjectUtils.NotNull)
                .ForEach((boardNode) =>
                {
                    boardNode.SuppressAnimations = true;
                    boardNode.Clear();
                });

            // Clear station signs since they are not a child object
            foreach (Station station in Context.Ctx.Deps.StationRepository.GetStations())
            {
                if (station.StationSign == null) continue;
                station.StationSign.Clear();
                // Station signs are not children of the board, so destroying the children would
                // not remove them.
                Destroy(station.StationSign); // need to destroy because station sign is placed differently
            }

            // Destroy child objects
            foreach (Transform child in transform)
                Destroy(child.gameObject);

            // Destroy diamonds
            if (Diamonds != null)
                foreach (Transform child in Diamonds.transform)
                    Destroy(child.gameObject);

            Deps.NodeRepository?.Clear();
        }

        #endregion

        #region Construction methods

        public bool IsStationIndication(char nextChar) => StationRepository.IsStationChar(nextChar);

        public bool IsPlatformNumberIndication(char nextChar) => Codec.IsPlatformNumber(nextChar);

        public Track CreateTrack(List<Vector2> bendPointGridPoints, bool active, int speedIndex)
        {
            var boardTrack = Instantiate(TrackPrefab, transform);
            // Every board object is marked static once it is created.
            boardTrack.gameObject.isStatic = true;
            var track = new Track(bendPointGridPoints, boardTrack, active, speedIndex);
            // The board track is set up after the model exists, and it is refreshed only after the
            // node is registered.
            boardTrack.InitTrack();
            Context.Ctx.Deps.NodeRepository.AddNode(track);
            boardTrack.Refresh();
            return track;
        }

        public Switch SplitTrackWithSwitch(Vector2 gridPoint, Track track) =>
            (Switch) SplitTrack(gridPoint, track, CreateSwitch, out _, out _);

        public Semaphore SplitTrackWithSemaphore(Vector2 gridPoint, Track track, Semaphore.SemaphoreType type,
            bool isTemporary = false)
        {
            // Both locals are declared before the call because the factory lambda reads them.
            // Assigning the out parameters happens before the factory runs, so the lambda sees the
            // segment tracks rather than null whenever segments exist.
            Track track1 = null;
            Track track2 = null;
            var semaphore =
                (Semaphore) SplitTrack(gridPoint, track,
                    splitPoint =>
                    {
                        // The azimuth is taken from a new segment when one exists, and from the
                        // original track otherwise; the facing is then reversed.
                        var dir = GridDirection.AzimuthToDirection(
                                track1?.AzimuthAt(gridPoint) ??
                                track2?.AzimuthAt(gridPoint) ?? track.AzimuthAt(gridPoint))
                            .Opposite(); // Semaphore should face opposite direction of building approach
                        return CreateSemaphore(splitPoint, type, dir, isTemporary);
                    }, out track1, out track2);

            // Splitting can leave a switch that links only two equal tracks. Those are merged away
            // on both sides; a null track is accepted and ignored.
            SanitizeTrivialSwitches(track1);
            SanitizeTrivialSwitches(track2);

            return semaphore;
        }

        /// <inheritdoc cref="GameBoard.SplitTrackWithSemaphore(Vector2,Game.Railroad.Track,Game.Railroad.Semaphore.SemaphoreType,bool)"/>
        public void SplitTrackWithSemaphore(Track track, Semaphore semaphore)
        {
            Track track1 = null;
            Track track2 = null;
            SplitTrack(semaphore.GridPoint, track, splitPoint =>
                {
                    var dir = GridDirection.AzimuthToDirection(
                            track1?.AzimuthAt(splitPoint) ??
                            track2?.AzimuthAt(splitPoint) ?? track.AzimuthAt(splitPoint))
                        .Opposite(); // Semaphore should face opposite direction of building approach
                    semaphore.GridDirection = dir;
                    return semaphore;
                },
                out track1,
                out track2);

            SanitizeTrivialSwitches(track1);
            SanitizeTrivialSwitches(track2);
        }

        /// <summary>
        /// Split <paramref name="originalTrack"/> at <paramref name="gridPoint"/> and create new
        /// <see cref="Node"/> with <paramref name="createAction"/> unless <paramref name="gridPoint"/> has been
        /// occupied by either <see cref="TrackEnd"/> or <see cref="Point"/>.<br />
        /// <br />
        /// Return value will be the newly created <see cref="Node"/>, or <c>null</c> if node already existed or there is no
        /// <paramref name="createAction"/> given.<br />
        /// <br />
        /// New <see cref="BoardTrack"/>s will automatically be created unless <paramref name="gridPoint"/> was either
        /// an end point of <paramref name="originalTrack"/>, or the new track would fail the following conditions:
        /// <list type="bullet">
        /// <item><description><paramref name="originalTrack"/> has at least 3 <see cref="BendPoint"/>s</description></item>
        /// <item><description><paramref name="gridPoint"/> is not one of the first or last two <see cref="BendPoint"/>s of <paramref name="originalTrack"/></description></item>
        /// </list>
        /// </summary>
        public Node SplitTrack(Vector2 gridPoint, Track originalTrack, Func<Vector2, Point> createAction,
            out Track track1, out Track track2)
        {
            // point sits on track end -> simplest case
            if (originalTrack.EndPointGridPoints.Contains(gridPoint) && originalTrack.EndPointAt(gridPoint) is TrackEnd entryPoint)
            {
                // Remove and re-create end point to ensure it starts with correct direction
                Node.Disconnect(entryPoint, originalTrack);
                RemoveTrackEnd(entryPoint);
                var newPoint = createAction(gridPoint);
                Node.Connect(newPoint, originalTrack);
                
                // re-assign track to point on the side where the end point was assigned to
                if (originalTrack.EndPointGridPoints[0] == gridPoint)
                {
                    track1 = null;
                    track2 = originalTrack;
                }
                else
                {
                    track1 = originalTrack;
                    track2 = null;
                }
                
                return newPoint;
            }

            // split original track into track before and after point
            // wont create new tracks if segment would contain only one bendpoint
            originalTrack.SplitBendingGridPoints(gridPoint, out var segment1, out var segment2);

            // remember previously connected switches so that the state after re-connecting can be restored
            var switchConnections = new Dictionary<Point, Connection>();
            // disable animation of signals during re-construction of the node repository
            var animationSuppressedSemaphores = new List<BoardSemaphore>();
            originalTrack.EndPoints.ForEach(endpoint =>
            {
                // Only semaphores that were not already suppressed are collected, so re-enabling
                // later does not wake ones that were suppressed by someone else.
                if (endpoint is Semaphore ps && !ps.BoardSemaphore.SuppressAnimations)
                {
                    ps.BoardSemaphore.SuppressAnimations = true;

                    animationSuppressedSemaphores.Add(ps.BoardSemaphore);
                }
            });
            // The end points are captured before the track is removed, because RemoveNode clears
            // the track and the reconnect steps below still need them.
            var originalEndPoints = originalTrack.EndPoints;
            // remove connection to old track
            originalEndPoints
                .Where(Utils.ObjectUtils.NotNull)
                .ForEach(point1 =>
                {
                    if (point1 is Switch s)
                    {
                        if (s.Connected[0] == originalTrack)
                            switchConnections.Add(s, s.Connected[1]);
                        else if (s.Connected[1] == originalTrack)
                            switchConnections.Add(s, s.Connected[0]);
                    }

                    point1.RemoveConnection(originalTrack);
                });

            // Speed, allocation state and visual state are read before removal and copied onto
            // both new segments.
            var speedIndex = originalTrack.MaxSpeedIdx;
            Node.State state = originalTrack.AllocationState;
            VisualState boardTrackState = originalTrack.BoardTrack?.State ?? VisualState.Normal;

            // finally remove old track
            RemoveNode(originalTrack);

            // new track between [0] ..[p-1] gridPoint
            track1 = null;
            track2 = null;
            if (segment1?.Count > 1)
            {
                track1 = CreateTrack(segment1, true, speedIndex);
                track1.AllocationState = state;
                track1.BuiltFromInventory = originalTrack.BuiltFromInventory;
                track1.BoardTrack.State = boardTrackState;
            }

            // new track between [p+1] .. [last] gridPoint
            if (segment2?.Count > 1)
            {
                track2 = CreateTrack(segment2, true, speedIndex);
                track2.AllocationState = state;
                track2.BuiltFromInventory = originalTrack.BuiltFromInventory;
                track2.BoardTrack.State = boardTrackState;
            }

            // delete original board track, segments will get a new board track
            // NOTE: order of Clear and Destroy important
            originalTrack.BoardTrack?.Clear();
            
            // create point if defined
            Point point = null;
            if (createAction is not null)
            {
                point = createAction(gridPoint);

                // Must set this _after_ creating switch to keep its position after loading from level string
                point.AllocationState = state;
                point.Active = true;
            }

            // connect original end points to tracks
            Node.Connect(originalEndPoints[0], track1);
            if (track1 == null && originalEndPoints[0] is TrackEnd originalTrackEnd0)
            {
                RemoveTrackEnd(originalTrackEnd0);
            }
            else if (point != null)
            {
                Node.Connect(point, track1);
            }

            // The switch pairing is restored only for complete switches that used to connect to
            // the original track.
            if (originalEndPoints[0] != null &&
                switchConnections.ContainsKey(originalEndPoints[0]) &&
                originalEndPoints[0] is Switch sw1 && !sw1.Incomplete)
            {
                sw1.SetConnected(track1, switchConnections[originalEndPoints[0]]);
            }

            Node.Connect(originalEndPoints[1], track2);
            if (track2 == null && originalEndPoints[1] is TrackEnd originalTrackEnd1)
            {
                RemoveTrackEnd(originalTrackEnd1);
            }
            else if (point != null)
            {
                Node.Connect(point, track2);
            }

            #region Readd all connections

            // re-connect track accessories
            foreach (var tracksAccessoryContainer in originalTrack.TrackAccessoryContainers)
            {
                if (tracksAccessoryContainer.Value.TrackAccessories.Count == 0)
                {
                    RemoveTrackAccessoryContainer(tracksAccessoryContainer.Value);
                    continue;
                }

                var gp = tracksAccessoryContainer.Value.TrackAccessories[0].GridPoint;
                if (track1 != null && track1.GetPositionOnTrack(gp) > -1)
                {
                    tracksAccessoryContainer.Value.UpdateAfterTrackSplitOrJoin(track1);
                }
                else if (track2 != null)
                {
                    tracksAccessoryContainer.Value.UpdateAfterTrackSplitOrJoin(track2);
                }
            }

            // Re-enable animations
            animationSuppressedSemaphores.ForEach(boardSemaphore => boardSemaphore.SuppressAnimations = false);

            
            // The second switch is re-paired after animations are switched back on, unlike the
            // first one, which is re-paired before the accessories are moved.
            if (originalEndPoints[1] != null &&
                switchConnections.ContainsKey(originalEndPoints[1]) &&
                originalEndPoints[1] is Switch sw2 && !sw2.Incomplete)
            {
                sw2.SetConnected(track2, switchConnections[originalEndPoints[1]]);
            }

            #endregion

            // The new nodes are refreshed last, after every connection has been restored.
            point?.BoardNode?.Refresh();
            track1?.BoardNode?.Refresh();
            track2?.BoardNode?.Refresh();

            return point;
        }

        /// <summary>
        /// Joins two <see cref="Track"/>s that must not share
        /// the same spot with a <see cref="Point"/>.
        /// </summary>
        public Track JoinTracks(BoardTrack boardTrack1, BoardTrack boardTrack2, Vector2 gridPoint)
        {
            // When one side is missing, nothing is joined and the other track is returned
            // unchanged.
            if (boardTrack1 == null) return boardTrack2.Track;
            if (boardTrack2 == null) return boardTrack1.Track;

            // detect placeholder switches for start or end of first/second track
            // the are either present or not, we are not looking here whether they
            // are disconnected!
            
            // also search for switches in general because there can be:
            // - only the first is not a switch
            // - only the second is not a switch
            // - first is a track end
            // - second is a track end 
            // - both are switches and connected to the removed track (this is unhandled for now and seems to be never the case in this constellation)
            var sw1 = boardTrack1.Track.EndPoints.OfType<Switch>().FirstOrDefault(e => e.GridPoint != gridPoint);
            var sw2 = boardTrack2.Track.EndPoints.OfType<Switch>().FirstOrDefault(e => e.GridPoint != gridPoint);
            var switchConnections1 = sw1?.Connected.ToArray();
            var switchConnections2 = sw2?.Connected.ToArray();
            // The faster track is brought down to the slower speed before joining, and each lost
            // step goes through the wallet.
            if (boardTrack1.Track.MaxSpeedIdx > boardTrack2.Track.MaxSpeedIdx)
                DowngradeSpeed(boardTrack1.Track, boardTrack2.Track.MaxSpeedIdx);
            else if (boardTrack2.Track.MaxSpeedIdx > boardTrack1.Track.MaxSpeedIdx)
                DowngradeSpeed(boardTrack2.Track, boardTrack1.Track.MaxSpeedIdx);
            var speedIndex = System.Math.Min(boardTrack1.Track.MaxSpeedIdx, boardTrack2.Track.MaxSpeedIdx);

            // delete track ends of switches on both sides -> switches will be
            // removed later because they will have a count of one if connected
            // to the removed track
            var removedTrackEnd1 = Node.RemoveTrackEnd(boardTrack1.Track, gridPoint);
            if (removedTrackEnd1 != null)
            {
                RemoveTrackEnd(removedTrackEnd1);
            }
            var removedTrackEnd2 = Node.RemoveTrackEnd(boardTrack2.Track, gridPoint);
            if (removedTrackEnd2 != null)
            {
                RemoveTrackEnd(removedTrackEnd2);
            }
            
            // build cumulative new bendpoints
            var newGridPoints = BendingLine.JoinGridPoints(boardTrack1.Track.BendingGridPoints,
                boardTrack2.Track.BendingGridPoints);


            // get endpoints from both side, only switches remain after removing track ends
            var connections = boardTrack1.Track.EndPoints.ToList();
            connections.AddRange(boardTrack2.Track.EndPoints.ToList());

            // also delete point placeholder since there is a track now
            var pointsNotSwitch = connections.Where(Utils.ObjectUtils.NotNull).ToList();

            // Matching allocation states carry over; when they differ, the joined track counts as
            // Occupied.
            var state = (Node.State) (boardTrack1.Track.AllocationState == boardTrack2.Track.AllocationState
                ? boardTrack1.Track.AllocationState
                : Node.State.Occupied);
            // The visual state of the first track wins.
            var visualState = boardTrack1.State;
            // disable animation of signals while constructing a new node repository
            var animationSuppressedSemaphores = new List<BoardSemaphore>();
            boardTrack1.Track.EndPoints.ForEach(endpoint =>
            {
                if (endpoint is Semaphore ps && !ps.BoardSemaphore.SuppressAnimations)
                {
                    ps.BoardSemaphore.SuppressAnimations = true;
                    animationSuppressedSemaphores.Add(ps.BoardSemaphore);
                }
            });
            boardTrack2.Track.EndPoints.ForEach(endpoint =>
            {
                if (endpoint is Semaphore ps && !ps.BoardSemaphore.SuppressAnimations)
                {
                    ps.BoardSemaphore.SuppressAnimations = true;
                    animationSuppressedSemaphores.Add(ps.BoardSemaphore);
                }
            });
            
            // Assuming that the old segments already took care of the old switches, we can remove them
            // now and create a new, non-splitted track
            RemoveTrack(boardTrack1);
            RemoveTrack(boardTrack2);
            var track = CreateTrack(newGridPoints, true, speedIndex);

            track.AllocationState = state;
            track.BuiltFromInventory = boardTrack1.Track.BuiltFromInventory;
            pointsNotSwitch.ForEach(point1 => { Node.Connect(point1, track); });

            // A far switch is re-paired only when it used to connect the old track; its other
            // partner is kept and the joined track takes the old track's place.
            if (switchConnections1 != null && switchConnections1.Contains(boardTrack1.Track))
            {
                sw1.SetConnected(switchConnections1.FirstOrDefault(connection => connection != boardTrack1.Track),
                    track);
            }

            if (switchConnections2 != null && switchConnections2.Contains(boardTrack2.Track))
            {
                sw2.SetConnected(switchConnections2.FirstOrDefault(connection => connection != boardTrack2.Track),
                    track);
            }
            
            // Re-enable animations
            animationSuppressedSemaphores.ForEach(boardSemaphore => boardSemaphore.SuppressAnimations = false);
            
            #region Readd track accessories
            
            // reconnect track assessories
            foreach (var tracksAccessoryContainer in boardTrack1.Track.TrackAccessoryContainers.Union(boardTrack2.Track.TrackAccessoryContainers))
            {
                if (tracksAccessoryContainer.Value.TrackAccessories.Count == 0)
                {
                    RemoveTrackAccessoryContainer(tracksAccessoryContainer.Value);
                    continue;
                }

                tracksAccessoryContainer.Value.UpdateAfterTrackSplitOrJoin(track);
            }
            
            #endregion Readd track accessories
            
            track.BoardTrack.State = visualState;
            track.BoardTrack.Refresh();

            // When either old track was a platform, the station's slot for that platform number is
            // pointed at the joined track.
            if (boardTrack1.Track.IsAssignedAsPlatform)
            {
                track.Platform.Station.Tracks[track.Platform.StationNumber] = track;
            }
            else if (boardTrack2.Track.IsAssignedAsPlatform)
            {
                track.Platform.Station.Tracks[track.Platform.StationNumber] = track;
            }

            return track;
        }

        private void DowngradeSpeed(Track track, int toIndex)
        {
            // Lowers the speed one step at a time, and each step is reported to the wallet, so a
            // drop of three steps costs three downgrade calls.
            while (track.MaxSpeedIdx > toIndex)
            {
                Deps.GameControllers.Wallet.ConnectionDowngrade(track);
                track.DowngradeSpeed();
            }
        }

        /// <summary>
        /// Create a new station sign.
        /// NOTE: grid point is aligned with center of station sign and not the usual lower left corner.
        /// </summary>
        public StationSign CreateStationSign(Vector2 gridPoint, string name)
        {
            // The 0.5 elevation keeps the sign in front of the grid.
            var posVec3 = ScalePoint(gridPoint, 0.5f);

            // create new sign
            StationSign stationSign = Instantiate(StationSignPrefab, transform, true);
            stationSign.SetName(name);
            stationSign.transform.position = posVec3;
            stationSign.gameObject.isStatic = true;
            stationSign.SignEnabled = false;

            return stationSign;
        }

        public IEnumerator CreateBoundaryWall()
        {
            if (!BoundingBox.HasValue)
                yield break;

            // If the bounding rectangle is already walled all around, nothing is added. Otherwise
            // a wall is placed one cell outside it.
            var bounds = BoundingBox.Value;
            var bottomLeft = GridPointFromScaledPoint(bounds.min);
            var topRight = GridPointFromScaledPoint(bounds.max);
            var wall = CreateRectangularWall(bottomLeft, topRight);
            if (wall.BendingLine.AllGridPoints.All(Deps.WallRepository.ContainsWallAt))
                yield break;

            wall = CreateRectangularWall(
                bottomLeft - new Vector2(1, 1),
                topRight + new Vector2(1, 1)
            );
            Deps.WallRepository.AddWall(wall, true);
            yield return Deps.PlaceableController.PlaceTask(
                new WallPlaceable(
                    wall
                )
            ).AsIEnumerator();
        }

        internal static Wall CreateRectangularWall(Vector2 bottomLeft, Vector2 topRight) =>
            new Wall(new List<Vector2>
            {
                bottomLeft,
                new Vector2(topRight.x, bottomLeft.y),
                topRight,
                new Vector2(bottomLeft.x, topRight.y),
                bottomLeft
            });

        #endregion

        #region Removal methods

        /// <summary>
        /// Removes a TrackEnd from a Track.
        /// </summary>
        /// <param name="trackEnd"></param>
        public void RemoveTrackEnd(TrackEnd trackEnd)
        {
            RemoveNode(trackEnd);
        }

        /// <summary>
        /// Removes an auto block, freeing the endpoints if they are connected with the auto block.
        /// </summary>
        private void RemoveAutoBlock(BoardAutoBlock boardAutoBlock)
        {
            for (var i = 0; i < 2; i++)
            {
                if (boardAutoBlock.AutoBlock.EndPoints[i] != null)
                {
                    Node.Disconnect(boardAutoBlock.AutoBlock.EndPoints[i], boardAutoBlock.AutoBlock);
                }
            }

            RemoveNode(boardAutoBlock.AutoBlock);
        }

        /// <summary>
        /// Removes a tunnel.
        /// </summary>
        public void RemoveTunnel(Tunnel tunnel)
        {
            RemoveNode(tunnel);
        }

        /// <summary>
        /// Removes a coach yard.
        /// </summary>
        public void RemoveCoachYard(CoachYard coachYard)
        {
            RemoveNode(coachYard);
        }

        /// <summary>
        /// Removes a tunnel portal.
        /// </summary>
        public void RemoveTunnelPortal(TunnelPortal tunnelPortal)
        {
            RemoveEntryPoint(tunnelPortal, tunnelPortal.BoardTunnelPortal);
        }

        /// <summary>
        /// Removes a coach yard entry point.
        /// </summary>
        public void RemoveCoachYardEntry(CoachYardEntry coachYardEntry)
        {
            RemoveEntryPoint(coachYardEntry, coachYardEntry.BoardCoachYardEntry);
        }

        public void RemoveMaintenanceDepot(MaintenanceDepot maintenanceDepot)
        {
            RemoveNode(maintenanceDepot);
        }

        public void RemoveMaintenanceDepotEntry(MaintenanceDepotEntry maintenanceDepotEntry)
        {
            RemoveEntryPoint(maintenanceDepotEntry, maintenanceDepotEntry.BoardMaintenanceDepotEntry);
        }

        private void RemoveEntryPoint(Point entryPoint, Highlightable boardEntryPoint)
        {
            // SingleOrDefault throws when the entry touches more than one track. A connected track
            // gets a fresh track end, so it is not left open.
            var oldTrack = entryPoint.Connections
                .Where(Utils.ObjectUtils.NotNull)
                .OfType<Track>()
                .SingleOrDefault();
            if (oldTrack != null)
            {
                Node.Disconnect(entryPoint, oldTrack);
                CreateAndConnectTrackEnd(entryPoint.GridPoint, oldTrack);
            }

            RemoveNode(entryPoint);
        }

        /// <summary>
        /// Removes a Semaphore and sanitizes its former connections.
        /// </summary>
        /// <param name="boardSemaphore"></param>
        public void RemoveSemaphore(BoardSemaphore boardSemaphore)
        {
            RemoveNode(boardSemaphore.Semaphore);
            // The semaphore is removed from the repository first and then its links are repaired.
            // RemoveSwitch does the same two steps in the opposite order.
            SanitizeConnectionsAfterPointRemoval(boardSemaphore.Semaphore);
        }

        /// <summary>
        /// Removes a Switch and sanitizes its former connections.
        /// </summary>
        /// <param name="boardSwitch"></param>
        public void RemoveSwitch(BoardSwitch boardSwitch)
        {
            var switchToRemove = boardSwitch.Switch;

            SanitizeConnectionsAfterPointRemoval(switchToRemove);
            RemoveNode(boardSwitch.Switch);
        }

        public void RemoveTrackAndUpdatePoints(Track toRemove)
        {
            RemoveTrackAccessories(toRemove);

            var switches = toRemove.EndPoints.OfType<Switch>().ToList();
            // Track ends go away together with the track. Switches are collected first, so they
            // can be judged after the track is gone.
            foreach (var trackEnd in toRemove.EndPoints.OfType<TrackEnd>())
                RemoveTrackEnd(trackEnd);

            RemoveTrack(toRemove.BoardTrack);
            // remove redundant switches (happens when a track that does not have any track built on it yet is deleted
            foreach (var sw in switches)
            {
                // check if a switch is placed between two similar tracks
                // when a switch is between two tracks with different speed level,
                // the upper switch NEEDS to remain, even if it is connecting
                // two points with the same speed level by pure accident
                if (sw.Trivial && sw.Homogenous &&
                    !sw.PreventingLoop && !sw.ConnectingAutoBlocks)
                {
                    var track1 = (Track) sw.Connections[0];
                    var track2 = (Track) sw.Connections[1];
                    // When either neighbouring track does not permit construction, this switch is
                    // skipped entirely, including the single-connection check below.
                    if (!track1.StatePermitsConstruction) continue;
                    if (!track2.StatePermitsConstruction) continue;
                    RemoveSwitch(sw.BoardSwitch);
                }

                if (sw.Connections.Count == 1)
                {
                    RemoveSwitch(sw.BoardSwitch);
                }
            }
        }

        public void RemoveAutoBlockAndUpdatePoints(BoardAutoBlock toRemove)
        {
            RemoveTrackAccessories(toRemove.AutoBlock);

            var switches = toRemove.AutoBlock.EndPoints.OfType<Switch>().ToList();
            foreach (var trackEnd in toRemove.AutoBlock.EndPoints.OfType<TrackEnd>())
                RemoveTrackEnd(trackEnd);

            RemoveAutoBlock(toRemove);

            // remove redundant switches (happens when a track that does not have any track built on it yet is deleted
            foreach (var sw in switches)
            {
                // check if a switch is placed between two similar tracks
                // when a switch is between two tracks with different speed level,
                // the upper switch NEEDS to remain, even if it is connecting
                // two points with the same speed level by pure accident
                if (sw.Trivial && sw.Homogenous &&
                    !sw.PreventingLoop && !sw.ConnectingAutoBlocks)
                {
                    RemoveSwitch(sw.BoardSwitch);
                }

                if (sw.Connections.Count == 1)
                {
                    RemoveSwitch(sw.BoardSwitch);
                }
            }
        }

        /// <summary>
        /// Removes a Track, disconnecting it from its endpoints.
        /// </summary>
        /// <param name="boardTrack"></param>
        public void RemoveTrack(BoardTrack boardTrack)
        {
            // disconnect track links from both endpoints if not null
            for (var i = 0; i < 2; i++)
            {
                if (boardTrack.Track.EndPoints[i] != null)
                {
                    Node.Disconnect(boardTrack.Track.EndPoints[i], boardTrack.Track);
                }
            }

            RemoveNode(boardTrack.Track);
        }

        /// <summary>
        /// Removes a sink, its entry and the track end of the sink.
        /// </summary>
        public void RemoveSink(BoardSinkEntry boardSinkEntry, Platform platform)
        {
            var sinkEntry = boardSinkEntry.SinkEntry;
            var sink = sinkEntry.Sink;

            // remove the track end of the sink
            RemoveTrackEnd(sink.EndPoints[0] is TrackEnd ? (TrackEnd) sink.EndPoints[0] : (TrackEnd) sink.EndPoints[1]);

            // Disconnect sink entry from sink then remove both from node repository
            Node.Disconnect(sinkEntry, sink);

            // The entry's remaining connections are repaired before the sink and entry leave the
            // repository.
            SanitizeConnectionsAfterPointRemoval(sinkEntry);

            RemoveNode(sinkEntry);
            RemoveNode(sink);

            // cause line to shrink to insta nothingness
            sinkEntry.BoardSinkEntry.PlayBulldozingAnimation();
            Context.Ctx.Deps.EventManager.TriggerSinkBulldozed(sinkEntry, platform.Station);
        }

        public void AddSink(Track track, TrackEnd endPointToReplace)
        {
            var station = track.Platform.Station;
            // The flag is read before the sink is replaced, and it is true when the station is not
            // a border station.
            var isBorder = !station.BorderStation;
            
            // possibly delete already connected sinks (happens when there are multiple track ends connected to one track)
            RemoveSinkIfFound(track);

            var replacementGridPoint = endPointToReplace.GridPoint;
            RemoveTrackEnd(endPointToReplace);

            var sink = CreateSink(replacementGridPoint);

            // The track end was already removed above, so this lookup normally finds nothing.
            var point = track.EndPoints.OfType<TrackEnd>()
                .FirstOrDefault(point => point.GridPoint == endPointToReplace.GridPoint);
            if (point != null)
            {
                Node.Disconnect(point, track);
            }

            Node.Connect(sink, track);

            sink.BoardSinkEntry.AdjustPosition();
            Context.Ctx.Deps.EventManager.TriggerSinkBuilt(sink, station, isBorder);
        }

        public void RemoveSinkIfFound(Track track)
        {
            var sinkEntry = track.EndPoints.OfType<SinkEntry>().FirstOrDefault();
            if (sinkEntry != null)
            {
                RemoveSink(sinkEntry.BoardSinkEntry, track.Platform);
            }
        }
        
        public void RemoveTrackAccessory(TrackAccessory trackAccessory)
        {
            RemoveNode(trackAccessory);
        }

        /// <summary>
        /// Called whenever a <see cref="Point"/> is removed in order to sanitize
        /// all track and their connections.
        /// </summary>
        /// <param name="point"><see cref="Point"/> that has been removed. Cannot just pass any type of connection here!</param>
        private void SanitizeConnectionsAfterPointRemoval(Point point)
        {
            // The connections are copied before disconnecting, because Disconnect changes
            // point.Connections.
            var connections = point.Connections.ToList();

            // clean up all connections of the switch
            foreach (var connection in connections)
            {
                Node.Disconnect(point, connection);
            }
            
            var connectedTracks = connections.Where(Utils.ObjectUtils.NotNull).OfType<Track>().ToArray();
            
            // perform different stuff depending on the number of connections to fix node repository (out of convention)
            switch (connections.Count)
            {
                case 1: // add end points
                    CreateAndConnectTrackEnd(point.GridPoint, connections.First());
                    break;
                case 2: // check if new track should be merged with track(s) connected to this switch
                    if (connectedTracks.Length == 2 &&
                        // both connections have the same state
                        connectedTracks[0].BuiltFromInventory == connectedTracks[1].BuiltFromInventory &&
                        // both connections have the same max speed index, otherwise the "joined" track would be invalid
                        connectedTracks[0].MaxSpeedIdx == connectedTracks[1].MaxSpeedIdx &&
                        // both connections refer to different tracks
                        connectedTracks[0] != connectedTracks[1] &&
                        // avoid health state reset issues with switches at both ends
                        !connectedTracks[0].EndPoints.Intersect(connectedTracks[1].EndPoints).Where(Utils.ObjectUtils.NotNull).Any() &&
                        // also avoid normal -> placeholder switch transition issues after removing track
                        !connectedTracks[0].IsAssignedAsPlatform  && !connectedTracks[1].IsAssignedAsPlatform)
                    {
                        JoinTracks(connectedTracks[0].BoardTrack, connectedTracks[1].BoardTrack, point.GridPoint);
                    }
                    else
                    {
                        var sw = CreateSwitch(point.GridPoint);
                        Node.Connect(sw, connections[0]);
                        Node.Connect(sw, connections[1]);
                    }

                    break;
            }
        }

        public bool SanitizeTrivialSwitches(Connection connection)
        {
            if (connection == null)
            {
                return true;
            }

            // A connection that has already left the repository needs no work and counts as done.
            if (!Deps.NodeRepository.Contains(connection))
            {
                return true; // can happen if there was a switch of a lenghtened substation on both ends
            }
            
            var isRemoved = false;
            // Keeps removing trivial switches along the chain. After each removal, it continues on
            // the track now found at the removed switch's spot, until no candidate is left or that
            // spot has no track.
            while (true)
            {
                // for every "trivial" switch, remove it and set the gridPoint to the corresponding neighbour
                var sw = connection.EndPoints.OfType<Switch>().FirstOrDefault(s =>
                {
                    // A switch beside an occupied connection is never removed.
                    return s.Trivial && s.Homogenous && !s.PreventingLoop &&
                           !s.ConnectingAutoBlocks && s.Connections.All(c => c.AllocationState != Node.State.Occupied);
                });

                if (sw == null)
                {
                    return isRemoved;
                }

                Debug.Log($"Removing unneeded trivial switch {sw}");
                RemoveSwitch(sw.BoardSwitch);
                isRemoved = true;
                connection = Context.Ctx.Deps.GameBoard.GetObject<BoardTrack>(sw.GridPoint)?.Track;
                if (connection == null)
                {
                    return isRemoved;
                }
            }
        }
        
        public void RemoveTrackAccessories(INodeAccessoryHolder from)
        {
            switch (from)
            {
                case Track track:
                {
                    // The Track can contain a list of containers, collect them all and delete them
                    foreach (var trackAccessoryContainer in track.TrackAccessoryContainers.Values.ToList())
                    {
                        RemoveTrackAccessories(trackAccessoryContainer);
                        RemoveTrackAccessoryContainer(trackAccessoryContainer);
                    }

                    break;
                }
                case AutoBlock:
                {
                    // An auto block holds a single container, which is looked up with the zero
                    // key.
                    var container = from.GetTrackAccessoryContainer(Vector2.zero);
                    RemoveTrackAccessories(container);
                    RemoveTrackAccessoryContainer(container);
                    break;
                }
            }
        }
        
        private void RemoveTrackAccessories(TrackAccessoryContainer from)
        {
            if (from is null)
            {
                return;
            }

            // Copy to a temporary list because the list TrackAccessories
            // is modified while iterating here.
            foreach (var trackAccessory in from.TrackAccessories.ToList())
            {
                RemoveTrackAccessory(trackAccessory);
                trackAccessory.BoardNode.PlayBulldozingAnimation();
                from.RemoveTrackAccessory(trackAccessory);
            }
        }

        #endregion

        #region Creation Methods

        /// <summary>
        /// Creates a new semaphore with a default rotation.
        /// </summary>
        public Semaphore CreateSemaphore(Vector2 gridPoint, Semaphore.SemaphoreType type, GridDirection facing,
            bool isTemporary = false)
        {
            var boardSemaphore = Instantiate(SemaphorePrefab, transform);
            if (isTemporary)
            {
                boardSemaphore.SuppressAnimations = true;
            }

            boardSemaphore.gameObject.isStatic = true;

            var semaphore = new Semaphore(gridPoint, facing, type, boardSemaphore);
            semaphore.SetName(gridPoint.x, gridPoint.y);
            Context.Ctx.Deps.NodeRepository.AddNode(semaphore);
            boardSemaphore.Refresh();

            return semaphore;
        }

        /// <summary>
        /// Creates a new sink with its sink entry and connects a track end to the sink.
        /// </summary>
        /// <param name="gridPoint"></param>
        public SinkEntry CreateSink(Vector2 gridPoint)
        {
            BoardSink boardSink = Instantiate(SinkPrefab, transform, true);
            boardSink.InitSink(gridPoint);
            boardSink.gameObject.isStatic = true;
            Sink sink = new Sink(gridPoint, boardSink);
            sink.SetName(gridPoint.x, gridPoint.y);
            sink.Active = true;

            BoardSinkEntry boardSinkEntry = Instantiate(SinkEntryPrefab, transform, true);
            boardSinkEntry.gameObject.isStatic = true;
            SinkEntry sinkEntry = new SinkEntry(gridPoint, boardSinkEntry, sink);
            sinkEntry.SetName(gridPoint.x, gridPoint.y);
            boardSinkEntry.SinkEntry.Active = true;
            boardSinkEntry.InitSinkEntry(gridPoint);

            // The sink and its entry are registered before they are connected, and the sink's
            // track end is created last.
            Context.Ctx.Deps.NodeRepository.AddNode(sink);
            Context.Ctx.Deps.NodeRepository.AddNode(sinkEntry);

            Node.Connect(sinkEntry, sink);
            CreateAndConnectTrackEnd(sink.TrackEndGridPoint, sink);

            return sinkEntry;
        }

        public Tunnel CreateTunnel(List<Vector2> bendingPoints)
        {
            var tunnelPortals = new TunnelPortal[2];
            var tempLine = new BendingLine();
            // Rounds the line's azimuth to the nearest 45 degrees, e.g. 100 becomes 90 and 350
            // becomes 360 % 360 = 0.
            GridDirection PortalDirection(Vector2 gridPoint) =>
                GridDirection.AzimuthToDirection((float)
                    (Math.Round(tempLine.AzimuthAt(gridPoint) / 45f) * 45 % 360));

            // The bend points must be set before PortalDirection reads the azimuth.
            tempLine.BendingGridPoints = bendingPoints;
            tunnelPortals[0] =
                CreateTunnelPortal(bendingPoints.First(), PortalDirection(bendingPoints.First()));
            tunnelPortals[1] =
                CreateTunnelPortal(bendingPoints.Last(), PortalDirection(bendingPoints.Last()));

            return CreateTunnel(bendingPoints, tunnelPortals);
        }

        public Tunnel CreateTunnel(List<Vector2> bendingPoints, TunnelPortal[] tunnelPortals)
        {
            BoardTunnel boardTunnel = Instantiate(TunnelPrefab, transform, true);
            Tunnel tunnel = new Tunnel(bendingPoints, boardTunnel);
            boardTunnel.InitTunnel();

            // The tunnel is connected to both portals before it is added to the repository.
            Node.Connect(tunnelPortals[0], tunnel);
            Node.Connect(tunnelPortals[1], tunnel);
            tunnelPortals[0].Tunnel = tunnel;
            tunnelPortals[1].Tunnel = tunnel;

            Context.Ctx.Deps.NodeRepository.AddNode(tunnel);

            return tunnel;
        }

        public TunnelPortal CreateTunnelPortal(Vector2 gridPoint, GridDirection gridDirection)
        {
            BoardTunnelPortal boardTunnelPortal = Instantiate(TunnelPortalPrefab, transform, true);
            boardTunnelPortal.InitBoardTunnelPortal(gridPoint);
            boardTunnelPortal.gameObject.isStatic = true;
            TunnelPortal tunnelPortal = new TunnelPortal(gridPoint, gridDirection, boardTunnelPortal);

            Context.Ctx.Deps.NodeRepository.AddNode(tunnelPortal);

            return tunnelPortal;
        }

        public TrackAccessoryContainer CreateTrackAccessoryContainer(Vector2 gridPoint, Connection connection)
        {
            var container = new TrackAccessoryContainer(gridPoint, connection);
            container.SetName(gridPoint.x, gridPoint.y);
            container.Active = true;
            Context.Ctx.Deps.NodeRepository.AddNode(container);

            return container;
        }

        public void RemoveTrackAccessoryContainer(TrackAccessoryContainer container)
        {
            if (container == null)
            {
                return;
            }

            // This will remove the accessory container if no track accessories are left
            SanitizeConnectionsAfterPointRemoval(container);

            // Keep track accessory list of track in sync
            var track = container.Connection as INodeAccessoryHolder;
            track?.RemoveTrackAccessoryContainer(container.GridPoint);

            RemoveNode(container);
        }

        public TrackAccessory CreateTrackAccessory(TrackAccessoryContainer container,
            TrackAccessory.AccessoryType accessoryType)
        {
            // The prefab and the model type must be picked from the same enum value; an unknown
            // type throws before anything is instantiated.
            BoardTrackAccessory boardTrackAccessory = accessoryType switch
            {
                TrackAccessory.AccessoryType.RelaySensor => Instantiate(RelaySensorPrefab, transform, true),
                TrackAccessory.AccessoryType.ArrivalSensor => Instantiate(ArrivalSensorPrefab, transform, true),
                TrackAccessory.AccessoryType.DepartureSensor => Instantiate(DepartureSensorPrefab, transform,
                    true),
                TrackAccessory.AccessoryType.RoutingSensor => Instantiate(RoutingSensorPrefab, transform,
                    true),
                TrackAccessory.AccessoryType.StablingSensor => Instantiate(StablingSensorPrefab, transform,
                    true),
                TrackAccessory.AccessoryType.ShuntingTrack => Instantiate(ShuntingTrackPrefab, transform,
                    true),
                TrackAccessory.AccessoryType.ShuntingSensor => Instantiate(shuntingSensorPrefab, transform,
                    true),
                TrackAccessory.AccessoryType.Platform => Instantiate(platformPrefab, transform, true),
                TrackAccessory.AccessoryType.Waypoint => Instantiate(waypointPrefab, transform, true),
                _ => throw new ArgumentException($"Unknown accessory type {accessoryType}")
            };
            // The board object is set up before the model is built around it.
            boardTrackAccessory.gameObject.isStatic = true;
            boardTrackAccessory.Init(container.GridPoint);

            TrackAccessory trackAccessory = accessoryType switch
            {
                TrackAccessory.AccessoryType.RelaySensor => new RelaySensor(container.GridPoint,
                    (BoardRelaySensor) boardTrackAccessory),
                TrackAccessory.AccessoryType.ArrivalSensor => new Sensor_ArrivalSensor(container.GridPoint,
                    (BoardArrivalSensor) boardTrackAccessory),
                TrackAccessory.AccessoryType.DepartureSensor => new Sensor_DepartureSensor(container.GridPoint,
                    (BoardAutoSignalSensor) boardTrackAccessory),
                TrackAccessory.AccessoryType.RoutingSensor => new RoutingSensor(container.GridPoint,
                    (BoardAutoSignalSensor) boardTrackAccessory),
                TrackAccessory.AccessoryType.StablingSensor => new StablingSensor(container.GridPoint,
                    (BoardStablingSensor) boardTrackAccessory),
                TrackAccessory.AccessoryType.ShuntingTrack => new ShuntingTrack(container.GridPoint,
                    (BoardShuntingTrack) boardTrackAccessory),
                TrackAccessory.AccessoryType.ShuntingSensor => new ShuntingSensor(container.GridPoint,
                    (BoardShuntingSensor) boardTrackAccessory),
                TrackAccessory.AccessoryType.Platform => new Platform(container.GridPoint,
                    (BoardPlatform) boardTrackAccessory),
                TrackAccessory.AccessoryType.Waypoint => new Game.Building.Waypoint.Waypoint(container.GridPoint,
                    (Game.Building.Waypoint.BoardWaypoint) boardTrackAccessory),
                _ => throw new ArgumentException($"Unknown accessory type {accessoryType}")
            };
            
            trackAccessory.SetName(container.GridPoint.x, container.GridPoint.y);
            trackAccessory.Active = true;
            // The accessory is linked to its container both ways before it is registered.
            trackAccessory.BelongsTo = container;
            container.AddTrackAccessory(trackAccessory);

            Context.Ctx.Deps.NodeRepository.AddNode(trackAccessory);

            return trackAccessory;
        }

        /// <summary>
        /// Built like a coach yard: the depot stub and its entry share the grid point, and the far
        /// end of the depot gets a track end.
        /// </summary>
        public MaintenanceDepotEntry CreateMaintenanceDepot(Vector2 gridPoint)
        {
            BoardMaintenanceDepot boardDepot = Instantiate(MaintenanceDepotPrefab, transform, true);
            boardDepot.Init(gridPoint);
            boardDepot.gameObject.isStatic = true;
            MaintenanceDepot depot = new MaintenanceDepot(gridPoint, boardDepot);
            depot.SetName(gridPoint.x, gridPoint.y);

            BoardMaintenanceDepotEntry boardEntry = Instantiate(MaintenanceDepotEntryPrefab, transform, true);
            boardEntry.Init(gridPoint);
            boardEntry.gameObject.isStatic = true;
            MaintenanceDepotEntry depotEntry = new MaintenanceDepotEntry(gridPoint, boardEntry, depot);
            depotEntry.SetName(gridPoint.x, gridPoint.y);

            Context.Ctx.Deps.NodeRepository.AddNode(depotEntry);
            Context.Ctx.Deps.NodeRepository.AddNode(depot);

            Node.Connect(depotEntry, depot);
            CreateAndConnectTrackEnd(depot.TrackEndGridPoint, depot);

            depotEntry.Active = true;
            depot.Active = true;

            return depotEntry;
        }

        public CoachYardEntry CreateCoachYard(Vector2 gridPoint)
        {
            BoardCoachYard boardCoachYard = Instantiate(CoachYardPrefab, transform, true);
            boardCoachYard.Init(gridPoint);
            boardCoachYard.gameObject.isStatic = true;
            CoachYard coachYard = new CoachYard(gridPoint, boardCoachYard);
            coachYard.SetName(gridPoint.x, gridPoint.y);

            BoardCoachYardEntry boardCoachYardEntry = Instantiate(CoachYardEntryPrefab, transform, true);
            boardCoachYardEntry.Init(gridPoint);
            boardCoachYardEntry.gameObject.isStatic = true;
            CoachYardEntry coachYardEntry = new CoachYardEntry(gridPoint, boardCoachYardEntry, coachYard);
            coachYardEntry.SetName(gridPoint.x, gridPoint.y);

            Context.Ctx.Deps.NodeRepository.AddNode(coachYardEntry);
            Context.Ctx.Deps.NodeRepository.AddNode(coachYard);

            Node.Connect(coachYardEntry, coachYard);
            CreateAndConnectTrackEnd(coachYard.TrackEndGridPoint, coachYard);

            coachYardEntry.Active = true;
            coachYard.Active = true;

            return coachYardEntry;
        }

        public Switch CreateSwitch(TrackEnd insteadOf)
        {
            // The track end must have at least one connection; the switch takes over the first
            // one.
            var connection = insteadOf.Connections.First();
            var newSwitch = CreateSwitch(insteadOf.GridPoint);

            Node.Disconnect(insteadOf, connection);
            Node.Connect(newSwitch, connection);

            RemoveNode(insteadOf);

            return newSwitch;
        }


        /// <summary>
        /// Creates a new Switch with a default direction.
        /// </summary>
        public Switch CreateSwitch(Vector2 gridPoint)
        {
            BoardSwitch boardSwitch = Instantiate(SwitchPrefab, transform);
            boardSwitch.gameObject.isStatic = true;
            var sw = new Switch(gridPoint, boardSwitch);
            boardSwitch.InitSwitch(gridPoint);
            sw.SetName(gridPoint.x, gridPoint.y);

            Context.Ctx.Deps.NodeRepository.AddNode(sw);

            return sw;
        }

        /// <summary>
        /// Creates a new auto block with a default rotation.
        /// </summary>
        public AutoBlock CreateAutoBlock(char levelChar, List<Vector2> bendingGridPoints, bool active,
            bool compatibilityName = false)
        {
            var gridPoint0 = bendingGridPoints.First();
            var gridPoint1 = bendingGridPoints.Last();
            BoardAutoBlock boardAutoBlock =
                Instantiate(AutoBlockPrefab, transform);
            boardAutoBlock.gameObject.isStatic = true;
            var autoBlock = new AutoBlock(bendingGridPoints, boardAutoBlock, levelChar, active);
            // The compatibility name uses the first x and the last y. The normal name also holds
            // both end points and the start azimuth truncated to an int.
            if (compatibilityName)
            {
                autoBlock.SetName(gridPoint0.x, gridPoint1.y);
            }
            else
            {
                var azimuth0 = autoBlock.AzimuthAt(gridPoint0, false);
                autoBlock.SetName(gridPoint0.x, gridPoint0.y, gridPoint1.x, gridPoint1.y, (int) azimuth0);
            }

            autoBlock.BoardNode = boardAutoBlock;
            boardAutoBlock.Refresh();
            Context.Ctx.Deps.NodeRepository.AddNode(autoBlock);

            return autoBlock;
        }

        #endregion

        #region Railroad.Platform methods

        public void RemovePlatform(Platform platform)
        {
            // The station's track for this platform number is read before the slot is removed.
            var track = platform.Station.Tracks[platform.StationNumber];
            RemoveTrackAccessories(track);
            platform.Station.Tracks.Remove(platform.StationNumber);

            // SingleOrDefault throws if the track has more than one sink entry.
            var sink = track.EndPoints.OfType<SinkEntry>().SingleOrDefault();
            if (sink != null)
            {
                RemoveSink(sink.BoardSinkEntry, platform);
            }
            Deps.EventManager.TriggerPlatformBulldozed(platform);
        }

        #endregion

        #region Track end methods

        public void CreateAndConnectTrackEnd(Vector2 gridPoint, Connection connection)
        {
            var point = CreateTrackEnd(gridPoint);
            Node.Connect(point, connection);
        }

        public TrackEnd CreateTrackEnd(Vector2 gridPoint)
        {
            var trackEnd = new TrackEnd(gridPoint);
            trackEnd.SetName(gridPoint.x, gridPoint.y);
            Context.Ctx.Deps.NodeRepository.AddNode(trackEnd);
            return trackEnd;
        }

        #endregion

        public static bool CheckIfThereIsTrackBetweenTwoPoints(Vector2 from, Vector2 to)
        {
            // draw a ray and check if there is a track collider between the two points
            return
                (bool) Physics2D.Raycast(from, to - from, Vector2.Distance(from, to), 1 << tracksLayerNum);
        }

        /// <summary>
        /// Scales the grid points so that they are every 96 units away from each other.
        /// </summary>
        /// <param name="point">Vector2.</param>
        /// <param name="elevation">The elevation of the point in Z space (building clicking prefabs should always be in front of the grid points).</param>
        /// <returns></returns>
        public static Vector3 ScalePoint(Vector2 point, float elevation = 0f) =>
            new Vector3(point.x * ScaleRatioX, point.y * ScaleRatioY, -elevation);

        public static Vector2 ScalePoint2D(Vector2 point) =>
            new Vector2(point.x * ScaleRatioX, point.y * ScaleRatioY);

        /// <summary>
        /// Retrieves the grid point given the position of a prefab.
        /// </summary>
        /// <param name="position"></param>
        /// <returns></returns>
        public static Vector2 GridPointFromScaledPoint(Vector3 position)
        {
            // Divides by 96 and rounds to the nearest integer, e.g. (200, 290) gives (2, 3).
            var gridY = Mathf.RoundToInt(position.y / ScaleRatioY);
            var gridX = Mathf.RoundToInt(position.x / ScaleRatioX);
            return new Vector2(gridX, gridY);
        }

        public void ActivateNode(Node node)
        {
            node.Active = true;
            if (node.BoardNode != null)
            {
                node.BoardNode.Deselect();
            }

            // Activating a platform connection also turns on its station sign, when there is one.
            if (node is IPlatformConnection { Platform: { Station: { StationSign: not null } } } connection)
            {
                connection.Platform.Station.StationSign.SignEnabled = true;
            }
        }

        /// <summary>
        /// Activates all nodes when we do a reset.
        /// </summary>
        public void ActivateAll()
        {
            var nodes = Context.Ctx.Deps.NodeRepository.GetNodes();
            foreach (var node in nodes)
            {
                ActivateNode(node);
            }
        }

        public void CreatePathDecoration(IEnumerable<Vector3> points, Color color)
        {
            var newPath = Instantiate(PathDecoration, transform);
            newPath.Decorate(points, color);
        }

        public void CreatePathDecoration(IEnumerable<Node> nodes)
        {
            var newPath = Instantiate(PathDecoration, transform);
            newPath.Decorate(nodes, Colors.AllocatedColor);
        }

        /// <summary>
        /// Clears the visual, removes the node from the repository and destroys the one placeable
        /// that wraps it, if there is one. This throws when several placeables wrap the node.
        /// </summary>
        private static void RemoveNode(Node node)
        {
            if (node.BoardNode != null)
            {
                node.BoardNode.Clear();
            }

            Context.Ctx.Deps.NodeRepository.RemoveNode(node);
            Context.Ctx.Deps.PlaceableController.GetPlaceablesOfType<RailroadNodePlaceable>()
                .SingleOrDefault(placeable => placeable.Node == node)?.Destroy();
        }

        /// <summary>
        /// Removes a connection of the specified type (Railroad.Track, Railroad.Tunnel, Railroad.CoachYard)
        /// as well as its dependent objects (entry points)
        /// Entry points are supposed to belong to different connection types.
        /// </summary>
        public C RemoveConnectionWithEntryPoints<C, P>(GridCell gridCell, Func<GridCell, P> entryAccessor,
            Action<C> connectionRemover, Action<P> entryRemover) where C : Connection where P : Point
        {
            Debug.LogFormat("RemoveConnectionWithEntryPoints at {0}", gridCell.GetPoint());

            var entry1 = entryAccessor(gridCell);
            var connection = entry1.Connections.OfType<C>().SingleOrDefault();
            // The second entry is the other point of the same type on the connection, and the
            // track end is whichever end is neither entry.
            var entry2 = connection?.EndPoints.OfType<P>().SingleOrDefault(tunnelPortal => tunnelPortal != entry1);
            var trackEnd = connection?.EndPoints.OfType<TrackEnd>()
                .SingleOrDefault(t => t != entry1 && t != entry2);
            // This runs even when no connection or track end was found.
            Node.Disconnect(trackEnd, connection);

            if (connection != null)
            {
                connectionRemover(connection);
            }
            if (entry1 != null)
            {
                entryRemover(entry1);
            }
            if (entry2 != null)
            {
                entryRemover(entry2);
            }
            if (trackEnd != null)
            {
                RemoveTrackEnd(trackEnd);
            }
            return connection;
        }

        /// <summary>
        /// Aligns an x and y coordinates with the nearest increment of 48.
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public static Vector3 AlignToGrid(Vector3 input)
        {
            // Rounds to the nearest multiple of 48, i.e. half a grid step, e.g. x = 70 gives 48
            // and x = 80 gives 96; z is kept.
            return new Vector3((float) Math.Round(input.x / (48)) * 48,
                (float) Math.Round(input.y / (48)) * 48, input.z);
        }

        public T GetObject<T>(Vector2 point)
        {
            // The hit buffer is shared and static and holds at most 50 colliders, so any overlaps
            // beyond 50 are silently dropped. The 10-unit radius is about a tenth of a grid step
            // (96 units), so only objects at that grid point are found.
            var size = Physics2D.OverlapCircleNonAlloc(GameBoard.ScalePoint2D(point), 10, hitColliders);
            for (var i = 0; i < size; i++)
            {
                // Colliders tagged "TriggerOnly" never count as a hit.
                if (hitColliders[i].CompareTag("TriggerOnly")) continue;

                var component = hitColliders[i].GetComponentInParent<T>();
                if (component is null) continue;
                var bo = component as IBoardObject ?? hitColliders[i].GetComponentInParent<IBoardObject>();
                // Colliders of disabled, cleared or ghost objects are skipped, and so are hidden
                // ones, except hidden switches, which can still be found here.
                if (Utils.ObjectUtils.NotNull(bo) && (!((MonoBehaviour) bo).enabled || bo.IsCleared ||
                                     bo.State == VisualState.Ghost ||
                                     (bo.State == VisualState.Hidden && bo is not BoardSwitch))) continue;
                return component;
            }

            return default;
        }

        public IList<T> GetObjects<T>(Vector2 point, float? radius = null)
        {
            // With no radius given, the same 10-unit probe as GetObject is used; the result is
            // capped by the shared 50-entry buffer.
            var size = Physics2D.OverlapCircleNonAlloc(GameBoard.ScalePoint2D(point),
                radius ?? 10, hitColliders);

            List<T> foundComponents = new();
            HashSet<T> found = new();

            for (int i = 0; i < size; i++)
            {
                if (hitColliders[i].CompareTag("TriggerOnly")) continue;

                var component = hitColliders[i].GetComponentInParent<T>();
                if (component is null) continue;
                var bo = component as IBoardObject ?? hitColliders[i].GetComponentInParent<IBoardObject>();
                if (Utils.ObjectUtils.NotNull(bo) &&
                    (!((MonoBehaviour) bo).enabled ||
                     bo.IsCleared ||
                     bo.State == VisualState.Ghost ||
                     (bo.State == VisualState.Hidden && bo is not BoardSwitch)
                    )
                   ) continue;
                // One component can own several colliders in the circle, so the set keeps each
                // component only once while the list keeps the hit order.
                if (found.Add(component))
                {
                    foundComponents.Add(component);
                }
            }

            return foundComponents;
        }

        public T GetObject<T>(Vector2 point, T exclude)
        {
            // The first object at the point that is not equal to the excluded one, or default when
            // none is left.
            return GetObjects<T>(point).FirstOrDefault(obj => !obj.Equals(exclude));
        }
    }
}
