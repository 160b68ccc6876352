/*
 * Shared base for the station searches that adapts the connector search to the rail layout. What a
 * grid cell holds decides which directions a search may leave it by. Autoblocks and tunnel portals
 * also offer a jump to their far end, platforms are left only at track end points, and other cells
 * open every direction. PossibleJumpDestinations supplies those jumps with their costs, and
 * IsDestinationPlatform is the destination test the subclasses pass in.
 */
using System.Collections.Generic;
using System.Linq;
using Game.Board;
using Game.Board.Build;
using Game.Building.Connector;
using Game.Context;
using Game.Railroad;
using UnityEngine;
using Utils;

namespace Game.Topology {
    public abstract class TopologySearch<T> : AbstractConnectorSearch<T> {

        /// <summary>
        /// Neither NearestStationsSearch nor ReachableStationsSearch overrides this, so neither can
        /// leave a platform cell that is not at a track end point.
        /// </summary>
        protected virtual bool TraversePlatforms => false;

        protected class TopologySearchEndpoint : ISearchEndpoint {
            public GridCell GridCell { get; }
            public TopologySearchEndpoint(Vector2 gridPoint) {
                this.GridCell = Ctx.Deps.GameGrid.GetGridCell(gridPoint);
            }
            public List<GridDirection> SearchDirections => GridDirection.AllDirections;
        }
        
        protected bool IsDestinationPlatform(VisitedCell visitedCell, Station excluding) {
            var content = GetNodesAt(visitedCell.GridCell.GetPoint());
            // A null excluding admits a platform of any station.
            if (content.Platforms == null) return false;

            return content.Platforms.Any(p => p.Station != excluding);
        }

        public override HashSet<GridDirection> PossibleOutConnectorDirections(GridCell gridCell) {
            var possible = new HashSet<GridDirection>();
            possible.Clear();
            foreach (var direction in PossibleOutConnectorDirectionsInternal(gridCell)) {
                // Directions that cross a wall are removed from whatever the cell allows.
                if (IsThroughWall(gridCell, direction)) continue;
                possible.Add(direction);
            }

            return possible;
        }

        private IEnumerable<GridDirection> PossibleOutConnectorDirectionsInternal(GridCell gridCell) {
            var gridPoint = gridCell.GetPoint();
            var content = GetNodesAt(gridPoint);
            
            if (content.AutoBlock != null) {
                var autoblock = content.AutoBlock;
                // Only the autoblock's end cells are exits; its interior cells yield nothing.
                if (!autoblock.BendingLine.EndPointGridPoints.Contains(gridPoint)) yield break;
                
                var towardsAutoblock = autoblock.GridDirectionAt(gridPoint, false);
                
                foreach (var direction in autoblock.EndPointAt(gridPoint).PossibleTrackDirections()) {
                    // The direction into the autoblock is dropped; crossing it goes through the
                    // jump instead.
                    if (towardsAutoblock == direction) continue;
                    yield return direction;
                }
                
                // Beyond is yielded exactly where PossibleJumpDestinations offers a jump.
                yield return Beyond;
                yield break;
            }

            if (content.Platforms != null) {
                var towardsPlatform = content.Platforms.First();
                // Only the first platform's track is consulted.
                var track = towardsPlatform.Station.Tracks[towardsPlatform.StationNumber];
                var bendingLine = track.BendingLine;
                
                if (bendingLine.EndPointGridPoints.Contains(gridPoint)) {
                    foreach (var direction in track.EndPointAt(gridPoint).PossibleTrackDirections()) {
                        yield return direction;
                    }
                    yield break;
                } 
                
                if (TraversePlatforms) {
                    yield return GridDirection.AzimuthToDirection(bendingLine.AzimuthAt(gridPoint, true));
                    yield return GridDirection.AzimuthToDirection(bendingLine.AzimuthAt(gridPoint, false));
                    yield break;
                }
                yield break;
            } 
            
            if (content.Point is TunnelPortal portal) {
                foreach (var direction in portal.PossibleTrackDirections()) {
                    yield return direction;
                }
                
                yield return Beyond;
                yield break;
            }
            
            foreach (var direction in GridDirection.AllDirections) {
                yield return direction;
            }
        }

        protected override HashSet<JumpDestination> PossibleJumpDestinations(GridCell gridCell) {
            var gridPoint = gridCell.GetPoint();
            var content = GetNodesAt(gridPoint);
            
            if (content.AutoBlock != null) {
                var gridCellDestination = Ctx.Deps.GameGrid
                    .GetGridCell(content.AutoBlock.BendingLine.OppositeGridPoint(gridPoint));
                // The cost is (GridLength - 1) * 10, so a GridLength of 4 gives 30.
                var destination = new JumpDestination(
                    gridCellDestination, 
                    content.AutoBlock.BendingLine,
                    (content.AutoBlock.BendingLine.GridLength - 1) * 10,
                    true
                );
                return new HashSet<JumpDestination>{ destination };
            }

            if (content.Point is TunnelPortal portal) {
                var gridCellDestination = Ctx.Deps.GameGrid.GetGridCell(portal.Tunnel.OppositePoint(portal).GridPoint);
                // The cost is the tunnel Length divided by 100, so 2500 gives 25.
                var destination = new JumpDestination(
                    gridCellDestination,
                    portal.Tunnel.BendingLine,
                    (portal.Tunnel.Length / 100f),
                    true
                );
                return new HashSet<JumpDestination>{ destination };
            }
            // Other cells offer no jump.
            return new HashSet<JumpDestination>();
        }
    }
}
