/*
 * Exposes the single client connection that a command is addressed to.
 */
using Mirror;

namespace Multiplayer.Commands
{
  public interface ITargetCommand
  {
    NetworkConnectionToClient Target { get; }
  }
}
