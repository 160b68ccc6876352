/*
 * Network command that rejects a contract through the contract controller.
 */
using Game.Context;
using Game.Contract;
using Mirror;
using Utils.Extensions;

namespace Multiplayer.Commands.Game.Contracts;

[CommandName("rejectContract")]
public class RejectContractCommand : AbstractCommand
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
        // A null or non-rejectable contract fails. For a rejectable contract, the controller's
        // optional rejection constraint decides, and with no constraint set the rejection is
        // allowed.
        return Contract?.IsRejectable ?? false
            ? Ctx.Deps.ContractController.ContractRejectionConstraint?.Invoke(Contract) ?? true
            : false;
    }

    public override void Run()
    {
        Ctx.Deps.ContractController.Reject(Contract);
    }
}
