// Stand-in for Mirror (Mirror): the component that starts and stops host, server and client, spawns the player object and forwards network events to its overridable callbacks. Own code; see README.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Mirror
{
    public enum NetworkManagerMode
    {
        Offline,
        ServerOnly,
        ClientOnly,
        Host
    }

    public class NetworkManager : MonoBehaviour
    {
        public static NetworkManager singleton { get; internal set; }

        public bool dontDestroyOnLoad = true;
        public string networkAddress = "localhost";
        public int maxConnections = 100;
        public Transport transport;
        public GameObject playerPrefab;
        public bool autoCreatePlayer = true;
        public List<GameObject> spawnPrefabs = new List<GameObject>();
        public static string networkSceneName = "";

        public NetworkManagerMode mode { get; private set; }

        public virtual void Awake()
        {
            // A second manager replaces singleton here. Mirror keeps the first one and destroys
            // the newcomer when dontDestroyOnLoad is set.
            singleton = this;
            if (dontDestroyOnLoad)
            {
                DontDestroyOnLoad(gameObject);
            }
            if (transport == null)
            {
                transport = GetComponent<Transport>();
            }
            Transport.active = transport;
        }

        public virtual void OnValidate()
        {
        }

        public virtual void Start()
        {
        }

        // runs the transports' received events on the main thread, then sends changed [SyncVar] state
        public virtual void LateUpdate()
        {
            // Mirror runs the early updates from its player-loop hook before Update and the late
            // update after LateUpdate. Here all of them run in this LateUpdate, so received
            // messages reach their handlers only after that frame's Update calls.
            NetworkServer.NetworkEarlyUpdate();
            NetworkClient.NetworkEarlyUpdate();
            NetworkServer.NetworkLateUpdate();
        }

        public virtual void OnDestroy()
        {
            if (singleton == this)
            {
                StopAll();
                singleton = null;
            }
        }

        // there is no frame-rate cap to set: the player loop's own clock paces the frames
        public virtual void ConfigureHeadlessFrameRate()
        {
        }

        public virtual void OnApplicationQuit()
        {
            StopAll();
        }

        void StopAll()
        {
            if (mode == NetworkManagerMode.Host)
            {
                StopHost();
            }
            else if (mode == NetworkManagerMode.ServerOnly)
            {
                StopServer();
            }
            else if (mode == NetworkManagerMode.ClientOnly)
            {
                StopClient();
            }
        }

        void RegisterPrefabs()
        {
            if (playerPrefab != null)
            {
                NetworkClient.RegisterPrefab(playerPrefab);
            }
            foreach (GameObject prefab in spawnPrefabs)
            {
                NetworkClient.RegisterPrefab(prefab);
            }
        }

        void SetupServer()
        {
            Transport.active = transport;
            RegisterPrefabs();
            NetworkServer.OnConnectedEvent = OnServerConnect;
            NetworkServer.OnDisconnectedEvent = OnServerDisconnect;
            NetworkServer.OnErrorEvent = OnServerError;
            NetworkServer.Listen(maxConnections);
            NetworkServer.RegisterHandler<ReadyMessage>((conn, message) => OnServerReady(conn));
            NetworkServer.RegisterHandler<AddPlayerMessage>((conn, message) => OnServerAddPlayer(conn));
        }

        void SetupClient()
        {
            Transport.active = transport;
            RegisterPrefabs();
            NetworkClient.OnConnectedEvent = OnClientConnect;
            NetworkClient.OnDisconnectedEvent = OnClientDisconnected;
            NetworkClient.OnErrorEvent = OnClientError;
        }

        void RegisterClientHandlers()
        {
            NetworkClient.RegisterHandler<NotReadyMessage>(message =>
            {
                NetworkClient.ready = false;
                OnClientNotReady();
            });
            NetworkClient.RegisterHandler<SceneMessage>(message =>
            {
                OnClientChangeScene(message.sceneName, message.sceneOperation, message.customHandling);
                networkSceneName = message.sceneName;
                OnClientSceneChanged();
            });
        }

        public void StartHost()
        {
            mode = NetworkManagerMode.Host;
            SetupServer();
            OnStartServer();
            NetworkServer.SpawnObjects();
            SetupClient();
            OnStartHost();
            NetworkClient.ConnectHost();
            RegisterClientHandlers();
            OnStartClient();
        }

        public void StartClient(Uri uri)
        {
            mode = NetworkManagerMode.ClientOnly;
            networkAddress = uri.Host;
            SetupClient();
            NetworkClient.Connect(uri);
            RegisterClientHandlers();
            OnStartClient();
        }

        public void StopHost()
        {
            OnStopHost();
            StopClient();
            StopServer();
        }

        public void StopServer()
        {
            if (!NetworkServer.active)
            {
                return;
            }
            OnStopServer();
            NetworkServer.Shutdown();
            mode = NetworkClient.active ? NetworkManagerMode.ClientOnly : NetworkManagerMode.Offline;
        }

        public void StopClient()
        {
            if (!NetworkClient.active)
            {
                return;
            }
            OnStopClient();
            NetworkClient.Disconnect();
            mode = NetworkServer.active ? NetworkManagerMode.ServerOnly : NetworkManagerMode.Offline;
        }

        void OnClientDisconnected()
        {
            if (mode == NetworkManagerMode.ClientOnly)
            {
                mode = NetworkManagerMode.Offline;
            }
            OnClientDisconnect();
        }

        public virtual void ServerChangeScene(string newSceneName)
        {
            // No scene is loaded here. Mirror's version loads the scene and calls
            // OnServerSceneChanged when loading is done, while this calls it at once. The client
            // handler likewise calls OnClientSceneChanged right after the message.
            OnServerChangeScene(newSceneName);
            networkSceneName = newSceneName;
            foreach (NetworkConnectionToClient conn in NetworkServer.connections.Values)
            {
                conn.isReady = false;
            }
            NetworkServer.SendToAll(new SceneMessage { sceneName = newSceneName });
            OnServerSceneChanged(newSceneName);
        }

        public virtual void OnServerChangeScene(string newSceneName)
        {
        }

        public virtual void OnServerSceneChanged(string sceneName)
        {
        }

        public virtual void OnClientChangeScene(string newSceneName, SceneOperation sceneOperation, bool customHandling)
        {
        }

        public virtual void OnClientSceneChanged()
        {
            if (!NetworkClient.ready)
            {
                NetworkClient.Ready();
            }
            if (autoCreatePlayer && NetworkClient.localPlayer == null)
            {
                NetworkClient.AddPlayer();
            }
        }

        public virtual void OnServerConnect(NetworkConnectionToClient conn)
        {
        }

        public virtual void OnServerReady(NetworkConnectionToClient conn)
        {
            NetworkServer.SetClientReady(conn);
        }

        public virtual void OnServerAddPlayer(NetworkConnectionToClient conn)
        {
            // The player appears at the prefab's own position. Mirror's version uses
            // GetStartPosition when a start position exists.
            GameObject player = Instantiate(playerPrefab);
            player.name = playerPrefab.name + " [connId=" + conn.connectionId + "]";
            NetworkServer.AddPlayerForConnection(conn, player);
        }

        public virtual void OnServerDisconnect(NetworkConnectionToClient conn)
        {
            NetworkServer.DestroyPlayerForConnection(conn);
        }

        public virtual void OnServerError(NetworkConnectionToClient conn, TransportError transportError, string message)
        {
        }

        public virtual void OnClientConnect()
        {
            if (!NetworkClient.ready)
            {
                NetworkClient.Ready();
            }
            if (autoCreatePlayer && playerPrefab != null)
            {
                NetworkClient.AddPlayer();
            }
        }

        public virtual void OnClientDisconnect()
        {
        }

        public virtual void OnClientNotReady()
        {
        }

        public virtual void OnClientError(TransportError transportError, string message)
        {
        }

        public virtual void OnStartHost()
        {
        }

        public virtual void OnStartServer()
        {
        }

        public virtual void OnStartClient()
        {
        }

        public virtual void OnStopHost()
        {
        }

        public virtual void OnStopServer()
        {
        }

        public virtual void OnStopClient()
        {
        }
    }
}
