/*
 * Handles a player accepting an offered contract, on the local machine and across the network. On
 * the wire the contract goes as a reference, then the prototype id array, then one list of saved
 * station visits for each leg in leg order. Deserialize resolves the contract first and reads one
 * visit list per leg, so both ends must agree on the leg count. Validate checks those lists
 * against the legs, Run copies them onto the legs before accepting, and the local commander then
 * gets a bottom bar for placing the first leg's train.
 */
using System.Collections.Generic;
using System.Linq;
using Game.Context;
using Game.Contract;
using Game.Hud.InGame.BottomBar.Variants;
using Game.Schedule;
using Game.Train;
using Utils.Extensions;
using Mirror;

namespace Multiplayer.Commands.Game.Contracts;

[CommandName("acceptContract")]
public class AcceptContractCommand : AbstractCommand
{
    

    /// <summary>
    /// Sent as a reference, so the receiver must already hold this contract, and its Legs decide
    /// how many visit lists are read.
    /// </summary>
    public Contract Contract;
    string[] prototypeUuids;
    /// <summary>
    /// One visit list per leg, in leg order. It is filled only by NetworkDeserialize, so when the
    /// command runs without a network round trip it stays null and Run keeps the legs' current
    /// schedules.
    /// </summary>
    List<List<StationVisit>> schedule;

    public override void NetworkSerialize(NetworkWriter writer)
    {
        writer.WriteContractReference(Contract);
        writer.WriteArray(prototypeUuids);
        // Writes one entry per leg so that the reader's per-leg loop reads exactly that many
        // lists.
        foreach (var leg in Contract.Legs)
        {
            writer.WriteSavedStationVisits(leg.Schedule.Select(v => new StationVisit.SavedStationVisit(v)).ToList());
        }
    }
    public override void NetworkDeserialize(NetworkReader reader)
    {
        Contract = reader.ReadContractReference();
        prototypeUuids = reader.ReadArray<string>();
        schedule = [];
        // If the reference cannot be resolved, schedule stays empty and Validate rejects the
        // command, because a null contract never has OFFERED status.
        if (Contract == null) return;
        foreach (var leg in Contract.Legs)
        {
            schedule.Add(reader.ReadSavedStationVisits().Select(v => v.Load()).ToList());
        }
    }

    public override bool Validate()
    {
        // A schedule count that differs from the leg count would put lists on the wrong legs or
        // overrun in Run.
        if (Contract != null && schedule != null && schedule.Count != Contract.Legs.Count)
        {
            return false;
        }
        return Contract?.Status == ContractStatus.OFFERED;
    }

    public override void Run()
    {
        if (schedule != null)
        {
            // Each leg's schedule is replaced, not merged, and its reward is recalculated from the
            // new visits.
            for (int i = 0; i < Contract.Legs.Count; i++)
            {
                var leg = Contract.Legs[i];
                leg.Schedule.Clear();
                leg.Schedule.AddRange(schedule[i]);
                leg.RecalculateReward();
            }
        }

        if (prototypeUuids == null) prototypeUuids = new string[Contract.Legs.Count];

        Ctx.Deps.ContractController.AcceptContract(Contract);
        if (Ctx.Deps.NetworkClientController.IsMultiplayer())
        {
            // Remove contract from editing
            Commander.EditedContract = null;
        }

        // First() throws on a contract with no legs.
        var startingTrainPrototype = Contract.Legs.First().Prototype;
        if (IsLocalCommander && startingTrainPrototype != null)
        {
            Ctx.Deps.UI.BottomBarController.ShowBottomBar(new TrainBottomBarPlaceable(startingTrainPrototype));
        }
    }
}
