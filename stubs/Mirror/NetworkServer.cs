// Stand-in for Mirror (Mirror): the server side: connections, message handlers, spawned objects by netId, spawn messages to ready clients and [SyncVar] state changes. Own code; see README.
using System;
using System.Collections.Generic;
using System.Linq;
using Mirror.RemoteCalls;
using UnityEngine;

namespace Mirror
{
    public static class NetworkServer
    {
        public static bool active;
        public static int maxConnections;
        public static LocalConnectionToClient localConnection;
        public static readonly Dictionary<int, NetworkConnectionToClient> connections = new Dictionary<int, NetworkConnectionToClient>();
        public static readonly Dictionary<uint, NetworkIdentity> spawned = new Dictionary<uint, NetworkIdentity>();
        public static Action<NetworkConnectionToClient> OnConnectedEvent;
        public static Action<NetworkConnectionToClient> OnDisconnectedEvent;
        public static Action<NetworkConnectionToClient, TransportError, string> OnErrorEvent;

        static readonly Dictionary<ushort, Action<NetworkConnectionToClient, NetworkReader>> handlers = new Dictionary<ushort, Action<NetworkConnectionToClient, NetworkReader>>();
        static uint nextNetId = 1;

        public static void Listen(int maxConns)
        {
            NetworkInit.Ensure();
            maxConnections = maxConns;
            handlers.Clear();
            RegisterHandler<ReadyMessage>((conn, message) => SetClientReady(conn));
            RegisterHandler<CommandMessage>(OnCommandMessage);
            Transport transport = Transport.active;
            transport.OnServerConnected = OnTransportConnected;
            transport.OnServerDataReceived = (connectionId, data, channel) =>
            {
                if (connections.TryGetValue(connectionId, out NetworkConnectionToClient conn))
                {
                    OnData(conn, data);
                }
            };
            transport.OnServerDisconnected = RemoveConnection;
            transport.OnServerError = (connectionId, error, reason) =>
            {
                connections.TryGetValue(connectionId, out NetworkConnectionToClient conn);
                OnErrorEvent?.Invoke(conn, error, reason);
            };
            transport.ServerStart();
            active = true;
        }

        public static void RegisterHandler<T>(Action<NetworkConnectionToClient, T> handler) where T : struct, NetworkMessage
        {
            handlers[NetworkMessageId<T>.Id] = (conn, reader) => handler(conn, reader.Read<T>());
        }

        public static void SendToAll<T>(T message) where T : struct, NetworkMessage
        {
            foreach (NetworkConnectionToClient conn in connections.Values.ToList())
            {
                conn.Send(message);
            }
        }

        static void OnTransportConnected(int connectionId)
        {
            // Only the connection limit is checked here. Mirror also turns away connection id 0
            // and an id that is already in use, whereas AddConnection here overwrites an existing
            // entry with the same id.
            if (connections.Count >= maxConnections)
            {
                Transport.active.ServerDisconnect(connectionId);
                return;
            }
            AddConnection(new NetworkConnectionToClient(connectionId));
        }

        internal static void AddConnection(NetworkConnectionToClient conn)
        {
            connections[conn.connectionId] = conn;
            OnConnectedEvent?.Invoke(conn);
        }

        internal static void RemoveConnection(int connectionId)
        {
            if (!connections.Remove(connectionId, out NetworkConnectionToClient conn))
            {
                return;
            }
            conn.isReady = false;
            if (OnDisconnectedEvent != null)
            {
                OnDisconnectedEvent(conn);
            }
            else
            {
                DestroyPlayerForConnection(conn);
            }
        }

        public static void DestroyPlayerForConnection(NetworkConnectionToClient conn)
        {
            if (conn.identity != null)
            {
                Destroy(conn.identity.gameObject);
                conn.identity = null;
            }
        }

        internal static void OnData(NetworkConnectionToClient conn, ArraySegment<byte> data)
        {
            using NetworkReaderPooled reader = NetworkReaderPool.Get(data);
            // Each transport payload is read as exactly one message id and its body, with none of
            // the unbatching Mirror does, so any bytes after that message are never read.
            ushort id = reader.ReadUShort();
            if (handlers.TryGetValue(id, out Action<NetworkConnectionToClient, NetworkReader> handler))
            {
                handler(conn, reader);
            }
            else
            {
                Debug.LogWarning("Server: no handler for message id " + id + " from " + conn);
            }
        }

        static void OnCommandMessage(NetworkConnectionToClient conn, CommandMessage message)
        {
            if (!spawned.TryGetValue(message.netId, out NetworkIdentity identity) || message.componentIndex >= identity.NetworkBehaviours.Length)
            {
                Debug.LogWarning("Server: command for unknown object " + message.netId);
                return;
            }
            using NetworkReaderPooled reader = NetworkReaderPool.Get(message.payload);
            RemoteProcedureCalls.Invoke(message.functionHash, RemoteCallType.Command, reader, identity.NetworkBehaviours[message.componentIndex], conn);
        }

        public static void SetClientReady(NetworkConnectionToClient conn)
        {
            conn.isReady = true;
            if (conn is LocalConnectionToClient)
            {
                return;
            }
            conn.Send(new ObjectSpawnStartedMessage());
            foreach (NetworkIdentity identity in spawned.Values)
            {
                conn.Send(SpawnMessageFor(identity, conn));
            }
            conn.Send(new ObjectSpawnFinishedMessage());
        }

