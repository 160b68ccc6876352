/*
 * Manages the network session. It selects a Mirror Transport either by type or from a connection
 * string, connects, stops the client and kicks players. It keeps a read-only player list with
 * lookup by net id, and receives a callback when each player connects or disconnects.
 */
using System.Collections.Generic;
using Mirror;

namespace Multiplayer
{
  public interface IRailRouteNetworkManager
  {
    void SetTransport<T>() where T : Transport;

    bool SetTransportFor(string connectTo);

    void ConnectTo(string connectTo);

    void KickPlayer(RailRoutePlayer item);

    void StopClient();

    IReadOnlyList<RailRoutePlayer> Players { get; }

    RailRoutePlayer GetPlayer(long netId);

    void OnPlayerConnected(RailRoutePlayer railRoutePlayer);

    void OnPlayerDisconnected(RailRoutePlayer railRoutePlayer);
  }
}
