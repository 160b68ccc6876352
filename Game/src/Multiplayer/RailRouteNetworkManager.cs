/*
 * Extends Mirror's NetworkManager in three ways. It picks between a KCP transport and a Steam
 * transport (FizzyFacepunch) from the address scheme. It joins a server as a client after tearing
 * down any running session. It keeps a roster of connected players indexed by netId.
 * SetTransportFor has to run before ConnectTo, because StartClient uses whichever transport is
 * current. The Steam lobby follows the session: OnStartServer creates one when hosting over Steam
 * and OnStopClient leaves it. Most callback overrides only defer to the base, while the
 * empty-bodied ones replace Mirror's default behaviour with nothing.
 */
using Game;
using JetBrains.Annotations;
using System.Collections.Generic;
using System.Linq;
using NetLogging;
using UnityEngine;
using Multiplayer.Commands;
using Mirror;
using Game.Context;
using kcp2k;
using Mirror.FizzySteam;
using System;
using Unity.Services.Analytics;
using Unity.Services.Core;
using UnityAsyncAwaitUtil;
using Utils.Extensions;
using System.Text.RegularExpressions;

namespace Multiplayer
{
    public class RailRouteNetworkManager : NetworkManager, IRailRouteNetworkManager
    {
        /// <summary>
        /// Hides NetworkManager.singleton with a typed property that is assigned in Awake. It is
        /// therefore null until this component has woken, and the last instance to wake overwrites
        /// it.
        /// </summary>
        public static new RailRouteNetworkManager singleton { get; private set; }
        /// <summary>
        /// Both transports are fetched from this GameObject in Awake; SetTransport only swaps
        /// between these two cached instances and never adds components.
        /// </summary>
        private KcpTransport kcpTransport;
        private FizzyFacepunch fizzyFacepunchTransport;
        static Regex steamAddress = new Regex("steam:\\/\\/.*\\/");
        static Regex tcpIpAddress = new Regex("kcp:\\/\\/.*\\/");
        /// <summary>
        /// The list keeps players in connection order, and the dictionary maps netId to player;
        /// OnPlayerConnected and OnPlayerDisconnected keep the two in step.
        /// </summary>
        private readonly List<RailRoutePlayer> players = new();
        private readonly Dictionary<long, RailRoutePlayer> playersIdx = new();

        /// <summary>
        /// A read-only view over the live list, so callers see later joins and leaves.
        /// </summary>
        public IReadOnlyList<RailRoutePlayer> Players => players;

        public override void Awake()
        {
            // The base initialisation runs before the typed singleton is published and the
            // transports are cached.
            base.Awake();
            singleton = this;
            kcpTransport = GetComponent<KcpTransport>();
            fizzyFacepunchTransport = GetComponent<FizzyFacepunch>();
        }

        public void ConnectTo(string address)
        {
            Debug.Log($"CLIENT: Connecting to {address}.");

            // A host is also an active client, so StopHost covers both roles; StopClient is used
            // only when no server is running.
            if (NetworkServer.active)
            {
                StopHost();
            } else if (NetworkClient.active)
            {
                StopClient();
            }

            // The loader is hidden again either by the catch below on a bad address or by
            // OnClientDisconnect when the connection ends.
            SceneController.Instance.StartCoroutine(SceneController.Instance.ShowLoader());

            try
            {
                // new Uri throws UriFormatException for a malformed string and
                // ArgumentNullException (an ArgumentException) for null. The filter catches only
                // these, so other exceptions skip the cleanup.
                Uri uri = new Uri(address);
                StartClient(uri);
            }
            catch (Exception e) when (e is ArgumentException || e is UriFormatException)
            {
                SceneController.Instance.StartCoroutine(SceneController.Instance.HideLoader());
                StopClient();
                // The error still reaches the caller after the loader is hidden and the client is
                // stopped.
                throw e;
            }
        }

