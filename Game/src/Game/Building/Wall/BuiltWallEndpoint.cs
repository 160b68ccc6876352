/*
 * Wall endpoint used while building walls: modification is allowed only where no board node
 * occupies the cell's point, and this check runs once in the constructor. ConnectWall merges a new
 * wall into the one existing wall that ends at the same point.
 */
using System.Collections.Generic;
using System.Linq;
using Game.Board;
using Game.Board.Build;
using Game.Context;
using Game.Railroad;
using UnityEngine;
using Utils;

namespace Game.Building.Wall
{
    public class BuiltWallEndpoint : WallEndpoint
    {
        public BuiltWallEndpoint(GridCell gridCell) : base(gridCell)
        {
            EvaluateTopology();
        }

        protected override void EvaluateTopology()
        {
            if (Ctx.Deps.GameBoard.GetObject<BoardNode>(GridCell.GetPoint()) == null)
            {
                IsModificationPossibleByTopology = true;
                topologyMessage = null;
            }
            else
            {
                topologyMessage = Ctx.Deps.LocalizationController.LsConnectionImpossible;
                IsModificationPossibleByTopology = false;
            }
        }

        public Game.Building.Wall.Wall ConnectWall(Game.Building.Wall.Wall wall)
        {
            Vector2 point = GridCell.GetPoint();
            List<Game.Building.Wall.Wall> neighbourWalls = Ctx.Deps.GameBoard.GetObjects<BoardWall>(point)
                    .Select(boardWall => boardWall.Wall)
                    .Where(otherWall => otherWall != wall)
                    .ToList();
            // Merging happens only when exactly one other wall is at the point and that wall has
            // an endpoint there; otherwise the new wall is returned unchanged.
            if (neighbourWalls.Count != 1) return wall;
            Game.Building.Wall.Wall neighbourWall = neighbourWalls.Single();
            if (neighbourWall == wall) return wall;
            if (!neighbourWall.EndPointGridPoints.Contains(point)) return wall;
            // The neighbour's bend points are replaced by the joined line, and the neighbour is
            // returned, so the caller goes on with the merged wall.
            var bendingGridPoints = BendingLine.JoinGridPoints(neighbourWall.BendingGridPoints, wall.BendingGridPoints);
            neighbourWall.BendingGridPoints = bendingGridPoints;
            return neighbourWall;
        }
    }
}
