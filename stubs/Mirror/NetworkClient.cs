// Stand-in for Mirror (Mirror): the client side: the connection to the server (or the host's in-process one), message handlers, spawned objects by netId, ready and add-player. Own code; see README.
using System;
using System.Collections.Generic;
using System.Linq;
using Mirror.RemoteCalls;
using UnityEngine;

namespace Mirror
{
    public static class NetworkClient
    {
        public static bool active;
        public static bool isConnected;
        public static bool isHostClient;
        public static bool ready;
        public static NetworkConnectionToServer connection;
        public static NetworkIdentity localPlayer;
        public static readonly Dictionary<uint, NetworkIdentity> spawned = new Dictionary<uint, NetworkIdentity>();
        public static readonly Dictionary<uint, GameObject> prefabs = new Dictionary<uint, GameObject>();
        public static Action OnConnectedEvent;
        public static Action OnDisconnectedEvent;
        public static Action<TransportError, string> OnErrorEvent;

        static readonly Dictionary<ushort, Action<NetworkReader>> handlers = new Dictionary<ushort, Action<NetworkReader>>();

        static void RegisterDefaultHandlers()
        {
            NetworkInit.Ensure();
            handlers.Clear();
            // The spawn-started and spawn-finished messages do nothing here, and each spawn runs
            // StartClient as soon as it arrives. Mirror holds back the start hooks until the
            // finished message and then runs them for every spawned object.
            RegisterHandler<ObjectSpawnStartedMessage>(message => { });
            RegisterHandler<ObjectSpawnFinishedMessage>(message => { });
            RegisterHandler<SpawnMessage>(OnSpawn);
            RegisterHandler<ObjectDestroyMessage>(message => OnDestroyMessage(message.netId));
            RegisterHandler<ObjectHideMessage>(message => OnDestroyMessage(message.netId));
            RegisterHandler<EntityStateMessage>(OnEntityState);
            RegisterHandler<RpcMessage>(OnRpc);
            RegisterHandler<ChangeOwnerMessage>(OnChangeOwner);
        }

        public static void RegisterHandler<T>(Action<T> handler) where T : struct, NetworkMessage
        {
            handlers[NetworkMessageId<T>.Id] = reader => handler(reader.Read<T>());
        }

        public static void RegisterPrefab(GameObject prefab)
        {
            NetworkIdentity identity = prefab.GetComponent<NetworkIdentity>();
            // An unset assetId is made here from a hash of the prefab name plus one, so two
            // prefabs with the same name share an id and the later one replaces the earlier.
            // Mirror logs an error for an identity without an assetId instead.
            if (identity.assetId == 0)
            {
                identity.assetId = NetworkMessages.StableHash(prefab.name) + 1u;
            }
            prefabs[identity.assetId] = prefab;
        }

        public static void Connect(Uri uri)
        {
            RegisterDefaultHandlers();
            HookTransport();
            connection = new NetworkConnectionToServer();
            active = true;
            Transport.active.ClientConnect(uri);
        }

        static void HookTransport()
        {
            Transport transport = Transport.active;
            transport.OnClientConnected = () =>
            {
                isConnected = true;
                OnConnectedEvent?.Invoke();
            };
            transport.OnClientDataReceived = (data, channel) => OnData(data);
            transport.OnClientDisconnected = OnTransportDisconnected;
            transport.OnClientError = (error, reason) => OnErrorEvent?.Invoke(error, reason);
        }

        // the host's own client: objects are shared with the server, messages pass in-process
        public static void ConnectHost()
        {
            RegisterDefaultHandlers();
            connection = new LocalConnectionToServer();
            active = true;
            isHostClient = true;
            NetworkServer.localConnection = new LocalConnectionToClient();
            NetworkServer.AddConnection(NetworkServer.localConnection);
            isConnected = true;
            foreach (NetworkIdentity identity in NetworkServer.spawned.Values.ToList())
            {
                identity.connectionToServer = connection;
                spawned[identity.netId] = identity;
                identity.CaptureSyncVars();
                identity.StartClient();
            }
            OnConnectedEvent?.Invoke();
        }

        public static void Send<T>(T message, int channelId = 0) where T : struct, NetworkMessage
        {
            connection.Send(message, channelId);
        }

        public static bool Ready()
        {
            if (ready || connection == null)
            {
                return false;
            }
            ready = true;
            connection.isReady = true;
            Send(new ReadyMessage());
            return true;
        }

        public static bool AddPlayer()
        {
            if (!ready || localPlayer != null)
            {
                return false;
            }
            Send(new AddPlayerMessage());
            return true;
        }

