/*
 * Works out, once in the constructor, from which grid directions a connector search may meet this
 * cell. A cell whose track does not end there gets no direction. A track end gets only the reverse
 * of the track's direction at that point. A cell holding another board node gets none, and any
 * other cell gets every direction.
 */
using System.Collections.Generic;
using System.Linq;
using Game.Board;
using Game.Board.Build;
using Game.Building.Connector;
using Game.Context;
using Game.Railroad;
using UnityEngine;

namespace Game.Building.Tunnel
{
    public class ConnectorEndpoint : ISearchEndpoint
    {
        public List<GridDirection> SearchDirections { get; } = new List<GridDirection>();
        public GridCell GridCell { get; }

        public ConnectorEndpoint(GridCell gridCell)
        {
            GridCell = gridCell;
            UpdatePossibleDirections();
        }

        private void UpdatePossibleDirections()
        {
            // Cleared first, so a rerun does not keep directions from an earlier board state.
            SearchDirections.Clear();
            var gridPoint = GridCell.GetPoint();
            var track = Ctx.Deps.GameBoard.GetObject<BoardTrack>(gridPoint)?.Track;
            if (track != null)
            {
                if (!track.EndPointGridPoints.Contains(gridPoint))
                {
                    return;
                }

                if (track.EndPointAt(gridPoint) is TrackEnd trackEnd)
                {
                    SearchDirections.Add(trackEnd.Track.GridDirectionAt(trackEnd.GridPoint).Opposite());
                    return;
                }
            }

            if (Ctx.Deps.GameBoard.GetObject<BoardNode>(gridPoint) != null)
            {
                return;
            }

            SearchDirections.AddRange(GridDirection.AllDirections);
        }
    }
}
