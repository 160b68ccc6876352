/*
 * Requests a signalled path from an origin semaphore to a destination connection, optionally
 * perpetual, and replicates the request to every peer. An optional explicit route of nodes is also
 * carried. On the wire, -1 means no route, and any other count is followed by that many node
 * references. Run asks the routing controller for the path on every peer. After that, only the
 * peer that issued the command clears its selection and selects the next semaphore, so routing can
 * continue from there.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Railroad;
using Utils;
using Utils.Extensions;
using Mirror;
using static Game.Railroad.Semaphore;
using Context = Game.Context;

namespace Multiplayer.Commands.Game;

[CommandName("createPathCommand")]
public class CreatePathCommand : AbstractCommand
{
    public Semaphore Origin = null!;
    public Connection Destination = null!;
    public bool Perpetual;
    public List<Node>? Route;

    public override void NetworkSerialize(NetworkWriter writer)
    {
        writer.WriteModelObjectRef(Origin);
        writer.WriteModelObjectRef(Destination);
        writer.Write(Perpetual);

        if (Route == null)
        {
            // Writing -1 keeps a null route distinct from an empty list, which is written as count
            // 0.
            writer.Write(-1);
        }
        else
        {
            writer.Write(Route.Count);
            foreach (var node in Route)
            {
                writer.WriteModelObjectRef(node);
            }
        }
    }

    public override void NetworkDeserialize(NetworkReader reader)
    {
        Origin = reader.ReadModelObjectRef<Semaphore>()!;
        Destination = reader.ReadModelObjectRef<Connection>()!;
        Perpetual = reader.Read<bool>();

        var routeCount = reader.Read<int>();
        if (routeCount < 0)
        {
            Route = null;
        }
        else
        {
            // The initial capacity is capped by the bytes remaining, so a large count from the
            // wire cannot reserve a huge list up front; the loop still reads routeCount entries.
            Route = new List<Node>(Math.Min(routeCount, reader.Remaining));
            for (var i = 0; i < routeCount; i++)
            {
                Route.Add(reader.ReadModelObjectRef<Node>()!);
            }
        }
    }

    public override void Run()
    {
        var path = Context.Ctx.Deps.RoutingController.CreatePath(Origin, Destination, false, Perpetual);
        // Only the originating peer updates its route selection.
        if (!IsLocalCommander)
        {
            return;
        }

        Context.Ctx.Deps.RoutingController.ClearSelection();
        // When no path was created, the origin's pending next semaphore is used instead.
        var nextRouteSemaphore = path?.NextSemaphore ?? Origin.PendingRouteNextSemaphore;
        // Manual signals, and signals already auto-routing perpetually, are not offered as the
        // next route start.
        if (nextRouteSemaphore is { Type: not SemaphoreType.Manual, PerpetualAutoRouteTo: null })
        {
            Context.Ctx.Deps.RoutingController.NodeSelectedForRoute(nextRouteSemaphore);
        }
    }

    /// <summary>
    /// Looks up a cached possible path from Origin whose destination and node sequence both match
    /// exactly; returns null if Origin or Destination is missing, or if Route is null, empty or
    /// holds a null node.
    /// </summary>
    private Path? ResolveRoute()
    {
        if (Origin == null || Destination == null || Route is not { Count: > 0 } || !Route.All(global::Utils.ObjectUtils.NotNull))
        {
            return null;
        }

        // Make sure the possible paths for the origin are cached before looking up the chosen route.
        Context.Ctx.Deps.Interlocking.EnsureKeyWithSearch(Origin);
        return Context.Ctx.Deps.Interlocking.PossiblePaths[Origin].FirstOrDefault(path =>
            path.Destination == Destination && path.Route.SequenceEqual(Route));
    }

    public override string ToString()
    {
        return $"{nameof(CreatePathCommand)} semaphore={Origin.Name} destination={Destination.Name} perpetual={Perpetual} routeNodes={Route?.Count ?? 0}";
    }
}