        public bool SetTransportFor(string address)
        {
            if (steamAddress.IsMatch(address))
            {
                SetTransport<FizzyFacepunch>();
            } else
            if (tcpIpAddress.IsMatch(address))
            {
                SetTransport<KcpTransport>();
            }
            else
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Sets both the manager's transport and Mirror's static Transport.active, so both point at
        /// the same instance. Any T other than the two handled types changes nothing.
        /// </summary>
        public void SetTransport<T>() where T: Transport
        {
            if (typeof(T) == typeof(FizzyFacepunch))
            {
                if (transport is FizzyFacepunch)
                {
                    return;
                }
                transport = fizzyFacepunchTransport;
                Transport.active = fizzyFacepunchTransport;
            } else
            if (typeof(T) == typeof(KcpTransport))
            {
                // Compared by reference to the cached KCP instance, whereas the Steam branch tests
                // only the type.
                if (transport == kcpTransport)
                {
                    return;
                }
                transport = kcpTransport;
                Transport.active = kcpTransport;
            }
        }

        /// <summary>
        /// Only works on the server side, where the player's NetworkIdentity holds its connection
        /// to that client.
        /// </summary>
        public void KickPlayer(RailRoutePlayer player)
        {
            Debug.Log("Kicking player: " + player.PlayerName);
            player.GetComponent<NetworkIdentity>().connectionToClient.Disconnect();
        }

        /// <summary>
        /// Returns null when no player with that netId has been registered on this peer.
        /// </summary>
        public RailRoutePlayer GetPlayer(long netId)
        {
            return playersIdx.GetValueOrDefault(netId);
        }

        /// <summary>
        /// A repeated netId replaces the dictionary entry, but the list would then hold the player
        /// twice.
        /// </summary>
        public void OnPlayerConnected(RailRoutePlayer player)
        {
            players.Add(player);
            playersIdx[player.netId] = player;
        }

        /// <summary>
        /// The first player in the list leaving clears both collections; any other player is
        /// removed alone. With players [A, B, C], A leaving empties the roster, while B leaving
        /// leaves [A, C]. An empty list gives FirstOrDefault null, so a non-null player falls
        /// through to the plain removals.
        /// </summary>
        public void OnPlayerDisconnected(RailRoutePlayer player)
        {
            if (players.FirstOrDefault() == player)
            {
                players.Clear();
                playersIdx.Clear();
                return;
            }
            players.Remove(player);
            playersIdx.Remove(player.netId);
        }

        /// <summary>
        /// Explicit implementation so code holding IRailRouteNetworkManager can stop the client; it
        /// goes straight to NetworkManager.StopClient.
        /// </summary>
        void IRailRouteNetworkManager.StopClient()
        {
            base.StopClient();
        }

        /// <summary>
        /// Runs on both Server and Client.<br/>
        /// Networking is NOT initialized when this fires.
        /// </summary>
        public override void OnValidate()
        {
            // Like the other overrides here that only call base, this keeps Mirror's default
            // behaviour unchanged.
            base.OnValidate();
        }

        /// <summary>
        /// Runs on both Server and Client<br/>
        /// Networking is NOT initialized when this fires.
        /// </summary>
        public override void Start()
        {
            base.Start();
        }

        /// <summary>
        /// Runs on both Server and Client<br/>
        /// Networking is NOT initialized when this fires.
        /// </summary>
        public override void LateUpdate()
        {
            base.LateUpdate();
        }

        /// <summary>
        /// Runs on both Server and Client<br/>
        /// Networking is NOT initialized when this fires.
        /// </summary>
        public override void OnDestroy()
        {
            base.OnDestroy();
        }

        /// <summary>
        /// Runs on both Server and Client<br/>
        /// Networking is NOT initialized when this fires.
        /// </summary>
        public override void ConfigureHeadlessFrameRate()
        {
            base.ConfigureHeadlessFrameRate();
        }

        /// <summary>
        /// Called when quitting the application by closing the window / pressing stop in the editor.<br/>
        /// Virtual so that inheriting classes' MonoBehaviour's can run additional shutdown code.
        /// </summary>
        public override void OnApplicationQuit()
        {
            base.OnApplicationQuit();
        }

        #region Scene Management
        /// <summary>
        /// This causes the server to switch scenes and sets the networkSceneName.<br/><br/>
        /// Clients that connect to this server will automatically switch to this scene.This is called automatically if onlineScene or offlineScene are set, but it can be called from user code to switch scenes again while the game is in progress. This automatically sets clients to be not-ready. The clients must call NetworkClient.Ready() again to participate in the new scene.
        /// </summary>
        /// <param name="newSceneName"></param>
        public override void ServerChangeScene(string newSceneName)
        {
            base.ServerChangeScene(newSceneName);
        }

        /// <summary>
        /// Called on the server when a scene is completed loaded, when the scene load was initiated by the server.
        /// </summary>
        /// <param name="newSceneName">The name of the new scene.</param>
        public override void OnServerChangeScene(string newSceneName) {}

        /// <summary>
        /// Called on server when a scene is completed loaded, when the scene load was initiated by the server with ServerChangeScene().
        /// </summary>
        /// <param name="sceneName">The name of the new scene.</param>
        public override void OnServerSceneChanged(string sceneName) {}

        /// <summary>
        /// Called from ClientChangeScene immediately before SceneManager.LoadSceneAsync is executed<br/><br/>
        /// This allows client to do work / cleanup / prep before the scene changes.
        /// </summary>
        /// <param name="newSceneName">Name of the scene that's about to be loaded</param>
        /// <param name="sceneOperation">Scene operation that's about to happen</param>
        /// <param name="customHandling">true to indicate that scene loading will be handled through overrides</param> 
        public override void OnClientChangeScene(string newSceneName, SceneOperation sceneOperation, bool customHandling) {}

        /// <summary>
        /// Called on clients when a scene has completed loaded, when the scene load was initiated by the server.<br/><br/>
        /// Scene changes can cause player objects to be destroyed. The default implementation of OnClientSceneChanged in the NetworkManager is to add a player object for the connection if no player object exists.
        /// </summary>
        public override void OnClientSceneChanged()
        {
            base.OnClientSceneChanged();
        }
        #endregion

        #region Server System Callbacks

        /// <summary>
        /// Called on the server when a new client connects.
        /// </summary>
        /// <param name="conn">Connection from client.</param>
        public override void OnServerConnect(NetworkConnectionToClient conn)
        {
            base.OnServerConnect(conn);
        }

        /// <summary>
        /// Called on the server when a client is ready.<br/><br/>
        /// The default implementation of this function calls NetworkServer.SpawnObjects() to spawn all registered server objects and simulates them for the client. Override the function to disable this behaviour.
        /// </summary>
        /// <param name="conn">Connection from client.</param>
        public override void OnServerReady(NetworkConnectionToClient conn)
        {
            base.OnServerReady(conn);
        }

        /// <summary>
        /// Called on the server when a client adds a new player with NetworkClient.AddPlayer.<br/><br/>
        /// The default implementation for this function creates a new player object from the playerPrefab.
        /// </summary>
        /// <param name="conn">Connection from client.</param>
        public override void OnServerAddPlayer(NetworkConnectionToClient conn)
        {
            // The base implementation spawns playerPrefab for the connection; nothing here adds
            // the player to the roster.
            base.OnServerAddPlayer(conn);
        }

        /// <summary>
        /// Called on the server when a client disconnects.
        /// </summary>
        /// <param name="conn">Connection from client.</param>
        public override void OnServerDisconnect(NetworkConnectionToClient conn)
        {
            base.OnServerDisconnect(conn);
        }

        /// <summary>
        /// Called on server when transport raises an exception.
        /// </summary>
        /// <param name="conn">Connection from client.</param>
        /// <param name="transportError">TransportError enum.</param>
        /// <param name="message">String message of the error.</param>
        public override void OnServerError(NetworkConnectionToClient conn, TransportError transportError, string message) {}
        #endregion

        #region Client System Callbacks

        /// <summary>
        /// Called on the client when connected to a server.<br/><br/>
        /// The default implementation of this function sets the client as ready and adds a player. Override the function to dictate what happens when the client connects.
        /// </summary>
        public override void OnClientConnect()
        {
            base.OnClientConnect();
        }

        /// <summary>
        /// Called on clients when disconnected from a server.<br/><br/>
        /// This is called on the client when it disconnects from the server. Override this function to decide what happens when the client disconnects.
        /// </summary>
        public override void OnClientDisconnect()
        {
            // Does not call the base implementation. It only hides the loader that ConnectTo
            // showed, and it runs whenever this client's connection ends, including a connection
            // attempt that fails.
            SceneController.Instance.StartCoroutine(SceneController.Instance.HideLoader());
        }

        /// <summary>
        /// Called on clients when a servers tells the client it is no longer ready.<br/><br/>
        /// This is commonly used when switching scenes.
        /// </summary>
        public override void OnClientNotReady() {}

        /// <summary>
        /// Called on client when transport raises an exception.<br/>
        /// </summary>
        /// <param name="transportError">TransportError enum.</param>
        /// <param name="message">String message of the error.</param>
        public override void OnClientError(TransportError transportError, string message) {}
        #endregion

        #region Start & Stop Callbacks

        // Since there are multiple versions of StartServer, StartClient and StartHost, to reliably customize
        // their functionality, users would need override all the versions. Instead these callbacks are invoked
        // from all versions, so users only need to implement this one case.

        /// <summary>
        /// This is invoked when a host is started.<br/><br/>
        /// StartHost has multiple signatures, but they all cause this hook to be called.
        /// </summary>
        public override void OnStartHost()
        {
            
        }

        /// <summary>
        /// This is invoked when a server is started - including when a host is started.<br/><br/>
        /// StartServer has multiple signatures, but they all cause this hook to be called.
        /// </summary>
        public override void OnStartServer()
        {
             // Hosting over Steam also needs a lobby. The async CreateLobby task is wrapped as a
             // coroutine on this manager, so it stops if this object is destroyed. Under KCP
             // nothing extra happens.
             if(transport is FizzyFacepunch)
            {
                StartCoroutine(Game.Context.Ctx.Deps.SteamController.CreateLobby().AsIEnumerator());
            }
        }

        /// <summary>
        /// This is invoked when the client is started.
        /// </summary>
        public override void OnStartClient() {}

        /// <summary>
        /// This is called when a host is stopped.
        /// </summary>
        public override void OnStopHost() {}

        /// <summary>
        /// This is called when a server is stopped - including when a host is stopped.
        /// </summary>
        public override void OnStopServer() {}

        /// <summary>
        /// This is called when a client is stopped.
        /// </summary>
        public override void OnStopClient() {
            // Leaves the Steam lobby whenever a Steam client stops. On a host, this pairs with the
            // lobby created in OnStartServer.
            if (transport is FizzyFacepunch)
            {
                Ctx.Deps.SteamController.LeaveLobby();
            }
        }
        #endregion
    }
}
