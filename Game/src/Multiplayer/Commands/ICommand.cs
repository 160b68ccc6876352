/*
 * A network-serializable command that carries its commanding player and offers Validate, Run and
 * Negative.
 */
using Mirror;

namespace Multiplayer.Commands
{
  public interface ICommand : INetworkSerializable
  {
    RailRoutePlayer Commander { get; set; }

    bool Validate();

    void Run();

    void Negative();
  }
}
