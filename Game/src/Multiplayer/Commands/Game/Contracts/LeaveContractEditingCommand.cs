/*
 * Network command that ends a player's contract editing by clearing their edited contract and
 * returning them to the Game context. The contract itself is not changed.
 */
using Game.Context;
using Mirror;

namespace Multiplayer.Commands.Game.Contracts;

[CommandName("leaveContractEditing")]
public class LeaveContractEditingCommand : AbstractCommand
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
        Commander.EditedContract = null;
        Commander.PlayerContext = PlayerContext.Game;
    }
}
