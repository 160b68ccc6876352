/*
 * Network command that deletes the contract window with the given id. It passes validation only
 * while the contract controller still finds a window with that id.
 */
using Game.Context;
using Mirror;

namespace Multiplayer.Commands.Game.Contracts;

[CommandName("deleteContractWindow")]
public class DeleteContractWindowCommand : AbstractCommand
{
    public string Uuid;

    public override void NetworkSerialize(NetworkWriter writer)
    {
        writer.WriteString(Uuid);
    }

    public override void NetworkDeserialize(NetworkReader reader)
    {
        Uuid = reader.ReadString();
    }

    public override bool Validate()
    {
        return Ctx.Deps.ContractController.GetWindow(Uuid) != null;
    }

    public override void Run()
    {
        Ctx.Deps.ContractController.DeleteWindow(Uuid);
    }
}
