/*
 * Turns the level's game grid into live board objects: a coroutine walks every cell column by
 * column and creates station signs, walls, semaphores, switches, sinks, track ends, tunnel
 * portals, coach yards and track accessories, and traces the track runs leaving them into tracks,
 * autoblocks and platforms. An EndpointRegistry keyed by grid point links the pieces: a traced
 * track is connected to the node at its first point and registered at its last point, and a node
 * created at a point connects to every track registered there so far. A per-cell bitmask of
 * already traced directions keeps each run from being traced twice. After the scan, tunnel portals
 * are paired and routed by a shortest-path search, speeds and station tracks are configured,
 * routing sensors get their signals and coach yards get a station. Separate coroutines add walls
 * under station signs and build topology descriptors.
 */
using System.Collections.Generic;
using System.Linq;
using System;
using System.Collections;
using System.Threading.Tasks;
using Game.Board.Build;
using Game.Building;
using Game.Building.StationSign;
using Game.Building.Wall;
using Game.Context;
using Game.Controller;
using Game.Hud.InGame.InfoPanel;
using Game.Hud.InGame.PanelControllers;
using Game.Level;
using Game.Railroad;
using Game.Railroad.Sensor;
using UnityEngine;
using Utils;
using GridCell = Game.Board.Build.GridCell;

namespace Game.Board
{
    public class GameBoardBuilder : AbstractController
    {
        /// <summary>
        /// Board used to instantiate every node, track, sign and accessory created during the
        /// build.
        /// </summary>
        public GameBoard GameBoard;
        /// <summary>
        /// Localized texts shown in the notification raised when a platform refers to a station
        /// missing from the station definitions.
        /// </summary>
        public CachedLocalizedString LsPlatformWithoutStationStatus;
        public CachedLocalizedString LsPlatformWithoutStationText;

        /// <summary>
        /// Registry of what sits at each grid point during one build: the node placed there, any
        /// accessory container, and the tracks ending there. It is recreated at the start of each
        /// build and cleared at the end.
        /// </summary>
        private EndpointRegistry Endpoints;

        /// <summary>
        /// Per-cell bitmask of directions whose track run has already been traced, combined with
        /// TrackDefinition.DirectionMasks. It is shared with LookupTrackBuilder so a run is not
        /// traced again from its other end.
        /// </summary>
        private Dictionary<Game.Board.Build.GridCell, byte> visitedDirections;

        /// <summary>
        /// Autoblocks grouped by the node name read from the grid; autoblocks with a zero name are
        /// not stored.
        /// </summary>
        private Dictionary<char, List<AutoBlock>> AutoBlockByRef { get; } = new();
        /// <summary>
        /// Routing and departure sensors collected while tracing, so AssignSignals can run on each
        /// of them once the whole network exists.
        /// </summary>
        private readonly ISet<Game.Building.RoutingSensor.RoutingSensor> routingSensors = new HashSet<Game.Building.RoutingSensor.RoutingSensor>();
        
        
        private InterlockingBuilder interlockingBuilder;

        /// <summary>
        /// Grid bounds read lazily by DirectionalTunnelConnector and reset at the start of each
        /// build. The search uses index 0 as the lowest row, 2 as the highest row, 3 as the lowest
        /// column and 1 as the highest column.
        /// </summary>
        private int[] nonEmptyAreaCache = null;

        /// <summary>
        /// Reset to false when ConstructTopologyDescriptors runs.
        /// </summary>
        public bool TopologyPossiblyOutdated;

        /// <summary>
        /// Same signature as the local function of the same name inside DirectionalTunnelConnector.
        /// </summary>
        private delegate bool ProcessDestination(Game.Board.Build.GameGrid.DirectionalVisitedCell visitedCell, Game.Board.Build.GameGrid.DirectionalVisitedCell originVisitedCell);

