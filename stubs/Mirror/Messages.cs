// Stand-in for Mirror (Mirror): the built-in network messages (their byte layout lives in the game's GeneratedNetworkCode), message ids and small enums. Own code; see README.
using System;
using UnityEngine;

namespace Mirror
{
    public interface NetworkMessage
    {
    }

    public enum SceneOperation : byte
    {
        Normal,
        LoadAdditive,
        UnloadAdditive
    }

    /// <summary>
    /// Only two of Mirror's transport error kinds are defined here. Mirror's enum also has values
    /// such as Timeout and ConnectionClosed.
    /// </summary>
    public enum TransportError : byte
    {
        DnsResolve,
        Refused
    }

    public struct TimeSnapshotMessage : NetworkMessage
    {
    }

    public struct ReadyMessage : NetworkMessage
    {
    }

    public struct NotReadyMessage : NetworkMessage
    {
    }

    public struct AddPlayerMessage : NetworkMessage
    {
    }

    public struct SceneMessage : NetworkMessage
    {
        public string sceneName;
        public SceneOperation sceneOperation;
        public bool customHandling;
    }

    public struct CommandMessage : NetworkMessage
    {
        public uint netId;
        public byte componentIndex;
        public ushort functionHash;
        public ArraySegment<byte> payload;
    }

    public struct RpcMessage : NetworkMessage
    {
        public uint netId;
        public byte componentIndex;
        public ushort functionHash;
        public ArraySegment<byte> payload;
    }

    public struct SpawnMessage : NetworkMessage
    {
        public uint netId;
        public bool isLocalPlayer;
        public bool isOwner;
        public ulong sceneId;
        public uint assetId;
        public Vector3 position;
        public Quaternion rotation;
        public Vector3 scale;
        public ArraySegment<byte> payload;
    }

    public struct ChangeOwnerMessage : NetworkMessage
    {
        public uint netId;
        public bool isOwner;
        public bool isLocalPlayer;
    }

    public struct ObjectSpawnStartedMessage : NetworkMessage
    {
    }

    public struct ObjectSpawnFinishedMessage : NetworkMessage
    {
    }

    public struct ObjectDestroyMessage : NetworkMessage
    {
        public uint netId;
    }

    public struct ObjectHideMessage : NetworkMessage
    {
        public uint netId;
    }

    public struct EntityStateMessage : NetworkMessage
    {
        public uint netId;
        public ArraySegment<byte> payload;
    }

    public struct NetworkPingMessage : NetworkMessage
    {
        public double localTime;
        public double predictedTimeAdjusted;
    }

    public struct NetworkPongMessage : NetworkMessage
    {
        public double localTime;
        public double predictionErrorUnadjusted;
        public double predictionErrorAdjusted;
    }

    public struct NetworkBehaviourSyncVar
    {
        public uint netId;
        public byte componentIndex;

        public NetworkBehaviourSyncVar(uint netId, int componentIndex)
        {
            this.netId = netId;
            this.componentIndex = (byte)componentIndex;
        }
    }

    // A message travels as its 2-byte id followed by its fields; the id is a stable hash of the type's full name.
    public static class NetworkMessageId<T> where T : struct, NetworkMessage
    {
        public static readonly ushort Id = NetworkMessages.StableHash(typeof(T).FullName);
    }

    public static class NetworkMessages
    {
        public static ushort StableHash(string text)
        {
            unchecked
            {
                int hash = 23;
                foreach (char c in text)
                {
                    hash = hash * 31 + c;
                }
                return (ushort)(hash ^ (hash >> 16));
            }
        }

        public static void Pack<T>(T message, NetworkWriter writer) where T : struct, NetworkMessage
        {
            writer.WriteUShort(NetworkMessageId<T>.Id);
            writer.Write(message);
        }
    }
}
