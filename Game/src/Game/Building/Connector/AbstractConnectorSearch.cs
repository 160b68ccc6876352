/*
 * Runs a best-first search over grid cells from an origin endpoint toward cells that pass a
 * caller's destination predicate. Subclasses decide which exit directions each cell has, where
 * jumps over bending lines may land, which cells can be passed through and how each destination
 * reached is folded into the result. A step costs 1 straight or 1.5 diagonally, a jump costs its
 * own length, and entries are queued by integer distance. A cell is entered only when its exits
 * include the side it was reached from, and it is left only in directions the previous move
 * allows. GetNodesAt separately sums up the railroad objects at a grid point and caches the answer
 * per frame until Clear.
 */
using System.Collections.Generic;
using System.Linq;
using Game.Board;
using Game.Board.Build;
using Game.Context;
using Game.Railroad;
using UnityEngine;
using UnityEngine.Assertions;
using Utils;

namespace Game.Building.Connector
{
    using AutoBlock = Game.Railroad.AutoBlock;
    using Platform = Game.Railroad.Platform;
    using Track = Game.Railroad.Track;

    /// <summary>
    /// T is the accumulated search result: it starts at default and is passed through
    /// ProcessDestinationReached once for each destination reached.
    /// </summary>
    public abstract class AbstractConnectorSearch<T>
    {
        /// <summary>
        /// Railroad objects found at one grid point by GetNodesAt; Platforms and
        /// PlatformConnections stay null unless a track assigned as a platform is present.
        /// </summary>
        public struct GridCellContent
        {
            public readonly IRailroadNodesProhibitive RailroadNodesProhibitive;
            public readonly Point Point;
            public readonly AutoBlock AutoBlock;
            public readonly Track Track;
            public readonly List<Platform> Platforms;
            public readonly List<IPlatformConnection> PlatformConnections;

            public GridCellContent(IRailroadNodesProhibitive railroadNodesProhibitive, Point point,
                AutoBlock autoBlock, Track track, List<Platform> platforms, List<IPlatformConnection> platformConnections)
            {
                RailroadNodesProhibitive = railroadNodesProhibitive;
                Point = point;
                AutoBlock = autoBlock;
                Track = track;
                Platforms = platforms;
                PlatformConnections = platformConnections;
            }
        }

        /// <summary>
        /// A cell that is not adjacent but can be reached by jumping over a bending line; when
        /// IsPrebuilt is set, the whole JumpLength is also added to PrebuiltDistance.
        /// </summary>
        protected struct JumpDestination
        {
            public GridCell JumpedTo    { get; }
            public BendingLine JumpedOver { get; }
            public float JumpLength     { get; }
            public bool IsPrebuilt      { get; }

            public JumpDestination(GridCell jumpedTo, BendingLine jumpedOver, float jumpLength, bool isPrebuilt)
            {
                JumpedTo    = jumpedTo;
                JumpedOver  = jumpedOver;
                JumpLength  = jumpLength;
                IsPrebuilt  = isPrebuilt;
            }
        }

        /// <summary>
        /// Sentinel direction: as a visit direction it marks a jump landing, and inside a cell's
        /// exit set it means jumps may start there; it is never used as a grid offset.
        /// </summary>
        protected static readonly GridDirection Beyond = 
            new GridDirection(new[] { int.MaxValue, int.MaxValue });
        
        /// <summary>
        /// When true, SearchConnector returns right after the first destination is processed;
        /// otherwise it explores everything reachable within SearchLimit.
        /// </summary>
        protected abstract bool TerminateOnFirstDestination { get; }
        protected abstract int SearchLimit                  { get; }

        public abstract HashSet<GridDirection> PossibleOutConnectorDirections(
            GridCell gridCell);
        protected abstract HashSet<JumpDestination> PossibleJumpDestinations(
            GridCell gridCell);
        
        protected abstract bool IsTraversingPossible(
            GridCell gridCell);
        protected abstract T ProcessDestinationReached(T result, 
            GameGrid.DirectionalVisitedCell destination);
        
