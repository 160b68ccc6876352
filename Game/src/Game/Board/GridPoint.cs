/*
 * Maps grid coordinates to endpoints and traces rail lines across the board grid. EndpointRegistry
 * keeps one Endpoint per Vector2, created on first lookup. Tracks and auto blocks are appended to
 * an endpoint, and at most one Point is attached to it. LookupTrackBuilder starts at a cell and a
 * direction and follows each cell's track bits until it reaches a cell that breaks the rail. On
 * the way it records bend points, station and platform symbols, and auto block markers. Builders
 * share a caller-owned visitedDirections dictionary, and each stopping cell gains the bit for the
 * side it was entered from.
 */
using System.Collections.Generic;
using System.Linq;
using Game.Board.Build;
using Game.Context;
using Game.LevelStorage;
using Game.Railroad;
using UnityEngine;
using Utils;

namespace Game.Board
{
    /// <summary>
    /// Holds what meets at one grid coordinate: any number of connections in Tracks, plus a single
    /// Point slot whose concrete type the typed properties below expose.
    /// </summary>
    public class Endpoint
    {
        public readonly List<Connection> Tracks = new List<Connection>();
        private Point point;


        public Point Point
        {
            get { return point; }
            set { point = value; }
        }

        /// <summary>
        /// Each typed accessor is an 'as' cast of Point, so it is null both when nothing is
        /// attached and when a different kind of point is attached.
        /// </summary>
        public Semaphore Semaphore => Point as Semaphore;

        public SinkEntry SinkEntry => Point as SinkEntry;

        public TunnelPortal TunnelPortal => Point as TunnelPortal;

        public Switch Switch => Point as Switch;

        public TrackEnd TrackEnd => Point as TrackEnd;

        public TrackAccessoryContainer TrackAccessoryContainer
            => Point as TrackAccessoryContainer;

        public bool IsOccupied => Point != null;

        public override string ToString() => "Endpoint with " + typeof(Point).Name;
    }

    public class EndpointRegistry
    {
        public void RegisterTrack(Vector2 end, Track track)
        {
            // Tracks are appended without a duplicate check, so registering the same track twice
            // at one end lists it twice.
            var endpoint = GetOrCreateEndpoint(end);
            endpoint.Tracks.Add(track);
        }

        public void RegisterAutoBlock(Vector2 end, AutoBlock autoBlock)
        {
            var endpoint = GetOrCreateEndpoint(end);
            endpoint.Tracks.Add(autoBlock);
        }

        public void RegisterTrackAccessoryContainer(Vector2 point, TrackAccessoryContainer trackAccessoryContainer)
        {
            var endpoint = GetOrCreateEndpoint(point);
            if (endpoint.Semaphore != null) throw new System.ArgumentException(("semaphore already set at point: " + point));
            endpoint.Point = trackAccessoryContainer;
        }

        public void RegisterSwitch(Vector2 point, Switch swich)
        {
            var endpoint = GetOrCreateEndpoint(point);
            // Only a Switch already at the cell makes this throw; any other kind of attached point
            // is replaced by the switch.
            if (endpoint.Switch != null) throw new System.ArgumentException("switch already set there at point: " + point);
            endpoint.Point = swich;
        }

        /// <summary>
        /// Entries persist until Clear, so every later register call with an equal Vector2 reaches
        /// the same Endpoint and adds to it.
        /// </summary>
        public Endpoint GetOrCreateEndpoint(Vector2 point)
        {
            if (!endpoints.ContainsKey(point))
            {
                endpoints[point] = new Endpoint();
            }

            return endpoints[point];
        }

        public void Clear()
        {
            endpoints.Clear();
        }

        public void RegisterPoint(Vector2 gridPoint, Point railPoint)
        {
            var endpoint = GetOrCreateEndpoint(gridPoint);
            // Unlike the typed register methods, this refuses any existing point, whatever its
            // type.
            if (endpoint.Point != null) throw new System.ArgumentException("point already set there at point: " + gridPoint);
            endpoint.Point = railPoint;
        }

        private Dictionary<Vector2, Endpoint> endpoints = new Dictionary<Vector2, Endpoint>();
    }

    /// <summary>
    /// Walks a single rail from a starting cell and collects its bend points in order. The
    /// constructor performs the whole walk, so the properties and GetPoints are final once From
    /// returns.
    /// </summary>
    public class LookupTrackBuilder
    {
        public char NodeName { get; private set; }
        public int PlatformNumber { get; private set; }
        public int AutoBlock { get; private set; }
        public bool AutoBlockRoutingSensor { get; private set; }
        public bool AutoBlockArrivalSensor { get; private set; }
        public bool DepartureSensor { get; private set; }
        private readonly List<Vector2> points = new List<Vector2>();
        private GridDirection lastDirection;

        private GridCell gridCell;
        /// <summary>
        /// Owned by the caller and shared across builders; for each cell it ORs the direction mask
        /// bits of the sides through which a walk stopped there.
        /// </summary>
        private readonly Dictionary<GridCell, byte> visitedDirections;

