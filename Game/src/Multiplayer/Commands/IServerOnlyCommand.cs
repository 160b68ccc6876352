using Mirror;

namespace Multiplayer.Commands
{
  /// <summary>
  /// For commands executed only on the server, with the sending connection passed in.
  /// </summary>
  public interface IServerOnlyCommand
  {
    /// <summary>
    /// Executes the command on server side.
    /// </summary>
    /// <param name="sender">Network sender</param>
    void RunOnServer(NetworkConnectionToClient sender);
  }
}