        [System.Obsolete("Just for backward compatibility, will be deleted in the future")]
        public IEnumerator BuildBoardFromGameGrid(RailNetwork railNetwork)
        {
            // Calculating non-empty area can take milliseconds, so we are adding cache for it
            nonEmptyAreaCache = null;

            // Built from the repository when stations were loaded; otherwise created from the rail
            // network and pushed into the repository.
            Dictionary<char, Station> stationsByRef;
            // Maps a track reference to its station and platform number. It is only filled when
            // stations are created here and stays null when they were loaded.
            Dictionary<string, Tuple<Station, int>> platformsByRef;
            if (Deps.StationRepository.InitializedByLoad)
            {
                stationsByRef = Deps.StationRepository.GetStations()
                    .ToDictionary(s => s.LevelChar, s => s);
                platformsByRef = null;
            }
            else
            {
                stationsByRef = railNetwork.Stations
                    .Select(station => station.CreateStation())
                    .ToDictionary(station => station.LevelChar);
                Deps.StationRepository.SetStations(stationsByRef);
                platformsByRef = railNetwork.Stations
                    .SelectMany(station => station.platformsData.Select(platformData =>
                        new Tuple<string, Station, int>(platformData.trackRef, Deps.StationRepository.GetStationByRef(station.LevelChar), platformData.platformNum)))
                    .ToDictionary(t => t.Item1, t => new Tuple<Station, int>(t.Item2, t.Item3));
            }

            // Each portal is kept with its ContentId, so portals that share an id can be paired
            // into one tunnel after the scan.
            List<Tuple<int, TunnelPortal>> tunnelPortals = new List<Tuple<int, TunnelPortal>>();

            Endpoints = new EndpointRegistry();
            visitedDirections = new Dictionary<GridCell, byte>();

            HashSet<BoardSinkEntry> sinks = new HashSet<BoardSinkEntry>();

            // Coach yards are remembered so their station can be searched for only after all
            // platforms exist.
            HashSet<GridCell> coachYardGridCells = new();
            
            AutoBlockByRef.Clear();
            routingSensors.Clear();

            // Columns are the outer loop and rows the inner one, so every cell of a column is
            // handled before the next column starts.
            for (int column = 0; column < Deps.GameGrid.ColumnsCount(); column++)
            {
                for (int row = 0; row < Deps.GameGrid.RowsCount(); row++)
                {
                    // Yielding here spreads the scan over several frames when the frame budget is
                    // used up.
                    if (IsEnoughForFrame)
                    {
                        yield return null;
                    }

                    Semaphore semaphore = null;
                    Game.Board.Build.GridCell gridCell = Deps.GameGrid.GetGridCell(column, row);
                    
                    // Every cell gets a zero mask before any tracing, because later code indexes
                    // visitedDirections directly for this cell.
                    if (!visitedDirections.ContainsKey(gridCell))
                    {
                        visitedDirections.Add(gridCell, 0);
                    }

                    // Station signs are handled only when stations were not loaded, and the
                    // continue skips all other processing for a sign cell.
                    if (!Deps.StationRepository.InitializedByLoad && gridCell.Content == GridCell.ContentType.Sign)
                    {
                        if (!stationsByRef.ContainsKey(gridCell.Symbol))
                        {
                            throw new ArgumentException("Station map does not contain: '" + gridCell.Symbol + "'");
                        }

                        Station station = stationsByRef[gridCell.Symbol];
                        // The sign sits half a cell east of the cell's point; for example, cell
                        // (4, 7) gives the station point (4.5, 7).
                        Vector2 stationPoint = gridCell.GetPoint() + new Vector2(0.5f, 0.0f);
                        station.GridPoint = stationPoint;
                        GameBoard.CreateStationSign(stationPoint, station.LocalizedName).InitStationSign(station);

                        // Outside the editor the sign loses its bulldozer component, so it cannot
                        // be removed.
                        if (Context.Ctx.Deps.CurrentMode != GameMode.Editor)
                        {
                            Destroy(station.StationSign.GetComponent<StationBulldozer>());
                        }
                        
                        continue;
                    }

                    // When walls come from a load, the rest of the cell is skipped, so walls and
                    // nodes are only built here if the wall repository was not loaded.
                    if (Deps.WallRepository.InitializedByLoad)
                    {
                        continue;
                    }

                    if (gridCell.IsVisibleWall())
                    {
                        AddWall(gridCell);
                    }
                    
                    // Loaded nodes are not rebuilt; a cell with a visible wall still gets its wall
                    // first.
                    if (Deps.NodeRepository.InitializedByLoad)
                    {
                        continue;
                    }
                    
                    if (gridCell.IsSemaphore())
                    {
                        // The facing falls back to Zero when the rail network has no direction for
                        // this cell. It can be overwritten by the semaphore list just below, or
                        // later from the connected tracks.
                        Game.Board.Build.GridDirection gridDirection = railNetwork.Semaphores.GetSemaphoreDirection(gridCell.Column, gridCell.Row) ?? Game.Board.Build.GridDirection.Zero;
                        Semaphore.SemaphoreType semaphoreType = gridCell.Content switch
                        {
                            GridCell.ContentType.AutoSemaphoreEast or GridCell.ContentType.AutoSemaphoreWest => Semaphore.SemaphoreType.Auto,
                            GridCell.ContentType.ManualSemaphoreEast or GridCell.ContentType.ManualSemaphoreWest => Semaphore.SemaphoreType.Manual,
                            _ => Semaphore.SemaphoreType.Shunting
                        };
                        // Any East or West content not listed as auto or manual, such as the
                        // shunting variants, becomes a shunting semaphore.
                        semaphore = CreateAndConnectSemaphore(column, row, gridDirection, semaphoreType);
                        // For newer levels, semaphore content is provided in grid, for older levels, we have to try it fail-soft
                        if (semaphore != null && railNetwork.Semaphores.semaphores != null && railNetwork.Semaphores.semaphores.Any())
                        { semaphore.GridDirection = GridDirection.AzimuthToDirection(railNetwork.Semaphores.semaphores.SingleOrDefault(semaphoreContent => semaphoreContent.gridPoint == semaphore.GridPoint)?.facingAzimuth); }
                    }

                    if (gridCell.IsTunnelPortal())
                    {
                        TunnelPortal portal = CreateAndConnectTunnelPortal(column, row);
                        // ContentId.Value is read without a check, so a portal cell needs a
                        // content id.
                        tunnelPortals.Add(new Tuple<int, TunnelPortal>(gridCell.ContentId.Value, portal));
                    }

                    if (gridCell.IsCoachYard())
                    {
                        coachYardGridCells.Add(gridCell);
                        CreateAndConnectCoachYard(column, row);
                    }

                    if (gridCell.IsSink())
                    {
                        SinkEntry sinkEntry = CreateSink(column, row);
                        sinks.Add(sinkEntry.BoardSinkEntry);

                        // A sink with exactly one connection already has a track reaching it, and
                        // the run east of it is traced from here. In both cases the east direction
                        // is then marked as traced.
                        if (sinkEntry.Connections.Count == 1)
                        {
                            LookupTrackAhead(gridCell, GridDirection.E, stationsByRef, platformsByRef);
                        }

                        visitedDirections[gridCell] |= TrackDefinition.DirectionMasks[GridDirection.E];
                    }

                    if (gridCell.IsSwitch())
                    {
                        CreateAndConnectSwitch(column, row);
                    }
                    
                    if (gridCell.IsTrackEnd())
                    {
                        CreateAndConnectTrackEnd(column, row);
                    }
                    
                    if (gridCell.IsTrackAccessory())
                    {
                        CreateAndConnectTrackAccessory(column, row, gridCell.Content);
                    }
                    
                    // Sinks are not in this group, so only these node kinds trace their remaining
                    // untraced directions here.
                    if (gridCell.IsSemaphore() || gridCell.IsSwitch() || gridCell.IsTrackEnd() || gridCell.IsTrackAccessory() ||
                        gridCell.IsTunnelPortal() || gridCell.IsCoachYard())
                    {
                        foreach (GridDirection direction in GridDirection.AllDirections)
                        {
                            if (gridCell.HasTrack(direction) && (visitedDirections[gridCell] & TrackDefinition.DirectionMasks[direction]) == 0)
                            {
                                // Only directions with track that are not yet set in the cell's
                                // mask are traced, and each one is marked after tracing.
                                LookupTrackAhead(gridCell, direction, stationsByRef, platformsByRef);
                                visitedDirections[gridCell] |= TrackDefinition.DirectionMasks[direction];
                            }
                        }

                        // A facing is derived from the connections only when no semaphore list
                        // exists or no usable facing came from it. This runs after tracing because
                        // it needs the tracks connected to the semaphore.
                        if (semaphore != null && (railNetwork.Semaphores.semaphores == null || 
                                                  !railNetwork.Semaphores.semaphores.Any() || semaphore.GridDirection.IsZero))
                        {
                            // The content type fixes the side the signal serves: the East variants
                            // give East, and all others give West.
                            RailroadDirection semaphoreDir = gridCell.Content is GridCell.ContentType.AutoSemaphoreEast
                                or GridCell.ContentType.ManualSemaphoreEast or GridCell.ContentType.ShuntingSemaphoreEast
                                ? RailroadDirection.East
                                : RailroadDirection.West;

                            // A semaphore connected to an autoblock simply faces E or W according
                            // to its side.
                            if (semaphore.Connections.Any(conn => conn is AutoBlock))
                            {
                                semaphore.GridDirection = semaphoreDir == RailroadDirection.East
                                    ? GridDirection.E
                                    : GridDirection.W;
                            }
                            else
                            {
                                List<Track> trackConnections = new();

                                semaphore.Connections.ForEach(conn =>
                                {
                                    if (conn is Track trackConn)
                                    {
                                        trackConnections.Add(trackConn);
                                    }
                                });

                                // With a single track, the facing follows that track's azimuth
                                // seen from the semaphore, flipped when the track heads away from
                                // the semaphore's side.
                                if (trackConnections.Count == 1)
                                {
                                    if (trackConnections.First().HeadingFrom(semaphore) != semaphoreDir)
                                    {
                                        semaphore.GridDirection = GridDirection.AzimuthToDirection(trackConnections.First().AzimuthFrom(semaphore)).Opposite();
                                    }
                                    else
                                    {
                                        semaphore.GridDirection = GridDirection.AzimuthToDirection(trackConnections.First().AzimuthFrom(semaphore));
                                    }
                                }
                                else if (trackConnections.Count == 2)
                                {
                                    // With two tracks, the first track's azimuth decides the
                                    // branch side. For example, 0 with a second track at 45 gives
                                    // East, and 180 with 225 gives West.
                                    RailroadDirection? branchDir = null;
                                    float leftAzimuth = trackConnections.First().AzimuthFrom(semaphore);
                                    if (leftAzimuth is 0f or 180f)
                                    {
                                        float rightAzimuth = trackConnections.Last().AzimuthFrom(semaphore);
                                        if (rightAzimuth is 45f or 225f)
                                            branchDir = leftAzimuth == 0f
                                                ? RailroadDirection.East
                                                : RailroadDirection.West;
                                    }

                                    // Fallback rule: an azimuth above 0 and up to 180 counts as
                                    // East and anything else as West; for example, 90 gives East
                                    // and 270 gives West.
                                    if (branchDir == null)
                                        branchDir = 0f < leftAzimuth && leftAzimuth <= 180f
                                            ? RailroadDirection.East
                                            : RailroadDirection.West;

                                    // The facing is the reverse of the first track's azimuth when
                                    // the branch side differs from the semaphore's side, and
                                    // otherwise the reverse of the last track's azimuth.
                                    if (branchDir != semaphoreDir)
                                    {
                                        semaphore.GridDirection = GridDirection.AzimuthToDirection(trackConnections.First().AzimuthFrom(semaphore)).Opposite();
                                    }
                                    else
                                    {
                                        semaphore.GridDirection = GridDirection.AzimuthToDirection(trackConnections.Last().AzimuthFrom(semaphore)).Opposite();
                                    }
                                }
                            }
                        }
                    }

                } // next row
            } // next column

            // The mask is only needed during the scan and is emptied so the next build starts
            // fresh.
            visitedDirections.Clear();
            
            if (!Deps.NodeRepository.InitializedByLoad)
            {
                foreach (BoardSinkEntry sink in sinks)
                {
                    // Sinks reposition only after every connection exists.
                    sink.AdjustPosition();
                }

                // Now that building process has finished, connect the tunnel portals
                tunnelPortals.GroupBy(tunnelPortal => tunnelPortal.Item1)
                    .ForEach(grouping =>
                    {
                        // A lone portal id gets no tunnel.
                        if (grouping.Count() < 2)
                            return;

                        int id = grouping.Key;
                        TunnelPortal[] portals = grouping.Select(v => v.Item2).ToArray();

                        // An id with a length override is joined by a straight connector and takes
                        // its build length from the override instead of a routed path.
                        bool directConnector = railNetwork.LengthOverrides.ContainsKey(id);
                        Tunnel tunnel = CreateAndConnectTunnel(portals, directConnector);
                        if (directConnector)
                        {
                            tunnel.BuildLength = railNetwork.LengthOverrides[id];
                        }
                    });

                // Configure speeds for top level definitions (trackends, tracks, autoblocks,...)
                foreach (Connection connection in Deps.NodeRepository.GetNodes().OfType<Connection>())
                {
                    int idx;
                    // The rail network's most common speed index applies to all connections when
                    // present. Otherwise autoblocks default to 3 and other connections to 2.
                    if (railNetwork.MostAbundantSpeedIdx != null)
                    {
                        idx = railNetwork.MostAbundantSpeedIdx.Value;
                    }
                    else
                    {
                        idx = connection is AutoBlock
                            ? 3
                            : 2;
                    }
                    
                    // An override keyed by the connection's name always wins over the default.
                    connection.MaxSpeedIdx = railNetwork.SpeedOverrides.ContainsKey(connection.Name)
                        ? railNetwork.SpeedOverrides[connection.Name]
                        : idx;
                }
                
                // Configure track
                foreach (Track track in stationsByRef.Values.SelectMany(station => station.Tracks.Values))
                {
                    // Station tracks are deactivated unless the scoring model is Economy or signal
                    // construction is allowed at start.
                    track.DeactivateStationTrack(Ctx.Deps.LevelController.CurrentLevel.LevelDefinition.ScoringModel != ScoringModel.Economy &&
                                                 !Deps.LevelController.StartSettings.SignalsConstructionAllowed);
                }

                // Once the routing is built, assign the signals
                foreach (Game.Building.RoutingSensor.RoutingSensor sensor in routingSensors)
                {
                    // Signals are assigned only here, because they depend on routing that exists
                    // only after every node and track is connected.
                    sensor.AssignSignals();
                }

                // Once everything is built, try to hunt down the platform assigned to a CoachYard
                foreach (var gridCell in coachYardGridCells)
                {
                    // Runs last, because the station search reads platforms and semaphore
                    // connections that must already exist.
                    AssignStationForCoachYard(gridCell);
                }
                
                // The registry is only valid for this build.
                Endpoints.Clear();
            }

            yield return null;
        }
        
