/*
 * Drives the multiplayer menu page, where the player picks a transport, hosts or joins a game for
 * a chosen map, and watches the connection status. The button handlers act on the network manager
 * found in Awake. Most of them first call ForceCloseConnection, so a transport switch or a new
 * connection never starts on top of an active host or client. Refresh is the one place that syncs
 * the UI to network state: it sets the transport toggles first, then chooses a host, client or
 * idle layout from whether the server or the client is active. It runs after each action and on
 * each sparse UI update. ShowForMap must be called before ShowPage, because ShowPage reads the
 * stored map.
 */
using Castle.Core.Internal;
using Game.Level;
using kcp2k;
using Mirror;
using Mirror.FizzySteam;
using Multiplayer;
using Steamworks;
using System;
using TMPro;
using UIElements;
using UnityEngine;

namespace Game.Hud.MainMenu.Pages
{
    /// <summary>
    /// Is shown from the campaign / challenge / endless buttons when clicking the multiplayer button, so player can select a map
    /// </summary>
    public class MultiplayerPage : MenuPage
    {
        [Header("UI Elements")]
        [SerializeField] private MapItem      mapItem;
        [SerializeField] private TextMeshProUGUI mapName;
        
        [Header("Multiplayer Controls")]
        private LevelDefinition shownMap;

        [SerializeField] private ToggleButton ButtonSteam;
        [SerializeField] private ToggleButton ButtonTcp;
           
        [Header("Status Controls")]
        [SerializeField] private TextMeshProUGUI ConnectionString;
        [SerializeField] private NormalButton CopyButton;
        [SerializeField] private TextMeshProUGUI NotConnectedString;

        [Header("Host Controls")]
        [SerializeField] private GameObject   HostSection;
        [SerializeField] private NormalButton OpenHost;
        [SerializeField] private NormalButton CloseHost;
        [SerializeField] private NormalButton InviteFriends;
        [SerializeField] private GameObject   PortHint;

        [Header("Client Controls")]
        [SerializeField] private GameObject        ClientSection;
        [SerializeField] private CustomInputField  ConnectionAddress;
        [SerializeField] private NormalButton      ClientConnectButton;
        [SerializeField] private NormalButton      ClientDisconnectButton;

        [Header("Players Controls")]
        [SerializeField] private GameObject        PlayersSection;

        [SerializeField] private GameObject StoryInProgress;
        
        private RailRouteNetworkManager NetworkManager;

        protected override void Awake()
        {
            base.Awake();

            // Looked up once here. Every handler and Refresh dereference it, so the scene must
            // contain a RailRouteNetworkManager.
            NetworkManager =  FindObjectOfType<RailRouteNetworkManager>();
            
            // Stays hidden until Refresh sees an active host or client.
            PlayersSection.SetActive(false);
        }

        /// <summary>
        /// Polling keeps the layout in step with network state changes that no button handler
        /// starts.
        /// </summary>
        protected override void OnSparseUiUpdate()
        {
            Refresh();
        }

        protected override void OnShow()
        {
            
        }

        public void ShowForMap(LevelDefinition levelDefinition)
        {
            // Only stores the map. ShowPage reads shownMap.Name, so calling ShowPage with no map
            // set throws.
            shownMap = levelDefinition;
        }

        public override void ShowPage()
        {
            base.ShowPage();
            
            mapItem.SetItem(shownMap, false);
            mapName.text = shownMap.Name;

            Refresh();
        }

        public void BackClicked()
        {
            Deps.MenuController.GameMenu.CloseOverlayPage();
        }
        
        public void TcpIpClicked()
        {
            // Closes any host or client first, so the transport is never replaced under a live
            // connection.
            ForceCloseConnection();
            
            NetworkManager.SetTransport<KcpTransport>();
            Refresh();
        }

        public void SteamClicked()
        {
            ForceCloseConnection();

            NetworkManager.SetTransport<FizzyFacepunch>();
            Refresh();
        }

        public void OpenHostClicked()
        {
            Deps.GameControllers.TimeController.PauseTime(false);
            
            NetworkManager.StartHost();
            if (Context.Ctx.Deps.Interlocking.RebuildInFlight)
            {
                // Looks like the lobby manager tried to prevent the signal edit because it tried to run in single
                // player mode, re-run the command
                new Railroad.InterlockingBuilder().Build(); 
            }
            Refresh();
        }

        public void CloseHostClicked()
        {
            ForceCloseConnection();
        }

        public void FriendsClicked()
        {
            if (Context.Ctx.Deps.SteamController.CurrentLobby != null)
            {
                SteamFriends.OpenGameInviteOverlay(Context.Ctx.Deps.SteamController.CurrentLobby.Value.Id);
            }
        }
        
        public void AddressFieldValueChanged()
        {
            // detect the type of connection automatically from the typed connection string
            string typedConnectionString = ConnectionAddress.InputField.text;
            
            // SetTransportFor returns false when the text matches no transport. A connect is
            // attempted only for recognisable text, and each such edit closes the current
            // connection and connects again.
            bool found = NetworkManager.SetTransportFor(typedConnectionString);
            if (!found)
            {
                // no valid connection string was entered
                return;
            }

            ClientConnectClicked();
        }

        public void ClientConnectClicked()
        {
            ForceCloseConnection();

            // The address is saved before the attempt, so Refresh refills the empty field with it
            // later even if it failed to parse.
            PlayerPrefs.SetString("MpConnection", ConnectionAddress.InputField.text);
            
            // Only argument and URI format errors are caught, and their message goes to the status
            // text; any other exception propagates. The early return skips the final Refresh,
            // because ForceCloseConnection has already refreshed the idle layout.
            try
            {
                // connect to a host
                NetworkManager.ConnectTo(ConnectionAddress.InputField.text);
            }
            catch (Exception e) when (e is ArgumentException or UriFormatException)
            {
                NotConnectedString.text = e.Message;
                return;
            }

            Refresh();
        }

