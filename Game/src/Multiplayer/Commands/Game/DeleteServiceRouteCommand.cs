/*
 * Removes a service route from a maintenance depot on every peer, identified by depot name and
 * route uuid. Validate resolves the depot from its name on receivers and rejects the command if
 * the depot is gone or destroyed, or if the route uuid is unknown. Run removes the route and
 * refreshes the open routes windows for that depot.
 */
using Game;
using Game.Context;
using Mirror;
using Context = Game.Context;

namespace Multiplayer.Commands.Game;

[CommandName("deleteServiceRoute")]
public class DeleteServiceRouteCommand : AbstractCommand
{
    public MaintenanceDepot? Depot;
    public string RouteUuid = null!;

    private string? depotName;

    public override void NetworkSerialize(NetworkWriter writer)
    {
        writer.Write(Depot?.Name ?? depotName!);
        writer.Write(RouteUuid);
    }

    public override void NetworkDeserialize(NetworkReader reader)
    {
        depotName = reader.ReadString();
        RouteUuid = reader.ReadString();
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

        return true;
    }

    public override void Run()
    {
        // The ! relies on Validate having resolved Depot from depotName on this peer.
        Depot!.RemoveRoute(RouteUuid);
        UpsertServiceRouteCommand.RefreshOpenRoutesWindows(Depot);
    }
}
