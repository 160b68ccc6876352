/*
 * Adds a contract created by a contract office. The full saved contract and a reference to the
 * office are sent, a duplicate of a contract already held by the controller is rejected, and Run
 * passes both to the contract controller's generated-contract path.
 */
using Game.Building.Office;
using Game.Context;
using Game.Contract;
using Mirror;
using Utils.Extensions;
using System.Linq;

namespace Multiplayer.Commands.Game.Contracts;

[CommandName("addGeneratedContract")]
public class AddGeneratedContractCommand : AbstractCommand
{
    public Contract Contract;
    public ContractOffice Office;

    public override void NetworkSerialize(NetworkWriter writer)
    {
        writer.WriteSavedContract(new Contract.SavedContract(Contract));
        writer.WriteModelObjectRef(Office);
    }

    public override void NetworkDeserialize(NetworkReader reader)
    {
        Contract = reader.ReadSavedContract().Load();
        Office = reader.ReadModelObjectRef<ContractOffice>();
    }

    public override bool Validate()
    {
        // Compares against existing contracts with Equals, so a command applied both locally and
        // again from the server adds the contract only once.
        if (Ctx.Deps.ContractController.Contracts.Any(c => c.Equals(Contract))) // prevents duplicates, can happen when run locally and by server
        {
            UnityEngine.Debug.LogWarning($"Contract {Contract} not added, already exists (by uuid)");
            return false;
        }

        return true;
    }

    public override void Run()
    {
        Ctx.Deps.ContractController.AddGeneratedContract(Contract, Office);
    }
}
