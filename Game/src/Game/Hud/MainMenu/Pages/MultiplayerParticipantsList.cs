/*
 * Fills the participant list from the network manager's players, skipping any whose name is still
 * null, and builds each row from the serialized item prefab with automatic layout.
 */
using System.Collections.Generic;
using System.Linq;
using Game.Hud.LeftPanel;
using Game.Level;
using Multiplayer;
using UnityEngine;

namespace Game.Hud.MainMenu.Pages
{
    public class MultiplayerParticipantsList : AbstractListPanel<RailRoutePlayer, MultiplayerParticipantListItem>
    {
        [SerializeField] private MultiplayerParticipantListItem itemPrefab;

        protected override bool ManualLayout => false;

        protected override IList<RailRoutePlayer> GetItems()
        {
            // ToList takes a snapshot, so later changes to Players do not alter the list being
            // laid out.
            return Deps.RailRouteNetworkManager.Players.Where(p => p.PlayerName != null).ToList();
        }

        protected override MultiplayerParticipantListItem GetItemPrefab()
        {
            return itemPrefab;
        }
    }
}