        protected T SearchConnector(ISearchEndpoint origin,
            System.Predicate<GameGrid.DirectionalVisitedCell> isDestination)
        {
            T result = default;
            
            // Distance cap, read once per search and checked against the cell being left in
            // enqueueStep.
            int connectorSearchLimit = SearchLimit;

            // Exit sets are cached per cell for this search, because one cell can be dequeued
            // several times from different directions.
            Dictionary<GridCell, HashSet<GridDirection>> cellExitDirectionCache = new Dictionary<GridCell, HashSet<GridDirection>>();

            var visited = new HashSet<GameGrid.DirectionalVisitedCell>();
            var toDo = new PriorityQueue<GameGrid.DirectionalVisitedCell>();

            void enqueueStep(VisitedCell visitedCell, GridDirection moveTo)
            {
                // The check is on the cell being left, so a step from a cell at exactly the limit
                // still queues a neighbour at limit + 1 or limit + 1.5.
                if (visitedCell.Distance > connectorSearchLimit)
                    return;

                var stepTo = visitedCell.GridCell.Move(moveTo);
                // A move off the grid gives the void cell, which is never queued.
                if (stepTo == Ctx.Deps.GameGrid.VoidCell)
                    return;
                // A path never steps back onto a cell already on its own chain, which cuts loops;
                // other paths may still reach that cell.
                if (visitedCell.VisitingPathContains(stepTo))
                    return;

                float distance = moveTo.IsDiagonal() ? 1.5f : 1f;
                // A step keeps its parent's PrebuiltDistance and records its move direction, so
                // the next cell can check that it may be entered from that side.
                GameGrid.DirectionalVisitedCell destination = new GameGrid.DirectionalVisitedCell(stepTo,
                    visitedCell, visitedCell.Distance + distance, visitedCell.PrebuiltDistance, moveTo, null);

                if (visited.Contains(destination))
                    return;

                toDo.Add(destination, destination.IntDistance);
            }
            void enqueueJump(GameGrid.DirectionalVisitedCell visitedCell, JumpDestination jumpDestination)
            {
                var stepTo = jumpDestination.JumpedTo;

                if (visitedCell.VisitingPathContains(stepTo))
                    return;

                float distance          = jumpDestination.JumpLength;
                // Example: a prebuilt jump of length 3 adds 3 to both Distance and
                // PrebuiltDistance, while a jump that is not prebuilt adds 3 to Distance only.
                float prebuiltDistance  = jumpDestination.IsPrebuilt ? distance : 0f;

                // A jump landing carries Beyond as its visit direction plus the line it crossed,
                // which later decides which way the landing cell continues.
                GameGrid.DirectionalVisitedCell destination = new GameGrid.DirectionalVisitedCell(stepTo,
                    visitedCell, visitedCell.Distance + distance, visitedCell.PrebuiltDistance + prebuiltDistance,
                    Beyond, jumpDestination.JumpedOver);

                if (visited.Contains(destination))
                    return;

                toDo.Add(destination, destination.IntDistance);
            }
            
            // The origin has no parent, zero distances and no visit direction, and is recognised
            // below by reference to this instance.
            var firstVisited = new GameGrid.DirectionalVisitedCell(origin.GridCell, null, 0f, 0f, null, null);
            toDo.Add(firstVisited, 0);

            while (!toDo.IsEmpty())
            {
                var current = toDo.Dequeue();
                
                // The same entry can be queued more than once before it is expanded; only the
                // first one dequeued is processed.
                if (visited.Contains(current))
                    continue;

                visited.Add(current);

                if (!cellExitDirectionCache.TryGetValue(current.GridCell, out var gridCellExitDirections))
                {
                    gridCellExitDirections = PossibleOutConnectorDirections(current.GridCell);
                    cellExitDirectionCache[current.GridCell] = gridCellExitDirections;
                }
                
                bool isFirstVisited = current == firstVisited;
                
                // The origin and jump landings always enter. A plain step enters only if the cell
                // lists the opposite of the move as an exit: for example, a step moving east needs
                // the cell to list west.
                bool canEnterCell = isFirstVisited || 
                                    current.VisitDirection == Beyond ||
                                    gridCellExitDirections.Contains(current.VisitDirection.Opposite());

                if (canEnterCell)
                {
                    // Destinations are tested only after entry succeeds, so a cell reached from a
                    // side it cannot be entered from never counts.
                    if (isDestination(current))
                    {
                        result = ProcessDestinationReached(result, current);

                        if (TerminateOnFirstDestination)
                            return result;
                    }

                    // A destination that cannot be traversed is still recorded but is not expanded
                    // further; the origin is always expanded.
                    bool canOutputProcess = isFirstVisited || IsTraversingPossible(current.GridCell);

                    if (canOutputProcess)
                    {
                        IEnumerable<GridDirection> nextStepDirections;

                        if (isFirstVisited)
                        {
                            nextStepDirections = origin.SearchDirections;
                        }
                        else if (current.VisitDirection == Beyond)
                        {
                            // After a jump, the line's direction toward the landing point is
                            // reversed and its buildable continuations are used; if the line gives
                            // no direction, every direction is tried.
                            nextStepDirections = current.JumpedOver
                                .DirectionTowards(current.GridCell.GetPoint())
                                ?.Opposite()
                                .PossibleBuildDirections()
                                ?? GridDirection.AllDirections;
                        }
                        else
                        {
                            // After a normal step, only the continuations that the previous move
                            // direction permits are tried.
                            nextStepDirections = current.VisitDirection.PossibleBuildDirections();
                        }

                        foreach (var enterDirection in nextStepDirections)
                        {
                            // Each candidate must also be one of this cell's exits before a step
                            // is queued.
                            if (!gridCellExitDirections.Contains(enterDirection))
                                continue;

                            enqueueStep(current, enterDirection);
                        }

                        if (gridCellExitDirections.Contains(Beyond))
                        {
                            foreach (var jumpDestination in PossibleJumpDestinations(current.GridCell))
                            {
                                // The jump's direction is the line's direction toward the current
                                // cell or, when there is none, the opposite of the first exit that
                                // is not Beyond; the jump is queued only if that direction is
                                // among those allowed here.
                                var direction = jumpDestination.JumpedOver.DirectionTowards(current.GridCell.GetPoint()) ??
                                                gridCellExitDirections.FirstOrDefault(d => d != Beyond)?.Opposite();

                                if (nextStepDirections.Contains(direction))
                                    enqueueJump(current, jumpDestination);
                            }
                        }
                    }
                }
            }

            // Stays default when no destination was reached.
            return result;
        }

