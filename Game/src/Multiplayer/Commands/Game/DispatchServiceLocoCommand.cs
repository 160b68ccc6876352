/*
 * Sends a stabled service loco out of a maintenance depot; both the depot and the train are
 * identified by strings on the wire. Validate resolves the depot by name. It then requires the
 * train to exist, to be a service loco and to be stabled at this depot, and the depot's outlet to
 * be free. Run looks the train up again by uuid and dispatches it.
 */
using Game;
using Game.Context;
using Game.Railroad;
using Mirror;
using Context = Game.Context;

namespace Multiplayer.Commands.Game;

[CommandName("dispatchServiceLoco")]
public class DispatchServiceLocoCommand : AbstractCommand
{
    public MaintenanceDepot? Depot;
    public string? TrainUuid;

    private string? depotName;
    private string? trainUuid;

    public override void NetworkSerialize(NetworkWriter writer)
    {
        writer.Write(Depot?.Name ?? depotName!);
        // The sender writes its public TrainUuid; the private copy is used only when that is null.
        writer.Write(TrainUuid ?? trainUuid!);
    }

    public override void NetworkDeserialize(NetworkReader reader)
    {
        depotName = reader.ReadString();
        trainUuid = reader.ReadString();
        // Both fields get the received value, so Validate and Run, which read TrainUuid, see the
        // uuid that was sent.
        TrainUuid = trainUuid;
    }

    public override bool Validate()
    {
        Depot ??= Context.Ctx.Deps.NodeRepository.GetNodeByName(depotName!) as MaintenanceDepot;
        if (Depot == null || Depot.Destroyed)
        {
            return false;
        }

        var train = Context.Ctx.Deps.TrainRepository.GetTrainByUuid(TrainUuid!);
        if (train == null)
        {
            return false;
        }

        if (!train.IsServiceLoco)
        {
            return false;
        }

        if (!Depot.StabledTrains.Contains(train))
        {
            return false;
        }

        var outlet = Depot.Outlet;
        // The outlet node must be in the Free allocation state; a missing outlet or any other
        // state rejects the dispatch.
        if (outlet == null || outlet.AllocationState != global::Game.Railroad.Node.State.Free)
        {
            return false;
        }

        return true;
    }

    public override void Run()
    {
        var train = Context.Ctx.Deps.TrainRepository.GetTrainByUuid(TrainUuid!);
        Depot!.DispatchTrain(train);
    }
}
