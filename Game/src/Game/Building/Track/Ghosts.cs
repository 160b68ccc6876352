/*
 * Manages the preview markers for a track being laid or bulldozed. It turns a path of visited grid
 * cells, or a bulldozed track section, into TrackToBuild segments, each with an endpoint marker at
 * both ends and a ghost placeable. Endpoint markers and ghosts are pooled across passes: Reset
 * rewinds the pool iterators, each refresh reuses pooled objects before placing new ones, and
 * IterationFinished drops unused endpoints and hides unused ghosts. Along the way it records where
 * the path runs over existing track or auto-block segments, so callers can read reused
 * connections, reused building items and expanded nodes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Board;
using Game.Board.Build;
using Game.Building.Connector;
using Game.Context;
using Game.Placeables;
using Game.Railroad;
using UnityEngine;
using Utils;

namespace Game.Building.Track
{
	using AutoBlock = Game.Railroad.AutoBlock;
	using Track = Game.Railroad.Track;

	public class Ghosts
	{
		/// <summary>
		/// Passed only to BuiltTrackEndpoint instances; the bulldozing path never reads it, so it
		/// may stay null there.
		/// </summary>
		private readonly TrackBuilder trackBuilder;

		public List<TrackToBuild> TracksToBuild { get; } = new();
		/// <summary>
		/// Each recorded point resolves to its track segment's Track, or else to its AutoBlock;
		/// only active ones are returned, without duplicates.
		/// </summary>
		public List<Connection> ReusedConnections => preexistingConnectionPoints
			.Select(trackPoint => (Connection)trackPoint.Track ?? trackPoint.AutoBlock)
			.Where(connection => connection.Active)
			.Distinct()
			.ToList();
		/// <summary>
		/// Yields the reused connections whose whole bending line is covered by the grid-point
		/// pairs of the recorded connection points, so the path runs over all of them.
		/// </summary>
		private IEnumerable<Connection> FullyReusedConnections
		{
			get
			{
				HashSet<Vector2> reusedPoints = preexistingConnectionPoints
					.SelectMany(connectionPoint => connectionPoint.GridPoints)
					.ToHashSet();

				foreach (Connection connection in ReusedConnections)
					if (((IBendingConnection) connection).BendingLine.AllGridPoints.All(reusedPoints.Contains))
						yield return connection;
			}
		}
		private readonly IList<TrackEndpoint> trackEndpoints = new List<TrackEndpoint>();
		/// <summary>
		/// Maps a cell to its endpoint for the current pass, so two segments that share a cell
		/// share one endpoint.
		/// </summary>
		private readonly IDictionary<GridCell, TrackEndpoint> trackEndpointsIdx = new Dictionary<GridCell, TrackEndpoint>();
		/// <summary>
		/// Index of the last pooled endpoint used in this pass; Reset sets it to -1 and each new
		/// cell advances it by one.
		/// </summary>
		private int trackEndpointsIterator;
		private readonly List<TrackToBuildPlaceable> trackGhosts = new();
		/// <summary>
		/// Index of the last pooled ghost used in this pass, following the same scheme as the
		/// endpoint iterator.
		/// </summary>
		private int trackGhostsIterator;
		/// <summary>
		/// Unit steps of the current path that follow an existing track or auto-block segment, in
		/// the order the path was walked backward.
		/// </summary>
		private readonly List<ConnectionPoint> preexistingConnectionPoints = new();

		public Ghosts(TrackBuilder trackBuilder = null)
		{
			this.trackBuilder = trackBuilder;
		}

		/// <summary>
		/// Counts recorded points per building item of their active track. For example, two points
		/// on track A and one on track B, both of the same item, give that item a count of 3.
		/// </summary>
		public Dictionary<IBuildingItem, int> ReusedBuildingItems => preexistingConnectionPoints
			.Select(connectionPoint => connectionPoint.Track)
			.Where(track => track?.Active ?? false)
			.GroupBy(track => track, track => track)
			.GroupBy(
				grouping => Ctx.Deps.BuildingItemRepository.GetItem(grouping.Key),
				grouping => grouping
			)
			.ToDictionary(grouping => grouping.Key, grouping => grouping.Sum(g => g.Count()));

		public int TotalLength => TracksToBuild.Sum(trackToBuild => trackToBuild.GridLength);

		/// <summary>
		/// Must run before a refresh. Otherwise TracksToBuild keeps the previous segments and the
		/// iterators carry on from where they stopped.
		/// </summary>
		public void Reset()
		{
			TracksToBuild.Clear();
			trackEndpointsIdx.Clear();
			trackEndpointsIterator = -1;
			trackGhostsIterator = -1;
			preexistingConnectionPoints.Clear();
		}

		private BuiltTrackEndpoint NextEndpointForBuilding(TrackBuilder trackBuilder, GridCell gridCell)
			=> NextEndpoint(gridCell, cell => new BuiltTrackEndpoint(trackBuilder, cell));

		public TrackEndpoint NextEndpointForBulldozing(GridCell gridCell)
			=> NextEndpoint(gridCell, cell => new BulldozedTrackEndpoint(cell));

		/// <summary>
		/// Returns the endpoint already indexed at the cell. Failing that, it takes the next pooled
		/// endpoint and moves it there. Only when the pool is used up does it build one through the
		/// constructor and place a marker for it.
		/// </summary>
		private T NextEndpoint<T>(GridCell gridCell, Func<GridCell, T> constructor) where T : TrackEndpoint
		{
			if (trackEndpointsIdx.ContainsKey(gridCell)) return (T)trackEndpointsIdx[gridCell];

			trackEndpointsIterator++;

			if (trackEndpoints.Count > trackEndpointsIterator)
			{
				T trackEndpoint = (T)trackEndpoints[trackEndpointsIterator];
				trackEndpoint.MoveTo(gridCell);
				trackEndpoint.IsHidden = false;
				trackEndpointsIdx[gridCell] = trackEndpoint;
				return trackEndpoint;
			}

			T endpoint = constructor(gridCell);
			// New endpoints get a visible marker placed asynchronously. Reused ones already have
			// one and are only moved and unhidden.
			EndpointMarkPlaceable endpointPlaceable = new(endpoint, "Assets/Prefabs/Building/Track Endpoint Mark.prefab");

			Ctx.Deps.PlaceableController.PlaceCoroutine(endpointPlaceable);

			trackEndpointsIdx[gridCell] = endpoint;
			trackEndpoints.Add(endpoint);

			return endpoint;
		}

		/// <summary>
		/// Returns null for any cell that has no endpoint in the current pass.
		/// </summary>
		public TrackEndpoint GetEndpointAt(GridCell gridCell)
		{
			if (!trackEndpointsIdx.ContainsKey(gridCell)) return null;
			return trackEndpointsIdx[gridCell];
		}

		/// <summary>
		/// Always records the segment, then shows it on the next pooled ghost, or places a new
		/// ghost once the pool is used up.
		/// </summary>
		private void NextTrackToBuild(TrackEndpoint origin, TrackEndpoint destination, List<Vector2> bendingGridPoints)
		{
			TrackToBuild trackToBuild = new(origin, destination, bendingGridPoints);
			TracksToBuild.Add(trackToBuild);

			trackGhostsIterator++;

			if (trackGhosts.Count > trackGhostsIterator)
			{
				TrackToBuildPlaceable existingGhost = trackGhosts[trackGhostsIterator];
				existingGhost.Show(trackToBuild);
				return;
			}

			TrackToBuildPlaceable newGhost = new(trackToBuild);
			Ctx.Deps.PlaceableController.PlaceCoroutine(newGhost);

			trackGhosts.Add(newGhost);
		}

		/// <summary>
		/// Endpoints past the iterator are cleared and removed from the pool. Ghosts past it are
		/// only hidden and kept for later passes, and the hiding stops at the first null ghost.
		/// </summary>
		public void IterationFinished()
		{
			for (int i = trackEndpoints.Count - 1; i > trackEndpointsIterator; i--)
			{
				trackEndpoints[i]?.Clear();
				trackEndpoints.RemoveAt(i);
			}

			for (int i = trackGhosts.Count - 1; i > trackGhostsIterator; i--)
				if (trackGhosts[i] != null) trackGhosts[i].Hide();
				else return;
		}

		/// <summary>
		/// Walks the path backward from its last cell through VisitedFrom. sameConnectionDirection
		/// holds the visit direction of the cell handled just before, which is the step from the
		/// current cell to that later cell.
		/// </summary>
		public void RefreshTracksToBuild(GameGrid.DirectionalVisitedCell visitedCell)
		{
			List<GridCell> trackCells = new();
			List<List<GridCell>> trackCellsAggregator = new();
			preexistingConnectionPoints.Clear();

			GridDirection sameConnectionDirection = null;
			GameGrid.DirectionalVisitedCell visitedCellIter = visitedCell;
			while (visitedCellIter != null)
			{
				GridCell gridCell = visitedCellIter.GridCell;
				Vector2 gridPoint = gridCell.GetPoint();
				IEnumerable<BoardNode> boardNodes = Ctx.Deps.GameBoard.GetObjects<BoardNode>(gridPoint);
				AutoBlock autoBlock = boardNodes.OfType<BoardAutoBlock>().FirstOrDefault()?.AutoBlock;

				// Any step that runs along an existing auto-block segment is recorded, whichever
				// branch handles the cell.
				if (sameConnectionDirection != null && gridCell.HasAutoBlockSegment(sameConnectionDirection))
					preexistingConnectionPoints.Add(new ConnectionPoint(gridCell, sameConnectionDirection));

				// A cell inside an auto-block, other than at its endpoints, breaks the segment
				// being collected.
				if (autoBlock != null && !autoBlock.EndPointGridPoints.Contains(gridPoint))
					trackCells.Clear();
				else if (Equals(visitedCellIter, visitedCell))
					trackCells.Add(gridCell);
				else if (gridCell.HasTrackSegment(sameConnectionDirection))
				{
					// The step from here to the later cell is existing track, so the cells
					// collected so far are dropped and collecting restarts at this cell.
					trackCells.Clear();
					trackCells.Add(gridCell);
					preexistingConnectionPoints.Add(new ConnectionPoint(gridCell, sameConnectionDirection));
				}
				else if (visitedCellIter.VisitDirection == null && trackCells.Count > 0)
				{
					// The path's first cell closes the open segment; reversing puts it in walking
					// order.
					trackCells.Add(gridCell);
					trackCells.Reverse();
					trackCellsAggregator.Add(trackCells);
				}
				else if (!boardNodes.Any())
				{
					// Empty cells are kept only where the direction changes, so a segment holds
					// just its corners. For a straight empty path A→B→C→D the walk keeps D, skips
					// C and B, and closes [A, D] at A.
					if (!visitedCellIter.VisitDirection.Equals(sameConnectionDirection))
						trackCells.Add(gridCell);
				}
				else
				{
					// A cell holding board objects ends the open segment and also starts the next
					// one, so both segments share its endpoint.
					if (trackCells.Count > 0)
					{
						trackCells.Add(gridCell);
						trackCells.Reverse();
						trackCellsAggregator.Add(trackCells);
					}

					trackCells = new List<GridCell> { gridCell };
				}

				sameConnectionDirection = visitedCellIter.VisitDirection;
				visitedCellIter = (GameGrid.DirectionalVisitedCell)visitedCellIter.VisitedFrom;
			}

			// Segments were collected from the path's end, so this puts them back in path order
			// before endpoints are assigned.
			trackCellsAggregator.Reverse();

			foreach (List<GridCell> trackCellsCollection in trackCellsAggregator)
			{
				BuiltTrackEndpoint origin =
					NextEndpointForBuilding(trackBuilder, trackCellsCollection.First());
				BuiltTrackEndpoint destination =
					NextEndpointForBuilding(trackBuilder, trackCellsCollection.Last());

				NextTrackToBuild(origin, destination,
					trackCellsCollection.Select(cell => cell.GetPoint()).ToList());
			}

			// Only the connections at the two ends of the recorded points are checked for being
			// partly reused.
			HandleEventualPlatform(preexistingConnectionPoints.FirstOrDefault()?.Track);
			HandleEventualPlatform(preexistingConnectionPoints.LastOrDefault()?.Track);
			HandleEventualAutoBlock(preexistingConnectionPoints.FirstOrDefault()?.AutoBlock);
			HandleEventualAutoBlock(preexistingConnectionPoints.LastOrDefault()?.AutoBlock);

			IterationFinished();
		}

		private void HandleEventualPlatform(Track track)
		{
			if (track?.IsAssignedAsPlatform != true) return;

			List<Vector2> bendingPoints = track.BendingLine.AllGridPoints;
			// A line of n grid points has n−1 unit steps. The points are kept only if the path
			// covers all of them, for example 3 points on a 4-point platform track. Otherwise
			// every point of that track is dropped.
			if (preexistingConnectionPoints
				    .Where(trackPoint => trackPoint.Track == track)
				    .ToList().Count == bendingPoints.Count - 1)
				return;

			preexistingConnectionPoints.RemoveAll(trackPoint => trackPoint.Track == track);
		}

		/// <summary>
		/// Same all-or-nothing rule as for platforms, applied to an auto-block at either end of the
		/// recorded points.
		/// </summary>
		private void HandleEventualAutoBlock(AutoBlock autoBlock)
		{
			if (autoBlock == null) return;

			List<Vector2> bendingPoints = autoBlock.BendingLine.AllGridPoints;
			if (preexistingConnectionPoints
				    .Where(trackPoint => trackPoint.AutoBlock == autoBlock)
				    .ToList().Count == bendingPoints.Count - 1)
				return;

			preexistingConnectionPoints.RemoveAll(trackPoint => trackPoint.AutoBlock == autoBlock);
		}

		/// <summary>
		/// Shows what remains of a track once the given section is removed. Like
		/// RefreshTracksToBuild, it relies on a prior Reset.
		/// </summary>
		public void RefreshTracksForBulldozing(Track bulldozedTrack, Vector2 bulldozingSectionFrom,
			Vector2 bulldozingSectionTo)
		{
			bulldozedTrack.SplitBendingGridPoints(bulldozingSectionFrom, bulldozingSectionTo,
				out List<Vector2> track1GridPoints, out List<Vector2> track2GridPoints);

			// Both original track ends always get an endpoint. A remaining part that starts or
			// ends at one of them reuses it through the cell index.
			NextEndpointForBulldozing(Ctx.Deps.GameGrid.GetGridCell(bulldozedTrack.EndPointGridPoints[0]));
			NextEndpointForBulldozing(Ctx.Deps.GameGrid.GetGridCell(bulldozedTrack.EndPointGridPoints[1]));

			// Each remaining part is null when the bulldozed section reaches that end of the
			// track.
			if (track1GridPoints != null)
			{
				TrackEndpoint track1Origin =
					NextEndpointForBulldozing(Ctx.Deps.GameGrid.GetGridCell(track1GridPoints.First()));
				TrackEndpoint track1Destination =
					NextEndpointForBulldozing(Ctx.Deps.GameGrid.GetGridCell(track1GridPoints.Last()));

				NextTrackToBuild(track1Origin, track1Destination, track1GridPoints);
			}

			if (track2GridPoints != null)
			{
				TrackEndpoint track2Origin =
					NextEndpointForBulldozing(Ctx.Deps.GameGrid.GetGridCell(track2GridPoints.First()));
				TrackEndpoint track2Destination =
					NextEndpointForBulldozing(Ctx.Deps.GameGrid.GetGridCell(track2GridPoints.Last()));

				NextTrackToBuild(track2Origin, track2Destination, track2GridPoints);
			}

			IterationFinished();
		}

		/// <summary>
		/// Empties both pools completely, so the next pass places fresh markers and ghosts.
		/// </summary>
		public void Clear()
		{
			foreach (TrackEndpoint endpoint in trackEndpoints)
				endpoint.Clear();

			trackEndpoints.Clear();

			foreach (TrackToBuildPlaceable trackGhost in trackGhosts) 
				trackGhost.Destroy();

			trackGhosts.Clear();
		}

		/// <summary>
		/// Combines the expanded nodes of the current endpoints with the partly reused connections.
		/// Connections the path covers completely are left out.
		/// </summary>
		public ISet<Node> ExpandedNodes()
			=> trackEndpoints.Select(trackEndpoint => trackEndpoint?.ExpandedNode())
				.Where(ObjectUtils.NotNull)
				.Concat(ReusedConnections)
				.Except(FullyReusedConnections)
				.ToHashSet();
		
		/// <summary>
		/// One unit step of the path: from gridCell to its neighbour in sameConnectionDirection.
		/// </summary>
		private class ConnectionPoint
		{
			private readonly GridCell gridCell;
			private readonly GridDirection sameConnectionDirection;

			public Vector2[] GridPoints => new[]
			{
				gridCell.GetPoint(),
				gridCell.Move(sameConnectionDirection).GetPoint()
			};

			/// <summary>
			/// Both properties read the grid on every access, so they reflect the segment present
			/// at that moment, or null if there is none.
			/// </summary>
			public Track Track => gridCell.GetTrackSegment(sameConnectionDirection)?.Track;
			public AutoBlock AutoBlock => gridCell.GetAutoBlockSegment(sameConnectionDirection)?.AutoBlock;

			public ConnectionPoint(GridCell gridCell, GridDirection sameConnectionDirection)
			{
				this.gridCell = gridCell;
				this.sameConnectionDirection = sameConnectionDirection;
			}
		}
	}
}