        /// <summary>
        /// Puts a wall under every station sign cell that lacks one, then in play mode builds the
        /// boundary wall.
        /// </summary>
        public IEnumerator CreateBackwardCompatibilityWalls()
        {
            foreach (Station station in Deps.StationRepository.GetStations())
            {
                if (!station.GridPoint.HasValue)
                {
                    continue;
                }

                // The search moves outward from the station point one cell per round on both
                // sides. It stops at the first offset where neither the west nor the east cell
                // holds a station sign. For example, signs at x = 3, 4, 5 around a point at 4 are
                // checked at offsets 0 and 1, and the loop ends at offset 2.
                bool searching = true;
                int offset = 0;
                while (searching)
                {
                    searching = false;
                    
                    Vector2 westPoint = station.GridPoint.Value + Vector2.left * offset;
                    if (Deps.GameBoard.GetObject<StationSign>(westPoint) != null)
                    {
                        searching = true;
                        if (Deps.GameBoard.GetObject<BoardWall>(westPoint) == null)
                        {
                            AddWall(Deps.GameGrid.GetGridCell(westPoint));
                        }
                    }
                    
                    Vector2 eastPoint = station.GridPoint.Value + Vector2.right * offset;
                    if (Deps.GameBoard.GetObject<StationSign>(eastPoint) != null)
                    {
                        searching = true;
                        if (Deps.GameBoard.GetObject<BoardWall>(eastPoint) == null)
                        {
                            AddWall(Deps.GameGrid.GetGridCell(eastPoint));
                        }
                    }
                    
                    offset++;
                }
            }
            
            // The repository is notified once, after all walls for all stations were added.
            Deps.WallRepository.WallsUpdated();

            // Outside play mode the coroutine ends without the boundary wall.
            if (Deps.CurrentMode != GameMode.Play)
            {
                yield break;
            }

            yield return Deps.GameBoard.CreateBoundaryWall();
        }

