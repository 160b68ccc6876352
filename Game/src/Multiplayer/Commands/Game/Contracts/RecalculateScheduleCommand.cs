/*
 * Network command that rebuilds the schedule of a contract nobody is editing and refreshes its
 * details panel. Urban contracts have every leg's schedule emptied. Other contracts have each leg
 * recalculated by the contract controller. In both cases each leg's reward is recalculated
 * afterwards.
 */
using Game.Context;
using Game.Contract;
using Game.GameIcons.OfferedContract;
using Mirror;
using System.Linq;
using Utils.Extensions;

namespace Multiplayer.Commands.Game.Contracts;

[CommandName("recalculateSchedule")]
public class RecalculateScheduleCommand : AbstractCommand
{
    public Contract Contract;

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
        return Contract != null && !Ctx.Deps.ContractController.IsCurrentlyEdited(Contract);
    }

    public override void Run()
    {
        if (Contract.TrainType == TrainType.URBAN)
        {
            foreach (ContractLeg contractLeg in Contract.Legs)
            {
                contractLeg.Schedule.Clear();
                contractLeg.RecalculateReward();
            }
        }
        else
        {
            foreach (ContractLeg contractLeg in Contract.Legs)
            {
                Ctx.Deps.ContractController.RecalculateSchedule(contractLeg);
                contractLeg.RecalculateReward();
            }
        }
            
        // The details are reopened only for an icon of this contract that is currently
        // highlighted, so the panel shows the new schedule.
        Ctx.Deps.PlaceableController.GetPlaceablesOfType<OfferedContractIconPlaceable>()
            .SingleOrDefault(p => p.Contract == Contract && p.IsHighlighted)?.ShowDetailsUi();
    }
}
