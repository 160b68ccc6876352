/*
 * Finds a grid path between two platform connections. It runs the inherited connector search from
 * the middle of the origin's bending line, or from the origin platform's grid point, until it
 * reaches a cell that holds the destination connection. The inherited search consults
 * IsTraversingPossible for each cell and hands the reached cell to ProcessDestinationReached,
 * which builds the point list and sets Length as a side effect. Length therefore only holds a
 * value after a Search that found a path.
 */
using Game.Board;
using Game.Board.Build;
using Game.Context;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Game.Railroad;
using static Game.Topology.TopologySearch<System.Collections.Generic.List<UnityEngine.Vector2>>;

namespace Game.Topology {
    public class ContractConnectorSearch : TopologySearch<List<Vector2>> {
        private readonly IPlatformConnection origin, destination;

        public ContractConnectorSearch(IPlatformConnection origin, IPlatformConnection destination) {
            this.origin = origin;
            this.destination = destination;
        }

        private bool EndingPredicate(IPlatformConnection platform) => platform == destination;

        public List<Vector2> Search() {
            BendingLine originBendingLine = (origin.PlatformConnection as IBendingConnection)?.BendingLine;
            // The start point is found by walking half the rounded grid length from the first
            // bending point, so a GridLength of 7 walks 4 cells, since Mathf.Round turns 3.5 into
            // 4. A connection that is not bending falls back to the platform's own grid point.
            Vector2 originPoint = originBendingLine?.GetGridPointEnRoute(originBendingLine.BendingGridPoints.First(), Mathf.Round((float)originBendingLine.GridLength / 2)) ?? origin.Platform.GridPoint;
            
            List<Vector2> result = SearchConnector(new TopologySearchEndpoint(originPoint),
               visitedCell => IsDestinationPlatform(visitedCell, null) && GetNodesAt(visitedCell.GridCell.GetPoint()).PlatformConnections.Any(EndingPredicate)
            );
            // On failure the caller gets an empty list rather than null, and the warning is the
            // only sign that no path was found.
            if (result == null || result.Count == 0) {
                Debug.LogWarning("Cant find path from: " + origin + " to: " + destination);
                return new List<Vector2>();
            }

            return result;
        }

        protected override bool TraversePlatforms => true;
        protected override bool TerminateOnFirstDestination => true;
        protected override int SearchLimit => int.MaxValue;
        public float Length { get; private set; }

        /// <summary>
        /// Cells whose platform list is null can always be crossed. Cells holding platforms can
        /// only be crossed when one of them is the origin or the destination, so a path never runs
        /// through unrelated platforms.
        /// </summary>
        protected override bool IsTraversingPossible(GridCell gridCell) {
            var platformConnections = GetNodesAt(gridCell.GetPoint()).PlatformConnections;
            if (platformConnections == null)
                return true;

            return platformConnections.Any(p => p == origin || p == destination);
        }

        /// <summary>
        /// Builds the path by walking the VisitedFrom chain back from the reached cell, so it runs
        /// from the destination back to the start. A cell that jumped over a bending line adds all
        /// of that line's bending points in place of its own point, reversed when the cell sits on
        /// the line's second end point.
        /// </summary>
        protected override List<Vector2> ProcessDestinationReached(List<Vector2> _, GameGrid.DirectionalVisitedCell destination) {
            List<Vector2> path = new List<Vector2>();
            for (VisitedCell testedCell = destination; testedCell != null; testedCell = testedCell.VisitedFrom) {
                
                var directionalTestedCell = testedCell as GameGrid.DirectionalVisitedCell;
                if (directionalTestedCell != null && directionalTestedCell.JumpedOver != null) {

                    List<Vector2> jumpedOverPoints = directionalTestedCell.JumpedOver.BendingGridPoints.ToList();
                    if (directionalTestedCell.JumpedOver.EndPointGridPoints[1] == testedCell.GridCell.GetPoint())
                        jumpedOverPoints.Reverse();
                    path.AddRange(jumpedOverPoints);
                }
                else {
                    path.Add(testedCell.GridCell.GetPoint());
                }
            }

            // Length is the search distance times 100 plus half the destination connection's
            // length, so a Distance of 3 and a connection length of 80 give 340.
            Length = destination.Distance * 100;
            var connection = GetNodesAt(destination.GridCell.GetPoint()).PlatformConnections.First(EndingPredicate);
            Length += connection.PlatformConnection.Length / 2f;
            // For a bending destination, the sub-line from the path's first point to the
            // platform's grid point is joined on, so the path ends at the platform.
            IBendingConnection bendingConnection = connection.PlatformConnection as IBendingConnection;
            if (bendingConnection != null) {
                Vector2 midPoint = connection.Platform.GridPoint;
                var subLine = bendingConnection.BendingLine.SubLine(path.First(), midPoint);
                path = BendingLine.JoinGridPoints(path, subLine.AllGridPoints);
            }



            return path;
        }
    }
}
