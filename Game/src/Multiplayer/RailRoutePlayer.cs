/*
 * Represents a connected player in the scene: a cursor marker and name label that follow the local
 * player's pointer, with the name and context reported to the server through Mirror commands. The
 * name is a SyncVar whose hook updates the label and announces a join. Start and stop callbacks
 * register the player with the network manager and show join, leave or session-ended
 * notifications. It also owns the track path highlights created for this player, keyed by id.
 */
using System.Collections.Generic;
using System.Linq;
using Game;
using Game.FocusViews.Placeables;
using Game.Hud.InGame.InfoPanel;
using Mirror;
using TMPro;
using UnityEngine;
using Utils;
using Context = Game.Context;

namespace Multiplayer
{
    public class RailRoutePlayer : NetworkBehaviour
    {
        [SerializeField] private TextMeshPro CursorText;
        [SerializeField] private TextMeshPro Name;

        [SerializeField] private CachedLocalizedString notificationTitle;

        [SerializeField] private CachedLocalizedString joiningMessage;
        [SerializeField] private CachedLocalizedString leavingMessage;
        [SerializeField] private CachedLocalizedString sessionEndedMessage;
        
        /// <summary>
        /// Set on the server by CmdNotifyPlayerName; the hook runs on clients when the value
        /// changes.
        /// </summary>
        [SyncVar(hook = nameof(RecvPlayerName))]
        string playerName;

        public string PlayerName
        {
            get => playerName;

            private set => playerName = value;
        }

        /// <summary>
        /// Highlights shown for this player; an entry is destroyed when replaced or removed by id.
        /// </summary>
        private readonly Dictionary<string, TrackPathPlaceable> highlightPlaceables =
            new Dictionary<string, TrackPathPlaceable>();

        private Vector3 point;
        private PlayerContext playerContext;

        /// <summary>
        /// Setting the context also swaps the cursor glyph; contexts without a case, such as Game,
        /// get the default glyph.
        /// </summary>
        public PlayerContext PlayerContext
        {
            get => playerContext;

            set
            {
                playerContext = value;
                switch (value)
                {
                    case PlayerContext.Menu:
                        CursorText.text = "\uf0ca";
                        break;
                    case PlayerContext.Construction:
                        CursorText.text = "\uf85e";
                        break;
                    case PlayerContext.Scheduling:
                        CursorText.text = "\ue472";
                        break;
                    case PlayerContext.SystemUpgrades:
                        CursorText.text = "\uf2db";
                        break;
                    case PlayerContext.Configuration:
                        CursorText.text = "\uf0ad";
                        break;
                    default:
                        CursorText.text = "\uf05b";
                        break;
                }
            }
        }

        public Game.Contract.Contract EditedContract { get; set; }
        public Game.Contract.Contract InstantiatedBlueprint { get; set; }
        
        private string editedContractUuid;
        
        [Command]
        void CmdNotifyPlayerName(string name)
        {
            this.PlayerName = name;
        }
        
        [Command]
        public void CmdSetPlayerContext(PlayerContext context)
        {
            this.playerContext = context;
        }

        /// <summary>
        /// A null old value means this is the first name received, which is announced as a join;
        /// later changes only update the label.
        /// </summary>
        private void RecvPlayerName(string oldValue, string newValue)
        {
            Name.text = this.PlayerName;

            if (oldValue == null)
            {
                ShowNotification(joiningMessage, isLocalPlayer, PlayerName);
            }
        }

        void Awake()
        {
            notificationTitle.GetLocalizedString();
        }

        public override void OnStartClient()
        {
            base.OnStartClient();

            Context.Ctx.Deps.EventManager.BoardCleared += OnBoardCleared;
            Context.Ctx.Deps.RailRouteNetworkManager.OnPlayerConnected(this);
        }

        /// <summary>
        /// Clears the dictionary without destroying its entries, unlike RemoveTrackPathPlaceable.
        /// </summary>
        private void OnBoardCleared()
        {
            highlightPlaceables.Clear();
        }

        /// <summary>
        /// The local player sends its name to the server and hides its own cursor glyph and label,
        /// since isOwned is true for it.
        /// </summary>
        public override void OnStartLocalPlayer()
        {
            base.OnStartLocalPlayer();

            var steamName = Context.Ctx.Deps.SteamController.PlayerName;
            CmdNotifyPlayerName(steamName);
            this.CursorText.enabled = !isOwned;
            this.Name.enabled = !isOwned;
        }

        /// <summary>
        /// Destroys this player's highlights and unregisters it; for a remote player the leaving
        /// notice appears only if players remain.
        /// </summary>
        public override void OnStopClient()
        {
            base.OnStopClient();

            Context.Ctx.Deps.EventManager.BoardCleared -= OnBoardCleared;

            foreach (var uuid in highlightPlaceables.Keys.ToList())
            {
                RemoveTrackPathPlaceable(uuid);
            }

            Context.Ctx.Deps.RailRouteNetworkManager.OnPlayerDisconnected(this);

            if (isLocalPlayer)
            {
                return;
            }

            if (Context.Ctx.Deps.RailRouteNetworkManager.Players.Any())
            {
                ShowNotification(leavingMessage, false, PlayerName);
            }
        }

        /// <summary>
        /// Shows the session-ended message while the client is still connected, otherwise the
        /// leaving message with this player's name.
        /// </summary>
        public override void OnStopLocalPlayer()
        {
            base.OnStopLocalPlayer();
            
            if (NetworkClient.isConnected)
            {
                ShowNotification(sessionEndedMessage);
            }
            else
            {
                ShowNotification(leavingMessage, isLocalPlayer, PlayerName);
            }
        }
        
        /// <summary>
        /// Fills the localized message once with args, then shows it in an info panel under the
        /// shared title.
        /// </summary>
        void ShowNotification(CachedLocalizedString message, params object[] args)
        {
            message.FillLocalizedStringOnce(s =>
            {
                Context.Ctx.Deps.UI.InfoPanelsController.ShowNotificationInfoPanel(notificationTitle.GetLocalizedString(), s,
                    null, null, 5, InfoPanelModel.PanelLocation.Preferred);
            }, args);
        }

        /// <summary>
        /// Only the local instance follows the pointer, and only in the Game or Construction
        /// context; z is forced to 0.
        /// </summary>
        void Update()
        {
            if (!isLocalPlayer)
            {
                return;
            }

            if (this.playerContext == PlayerContext.Game || this.playerContext == PlayerContext.Construction)
            {
                point = Context.Ctx.Deps.InputController.GetInteractionPositionInWorldPoint();
                transform.position = new Vector3(point.x, point.y, 0);
            }
        }

        /// <summary>
        /// An existing entry with the same id is destroyed first, so Add never throws on a
        /// duplicate.
        /// </summary>
        public void AddTrackPathPlaceable(string id, TrackPathPlaceable trackPathPlaceable)
        {
            if (highlightPlaceables.ContainsKey(id))
            {
                RemoveTrackPathPlaceable(id);
            }

            highlightPlaceables.Add(id, trackPathPlaceable);
        }

        public void RemoveTrackPathPlaceable(string id)
        {
            if (highlightPlaceables.Remove(id, out var placed))
            {
                placed.Destroy();
            }
        }
    }
}