        /// <summary>
        /// A cell next to an existing wall extends that wall by its point; otherwise a new
        /// single-point wall is registered and placed with the wall prefab.
        /// </summary>
        private void AddWall(Game.Board.Build.GridCell gridCell)
        {
            BoardWall existingWall = gridCell.GetNeighbourWall();
            Vector2 boardPoint = gridCell.GetPoint();
            
            if(existingWall == null)
            {
                Game.Building.Wall.Wall wall = new Game.Building.Wall.Wall(new List<Vector2>(){ boardPoint });
                Deps.WallRepository.AddWall(wall, false);
                Deps.PlaceableController.PlaceFromGameObject(new WallPlaceable(wall), GameBoard.WallPrefab.gameObject);
            }
            else
            {
                existingWall.Wall.AddPoint(boardPoint);
            }
        }

        /// <summary>
        /// Builds the topology descriptors, either from the interlocking or directly from the grid.
        /// </summary>
        public IEnumerator ConstructTopologyDescriptors()
        {
            // Start the parallelizable processing first as well
            interlockingBuilder = new InterlockingBuilder();
            // The interlocking build starts before the Initialized check, so it also starts when
            // the topology already exists and the method returns early.
            Task interlockingBuildingTask = interlockingBuilder.Build();
            TopologyPossiblyOutdated = false;
            if (Context.Ctx.Deps.TopologyRepository.Initialized)
            {
                yield break;
            }
            
            // Levels with restricted building whose scoring model is not RushHour wait for the
            // interlocking task and build the topology from it; all other levels build it from the
            // grid.
            if (!Deps.LevelController.CurrentLevel.LevelDefinition.UnrestrictedBuildingEnabled &&
                Deps.LevelController.CurrentLevel.LevelDefinition.ScoringModel != ScoringModel.RushHour)
            {
                yield return interlockingBuildingTask.AsIEnumerator();
                if (interlockingBuildingTask.IsFaulted)
                {
                    // A faulted task is rethrown with its own exception when one is present.
                    throw interlockingBuildingTask.Exception ?? new Exception("Interlocking building failed");
                }
                
                yield return Deps.TopologyRepository.ConstructStationsTopologyFromInterlocking();
            } else {
                yield return Deps.TopologyRepository.ConstructStationsTopologyFromGrid();
            }
        }

