/*
 * Writes an object to a Mirror NetworkWriter and reads it back from a NetworkReader, so both
 * methods must handle the same fields in the same order.
 */
using Mirror;

namespace Multiplayer
{
  public interface INetworkSerializable
  {
    void NetworkSerialize(NetworkWriter writer);

    void NetworkDeserialize(NetworkReader reader);
  }
}
