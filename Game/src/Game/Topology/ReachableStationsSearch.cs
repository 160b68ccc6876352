/*
 * Builds a graph of the stations reachable from one origin by running the base connector search
 * from both end points of every origin track. ExploreFrom is a coroutine: it first sets the shared
 * from field that ProcessDestinationReached reads. It reports progress after each search and waits
 * for the end of the frame whenever the controller reports IsEnoughForFrame. Each reached
 * destination adds an edge from the origin into the single Result graph, so results collect across
 * all the searches.
 */
using System;
using System.Collections.Generic;
using Game.Board;
using Game.Board.Build;
using Game.Controller;
using Game.Railroad;
using UnityEngine;

namespace Game.Topology {
    public class ReachableStationsSearch : TopologySearch<TopologyGraph<Station>> {
        
        public TopologyGraph<Station> Result { get; }
        protected override bool TerminateOnFirstDestination => false;
        protected override int SearchLimit => Int32.MaxValue;
        
        private Station from;
        
        private AbstractController controller => Context.Ctx.Deps.TopologyRepository as AbstractController;
        
        public ReachableStationsSearch() {
            Result = new TopologyGraph<Station>();
        }
        
        public System.Collections.IEnumerator ExploreFrom(Station origin, Action onProgressChanged) {
            from = origin;
            foreach (var track in origin.Tracks.Values) {
                // Passing the origin as excluded keeps its own platforms from counting as
                // destinations.
                SearchConnector(
                    new TopologySearchEndpoint(track.EndPoints[0].GridPoint), 
                    visitedCell => IsDestinationPlatform(visitedCell, origin)
                );
                onProgressChanged();
                if (controller.IsEnoughForFrame) yield return new WaitForEndOfFrame();
                
                SearchConnector(
                    new TopologySearchEndpoint(track.EndPoints[1].GridPoint), 
                    visitedCell => IsDestinationPlatform(visitedCell, origin)
                );
                onProgressChanged();
                if (controller.IsEnoughForFrame) yield return new WaitForEndOfFrame();
            }
        }

        protected override bool IsTraversingPossible(GridCell gridCell) {
            return true;
        }
        
        protected override TopologyGraph<Station> ProcessDestinationReached(TopologyGraph<Station> a, GameGrid.DirectionalVisitedCell destination) {
            var content = GetNodesAt(destination.GridCell.GetPoint());
            
            foreach (var platform in content.Platforms) {
                var destinationStation = platform.Station;
                // A cell can hold platforms of several stations; only the origin's own are
                // skipped, so no self-loop is added.
                if (destinationStation == from) continue;
                var fromNode = Result.CreateNodeIfAbsent(from);
                var destinationNode = Result.CreateNodeIfAbsent(destinationStation);
                // Grid distances are divided by ten, so 250 becomes 25. AddConnection keeps only
                // the shortest edge between two stations.
                fromNode.AddConnection(destinationNode, destination.Distance / 10f, 
                    destination.PrebuiltDistance / 10f);
            }
            return Result;
        }
    }
}
