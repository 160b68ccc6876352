/*
 * Turns a grid path, or a wall that is partly bulldozed, into preview walls: each section becomes
 * a WallToBuild with endpoint marks and a ghost placeable. Endpoints and ghosts are pooled across
 * refreshes, and two iterators count how many of each the current refresh has claimed.
 * IterationFinished then drops or hides whatever was not claimed. Sections that meet at one cell
 * share a single endpoint through the cell index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Board;
using Game.Board.Build;
using Game.Building.Connector;
using Game.Context;
using Game.Placeables;
using UnityEngine;

namespace Game.Building.Wall
{
    public class Ghosts
    {
        public List<WallToBuild> WallsToBuild { get; } = new List<WallToBuild>();
        
		private readonly IList<WallEndpoint> wallEndpoints = new List<WallEndpoint>() ;
        private readonly IDictionary<GridCell, WallEndpoint> wallEndpointsIdx = new Dictionary<GridCell, WallEndpoint>();

		private readonly List<WallToBuildPlaceable> wallGhosts = new List<WallToBuildPlaceable>();
		
		/// <summary>
		/// Index of the last pooled item claimed in this refresh, where -1 means none yet; only
		/// Reset sets these back, so without it each refresh claims items past the previous one's.
		/// </summary>
		private int wallEndpointsIterator;
		private int wallGhostsIterator;

		public void Reset()
		{
			WallsToBuild.Clear();
			wallEndpointsIdx.Clear();
			wallEndpointsIterator = -1;
			wallGhostsIterator = -1;
		}

		private BuiltWallEndpoint NextEndpointForBuilding(GridCell gridCell)
		{
			return NextEndpoint(gridCell, cell => new BuiltWallEndpoint(cell));
		}

		public WallEndpoint NextEndpointForBulldozing(GridCell gridCell)
		{
			return NextEndpoint(gridCell, cell => new BulldozedWallEndpoint(cell));
		}

		/// <summary>
		/// Returns the endpoint already claimed for this cell if there is one. Otherwise it claims
		/// the next pooled endpoint, then moves and unhides it. Only when the pool is used up does
		/// it build a new endpoint through constructor and place its mark prefab.
		/// </summary>
		private T NextEndpoint<T>(GridCell gridCell, Func<GridCell, T> constructor) where T : WallEndpoint
		{
			if (wallEndpointsIdx.ContainsKey(gridCell))
			{
				return (T)wallEndpointsIdx[gridCell];
			}

			wallEndpointsIterator++;

			T wallEndpoint;
			if (wallEndpoints.Count > wallEndpointsIterator)
			{
				wallEndpoint = (T) wallEndpoints[wallEndpointsIterator];
				wallEndpoint.MoveTo(gridCell);
				wallEndpoint.IsHidden = false;
				wallEndpointsIdx[gridCell] = wallEndpoint;
				return wallEndpoint;
			}
			
			wallEndpoint = constructor(gridCell);
			var wallEndpointMarkPlaceable = new EndpointMarkPlaceable(wallEndpoint, "Assets/Prefabs/Building/Wall Endpoint Mark.prefab");
			Ctx.Deps.PlaceableController.PlaceCoroutine(wallEndpointMarkPlaceable);
			
			wallEndpointsIdx[gridCell] = wallEndpoint;
			wallEndpoints.Add(wallEndpoint);
			
			return wallEndpoint;
		}

		public WallEndpoint GetEndpointAt(GridCell gridCell)
		{
			return wallEndpointsIdx.ContainsKey(gridCell) ? wallEndpointsIdx[gridCell] : null;
		}

		/// <summary>
		/// Shows the section with the next pooled ghost, and creates and places a new ghost only
		/// when every pooled one is already claimed.
		/// </summary>
		private void NextWallToBuild(WallEndpoint origin, WallEndpoint destination, List<Vector2> bendingGridPoints)
		{
			var wallToBuild = new WallToBuild(origin, destination, bendingGridPoints);
			WallsToBuild.Add(wallToBuild);
			wallGhostsIterator++;
			
			WallToBuildPlaceable wallToBuildPlaceable;
			if (wallGhosts.Count > wallGhostsIterator)
			{
				wallToBuildPlaceable = wallGhosts[wallGhostsIterator];
				wallToBuildPlaceable.Show(wallToBuild);
				return;
			}
			
			wallToBuildPlaceable = new WallToBuildPlaceable(wallToBuild);
			Ctx.Deps.PlaceableController.PlaceCoroutine(wallToBuildPlaceable);
			wallGhosts.Add(wallToBuildPlaceable);
		}

		/// <summary>
		/// Unclaimed endpoints are cleared and removed from the pool, while unclaimed ghosts are
		/// only hidden and stay pooled; the ghost loop stops at the first null entry.
		/// </summary>
		public void IterationFinished()
		{
			for (var i = wallEndpoints.Count - 1; i > wallEndpointsIterator; i--)
			{
				wallEndpoints[i]?.Clear();
				wallEndpoints.RemoveAt(i);
			}
			
			for (var i = wallGhosts.Count - 1; i > wallGhostsIterator; i--)
			{
				var wallGhostPlaceable = wallGhosts[i];
				if (wallGhostPlaceable == null)
				{
					return;
				}

				wallGhostPlaceable.Hide();
			}
		}
		
		/// <summary>
		/// Walks back from the last visited cell through VisitedFrom, keeping section ends and bend
		/// cells, with comingFromDir holding the direction of the cell handled just before.
		/// Example: start A, B and C visited going east, D going north; D is kept, C is a bend
		/// since east differs from north, B is skipped, A has no direction and closes [A, C, D].
		/// </summary>
		public void RefreshWallsToBuild(GameGrid.DirectionalVisitedCell visitedCell)
		{
			var visitedCells = new List<GridCell>();
			var wallSections = new List<List<GridCell>>();
			GridDirection comingFromDir = null;
			GameGrid.DirectionalVisitedCell tracked = visitedCell;
			while (tracked != null)
			{
				var trackedGridCell = tracked.GridCell;
			    
				if (Equals(tracked, visitedCell))
				{
					visitedCells.Add(trackedGridCell);
				} else if (trackedGridCell.HasWallSegment(comingFromDir))
				{
					// A cell that already has a wall segment toward the previously handled cell
					// discards what was collected and restarts from here.
					visitedCells.Clear();
					visitedCells.Add(trackedGridCell);
				} else if (tracked.VisitDirection == null)
				{
					visitedCells.Add(trackedGridCell);
					visitedCells.Reverse();
					wallSections.Add(visitedCells);
				} else if (Ctx.Deps.GameBoard.GetObjects<BoardWall>(trackedGridCell.GetPoint()).Any())
				{
				   
					// An existing board wall ends the current section at this cell and starts the
					// next section from it.
					if (visitedCells.Count > 0)
					{
						visitedCells.Add(trackedGridCell);
						visitedCells.Reverse();
						wallSections.Add(visitedCells);
					}
					visitedCells = new List<GridCell> { trackedGridCell };
				} else if (!tracked.VisitDirection.Equals(comingFromDir))
				{
					visitedCells.Add(trackedGridCell);
				}

				comingFromDir = tracked.VisitDirection;
			    
				tracked = (GameGrid.DirectionalVisitedCell) tracked.VisitedFrom;
			}
            
			// Sections were found end-first, so they are reversed into path order before endpoints
			// and ghosts are claimed.
			wallSections.Reverse();
			foreach (var wallSection in wallSections)
			{
				var endpointFrom = NextEndpointForBuilding(wallSection.First());
				var endpointTo = NextEndpointForBuilding(wallSection.Last());
				NextWallToBuild(endpointFrom, endpointTo, wallSection.Select(cell => cell.GetPoint()).ToList());
			}
            
			IterationFinished();
		}

		/// <summary>
		/// Gives both original ends bulldozing endpoints, then gives each non-null leftover piece
		/// its own endpoints and ghost. A piece reuses an original end when it shares that end's
		/// cell.
		/// </summary>
		public void RefreshWallsForBulldozing(Wall bulldozedWall, Vector2 bulldozingSectionFrom, Vector2 bulldozingSectionTo)
		{
			bulldozedWall.SplitBendingGridPoints(bulldozingSectionFrom, bulldozingSectionTo, out var wallPoints1, out var wallPoints2);

			
			NextEndpointForBulldozing(Ctx.Deps.GameGrid.GetGridCell(bulldozedWall.EndPointGridPoints[0]));
			NextEndpointForBulldozing(Ctx.Deps.GameGrid.GetGridCell(bulldozedWall.EndPointGridPoints[1]));

			if (wallPoints1 != null)
			{
				WallEndpoint endpointFrom = NextEndpointForBulldozing(Ctx.Deps.GameGrid.GetGridCell(wallPoints1.First()));
				WallEndpoint endpointTo = NextEndpointForBulldozing(Ctx.Deps.GameGrid.GetGridCell(wallPoints1.Last()));
				NextWallToBuild(endpointFrom, endpointTo, wallPoints1);
			}
			
			if (wallPoints2 != null)
			{
				WallEndpoint endpointFrom = NextEndpointForBulldozing(Ctx.Deps.GameGrid.GetGridCell(wallPoints2.First()));
				WallEndpoint endpointTo = NextEndpointForBulldozing(Ctx.Deps.GameGrid.GetGridCell(wallPoints2.Last()));
				NextWallToBuild(endpointFrom, endpointTo, wallPoints2);
			}
			
			IterationFinished();
		}

		/// <summary>
		/// Empties both pools; WallsToBuild, the cell index and the iterators stay as they are
		/// until Reset.
		/// </summary>
		public void Clear()
		{
			foreach (var wallEndpoint in wallEndpoints)
			{
				wallEndpoint.Clear();
			}
			wallEndpoints.Clear();

			foreach (var wallGhost in wallGhosts)
			{
				wallGhost.Destroy();
			}
			wallGhosts.Clear();
		}
    }
}
