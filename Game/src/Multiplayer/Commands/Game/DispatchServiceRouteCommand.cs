/*
 * Starts a stabled service loco on one of a depot's saved service routes, replicated by depot
 * name, route uuid and train uuid. Validate resolves the depot, then checks in order that the
 * route exists, that the train is a service loco stabled at this depot, and that the outlet is
 * free. It also checks that the route resolves successfully and that ServiceAutomation research is
 * done. Run fetches the route and train again and passes them to the service route controller's
 * replicated dispatch.
 */
using Game;
using Game.Context;
using Game.Maintenance.Routes;
using Game.Railroad;
using Mirror;
using Context = Game.Context;

namespace Multiplayer.Commands.Game;

[CommandName("dispatchServiceRoute")]
public class DispatchServiceRouteCommand : AbstractCommand
{
    public MaintenanceDepot? Depot;
    public string RouteUuid = null!;
    public string TrainUuid = null!;

    private string? depotName;

    public override void NetworkSerialize(NetworkWriter writer)
    {
        writer.Write(Depot?.Name ?? depotName!);
        writer.Write(RouteUuid);
        writer.Write(TrainUuid);
    }

    public override void NetworkDeserialize(NetworkReader reader)
    {
        depotName = reader.ReadString();
        RouteUuid = reader.ReadString();
        TrainUuid = reader.ReadString();
    }

    public override bool Validate()
    {
        Depot ??= Context.Ctx.Deps.NodeRepository.GetNodeByName(depotName!) as MaintenanceDepot;
        if (Depot == null || Depot.Destroyed)
        {
            return false;
        }

        var route = Depot.GetRoute(RouteUuid);
        if (route == null)
        {
            return false;
        }

        var train = Context.Ctx.Deps.TrainRepository.GetTrainByUuid(TrainUuid);
        if (train == null || !train.IsServiceLoco)
        {
            return false;
        }

        if (!Depot.StabledTrains.Contains(train))
        {
            return false;
        }

        var outlet = Depot.Outlet;
        if (outlet == null || outlet.AllocationState != global::Game.Railroad.Node.State.Free)
        {
            return false;
        }

        // The route must still resolve successfully when the command arrives; if it does not, the
        // command is rejected before anything is dispatched.
        if (!route.Resolve().Success)
        {
            return false;
        }

        var researchController = Context.Ctx.Deps.ResearchController;
        // If there is no research controller, the research requirement is skipped and the dispatch
        // is allowed.
        if (researchController != null &&
            !researchController.HasResearched(ResearchController.Research.ServiceAutomation))
        {
            return false;
        }

        return true;
    }

    public override void Run()
    {
        // Run expects the checks in Validate to have passed, so the route and train lookups are
        // forced with !.
        var route = Depot!.GetRoute(RouteUuid)!;
        var train = Context.Ctx.Deps.TrainRepository.GetTrainByUuid(TrainUuid);

        Context.Ctx.Deps.ServiceRouteController.ExecuteReplicatedDispatch(Depot, route, train!);
    }
}