        /// <summary>
        /// A move counts as going through a wall only if the wall repository reports one and no
        /// track or auto-block segment already runs that way; a jump never counts.
        /// </summary>
        protected bool IsThroughWall(GridCell gridCell, GridDirection gridDirection)
        {
            if (gridDirection == Beyond)
                return false;

            if (!Ctx.Deps.WallRepository.IsThroughWall(gridCell.Column, gridCell.Row, gridDirection))
                return false;
            if (gridCell.HasTrackSegment(gridDirection))
                return false;
            if (gridCell.HasAutoBlockSegment(gridDirection))
                return false;
            return true;
        }

        /// <summary>
        /// Within one frame, contents are cached by grid point alone; Clear empties the cache
        /// sooner.
        /// </summary>
        private readonly FrameCache<Vector2, GridCellContent?> gridCellContentCache = new();
        
        public GridCellContent GetNodesAt(Vector2 gridPoint, float? radius = null)
        {
            // The nullable wrapper tells a cache miss apart from cached content.
            GridCellContent? cachedValue = gridCellContentCache.Get(gridPoint);
            
            if (cachedValue != null)
                return (GridCellContent)cachedValue;
            
            var                      objectList                  = Ctx.Deps.GameBoard.GetObjects<IBoardObject>(gridPoint, radius);
            
            IRailroadNodesProhibitive railroadNodesProhibitive    = null;
            Point                     point                       = null;
            AutoBlock                 autoBlock                   = null;
            Track                     track                       = null;
            List<Platform>            platforms                   = null;
            List<IPlatformConnection> platformConnections         = null;
            int                       trackCount                  = 0;
            
            foreach (var boardObject in objectList)
            {
                // The first board object that implements IRailroadNodesProhibitive is kept and
                // later ones are ignored.
                if (railroadNodesProhibitive == null)
                {
                    railroadNodesProhibitive = boardObject as IRailroadNodesProhibitive;
                }

                // When several Points or AutoBlocks are present, the last one seen wins. Every
                // track is counted, and tracks assigned as platforms also add their platform and
                // themselves as a connection.
                switch (boardObject.ModelObject)
                {
                    case Point p:               point       = p; continue;
                    case AutoBlock ab:          autoBlock   = ab; continue;
                    case Track track_:
                        track       = track_;
                        trackCount += 1;

                        if (track_.IsAssignedAsPlatform)
                        {
                            platforms ??= new List<Platform>();
                            platforms.Add(track_.Platform);

                            platformConnections ??= new List<IPlatformConnection>();
                            platformConnections.Add(track_);
                        }

                        break;
                    default:                    continue;
                }
            }
            
            // Only a single track that ends exactly here fills in point, and only when no Point
            // object was found. With no tracks, several tracks or a lone track that doesn't end
            // here, an auto-block ending here may supply it instead.
            if (trackCount == 1 && track.EndPointGridPoints.Contains(gridPoint))
            {
                point ??= track.EndPointAt(gridPoint);
            }
            else if (autoBlock != null && autoBlock.EndPointGridPoints.Contains(gridPoint) && point == null)
            {
                point = autoBlock.EndPointAt(gridPoint);
            }

            var gridCellContent = new GridCellContent(railroadNodesProhibitive, point, autoBlock, track, platforms, platformConnections);

            // Stored so that later calls for this point in the same frame skip the board query.
            gridCellContentCache.Set(gridPoint, gridCellContent);
            
            return gridCellContent;
        }

        /// <summary>
        /// Drops the cached cell contents so that changes to the board made within the frame show
        /// up on the next query.
        /// </summary>
        public void Clear()
        {
            gridCellContentCache.Clear();
        }
    }
}