        public void ClientDisconnectClicked()
        {
            ForceCloseConnection();
        }

        public void CopyClicked()
        {
            // Copies the same text Refresh shows in ConnectionString: the transport's server URI
            // while hosting, otherwise the client's network address.
            GUIUtility.systemCopyBuffer = NetworkServer.active
                ? Transport.active.ServerUri().ToString()
                : NetworkManager.networkAddress;
        }

        private void ForceCloseConnection()
        {
            // The server is checked first, because in host mode the local client is active too and
            // StopHost shuts down both.
            if (NetworkServer.active)
            {
                NetworkManager.StopHost();
            }
            else if (NetworkClient.active)
            {
                NetworkManager.StopClient();
            }

            Refresh();
        }

        private void Refresh()
        {
            // First handle the transport selection buttons
            switch (NetworkManager.transport)
            {
                // KCP is the transport that TcpIpClicked selects, and it is the only case that
                // shows the port hint.
                case KcpTransport:
                    // Set without notify, so syncing the toggles raises no change event back into
                    // the page.
                    ButtonSteam.SetIsOnWithoutNotify(false);
                    ButtonTcp.SetIsOnWithoutNotify(true);
                    PortHint.SetActive(true);
                    break;
                case FizzyFacepunch:
                    ButtonSteam.SetIsOnWithoutNotify(true);
                    ButtonTcp.SetIsOnWithoutNotify(false);
                    PortHint.SetActive(false);
                    break;
                // Any other transport leaves the toggles and the port hint as they were.
                default:
                    break;
            }
            
            // Then handle whether a connection is established
            if (NetworkServer.active)
            {
                // A host also has an active client, so checking the server first gives a host the
                // host layout.
                OpenHost.gameObject.SetActive(false);
                CloseHost.gameObject.SetActive(true);
                ConnectionString.gameObject.SetActive(true);
                CopyButton.gameObject.SetActive(true);
                ConnectionString.text = Transport.active.ServerUri().ToString();
                NotConnectedString.gameObject.SetActive(false);
                StoryInProgress.SetActive(false);
                // Inviting works through the Steam lobby, so the invite button is shown only with
                // the Steam transport.
                InviteFriends.gameObject.SetActive(NetworkManager.transport is FizzyFacepunch);

                ClientSection.SetActive(false);
                PlayersSection.SetActive(true);
            }
            else if (NetworkClient.active)
            {
                // The client layout hides HostSection and makes the address field read-only until
                // disconnect.
                ConnectionString.gameObject.SetActive(true);
                CopyButton.gameObject.SetActive(true);
                ConnectionString.text = NetworkManager.networkAddress;
                NotConnectedString.gameObject.SetActive(false);
                
                InviteFriends.gameObject.SetActive(false);
                StoryInProgress.SetActive(false);
                    
                ClientConnectButton.gameObject.SetActive(false);
                ClientDisconnectButton.gameObject.SetActive(true);
                ConnectionAddress.InputField.readOnly = true;
                ConnectionAddress.ShowClearButton = false;

                HostSection.SetActive(false);
                PlayersSection.SetActive(true);
            }
            else
            {
                // True when the current level does not use rush-hour scoring, is not stored as a
                // tutorial, and has an active story chapter. For example, a story level with an
                // open chapter hides OpenHost and shows the StoryInProgress notice instead.
                bool tutorialInProgress = Context.Ctx.Deps.LevelController.CurrentLevel.LevelDefinition.ScoringModel != ScoringModel.RushHour && 
                                          Context.Ctx.Deps.LevelController.CurrentLevel.LevelDefinition.Storage != Storage.Tutorial &&
                                          Context.Ctx.Deps.StoryController.ActiveChapter != null;
                
                OpenHost.gameObject.SetActive(!tutorialInProgress);
                StoryInProgress.SetActive(tutorialInProgress);

               
                CloseHost.gameObject.SetActive(false);
                    
                ClientConnectButton.gameObject.SetActive(true);
                ClientDisconnectButton.gameObject.SetActive(false);
                ConnectionAddress.InputField.readOnly = false;
                ConnectionAddress.ShowClearButton = true;

                // Refills the field from the saved address only when it is empty, so text the user
                // is typing is not overwritten on each sparse update. Setting it without notify
                // keeps the restored text from reaching value-change listeners.
                if (ConnectionAddress.InputField.text.IsNullOrEmpty())
                {
                    ConnectionAddress.InputField.SetTextWithoutNotify(PlayerPrefs.GetString("MpConnection"));
                }

                ConnectionString.gameObject.SetActive(false);
                CopyButton.gameObject.SetActive(false);
                NotConnectedString.gameObject.SetActive(true);
                
                InviteFriends.gameObject.SetActive(false);
                
                ConnectionString.gameObject.SetActive(false);
                CopyButton.gameObject.SetActive(false);
                NotConnectedString.gameObject.SetActive(true);


                ClientSection.SetActive(true);
                HostSection.SetActive(true);
                PlayersSection.SetActive(false);
            }
        }

        public void ClearConnectionAddress()
        {
            // The saved key is deleted as well; otherwise the next idle Refresh would put the old
            // address back into the now-empty field.
            PlayerPrefs.DeleteKey("MpConnection");
            ConnectionAddress.InputField.SetTextWithoutNotify("");
        }
    }
}
