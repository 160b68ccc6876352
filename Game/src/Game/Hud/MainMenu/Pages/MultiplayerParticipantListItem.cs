/*
 * Shows one participant row with the player's name and a kick button. The button appears only on
 * the server and never for the local player. Clicking it asks the network manager to kick that
 * row's player and logs a warning.
 */
using Game.Hud.LeftPanel;
using Multiplayer;
using TMPro;
using UIElements;
using UnityEngine;

namespace Game.Hud.MainMenu.Pages
{
    public class MultiplayerParticipantListItem : AbstractListPanelItem<RailRoutePlayer>
    {
        [SerializeField] private TMP_Text playerName;
        [SerializeField] private MultiTargetButton kickButton;

        public override void SetItem(RailRoutePlayer item, bool even)
        {
            base.SetItem(item, even);
            playerName.text = item.PlayerName;
            
            kickButton.gameObject.SetActive(Mirror.NetworkServer.active && !item.isLocalPlayer);
        }

        public void OnKickClicked()
        {
            Deps.RailRouteNetworkManager.KickPlayer(Item);
            Debug.LogWarning($"Player {Item.PlayerName} kicked");
        }
    }
}