        // every scene NetworkIdentity that is not spawned yet
        public static bool SpawnObjects()
        {
            if (!active)
            {
                return false;
            }
            foreach (NetworkIdentity identity in UnityEngine.Object.FindObjectsOfType<NetworkIdentity>())
            {
                if (identity.netId == 0 && identity.assetId == 0)
                {
                    Spawn(identity.gameObject);
                }
            }
            return true;
        }

        public static void Spawn(GameObject obj, NetworkConnectionToClient ownerConnection = null)
        {
            // Spawn checks neither that the server is active nor that the object has a
            // NetworkIdentity, unlike Mirror, which logs an error and returns in both cases; here
            // a missing identity throws on the next line.
            NetworkIdentity identity = obj.GetComponent<NetworkIdentity>();
            identity.netId = nextNetId++;
            identity.connectionToClient = ownerConnection;
            spawned[identity.netId] = identity;
            identity.StartServer();
            identity.ChangedState();
            if (NetworkClient.isHostClient)
            {
                identity.isOwned = ownerConnection is LocalConnectionToClient;
                identity.connectionToServer = NetworkClient.connection;
                NetworkClient.spawned[identity.netId] = identity;
                identity.CaptureSyncVars();
                identity.StartClient();
            }
            foreach (NetworkConnectionToClient conn in connections.Values)
            {
                if (conn.isReady && !(conn is LocalConnectionToClient))
                {
                    conn.Send(SpawnMessageFor(identity, conn));
                }
            }
        }

        public static bool AddPlayerForConnection(NetworkConnectionToClient conn, GameObject player)
        {
            NetworkIdentity identity = player.GetComponent<NetworkIdentity>();
            if (identity == null || conn.identity != null)
            {
                return false;
            }
            conn.identity = identity;
            if (conn is LocalConnectionToClient)
            {
                identity.isLocalPlayer = true;
                NetworkClient.localPlayer = identity;
                NetworkClient.connection.identity = identity;
            }
            Spawn(player, conn);
            return true;
        }

        static SpawnMessage SpawnMessageFor(NetworkIdentity identity, NetworkConnectionToClient conn)
        {
            using NetworkWriterPooled writer = NetworkWriterPool.Get();
            identity.SerializeAll(writer, true);
            Transform t = identity.transform;
            return new SpawnMessage
            {
                netId = identity.netId,
                isLocalPlayer = conn.identity == identity,
                isOwner = identity.connectionToClient == conn,
                sceneId = identity.assetId == 0 ? identity.SceneKey() : 0,
                assetId = identity.assetId,
                position = t.position,
                rotation = t.rotation,
                scale = t.localScale,
                payload = new ArraySegment<byte>(writer.ToArray())
            };
        }

        public static void Destroy(GameObject obj)
        {
            NetworkIdentity identity = obj.GetComponent<NetworkIdentity>();
            if (identity == null || !spawned.Remove(identity.netId))
            {
                return;
            }
            SendToReadyRemotes(new ObjectDestroyMessage { netId = identity.netId });
            if (NetworkClient.isHostClient)
            {
                NetworkClient.spawned.Remove(identity.netId);
                identity.StopClient();
            }
            identity.StopServer();
            identity.ResetState();
            UnityEngine.Object.Destroy(obj);
        }

        static void SendToReadyRemotes<T>(T message) where T : struct, NetworkMessage
        {
            foreach (NetworkConnectionToClient conn in connections.Values)
            {
                if (conn.isReady && !(conn is LocalConnectionToClient))
                {
                    conn.Send(message);
                }
            }
        }

        public static void NetworkEarlyUpdate()
        {
            if (active)
            {
                Transport.active.ServerEarlyUpdate();
            }
        }

        // sends the [SyncVar] state of every object whose state changed since it was last sent
        public static void NetworkLateUpdate()
        {
            if (!active)
            {
                return;
            }
            // Every ready remote connection gets the same state bytes, with no observer filtering
            // and no separate owner data as in Mirror.
            foreach (NetworkIdentity identity in spawned.Values.ToList())
            {
                if (NetworkClient.isHostClient)
                {
                    identity.RunHostHooks();
                }
                byte[] state = identity.ChangedState();
                if (state != null)
                {
                    SendToReadyRemotes(new EntityStateMessage { netId = identity.netId, payload = new ArraySegment<byte>(state) });
                }
            }
        }

        public static void Shutdown()
        {
            if (!active)
            {
                return;
            }
            foreach (NetworkConnectionToClient conn in connections.Values.ToList())
            {
                if (!(conn is LocalConnectionToClient))
                {
                    conn.Disconnect();
                }
            }
            foreach (NetworkIdentity identity in spawned.Values.ToList())
            {
                identity.StopServer();
                identity.ResetState();
                if (identity.assetId != 0)
                {
                    UnityEngine.Object.Destroy(identity.gameObject);
                }
            }
            spawned.Clear();
            connections.Clear();
            localConnection = null;
            Transport.active.ServerStop();
            active = false;
        }
    }
}
