/*
 * Demolishes a maintenance depot entry together with its depot. Before removal, each service loco
 * parked in the depot has its occupied nodes released and is removed from the train repository,
 * with a wallet refund when a balance profile exists and the refund is positive. The stabled-train
 * list is then cleared, and the depot, its entry and their connections are removed.
 */
#nullable enable

using Game.Board;

namespace Game.Building.MaintenanceDepot {
    public class MaintenanceDepotBulldozer : PointBulldozer<BoardMaintenanceDepotEntry, MaintenanceDepotItem> {
        protected override void PerformBulldozing() {
            BoardMaintenanceDepotEntry boardEntry = this.GetOwnBoardObject();

            var depot = boardEntry.DepotEntry?.MaintenanceDepot;
            if (depot != null) {
                var profile = Deps.MaintenanceBalanceProfile;
                // Refunds are priced from the global service loco count, counting down by one per
                // removed loco. With 5 service locos in total and 2 parked here, the first loco is
                // refunded for index 5 and the second for index 4. The index decreases even when
                // no profile exists.
                int serviceLocoIndex = Game.MaintenanceDepot.GetGlobalServiceLocoCount();
                foreach (var train in depot.GetParkedServiceLocos()) {
                    if (profile != null) {
                        int refund = Game.Maintenance.LocoUpkeepCalculator.GetLocoRefund(serviceLocoIndex, profile);
                        if (refund > 0) {
                            Deps.GameControllers.Wallet.UpdateWallet(new(refund));
                        }
                    }
                    serviceLocoIndex--;
                    train.ClearOccupiedNodes();
                    Deps.TrainRepository.Remove(train);
                }
                depot.StabledTrains.Clear();
            }

            this.RemoveConnectionWithEntryPoints<Game.MaintenanceDepot, Game.MaintenanceDepotEntry>(
                _ => boardEntry.DepotEntry,
                _ => Deps.GameBoard.RemoveMaintenanceDepot(boardEntry.DepotEntry!.MaintenanceDepot),
                _ => Deps.GameBoard.RemoveMaintenanceDepotEntry(boardEntry.DepotEntry!)
            );
        }
    }
}
