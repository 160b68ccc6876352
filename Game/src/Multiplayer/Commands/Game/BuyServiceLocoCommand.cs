/*
 * Buys a service locomotive at a maintenance depot as a replicated command. The sender writes the
 * depot's name, the new train's uuid and a reporting number. Receivers read the name back, and
 * Validate resolves it to the depot, so every peer builds a loco with the same identity. Validate
 * checks that the depot exists, is operational, has a balance profile and a free slot, and that
 * either the free allowance or the wallet covers the price. Run then buys the loco and, if the
 * purchase was free and succeeded, spends one use of the allowance.
 */
using System;
using Game;
using Game.Context;
using Mirror;
using Context = Game.Context;

namespace Multiplayer.Commands.Game;

[CommandName("buyServiceLoco")]
public class BuyServiceLocoCommand : AbstractCommand
{
    public MaintenanceDepot? Depot;
    /// <summary>
    /// The uuid is generated once, when the command object is created, and is carried over the wire
    /// so the loco gets the same id on each peer.
    /// </summary>
    public string TrainUuid = Guid.NewGuid().ToString();
    public string? ReportingNumber;

    /// <summary>
    /// Holds the depot name read from the network until Validate turns it into Depot; the sending
    /// side writes Depot's own name instead.
    /// </summary>
    private string? depotName;

    public override void NetworkSerialize(NetworkWriter writer)
    {
        // Pre-assign before sending so every peer shows this reporting number.
        ReportingNumber ??= MaintenanceDepot.GenerateServiceLocoReportingNumber();

        writer.Write(Depot?.Name ?? depotName!);
        writer.Write(TrainUuid);
        writer.Write(ReportingNumber);
    }

    public override void NetworkDeserialize(NetworkReader reader)
    {
        depotName = reader.ReadString();
        TrainUuid = reader.ReadString();
        ReportingNumber = reader.ReadString();
    }

    public override bool Validate()
    {
        // The ??= keeps a Depot already set by the sender and looks the depot up by name only on
        // peers that deserialized the command.
        Depot ??= Context.Ctx.Deps.NodeRepository.GetNodeByName(depotName!) as MaintenanceDepot;
        if (Depot == null || Depot.Destroyed)
        {
            return false;
        }

        if (!global::Game.Building.ConstructionGate.IsOperational(Depot))
        {
            return false;
        }

        var profile = Context.Ctx.Deps.MaintenanceBalanceProfile;
        if (profile == null)
        {
            return false;
        }

        if (Depot.AvailableSlots <= 0)
        {
            return false;
        }

        // While any free allowance remains, the price is never checked, so the purchase validates
        // even if the wallet cannot afford it.
        if (FreeServiceLocoAllowanceRemaining() > 0)
        {
            return true;
        }

        var price = new global::Game.Score.Wallet.BalanceChange(
            -global::Game.Maintenance.LocoUpkeepCalculator.GetLocoPurchasePrice(MaintenanceDepot.GetGlobalServiceLocoCount(), profile));
        if (!Context.Ctx.Deps.GameControllers.Wallet.CanAfford(price))
        {
            return false;
        }

        return true;
    }

    public override void Run()
    {
        // Fill in the reporting number if it was not pre-assigned.
        ReportingNumber ??= MaintenanceDepot.GenerateServiceLocoReportingNumber();

        var profile = Context.Ctx.Deps.MaintenanceBalanceProfile;
        // The free flag is captured before buying, and the allowance is decremented only when
        // BuyLocomotive returns non-null, so a failed purchase does not use it up.
        var free = FreeServiceLocoAllowanceRemaining() > 0;

        if (Depot.BuyLocomotive(profile!, TrainUuid, ReportingNumber!, free) != null && free)
        {
            // Consume one use of the free purchase allowance.
            var settings = Context.Ctx.Deps.LevelController?.StartSettings;
            // The pattern re-checks that the allowance is above zero, so the decrement cannot take
            // it below zero.
            if (settings is { FreeServiceLocoAllowance: > 0 })
            {
                settings.FreeServiceLocoAllowance--;
            }
        }
    }

    // How many free service-loco purchases remain (0 when there are no start settings).
    private static int FreeServiceLocoAllowanceRemaining() =>
        Context.Ctx.Deps.LevelController?.StartSettings?.FreeServiceLocoAllowance ?? 0;
}
