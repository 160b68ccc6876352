// Stand-in for Mirror (Mirror): the component that gives a GameObject its netId on the network and runs its NetworkBehaviours' start/stop hooks. Own code; see README.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Mirror
{
    public class NetworkIdentity : MonoBehaviour
    {
        public uint netId;
        public ulong sceneId;
        public uint assetId;
        public bool isServer;
        public bool isClient;
        public bool isLocalPlayer;
        public bool isOwned;
        public NetworkConnectionToClient connectionToClient;
        public NetworkConnection connectionToServer;

        NetworkBehaviour[] behaviours;
        byte[] lastState;

        public NetworkBehaviour[] NetworkBehaviours => behaviours ??= GetComponents<NetworkBehaviour>();

        public static NetworkIdentity Find(uint netId)
        {
            if (NetworkServer.active && NetworkServer.spawned.TryGetValue(netId, out NetworkIdentity identity))
            {
                return identity;
            }
            return NetworkClient.spawned.TryGetValue(netId, out identity) ? identity : null;
        }

        // A scene object is known on both sides by the same id: a stable hash of its place in the hierarchy.
        internal ulong SceneKey()
        {
            // Mirror sets sceneId in the editor. Here an unset one is computed on first use from
            // the names on the path up the hierarchy, so objects with the same path get the same
            // id. A hash of zero becomes 1, because zero means unset.
            if (sceneId != 0)
            {
                return sceneId;
            }
            string path = name;
            for (Transform t = transform.parent; t != null; t = t.parent)
            {
                path = t.name + "/" + path;
            }
            ulong hash = 14695981039346656037UL;
            foreach (char c in path)
            {
                hash = (hash ^ c) * 1099511628211UL;
            }
            sceneId = hash == 0 ? 1 : hash;
            return sceneId;
        }

        // each behaviour's state goes with its byte length, so one behaviour can't shift another's bytes
        internal void SerializeAll(NetworkWriter writer, bool initialState)
        {
            foreach (NetworkBehaviour behaviour in NetworkBehaviours)
            {
                using NetworkWriterPooled part = NetworkWriterPool.Get();
                behaviour.OnSerialize(part, initialState);
                writer.WriteArraySegmentAndSize(part.ToArraySegment());
            }
        }

        internal void DeserializeAll(NetworkReader reader, bool initialState)
        {
            foreach (NetworkBehaviour behaviour in NetworkBehaviours)
            {
                ArraySegment<byte> part = reader.ReadArraySegmentAndSize();
                using NetworkReaderPooled partReader = NetworkReaderPool.Get(part);
                behaviour.OnDeserialize(partReader, initialState);
            }
        }

        // the state as bytes when it changed since the last call, else null
        internal byte[] ChangedState()
        {
            using NetworkWriterPooled writer = NetworkWriterPool.Get();
            // Mirror tracks changes with dirty bits. Here the whole state is serialized on each
            // call and compared byte for byte with the last result, which ResetState clears.
            SerializeAll(writer, false);
            byte[] state = writer.ToArray();
            if (lastState != null && state.AsSpan().SequenceEqual(lastState))
            {
                return null;
            }
            lastState = state;
            return state;
        }

        internal void CaptureSyncVars()
        {
            foreach (NetworkBehaviour behaviour in NetworkBehaviours)
            {
                behaviour.CaptureSyncVars();
            }
        }

        internal void RunHostHooks()
        {
            foreach (NetworkBehaviour behaviour in NetworkBehaviours)
            {
                behaviour.RunHostHooks();
            }
        }

        internal void StartServer()
        {
            isServer = true;
            foreach (NetworkBehaviour behaviour in NetworkBehaviours)
            {
                behaviour.OnStartServer();
            }
        }

        internal void StopServer()
        {
            foreach (NetworkBehaviour behaviour in NetworkBehaviours)
            {
                behaviour.OnStopServer();
            }
            isServer = false;
        }

        internal void StartClient()
        {
            isClient = true;
            foreach (NetworkBehaviour behaviour in NetworkBehaviours)
            {
                behaviour.OnStartClient();
            }
            if (isLocalPlayer)
            {
                foreach (NetworkBehaviour behaviour in NetworkBehaviours)
                {
                    behaviour.OnStartLocalPlayer();
                }
            }
        }

        internal void StopClient()
        {
            if (isLocalPlayer)
            {
                foreach (NetworkBehaviour behaviour in NetworkBehaviours)
                {
                    behaviour.OnStopLocalPlayer();
                }
            }
            foreach (NetworkBehaviour behaviour in NetworkBehaviours)
            {
                behaviour.OnStopClient();
            }
            isClient = false;
        }

        internal void ResetState()
        {
            netId = 0;
            isServer = false;
            isClient = false;
            isLocalPlayer = false;
            isOwned = false;
            connectionToClient = null;
            connectionToServer = null;
            lastState = null;
        }
    }
}
