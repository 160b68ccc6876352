/*
 * Model of a zero-length shunting track accessory that carries a shunting group and pays upkeep.
 * The group setter also stores the value in a static default shared by all instances, so each new
 * track starts with the group last assigned anywhere. The setter also refreshes the board view.
 * The save, network-data and config-paste hooks carry the group through saving, rebuilding and
 * copy-paste.
 */
using System;
using Game.Context;
using Game.Railroad;
using static Game.Score.Wallet;
using UnityEngine;

namespace Game.Building.ShuntingTrack
{
    public class ShuntingTrack : TrackAccessory, IRequiringUpkeep
    {
        /// <summary>
        /// Shared across all instances and starts as "a". Every ShuntingGroup assignment, null
        /// included, overwrites it, and the board view shows it as the label until a model exists.
        /// </summary>
        public static string NextShuntingGroup { get; private set; } = "a";
        
        private string shuntingGroup;

        public string ShuntingGroup
        {
            get => shuntingGroup;
            set
            {
                shuntingGroup= value;
                NextShuntingGroup = value;
                BoardNode?.Refresh();
            }
        }

        public override float Length => 0;

        public override string GetNamePrefix()
        {
            return nameof(ShuntingTrack);
        }

        public override ISavedRailNetworkData GetSavedRailNetworkData()
        {
            return new SavedRailNetworkData(this);
        }

        public override ISavedNodeState GetSavedState()
        {
            return new SavedShuntingTrackState(this);
        }

        /// <summary>
        /// Uses the largest int value, so no other node can have a higher order.
        /// </summary>
        public override int ExecutionOrder => int.MaxValue;

        [Serializable]
        public class SavedRailNetworkData : SavedRailNetworkData<ShuntingTrack>
        {
            private SavedRailNetworkData()
            {
            }

            public SavedRailNetworkData(ShuntingTrack shuntingTrack) : base(shuntingTrack)
            {
            }

            public override Node Create()
            {
                return new ShuntingTrack(gridPoint);
            }
        }

        /// <summary>
        /// Looked up from this track's building item; an item with no upkeep value gives 0.
        /// </summary>
        public int Upkeep =>
            Ctx.Deps.BuildingItemRepository.GetItem(this).Upkeep.GetValueOrDefault();
        
        public ShuntingTrack(Vector2 gridPoint, BoardShuntingTrack boardShuntingTrack = null) : base(gridPoint)
        {
            BoardNode = boardShuntingTrack;
            ShuntingGroup = NextShuntingGroup;
        }

        /// <summary>
        /// Through the setter, setting null also makes null the default group for the next track
        /// built.
        /// </summary>
        public override void ClearConfiguration()
        {
            ShuntingGroup = null;
        }

        protected override void UpdateConfiguration()
        {
        }

        public override bool IsConfigurationValid()
        {
            return ShuntingGroup != null;
        }

        public override void PasteConfig(ISavedNodeState savedState)
        {
            // A saved state of another type gives a null group, which IsConfigurationValid then
            // reports as invalid.
            ShuntingGroup = (savedState as SavedShuntingTrackState)?.shuntingGroup;
            OnConfigurationPasted();
        }

        public override bool IsConfigTransferable(ISavedNodeState savedState)
        {
            return savedState is SavedShuntingTrackState;
        }

        public override System.Collections.Generic.IEnumerable<IConfigTransferable> NeighboursForConfigPaste()
        {
            return null;
        }

        public void OnUpkeepCollected()
        {
            Board.ScrollText.ShowText((-Upkeep).ToString(), BoardObject.GameObject.transform.position,
                Board.ScrollText.Type.Warning, true, 7);
        }
    }
}
