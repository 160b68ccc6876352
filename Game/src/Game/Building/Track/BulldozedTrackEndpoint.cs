/*
 * Endpoint for bulldozing track: its topology check resets the flags so it never blocks
 * modification itself, and only caches the expanded node at the cell.
 */
using Game.Board;
using Game.Board.Build;
using Game.Context;
using Game.Railroad;
using UnityEngine;
using static Game.Board.GameBoard;

namespace Game.Building.Track
{
    public class BulldozedTrackEndpoint : TrackEndpoint
    {
        public BulldozedTrackEndpoint(GridCell gridCell)
            : base(gridCell)
        {
            EvaluateTopology();
        }

        protected override void EvaluateTopology()
        {
            IsModificationPossibleByTopology = true;
            topologyMessage = null;

            expandedNode = ExpandedNode();
        }
    }
}
