/*
 * Defines the tunnel building item, unlocked by tunnel research: its localization keys, category,
 * icon and base buy price of 20 with no upkeep. Tunnels are built from the construction menu and
 * never come from inventory. Price grows faster than length, by the power 1.2. On registration it
 * binds the portal and tunnel prefabs and the tunnel detail panel.
 */
using System;
using Game.Context;
using Game.Placeables;
using Game.Placeables.Items;
using Game.Railroad;
using Game.Score;
using static Game.Score.Wallet;
using UnityEngine;
using UnityEngine.Assertions;
using Utils;
using static System.Math;

namespace Game.Building.Tunnel
{
    public class TunnelItem : SingleResearchBuildingItem
    {
        public override string Id { get; } = "tunnel";
        protected override string LsKey { get; } = "buttons_build_tunnel_title";
        protected override string LsDescriptionTitleKey { get; } = "building_item_tunnel_description_title";
        protected override string LsDescriptionTextKey { get; } = "building_item_tunnel_description_text";

        public override BuildingCategory Category { get; } = BuildingCategory.Connections;

        public override string FontIcon { get; } = "\ue011";

        public override string ContextVideo => null;
        public override string ContextImage => null;

        public override int? BuyPrice { get; } = 20;
        public override int? Upkeep { get; } = 0;
        public override bool IsConstructionMenuItem => true;
        public override bool IsAvailableInGame => true;
        public override bool IsInventoryItem => false;
        protected override string PrefabAddress => "Assets/Prefabs/Tunnel Portal Prefab.prefab";

        /// <summary>
        /// Exponent above 1, so doubling the length more than doubles the price.
        /// </summary>
        private const float TunnelBuyExponent = 1.2f;
        
        public TunnelItem() : base(ResearchController.Research.Tunnels) { }

        /// <summary>
        /// Example: length 10 gives 10^1.2 ≈ 15.85, times 20 ≈ 317, before MathUtils.Ceiling is
        /// applied with 500.
        /// </summary>
        public int Price(float length) => Utils.MathUtils.Ceiling(BuyPrice.Value * Pow(length, TunnelBuyExponent), 500);

        public override void OnRegistration() {
            Ctx.Deps.NodeRepository.RegisterPrefab(typeof(TunnelPortal), PrefabAddress);
            Ctx.Deps.NodeRepository.RegisterPrefab(typeof(Railroad.Tunnel), "Assets/Prefabs/Tunnel.prefab");
            Ctx.Deps.DetailPanelController.RegisterPrefab(typeof(Railroad.Tunnel), "Assets/Prefabs/UI/Blocks/Node Panel/Tunnel Details Panel.prefab");
        }

        /// <summary>
        /// Only tunnel model objects count as built by this item.
        /// </summary>
        public override bool CanBuild(IModelObject modelObject) {
            return modelObject is Railroad.Tunnel;
        }
    }
}