        internal static void OnData(ArraySegment<byte> data)
        {
            using NetworkReaderPooled reader = NetworkReaderPool.Get(data);
            ushort id = reader.ReadUShort();
            if (handlers.TryGetValue(id, out Action<NetworkReader> handler))
            {
                handler(reader);
            }
            else
            {
                Debug.LogWarning("Client: no handler for message id " + id);
            }
        }

        static void OnSpawn(SpawnMessage message)
        {
            NetworkIdentity identity = null;
            if (message.assetId != 0)
            {
                if (prefabs.TryGetValue(message.assetId, out GameObject prefab))
                {
                    identity = UnityEngine.Object.Instantiate(prefab).GetComponent<NetworkIdentity>();
                }
            }
            else
            {
                identity = UnityEngine.Object.FindObjectsOfType<NetworkIdentity>().FirstOrDefault(i => i.netId == 0 && i.assetId == 0 && i.SceneKey() == message.sceneId);
            }
            if (identity == null)
            {
                Debug.LogError("Client: can't spawn object " + message.netId + " (asset " + message.assetId + ", scene " + message.sceneId + ")");
                return;
            }
            Transform t = identity.transform;
            t.position = message.position;
            t.rotation = message.rotation;
            t.localScale = message.scale;
            identity.netId = message.netId;
            identity.isOwned = message.isOwner;
            identity.isLocalPlayer = message.isLocalPlayer;
            identity.connectionToServer = connection;
            spawned[message.netId] = identity;
            using (NetworkReaderPooled reader = NetworkReaderPool.Get(message.payload))
            {
                identity.DeserializeAll(reader, true);
            }
            if (message.isLocalPlayer)
            {
                localPlayer = identity;
                connection.identity = identity;
            }
            identity.StartClient();
        }

        static void OnDestroyMessage(uint netId)
        {
            if (!spawned.Remove(netId, out NetworkIdentity identity))
            {
                return;
            }
            identity.StopClient();
            if (localPlayer == identity)
            {
                localPlayer = null;
            }
            // A scene object is only reset here and stays active. Mirror deactivates a destroyed
            // scene object so that it can be spawned again.
            bool fromPrefab = identity.assetId != 0;
            identity.ResetState();
            if (fromPrefab)
            {
                UnityEngine.Object.Destroy(identity.gameObject);
            }
        }

        static void OnEntityState(EntityStateMessage message)
        {
            if (spawned.TryGetValue(message.netId, out NetworkIdentity identity))
            {
                using NetworkReaderPooled reader = NetworkReaderPool.Get(message.payload);
                identity.DeserializeAll(reader, false);
            }
        }

        static void OnRpc(RpcMessage message)
        {
            if (!spawned.TryGetValue(message.netId, out NetworkIdentity identity) || message.componentIndex >= identity.NetworkBehaviours.Length)
            {
                return;
            }
            using NetworkReaderPooled reader = NetworkReaderPool.Get(message.payload);
            RemoteProcedureCalls.Invoke(message.functionHash, RemoteCallType.ClientRpc, reader, identity.NetworkBehaviours[message.componentIndex]);
        }

        static void OnChangeOwner(ChangeOwnerMessage message)
        {
            if (spawned.TryGetValue(message.netId, out NetworkIdentity identity))
            {
                identity.isOwned = message.isOwner;
                identity.isLocalPlayer = message.isLocalPlayer;
            }
        }

        static void OnTransportDisconnected()
        {
            bool wasConnected = isConnected;
            Cleanup();
            if (wasConnected)
            {
                OnDisconnectedEvent?.Invoke();
            }
        }

        public static void NetworkEarlyUpdate()
        {
            if (active && !isHostClient)
            {
                Transport.active.ClientEarlyUpdate();
            }
        }

        public static void Disconnect()
        {
            if (!active)
            {
                return;
            }
            if (isHostClient)
            {
                NetworkServer.localConnection?.Disconnect();
                OnTransportDisconnected();
            }
            else
            {
                Transport.active.ClientDisconnect();
                OnTransportDisconnected();
            }
        }

        static void Cleanup()
        {
            foreach (NetworkIdentity identity in spawned.Values.ToList())
            {
                identity.StopClient();
                if (!isHostClient)
                {
                    bool fromPrefab = identity.assetId != 0;
                    identity.ResetState();
                    if (fromPrefab)
                    {
                        UnityEngine.Object.Destroy(identity.gameObject);
                    }
                }
                else
                {
                    identity.isLocalPlayer = false;
                    identity.isOwned = false;
                }
            }
            spawned.Clear();
            isConnected = false;
            isHostClient = false;
            ready = false;
            active = false;
            connection = null;
            localPlayer = null;
        }
    }
}
