using Multiplayer.Commands;
using Mirror;
using UnityEngine;
using System.Threading.Tasks;
using Serilog;

namespace Multiplayer.Controllers
{
  public interface INetworkServerController
  {
    /// <summary>
    /// Together with DoOneTickStep, pauses server ticks or advances them by a single step.
    /// </summary>
    bool TicksStopped { get; set; }
    bool DoOneTickStep { get; set; }
    bool IsHost { get; }
    /// <summary>
    /// A null client connection is the default, used when no sending client is given.
    /// </summary>
    void CmdSendCommandServerRpc(CommandEnvelope commandEnvelope, NetworkConnectionToClient clientId = null);
    int GetNextPlayerNumber();

    /// <summary>
    /// Server side method. Sends whole save data to a client
    /// </summary>
    Task SendSave(NetworkConnectionToClient clientId);

    /// <summary>
    /// Server and client side
    /// Reset all networkmanager stuff
    /// </summary>
    Task MapChanged();

    void MapChangeStarted();
  }
}