        /// <summary>
        /// Traces the run leaving a cell in one direction and turns it into an autoblock, or into a
        /// track that may carry a platform.
        /// </summary>
        private void LookupTrackAhead(Game.Board.Build.GridCell gridCell, Game.Board.Build.GridDirection direction, Dictionary<char, Station> stationsByRef, Dictionary<string, Tuple<Station, int>> platformsByRef)
        {
            LookupTrackBuilder trackBuilder = LookupTrackBuilder.From(gridCell, direction, visitedDirections);
            
            List<Vector2> points = trackBuilder.GetPoints();
            // A run of fewer than two points creates nothing.
            if (points.Count > 1)
            {
                if (trackBuilder.AutoBlock > 0)
                {
                    AutoBlock autoBlock = CreateAndConnectAutoBlock(trackBuilder.NodeName, points);
                    // A zero node name marks an unnamed autoblock, which is not grouped by
                    // reference.
                    if (trackBuilder.NodeName != 0)
                    {
                        if (!AutoBlockByRef.ContainsKey(trackBuilder.NodeName))
                        {
                            AutoBlockByRef[trackBuilder.NodeName] = new List<AutoBlock>();
                        }

                        AutoBlockByRef[trackBuilder.NodeName].Add(autoBlock);
                    }

                    if (trackBuilder.AutoBlockRoutingSensor)
                    {
                        // The sensor container goes one cell east of the autoblock endpoint with
                        // the smaller x. For example, endpoints (3, 2) and (9, 2) put it at the
                        // cell east of (3, 2).
                        Vector2 endPoint = autoBlock.EndPointGridPoints[0].x < autoBlock.EndPointGridPoints[1].x ? autoBlock.EndPointGridPoints[0] : autoBlock.EndPointGridPoints[1];
                        TrackAccessoryContainer container = Game.Context.Ctx.Deps.GameBoard.CreateTrackAccessoryContainer(Game.Context.Ctx.Deps.GameGrid.GetGridCell(endPoint).Move(GridDirection.E).GetPoint(), autoBlock);
                        autoBlock.AssignTrackAccessoryContainer(container, container.GridPoint);
                        Game.Building.RoutingSensor.RoutingSensor accessory = (Game.Building.RoutingSensor.RoutingSensor)GameBoard.CreateTrackAccessory(container, TrackAccessory.AccessoryType.RoutingSensor);
                        // Kept so AssignSignals can run on it after the build.
                        routingSensors.Add(accessory);
                    }

                    if (trackBuilder.AutoBlockArrivalSensor)
                    {
                        Vector2 endPoint = autoBlock.EndPointGridPoints[0].x < autoBlock.EndPointGridPoints[1].x ? autoBlock.EndPointGridPoints[0] : autoBlock.EndPointGridPoints[1];
                        TrackAccessoryContainer container = Game.Context.Ctx.Deps.GameBoard.CreateTrackAccessoryContainer(Game.Context.Ctx.Deps.GameGrid.GetGridCell(endPoint).Move(GridDirection.E).GetPoint(), autoBlock);
                        autoBlock.AssignTrackAccessoryContainer(container, container.GridPoint);
                        GameBoard.CreateTrackAccessory(container, TrackAccessory.AccessoryType.ArrivalSensor);
                    }

                    
                }
                else
                {
                    Track track = CreateAndConnectTrack(points);
                    Station station;
                    int? platformNumber;
                    // A platform reference from the rail network's station data takes precedence
                    // over the node name and platform number read from the grid.
                    if (platformsByRef.ContainsKey(track.Name))
                    {
                        station = platformsByRef[track.Name].Item1;
                        platformNumber = platformsByRef[track.Name].Item2;
                    }
                    else if (trackBuilder.NodeName != 0 && trackBuilder.PlatformNumber > 0)
                    {
                        if (!stationsByRef.ContainsKey(trackBuilder.NodeName))
                        {
                            // A platform naming an unknown station becomes plain track: a warning
                            // is logged, a notification focused on the track is shown, and the
                            // platform step is skipped.
                            Debug.LogWarning($"Station [{trackBuilder.NodeName}] not found in station definitions. Platform at [{gridCell.Row},{gridCell.Column} turned to plain track.");

                            InfoPanelsController.NotificationData notificationData = new InfoPanelsController.NotificationData
                            {
                                FocusLocation = track.BoardNode.GetBounds()
                            };

                            // The editor gets both a title and a status text, play mode gets only
                            // the text, and any other mode gets a notification with just the focus
                            // location.
                            switch (Deps.CurrentMode)
                            {
                                case GameMode.Editor:
                                    notificationData.Title = LsPlatformWithoutStationText.GetLocalizedString();
                                    notificationData.Text = LsPlatformWithoutStationStatus.GetLocalizedString();
                                    break;
                                case GameMode.Play:
                                    notificationData.Text = LsPlatformWithoutStationText.GetLocalizedString();
                                    break;
                            }

                            Deps.UI.InfoPanelsController.ShowNotificationInfoPanel(
                                notificationData,
                                InfoPanelModel.PanelLocation.Preferred);

                            return;
                        }

                        station = stationsByRef[trackBuilder.NodeName];
                        platformNumber = trackBuilder.PlatformNumber;
                    }
                    else
                    {
                        station = null;
                        platformNumber = null;
                    }

                    if (station != null)
                    {
                        // Assigning by platform number replaces any track already stored for that
                        // number.
                        station.Tracks[platformNumber.Value] = track;
                        track.FriendlyName = $"{station.LocalizedName} #{platformNumber}";
                        TrackAccessoryContainer platformContainer;
                        // With a departure sensor, the platform container sits one cell east of
                        // the westernmost endpoint; otherwise it sits at the midpoint, for example
                        // (5, 5) for endpoints (2, 5) and (8, 5).
                        if (trackBuilder.DepartureSensor)
                        {
                            Vector2 endPoint = track.EndPointGridPoints[0].x < track.EndPointGridPoints[1].x ? track.EndPointGridPoints[0] : track.EndPointGridPoints[1];
                            platformContainer = track.GetOrCreateTrackAccessoryContainer(Game.Context.Ctx.Deps.GameGrid.GetGridCell(endPoint).Move(GridDirection.E).GetPoint());
                        }
                        else
                        { 
                            Vector2 middle = Vector2.Lerp(track.EndPointGridPoints[0], track.EndPointGridPoints[1], 0.5f);
                            platformContainer = track.GetOrCreateTrackAccessoryContainer(middle);
                        }

                        Platform platform = (Platform)GameBoard.CreateTrackAccessory(platformContainer, TrackAccessory.AccessoryType.Platform);
                        platform.Station = station;
                        platform.StationNumber = platformNumber.Value;
                        // The platform takes the track's active state.
                        platform.Active = track.Active;
                        platform.BelongsTo = platformContainer;

                        if (trackBuilder.DepartureSensor)
                        {
                            DepartureSensor sensor = (DepartureSensor)GameBoard.CreateTrackAccessory(platformContainer, TrackAccessory.AccessoryType.DepartureSensor);
                            // Departure sensors join the routing sensors so they also get their
                            // signals assigned after the build.
                            routingSensors.Add(sensor);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Creates a track from its bend points, connects it to the node at its first point and
        /// registers it at its last point.
        /// </summary>
        private Track CreateAndConnectTrack(List<Vector2> bendpoints)
        {
            Endpoint fromEx = Endpoints.GetOrCreateEndpoint(bendpoints.First());

            // A first point that holds tracks but no point node is rejected, because one track
            // cannot continue straight into another.
            if (fromEx.Point == null && fromEx.Tracks.Count > 0)
            {
                throw new ArgumentException("Can not extend track justy by another track");
            }

            Track track = GameBoard.CreateTrack(bendpoints, true, 0);

            Node.Connect(fromEx.Point, track);

            // A closed loop starts and ends at the same node, so the track is connected to that
            // node a second time for its other end.
            if (bendpoints.First() == bendpoints.Last())
            {
                Node.Connect(fromEx.Point, track);
            }

            // Registering the end lets the node built at that point connect to this track.
            Endpoints.RegisterTrack(bendpoints.Last(), track);
            return track;
        }

        private Semaphore CreateAndConnectSemaphore(float x, float y, GridDirection facing,
            Semaphore.SemaphoreType type)
        {
            Vector2 point = new Vector2(x, y);
            return CreateAndConnectPoint(point, () => GameBoard.CreateSemaphore(point, type, facing, false));
        }

        /// <summary>
        /// Like CreateAndConnectPoint, but a switch accepts any number of tracks already registered
        /// at the point.
        /// </summary>
        private Switch CreateAndConnectSwitch(float x, float y)
        {
            Vector2 point = new Vector2(x, y);
            Endpoint endpoint = Endpoints.GetOrCreateEndpoint(point);
            if (endpoint.IsOccupied)
            {
                // One node per grid point: an occupied endpoint throws.
                throw new ArgumentException("Semaphore / switch / sink already present there: " + point);
            }

            Switch swich = GameBoard.CreateSwitch(point);

            endpoint.Tracks.ForEach(connection => Node.Connect(swich, connection));

            Endpoints.RegisterSwitch(point, swich);
            swich.Active = true;

            return swich;
        }

        private CoachYardEntry CreateAndConnectCoachYard(int x, int y)
        {
            Vector2 point = new Vector2(x, y);
            return CreateAndConnectPoint(point, () => GameBoard.CreateCoachYard(point));
        }

        /// <summary>
        /// Sets the coach yard's station to the result of the search, which may be null.
        /// </summary>
        private void AssignStationForCoachYard(GridCell gridCell)
        {
            var station = FindStationForCoachYard(gridCell);
            Deps.GameBoard.GetObject<BoardCoachYardEntry>(gridCell.GetPoint()).CoachYardEntry.CoachYard.Station = station;
        }

        private Station FindStationForCoachYard(GridCell gridCell)
        {
            var level = Deps.LevelController.CurrentLevel;
            var stationAround = FindStationAround(gridCell);
            // Levels whose GameVersion compares at or above "1.2.12" use only the search around
            // semaphores. Older levels prefer the older platform search and fall back to the newer
            // result when the older one finds nothing.
            if (StringUtils.CompareVersions(level.LevelDefinition.GameVersion, "1.2.12") >= 0)
            {
                return stationAround;
            }
            else // For older levels to behave as they original did
            {
                var oldStation = FindStationForCoachYardOld(gridCell);
                if (oldStation == null)
                {
                    return stationAround;
                }
                
                if (oldStation.Equals(stationAround))
                {
                    return stationAround;
                }
                
                return oldStation;
            }
        }

        /// <summary>
        /// Breadth-first search from the coach yard for a platform cell, reaching cells up to 7
        /// steps away.
        /// </summary>
        private Station FindStationForCoachYardOld(GridCell gridCell)
        {
            var boundary = 7;
            
            Queue<GridSearch> queue = new();
            HashSet<GridCell> visitedCells = new();
            queue.Enqueue(new GridSearch(gridCell, 0));

            while (queue.Count > 0)
            {
                GridSearch gridSearch = queue.Dequeue();
                // A cell can be queued more than once; the duplicate is skipped on dequeue.
                if (visitedCells.Contains(gridSearch.GridCell))
                {
                    continue;
                }
                visitedCells.Add(gridSearch.GridCell);

                // Cells beyond the boundary are marked visited but not expanded.
                if (gridSearch.Distance > boundary)
                {
                    continue;
                }

                if (gridSearch.GridCell.IsPlatform())
                {
                    return gridSearch.GridCell.GetBoardTrack().Track.Platform.Station;
                }

                foreach (GridDirection direction in GridDirection.AllDirections)
                {
                    var neighbor = gridSearch.GridCell.Move(direction);
                    // A neighbour is enqueued only when IsThroughWall returns true for that
                    // direction and the neighbour is neither a wall-like cell nor part of an
                    // autoblock.
                    if (visitedCells.Contains(neighbor) || !Context.Ctx.Deps.WallRepository.IsThroughWall(gridSearch.GridCell.GetPoint(), direction) || neighbor.ActsAsWall() || neighbor.IsPartOfAutoBlock())
                    {
                        continue;
                    }
                    
                    queue.Enqueue(new GridSearch(neighbor, gridSearch.Distance + 1));
                }
            }
            
            return null;
        }

        /// <summary>
        /// Breadth-first search up to 7 steps in eight directions for a semaphore connected to a
        /// track assigned as a platform. The station of the first such semaphore is returned, or
        /// null if none is found.
        /// </summary>
        private Station FindStationAround(GridCell gridCell)
        {
            var boundary = 7;

            var directions = new List<GridDirection>()
            {
                GridDirection.N, GridDirection.E, GridDirection.S, GridDirection.W, GridDirection.Sw,
                GridDirection.Se, GridDirection.Ne, GridDirection.Nw,
            };

            Queue<GridSearch> queue = new();
            HashSet<GridCell> visitedCells = new();
            queue.Enqueue(new GridSearch(gridCell, 0));

            while (queue.Count > 0)
            {
                GridSearch gridSearch = queue.Dequeue();
                if (visitedCells.Contains(gridSearch.GridCell))
                {
                    continue;
                }

                visitedCells.Add(gridSearch.GridCell);

                if (gridSearch.Distance > boundary)
                {
                    continue;
                }

                // The first track connected to the semaphore that is assigned as a platform
                // decides the station.
                if (gridSearch.GridCell.GetBoardSemaphore()?.Semaphore.Connections
                    .OfType<Track>().FirstOrDefault(track => track.IsAssignedAsPlatform)?.Platform.Station is { } station)
                {
                    return station;
                }

                foreach (GridDirection direction in directions)
                {
                    var neighbor = gridSearch.GridCell.Move(direction);
                    // Moves that IsThroughWall reports, wall-like neighbours and autoblock cells
                    // are not expanded.
                    if (visitedCells.Contains(neighbor) || Context.Ctx.Deps.WallRepository.IsThroughWall(gridSearch.GridCell.GetPoint(), direction) || neighbor.ActsAsWall() || neighbor.IsPartOfAutoBlock())
                    {
                        continue;
                    }

                    queue.Enqueue(new GridSearch(neighbor, gridSearch.Distance + 1));
                }

            }

            return null;
        }

        /// <summary>
        /// Queue entry pairing a cell with its step count from the search start.
        /// </summary>
        private class GridSearch
        {
            public GridCell GridCell;
            public int Distance;

            public GridSearch(GridCell gridCell, int distance)
            {
                GridCell = gridCell;
                Distance = distance;
            }
        }

        private SinkEntry CreateSink(float x, float y)
        {
            Vector2 point = new Vector2(x, y);
            return CreateAndConnectPoint(point, () => GameBoard.CreateSink(point));
        }

        /// <summary>
        /// Shared creation step for single nodes: the point must be free and hold at most two
        /// tracks. The node is constructed only after both checks pass, then connected to those
        /// tracks, activated and registered.
        /// </summary>
        private T CreateAndConnectPoint<T>(Vector2 point, Func<T> nodeConstructor)
            where T : Point
        {
            Endpoint endpoint = Endpoints.GetOrCreateEndpoint(point);

            if (endpoint.IsOccupied)
            {
                throw new ArgumentException("Some point already present there:" + point);
            }

            if (endpoint.Tracks.Count > 2)
            {
                throw new ArgumentException("Multiple tracks merge here - switch needed: " + point);
            }

            T entry = nodeConstructor();
            endpoint.Tracks.ForEach(connection => Node.Connect(entry, connection));

            entry.Active = true;
            Endpoints.RegisterPoint(point, entry);
            return entry;
        }

        /// <summary>
        /// Builds one tunnel over all given portals, with its path routed between the first two
        /// portals.
        /// </summary>
        private Tunnel CreateAndConnectTunnel(TunnelPortal[] portals, bool directConnector)
        {
            var gridCells = portals.Select(portal => Deps.GameGrid.GetGridCell(portal.GridPoint)).ToArray();

            List<Vector2> points = null;
            // Direct connectors skip routing. When routing finds no path, the tunnel falls back to
            // a straight line between the two portal points.
            if (!directConnector)
            {
                points = TunnelConnector(gridCells[0], gridCells[1]);
            }

            if (points == null)
            {
                points = new List<GridCell>() { gridCells[0], gridCells[1] }.Select(cell => cell.GetPoint()).ToList();
            }
            
            Tunnel tunnel = GameBoard.CreateTunnel(points, portals.ToArray());
            tunnel.Active = true;
            return tunnel;
        }

        /// <summary>
        /// Routes in both directions and keeps the shorter path. On equal length the path searched
        /// from the destination back to the origin is chosen, and null is returned only when
        /// neither search finds a path.
        /// </summary>
        private List<Vector2> TunnelConnector(GridCell origin, GridCell destination)
        {
            var toOriginDirectional = DirectionalTunnelConnector(origin, destination);
            var fromOriginDirectional = DirectionalTunnelConnector(destination, origin);

            if (fromOriginDirectional == null)
            {
                return toOriginDirectional;
            }
            
            if (toOriginDirectional == null)
            {
                return fromOriginDirectional;
            }

            return BoardTunnel.GeometricLength(toOriginDirectional) >= BoardTunnel.GeometricLength(fromOriginDirectional)
                ? fromOriginDirectional
                : toOriginDirectional;
        }

        /// <summary>
        /// Shortest-path search over cells and directions. It returns the bend points from the
        /// destination back to the origin, or null when no path is found.
        /// </summary>
        private List<Vector2> DirectionalTunnelConnector(GridCell origin, GridCell destination)
        {
            List<Vector2> result = null;
            
            var destinationTrackDirections = destination.TrackSegmentDirections();
            // Single throws unless each portal cell has exactly one track segment direction.
            var to = destinationTrackDirections.Single();
            
            var trackDirections = origin.TrackSegmentDirections();
            var from = trackDirections.Single();
            var comeDirection = from.Opposite();

            if (nonEmptyAreaCache == null)
            {
                nonEmptyAreaCache = Deps.GameGrid.NonEmptyArea;
            }
            
            HashSet<Game.Board.Build.GameGrid.DirectionalVisitedCell> visited = new();
            PriorityQueue<Game.Board.Build.GameGrid.DirectionalVisitedCell> toDo = new();

            GridDirection originVisitDirection = comeDirection.Opposite();
            Game.Board.Build.GameGrid.DirectionalVisitedCell originVisitedCell =
                new Game.Board.Build.GameGrid.DirectionalVisitedCell(origin, null, 0f, 0f, originVisitDirection, null);

            // Entries are ordered by integer distance, so the nearest unexplored state is taken
            // first.
            toDo.Add(originVisitedCell, 0);

            void Visit(VisitedCell visitedCell1, GridDirection moveTo)
            {
                GridCell neighborCell = visitedCell1.GridCell.Move(moveTo);
                // Diagonal steps cost 1.414 and straight steps 1, so three diagonal moves add
                // 4.242.
                float stepDistance = moveTo.IsDiagonal() ? 1.414f : 1f;

                Game.Board.Build.GameGrid.DirectionalVisitedCell neighborVisitedCell = new Game.Board.Build.GameGrid.DirectionalVisitedCell(neighborCell, visitedCell1, visitedCell1.Distance + stepDistance, visitedCell1.PrebuiltDistance, moveTo, null);
                // The visited check uses DirectionalVisitedCell equality.
                if (visited.Contains(neighborVisitedCell))
                {
                    return;
                }

                toDo.Add(neighborVisitedCell, neighborVisitedCell.IntDistance);
            }

            // The goal is the destination cell entered with the destination's own track direction.
            System.Predicate<Game.Board.Build.GameGrid.DirectionalVisitedCell> toPredicate = visitedCell => visitedCell.GridCell.Equals(destination) && visitedCell.VisitDirection.Equals(to);

            
            // Walks back through VisitedFrom and adds a point only where the direction changes.
            // For example, a straight run of five cells adds only its destination and origin
            // points.
            bool ProcessDestination(Game.Board.Build.GameGrid.DirectionalVisitedCell visitedCell, Game.Board.Build.GameGrid.DirectionalVisitedCell originVisitedCell)
            {
                result = new List<Vector2>();
                GridDirection direction = null;
                Game.Board.Build.GameGrid.DirectionalVisitedCell backVisitedCell = visitedCell;
                while (!backVisitedCell.Equals(originVisitedCell))
                {
                    if (!backVisitedCell.VisitDirection.Equals(direction))
                    {
                        result.Add(backVisitedCell.GridCell.GetPoint());
                    }

                    direction = backVisitedCell.VisitDirection;
                    backVisitedCell = (Game.Board.Build.GameGrid.DirectionalVisitedCell)backVisitedCell.VisitedFrom;
                }

                result.Add(originVisitedCell.GridCell.GetPoint());
                // Always returns true, so the first goal reached ends the search.
                return true;
            }

            bool ProcessCellOutsideOfNonEmptyArea(GridCell cell)
            {
                // Cells outside the cached grid bounds are not explored.
                if (cell.Row < nonEmptyAreaCache[0])
                {
                    return true;
                }

                if (cell.Row > nonEmptyAreaCache[2])
                {
                    return true;
                }

                if (cell.Column < nonEmptyAreaCache[3])
                {
                    return true;
                }

                if (cell.Column > nonEmptyAreaCache[1])
                {
                    return true;
                }

                return false;
            }

            while (!toDo.IsEmpty())
            {
                Game.Board.Build.GameGrid.DirectionalVisitedCell visitedCell
                    = toDo.Dequeue();
                
                // A state can be queued several times, so only its first dequeue is processed.
                if (visited.Contains(visitedCell)) continue;
                visited.Add(visitedCell);
                
                if (toPredicate(visitedCell))
                {
                    if (ProcessDestination(visitedCell, originVisitedCell))
                    {
                        break;
                    }

                    continue;
                }

                // Boundary cells can still be a goal, because the goal test runs before this
                // check.
                if (VisitedCell.BoundaryContentTypes.Contains(visitedCell.GridCell.Content))
                {
                    // stop exploration at boundary with wall or station (sign) - but not for its border.
                    continue;
                }

                if (ProcessCellOutsideOfNonEmptyArea(visitedCell.GridCell))
                {
                    continue;
                }
                
                // Locked semaphores block the path, except at the origin.
                if (VisitedCell.SemaphoreContentTypes.Contains(visitedCell.GridCell.Content) && 
                    visitedCell != originVisitedCell
                    && visitedCell.GridCell.GetBoardSemaphore().Semaphore.Locked)
                {
                    continue;
                }

                List<GridDirection> dirs;
                if (visitedCell != originVisitedCell)
                {
                    dirs = visitedCell.VisitDirection.PossibleBuildDirections();
                }
                else
                {
                    // For the origin, we go always only in the keep straight
                    dirs = new List<GridDirection>();
                    dirs.Add(comeDirection);
                }
                
                // Moves that IsThroughWall reports are dropped before their neighbours are queued.
                dirs.Where(gridDirection => !Context.Ctx.Deps.WallRepository.IsThroughWall(visitedCell.GridCell.Column, visitedCell.GridCell.Row, gridDirection))
                    .ForEach(gridDirection =>
                    {
                        Visit(visitedCell, gridDirection);
                    });
            }

            return result;
        }

        private TunnelPortal CreateAndConnectTunnelPortal(float x, float y)
        {
            Vector2 point = new Vector2(x, y);
            return CreateAndConnectPoint(point, () => GameBoard.CreateTunnelPortal(point, null));
        }

        /// <summary>
        /// Adds sensors to the container at a grid point, reusing the existing container when the
        /// point already holds one and creating a connected container otherwise.
        /// </summary>
        private void CreateAndConnectTrackAccessory(int x, int y, GridCell.ContentType type)
        {
            Vector2 point = new Vector2(x, y);
            Endpoint endpoint = Endpoints.GetOrCreateEndpoint(point);
            TrackAccessoryContainer container;
            if (endpoint.IsOccupied)
            {
                var existingContainer = endpoint.TrackAccessoryContainer;
                if (existingContainer == null)
                {
                    // An occupied point without a container holds another node and is rejected.
                    throw new ArgumentException("Other point already present there: " + point);
                }

                container = existingContainer;
            }
            else
            {
                container = GameBoard.CreateTrackAccessoryContainer(point, null);

                endpoint.Tracks.ForEach(connection => Node.Connect(container, connection));

                Endpoints.RegisterTrackAccessoryContainer(point, container);
            }

            switch (type)
            {
                case GridCell.ContentType.RoutingSensor:
                    GameBoard.CreateTrackAccessory(container, TrackAccessory.AccessoryType.RoutingSensor);
                    break;
                case GridCell.ContentType.ArrivalSensor:
                    GameBoard.CreateTrackAccessory(container, TrackAccessory.AccessoryType.ArrivalSensor);
                    break;
                // This content type creates both a routing sensor and an arrival sensor in the
                // same container.
                case GridCell.ContentType.BothTrackSensors:
                    GameBoard.CreateTrackAccessory(container, TrackAccessory.AccessoryType.RoutingSensor);
                    GameBoard.CreateTrackAccessory(container, TrackAccessory.AccessoryType.ArrivalSensor);
                    break;
                default:
                    throw new ArgumentOutOfRangeException("type", type, "Content Type is not a TrackAccessory");
            }
        }

        private AutoBlock CreateAndConnectAutoBlock(char levelChar, List<Vector2> bendingGridPoints)
        {
            Vector2 fromPoint = bendingGridPoints.First();
            Vector2 toPoint = bendingGridPoints.Last();

            Endpoint fromEx = Endpoints.GetOrCreateEndpoint(fromPoint);
            // Unlike a track, an autoblock's first point may hold at most one track.
            if (fromEx.Tracks.Count > 1)
            {
                throw new ArgumentException("Multiple tracks merge here - switch needed");
            }

            AutoBlock block = GameBoard.CreateAutoBlock(levelChar, bendingGridPoints, true, true);

            // The autoblock connects to the semaphore registered at its first point and is
            // registered at its last point for the node built there.
            Node.Connect(fromEx.Semaphore, block);

            Endpoints.RegisterAutoBlock(toPoint, block);
            return block;
        }

        private void CreateAndConnectTrackEnd(int column, int row)
        {
            Vector2 point = new Vector2(column, row);
            // The created track end is not returned; the registry keeps it for later connections.
            CreateAndConnectPoint(point, () => GameBoard.CreateTrackEnd(point));
        }
    }
}
