/*
 * Moves a contract that is on trial to the next stage by accepting its conditions. Only a contract
 * reference travels over the network. Validate lets the command through only while the contract's
 * status is TRIAL, and Run then passes the contract to the contract controller.
 */
using System.Collections.Generic;
using Game.Context;
using Game.Contract;
using Game.Hud.InGame.BottomBar.Variants;
using Game.Schedule;
using Game.Train;
using Utils.Extensions;
using Mirror;

namespace Multiplayer.Commands.Game.Contracts;

[CommandName("acceptContractConditions")]
public class AcceptContractConditionsCommand : AbstractCommand
{
    

    public Contract Contract;
    List<List<StationVisit>> schedule;

    public override void NetworkSerialize(NetworkWriter writer)
    {
        writer.WriteContractReference(Contract);
    }
    public override void NetworkDeserialize(NetworkReader reader)
    {
        Contract = reader.ReadContractReference();
    }

    public override bool Validate()
    {
        // A null or unresolved contract yields a null status, which fails this check.
        return Contract?.Status == ContractStatus.TRIAL;
    }

    public override void Run()
    {
        Ctx.Deps.ContractController.AcceptContractConditions(Contract);
    }
}
