using System.Collections.Generic;
using Multiplayer.Commands;
using Mirror;
using UnityEngine;

namespace Multiplayer.Controllers
{
  /// <summary>
  /// Client-side entry points for commands, the simulation tick and incoming save data.
  /// </summary>
  public interface INetworkClientController
  {
    void RecvSendCommandClientRpc(CommandEnvelope envelope);

    /// <summary>
    /// Simulation tick, a long so it does not overflow in long sessions.
    /// </summary>
    long SimulationTick { get; }

    void IncreaseSimulationTick();

    bool IsMultiplayer();

    void RecvSendCommandTargetClientRpc(NetworkConnection target, CommandEnvelope envelope);

    /// <summary>
    /// Client side function. Receives one of fragments of full save data.
    /// </summary>
    /// <param name="fragmentIdx">Fragment index</param>
    /// <param name="fragmentsCount">Fragments count</param>
    /// <param name="saveDataFragment">Fragment byte content.</param>
    void GameStateFragmentReceived(
      byte[] saveDataFragment,
      Dictionary<RailRoutePlayer, string> editedContracts,
      Dictionary<RailRoutePlayer, string> instantiatedBlueprints,
      string transferId, int fragmentIdx, int fragmentsCount, long tick);

    void StopNetworkSimulation();
    void RestartServerSimulation();
  }
}
