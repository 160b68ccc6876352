/*
 * Sends a game command: in multiplayer it is wrapped in an envelope and sent to the server through
 * the network server controller; otherwise it is validated and run locally.
 */
using System;
using Game;
using Game.Controller;
using Multiplayer.Commands;
using Mirror;
using Context = Game.Context;

namespace Multiplayer.Controllers
{
    public class CommandController : AbstractController, ICommandController
    {
        
        public void SendCommand(ICommand command)
        {
            if (Context.Ctx.Deps.NetworkClientController.IsMultiplayer())
            {
                // Each envelope carries the sending client's identity and a fresh GUID string as
                // its id.
                Context.Ctx.Deps.NetworkServerController.CmdSendCommandServerRpc(new CommandEnvelope
                {
                    Command = command,
                    Sender = NetworkClient.connection.identity,
                    Id = Guid.NewGuid().ToString()
                });
            }
            else
            {
                if (command.Validate())
                {
                    command.Run();
                }
            }
        }
    }
}
