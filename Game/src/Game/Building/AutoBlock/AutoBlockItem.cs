/*
 * Describes the auto block building item. It is gated by the Autoblock research and listed under
 * Connections in the construction menu. It is not available in game and not an inventory item,
 * costs 4000 per block and has no upkeep. Registration binds the railroad AutoBlock type to its
 * prefab address.
 */
using System;
using Game.Context;
using Game.Railroad;
using UnityEngine;

namespace Game.Building.AutoBlock
{
    public class AutoBlockItem : SingleResearchBuildingItem
    {
        public override String Id => "autoBlock";

        protected override String LsKey => "buttons_build_autoblock_title";
        protected override String LsDescriptionTitleKey => "building_item_autoblock_description_title";
        protected override String LsDescriptionTextKey => "building_item_autoblock_description_text";

        public override BuildingCategory Category => BuildingCategory.Connections;

        public override string FontIcon => "\uf101";
        public override string ContextVideo => "Sprites/upgrades/auto-block.webm";
        public override string ContextImage => null;

        public override int? BuyPrice => 4000;
        public override int? Upkeep => 0;

        public AutoBlockItem() : base(ResearchController.Research.Autoblock)
        {
        }

        public override bool IsConstructionMenuItem => true;
        public override bool IsAvailableInGame => false;
        public override bool IsInventoryItem => false;

        protected override String PrefabAddress => "Assets/Prefabs/AutoBlock Prefab.prefab";

        public override void OnRegistration()
        {
            Ctx.Deps.NodeRepository.RegisterPrefab(typeof(global::Game.Railroad.AutoBlock),
                PrefabAddress);
        }

        public override bool CanBuild(IModelObject modelObject)
        {
            // Only railroad AutoBlock objects count as built by this item.
            return modelObject is global::Game.Railroad.AutoBlock;
        }

        /// <summary>
        /// Multiplies BuyPrice by the block count, for example 3 blocks give 3 × 4000 = 12000.
        /// </summary>
        public int Price(int numOfBlocks)
        {
            return (int) BuyPrice * numOfBlocks;
        }
    }
}