        public static LookupTrackBuilder From(GridCell gridCell, GridDirection direction, Dictionary<GridCell, byte> visitedDirections)
        {
            return new LookupTrackBuilder(gridCell, direction, visitedDirections);
        }

        private LookupTrackBuilder(GridCell gridCell, GridDirection direction, Dictionary<GridCell, byte> visitedDirections)
        {
            this.gridCell = gridCell;
            this.visitedDirections = visitedDirections;
            // Zero differs from any real start direction, so the first loop pass records the
            // starting cell.
            this.lastDirection = GridDirection.Zero;
            AutoBlock = 0;
            Move(direction);
        }

        private void AddPoint()
        {
            // Skips a point equal to the last one, since a stop right after a bend would otherwise
            // add the same cell twice.
            var currentPoint = gridCell.GetPoint();
            if (points.Count == 0 || points.Last() != currentPoint)
            {
                points.Add(currentPoint);
            }
        }

        private void Move(GridDirection direction)
        {
            GridCell newGridCell;
            while (true)
            {
                // A point is added only where the heading changes, so straight runs contribute
                // just their ends.
                if (!lastDirection.Equals(direction)) AddPoint();
                lastDirection = direction;
                newGridCell = gridCell.Move(direction);

                // Symbols are read from the cell being entered before any stop test, so a later
                // indication overrides an earlier one and the stopping cell's own symbol also
                // counts.
                if (Ctx.Deps.GameBoard.IsStationIndication(newGridCell.Symbol))
                {
                    NodeName = newGridCell.Symbol;
                }
                else if (Ctx.Deps.GameBoard.IsPlatformNumberIndication(newGridCell.Symbol))
                {
                    PlatformNumber = Codec.PlatformNumberFromChar(newGridCell.Symbol);
                }

                // Entering a switch, semaphore, sink, track end, tunnel portal, accessory or coach
                // yard ends the line on that cell, and the entry side's bit is stored in
                // visitedDirections.
                if (newGridCell.IsSwitch() || newGridCell.IsSemaphore() || newGridCell.IsSink() ||
                    newGridCell.IsTrackEnd() || newGridCell.IsTunnelPortal() || newGridCell.IsTrackAccessory() || 
                    newGridCell.IsCoachYard())
                {
                    // break rails
                    MadeMove(newGridCell);
                    AddPoint();

                    if (!visitedDirections.ContainsKey(newGridCell))
                    {
                        visitedDirections.Add(newGridCell, (byte)0);
                    }

                    visitedDirections[newGridCell] |=
                        TrackDefinition.DirectionMasks[direction.Opposite()];
                    return;
                }
                
                // Every auto block variant adds one, and the sensor variants also set their flags,
                // so AutoBlock counts the auto block cells passed.
                if (newGridCell.Content == GridCell.ContentType.AutoBlock)
                {
                    AutoBlock++;
                }
                if (newGridCell.Content == GridCell.ContentType.AutoBlockRoutingSensor)
                {
                    AutoBlock++;
                    AutoBlockRoutingSensor = true;
                }
                if (newGridCell.Content == GridCell.ContentType.AutoBlockArrivalSensor)
                {
                    AutoBlock++;
                    AutoBlockArrivalSensor = true;
                }
                if (newGridCell.Content == GridCell.ContentType.AutoBlockBothSensors)
                {
                    AutoBlock++;
                    AutoBlockRoutingSensor = true;
                    AutoBlockArrivalSensor = true;
                }
                if (newGridCell.Content == GridCell.ContentType.DepartureSensor)
                {
                    DepartureSensor = true;
                }

                var mask = newGridCell.Tracks;

                // Removing the arrival side's bit leaves the exit side. For example, entering a
                // corner cell whose mask holds the arrival side and one other side leaves only
                // that other bit, which DirectionMasksReversed turns into the new heading; the
                // next pass sees the changed heading and records the corner.
                var nextDirection = (byte)(mask ^ TrackDefinition.DirectionMasks[lastDirection.Opposite()]);

                // A cell with no track bits lies beyond the rail; gridCell is not advanced, so the
                // line ends at the previous cell.
                if (mask == 0)
                {
                    // break rail
                    break;
                }

                // Only the arrival bit was set, so the rail dead-ends inside this cell, which
                // becomes the last point.
                if (nextDirection == 0)
                {
                    MadeMove(newGridCell);
                    AddPoint();
                    return;
                }

                MadeMove(newGridCell);

                // A leftover with several bits has no reverse entry; the heading is then left
                // unchanged and the walk carries on straight.
                if (!TrackDefinition.DirectionMasksReversed.ContainsKey(nextDirection))
                {
                    Debug.Log("Cannot continue in direction " + nextDirection);
                }
                else direction = TrackDefinition.DirectionMasksReversed[nextDirection];
            }
            //finishing line at an empty Cell end.
            if (newGridCell.Content == GridCell.ContentType.Null) AddPoint();
        }

        private void MadeMove(GridCell newGridCell)
        {
            gridCell = newGridCell;
        }

        /// <summary>
        /// Returns the builder's own list rather than a copy, so changes made by callers change the
        /// builder's result.
        /// </summary>
        public List<Vector2> GetPoints()
        {
            return points;
        }
    }
}
