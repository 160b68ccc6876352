/*
 * A rail node that marks a maintenance depot's single connection point and reports trains passing
 * through it to that depot. It has zero length, takes one connection, and ends both routing and
 * breadth-first searches. The entry and exit callbacks read the train's head to tell direction.
 * After entering, a head that is not the depot means the train has come out. After exiting, a head
 * that is the depot means the train has gone in. Saving stores the depot by node name, and the
 * first link pass restores it.
 */
using Game.Board;
using Game.Building;
using Game.Railroad;
using Game.Train;
using UnityEngine;

namespace Game
{
    public class MaintenanceDepotEntry : Point
    {
        /// <summary>
        /// Depot served by this entry. It stays null when loading cannot resolve the saved
        /// reference.
        /// </summary>
        public MaintenanceDepot MaintenanceDepot;

        public override EMaxConnectionsCount MaxConnectionsCount => EMaxConnectionsCount.One;

        public override float Length => 0;

        public BoardMaintenanceDepotEntry BoardMaintenanceDepotEntry => (BoardMaintenanceDepotEntry) BoardNode;

        public MaintenanceDepotEntry(Vector2 gridPoint) : base(gridPoint) { }
        public MaintenanceDepotEntry(Vector2 gridPoint, BoardMaintenanceDepotEntry boardEntry, MaintenanceDepot depot) : this(gridPoint)
        {
            BoardNode = boardEntry;
            MaintenanceDepot = depot;
        }

        public override string GetNamePrefix() => "Maintenance Depot";

        public override ISavedRailNetworkData GetSavedRailNetworkData()
        {
            return new SavedRailNetworkData(this);
        }

        public override bool IsDestinationForRouting(Game.Railroad.Connection incomingConnection)
        {
            return true;
        }

        public override bool IsBfsTerminal(Game.Railroad.Connection incomingConnection)
        {
            return true;
        }

        public override void AfterTrainEntered(Train.Train train)
        {
            base.AfterTrainEntered(train);

            if (train.Head is MaintenanceDepot)
                return;

            MaintenanceDepot?.TrainDeparted(train);
        }

        public override void AfterTrainExited(Train.Train train)
        {
            base.AfterTrainExited(train);

            if (train.Head is not Game.MaintenanceDepot)
                return;

            MaintenanceDepot?.TrainArrived(train);
        }

        [System.Serializable]
        public class SavedRailNetworkData : SavedRailNetworkData<MaintenanceDepotEntry>
        {
            private Game.Railroad.SavedNodeNameReference maintenanceDepot;

            private SavedRailNetworkData()
            {
            }

            public SavedRailNetworkData(MaintenanceDepotEntry entry) : base(entry)
            {
                maintenanceDepot = new(entry.MaintenanceDepot);
            }

            public override Node Create()
            {
                // Builds the node from its grid point alone; LinkPass1 restores the depot link
                // afterwards.
                return new MaintenanceDepotEntry(gridPoint);
            }

            public override void LinkPass1(MaintenanceDepotEntry entry)
            {
                base.LinkPass1(entry);
                entry.MaintenanceDepot = maintenanceDepot.GetNode() as MaintenanceDepot;
                // A missing depot is only logged. The entry stays in the network, and its train
                // callbacks then do nothing.
                if (entry.MaintenanceDepot == null)
                    Debug.LogWarning($"Orphaned MaintenanceDepotEntry at {gridPoint}");
            }
        }
    }
}
