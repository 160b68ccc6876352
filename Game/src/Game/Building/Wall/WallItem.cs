/*
 * Describes walls as a building item: listed in the construction menu, always researched and free
 * of upkeep, but not available in the normal game or the inventory. It loads its prefab by address
 * and applies only to Wall model objects.
 */
using System.Collections.Generic;

namespace Game.Building.Wall
{
    public class WallItem : AddressableLoadingBuildingItem
    {
        public override string Id => "wall";

        protected override string LsKey => "buttons_build_wall_title";
        protected override string LsDescriptionTitleKey => "building_item_wall_description_title";
        protected override string LsDescriptionTextKey => "building_item_wall_description_text";

        public override BuildingCategory Category => BuildingCategory.Buildings;
        public override string FontIcon => "\uF851";
        public override string ContextVideo => null;
        public override string ContextImage => null;
        /// <summary>
        /// Has no initializer or assignment here, so it stays null.
        /// </summary>
        public override int? BuyPrice { get; }
        public override int? Upkeep => 0;
        public override bool IsResearched => true;
        public override List<ResearchController.Research> UnlockedBy => null;
        public override bool IsConstructionMenuItem => true;
        public override bool IsAvailableInGame => false;
        public override bool IsInventoryItem => false;

        protected override string PrefabAddress => "Assets/Prefabs/Wall Prefab.prefab";

        public override bool CanBuild(IModelObject modelObject)
        {
            // True only for Wall instances; a null model object gives false.
            return modelObject is Game.Building.Wall.Wall;
        }
    }
}
