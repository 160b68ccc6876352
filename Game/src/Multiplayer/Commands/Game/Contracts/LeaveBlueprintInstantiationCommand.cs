/*
 * Network command that takes the commander out of blueprint instantiation and returns them to the
 * Game context. The instance is rejected if it is still offered and no other player is editing it.
 */
using Game.Context;
using Game.Contract;
using Mirror;

namespace Multiplayer.Commands.Game.Contracts;

[CommandName("leaveBlueprintInstantiation")]
public class LeaveBlueprintInstantiationCommand : AbstractCommand
{
    public override void NetworkSerialize(NetworkWriter writer)
    {
    }

    public override void NetworkDeserialize(NetworkReader reader)
    {
    }

    public override bool Validate()
    {
        return Commander != null;
    }

    public override void Run()
    {
        // The instance is looked up before InstantiatedBlueprint is cleared, because the lookup
        // needs the blueprint.
        var contract = Ctx.Deps.ContractController.CurrentlyInstantiatedInstance(Commander.InstantiatedBlueprint);
        Commander.InstantiatedBlueprint = null;
        Commander.EditedContract = null;
        if (contract.Status == ContractStatus.OFFERED && !Ctx.Deps.ContractController.IsCurrentlyEdited(contract))
        {
            Ctx.Deps.ContractController.Reject(contract);
        }
        Commander.PlayerContext = PlayerContext.Game;
    }
}
