/*
 * Returns the station of the first grid cell holding any platform that the base connector search
 * reaches from a grid point. The search limit is fixed at construction.
 */
using System.Linq;
using Game.Board;
using Game.Board.Build;
using Game.Railroad;
using UnityEngine;

namespace Game.Topology {
    public class NearestStationsSearch : TopologySearch<Station> {
        protected override bool TerminateOnFirstDestination => true;
        protected override int SearchLimit { get; }

        public NearestStationsSearch(int searchLimit) {
            this.SearchLimit = searchLimit;
        }
        
        public Station SearchFrom(Vector2 gridPoint) {
            return SearchConnector(
                new TopologySearchEndpoint(gridPoint), 
                visitedCell => IsDestinationPlatform(visitedCell, null)
            );
        }
        
        protected override bool IsTraversingPossible(GridCell gridCell) {
            return true;
        }
        
        protected override Station ProcessDestinationReached(Station a, GameGrid.DirectionalVisitedCell destination) {
            var content = GetNodesAt(destination.GridCell.GetPoint());
            // The accumulator argument is ignored, and a cell with several platforms yields the
            // station of the first one listed.
            return content.Platforms.First().Station;
        }
        
    }
}
