/*
 * Sells a service loco stabled in a maintenance depot. Depot and loco travel by depot name and
 * train uuid. Validate resolves the depot from the name on the receiver and checks that the
 * balance profile exists and that the loco is a service loco in that depot. Run depends on
 * Validate having set Depot, then looks up the train again and passes it to the depot's sell
 * method.
 */
using Game;
using Game.Context;
using Game.Maintenance;
using Game.Railroad;
using Game.Train;
using Mirror;
using Utils.Extensions;

namespace Multiplayer.Commands.Game
{
    [CommandName("sellServiceLoco")]
    public class SellServiceLocoCommand : AbstractCommand
    {
        public MaintenanceDepot Depot;
        public string TrainUuid;

        private string depotName;
        private string trainUuid;

        public override void NetworkSerialize(NetworkWriter writer)
        {
            // A live Depot's name wins; a received command has no Depot yet and re-sends the name
            // it read, so it can be forwarded.
            writer.WriteString(Depot?.Name ?? depotName);
            writer.WriteString(TrainUuid ?? trainUuid);
        }

        public override void NetworkDeserialize(NetworkReader reader)
        {
            depotName = reader.ReadString();
            trainUuid = reader.ReadString();
            // The uuid is copied into the public field, because Validate and Run read TrainUuid.
            TrainUuid = trainUuid;
        }

        public override bool Validate()
        {
            // On a receiver Depot is resolved here from the serialized name; a node of another
            // type casts to null and fails below.
            if (Depot == null)
            {
                Node depotNode = Ctx.Deps.NodeRepository.GetNodeByName(depotName);
                Depot = depotNode as MaintenanceDepot;
            }
            if (Depot == null || Depot.Destroyed)
            {
                return false;
            }
            if (Ctx.Deps.MaintenanceBalanceProfile == null)
            {
                return false;
            }

            Train serviceLoco = Ctx.Deps.TrainRepository.GetTrainByUuid(TrainUuid);
            if (serviceLoco == null)
            {
                return false;
            }

            if (!serviceLoco.IsServiceLoco)
            {
                return false;
            }

            // Fail gracefully if the loco is not in this depot (e.g. already sold).
            if (!Depot.StabledTrains.Contains(serviceLoco))
            {
                return false;
            }

            return true;
        }

        public override void Run()
        {
            MaintenanceBalanceProfile profile = Ctx.Deps.MaintenanceBalanceProfile;
            // The train is looked up again rather than reused from Validate, which only checked it
            // in a local variable.
            Train serviceLoco = Ctx.Deps.TrainRepository.GetTrainByUuid(TrainUuid);
            Depot.SellServiceLocoTrain(serviceLoco, profile);
        }
    }
}
