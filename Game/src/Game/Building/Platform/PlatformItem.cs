/*
 * Describes the platform as a free building item in the Connections category, offered in the
 * construction menu but not in game or in the inventory.
 */
using System.Collections.Generic;

namespace Game.Building.Platform
{
    public class PlatformItem : AddressableLoadingBuildingItem
    {
        public override string Id => "platform";
        protected override string LsKey => "buttons_build_platform_title";
        protected override string LsDescriptionTitleKey => "building_item_platform_description_title";
        protected override string LsDescriptionTextKey => "building_item_platform_description_text";
        public override BuildingCategory Category => BuildingCategory.Connections;
        public override string FontIcon => "\xe453";
        public override string ContextVideo => null;
        public override string ContextImage => null;
        public override int? BuyPrice => 0;
        public override int? Upkeep => 0;

        /// <summary>
        /// Always researched, with no unlocking research.
        /// </summary>
        public override bool IsResearched => true;
        public override List<ResearchController.Research> UnlockedBy => null;

        public override bool IsConstructionMenuItem => true;
        public override bool IsAvailableInGame => false;
        public override bool IsInventoryItem => false;

        protected override string PrefabAddress => "Assets/Prefabs/Platform Prefab.prefab";

        public override void OnRegistration()
        {
            // Registers this prefab with the node repository for the Platform type when the item
            // is registered.
            Context.Ctx.Deps.NodeRepository.RegisterPrefab(typeof(Railroad.Platform), PrefabAddress);
        }

        public override bool CanBuild(IModelObject modelObject)
        {
            // Only platform model objects can be built with this item.
            return modelObject is Railroad.Platform;
        }
    }
}
