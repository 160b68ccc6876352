/*
 * Decides whether a maintenance depot entry can go on the current grid point, then builds it.
 * Placement is allowed with no track, or with exactly one track that has an end on that point.
 * Auto blocks, walls and demolition work sites block placement. Building on a track end first
 * detaches that end, then creates the depot in empty space, then connects the new entry to the
 * same track. The grid cell cached during topology evaluation is the one used for placement, so
 * evaluation has to run before a build.
 */
#nullable enable

using System;
using System.Linq;
using Game.Board.Build;
using Game.Railroad;
using UnityEngine;

namespace Game.Building.MaintenanceDepot {
    using Track = Game.Railroad.Track;

    public class MaintenanceDepotBuilder : PointBuilder<Game.MaintenanceDepotEntry, Board.BoardMaintenanceDepotEntry, MaintenanceDepotItem> {
        private GridCell? gridCell;

        protected override int MinTracks => 0;

        protected override int MaxTracks => 1;

        protected override int MinTrackEnds => 0;

        protected override int MaxTrackEnds => 1;

        protected override System.Predicate<System.Collections.Generic.IList<Track>>? NecessaryTrackLayoutCondition {
            get {
                return tracks => {
                    // With no tracks the layout is accepted. Otherwise it passes only when a
                    // single non-null track has an end point lying on this grid point.
                    if (tracks.Count != 0) {
                        var track = tracks.SingleOrDefault();
                        if (track == null) {
                            return false;
                        }
                        return track.EndPoints.Any(point => point != null && point.GridPoint == this.GridPoint);
                    }
                    return true;
                };
            }
        }

        protected override System.Predicate<Node>? AlternativeSufficientCondition => null;

        protected override void EvaluatePointTopology(out bool canBuild, out Utils.CachedLocalizedString? buildingMessage) {
            canBuild = false;
            // Cached here and read later by BuildInEmptySpace, so the depot is placed at the point
            // evaluated most recently.
            this.gridCell = Deps.GameGrid.GetGridCell(this.GridPoint);
            // An auto block or a wall on this point makes it unusable, and both cases give the
            // same message.
            if (this.GetBoardNode<Board.BoardAutoBlock>() != null) {
                buildingMessage = this.LsPointImpossible;
                return;
            }
            if (Deps.WallRepository.ContainsWallAt(this.GridPoint)) {
                buildingMessage = this.LsPointImpossible;
                return;
            }
            buildingMessage = null;
            canBuild = true;
        }

        protected override void EvaluateAllocationState(out bool canBuild, out Utils.CachedLocalizedString? buildingMessage) {
            // A demolition work site is rejected as an allocation state rather than a topology
            // problem, so the unsuitable-allocation message is shown.
            if (ConstructionGate.IsDemolitionWorkSite(this.GridPoint)) {
                canBuild = false;
                buildingMessage = this.UnsuitableAllocationStateMessage;
                return;
            }
            canBuild = true;
            buildingMessage = null;
        }

        protected override Game.Railroad.Node? GetExpandedNode() {
            // The end point of a board track at this grid point, or null when there is no such
            // track or end.
            var track = this.GetBoardNode<Board.BoardTrack>()?.Track;
            return track?.EndPointAt(this.GridPoint);
        }

        /// <summary>
        /// The default of int? is null, so nothing is paid directly. The purchase is expressed as
        /// one depot item in ItemsToBuy instead.
        /// </summary>
        public override int? AmountToPay => default;

        public override Tuple<IBuildingItem, int>? ItemsToBuy =>
            new(this.GetBuildingItem(), 1);

        public override Tuple<IBuildingItem, int>? ItemsToRefund => null;

        protected override Game.MaintenanceDepotEntry BuildInEmptySpace() {
            Debug.LogFormat("Placing maintenance depot: {0}", this.gridCell.GetPoint());
            var depotEntry = GameBoard.CreateMaintenanceDepot(this.gridCell.GetPoint());
            Deps.ConstructionController.SetBuiltFromInventory(depotEntry.MaintenanceDepot);
            return depotEntry;
        }

        protected override MaintenanceDepotEntry BuildOnTrackEnd(TrackEnd trackEnd) {
            Track track = trackEnd.Track;
            // The track end is removed from the track at this point and from the board before the
            // depot exists. Reconnecting afterwards puts the new entry where that end was.
            Node.RemoveTrackEnd(track, this.GridPoint);
            this.GameGrid.GameBoard.RemoveTrackEnd(trackEnd);
            MaintenanceDepotEntry depotEntry = this.BuildInEmptySpace();
            Node.Connect(depotEntry, track);
            return depotEntry;
        }
    }
}
