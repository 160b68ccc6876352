/*
 * Single entry point for sending a command.
 */
using Multiplayer.Commands;

namespace Multiplayer.Controllers
{
  public interface ICommandController
  {
    void SendCommand(ICommand command);
  }
}
