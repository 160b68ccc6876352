/*
 * Catalog entry for station signs: free and always researched, with no research that unlocks it.
 * It is a construction menu item but not available in game or as an inventory item. Registration
 * does nothing, and it can only build Station objects.
 */
using System.Collections.Generic;
using Game.Placeables;
using Game.Railroad;

namespace Game.Building.StationSign {
    public class StationSignItem : AddressableLoadingBuildingItem {
        public override string Id => "station-sign";

        protected override string LsKey => "buttons_build_station_title";

        protected override string LsDescriptionTitleKey => "building_item_station_sign_description_title";

        protected override string LsDescriptionTextKey => "building_item_station_sign_description_text";
        public override BuildingCategory Category => BuildingCategory.Buildings;

        public override string FontIcon => "\uE1BF";

        public override string ContextVideo => null;

        public override string ContextImage => null;
        public override int? BuyPrice => 0;
        public override int? Upkeep => 0;
        public override bool IsResearched => true;
        public override List<ResearchController.Research> UnlockedBy => null;
        public override bool IsConstructionMenuItem => true;
        /// <summary>
        /// Unavailable in game while still a construction menu item, which matches the bulldozer
        /// working only in the editor.
        /// </summary>
        public override bool IsAvailableInGame => false;
        public override bool IsInventoryItem => false;
        protected override string PrefabAddress => "Assets/Prefabs/Station Sign Prefab.prefab";

        public override void OnRegistration() {
            // do nothing
        }

        public override bool CanBuild(IModelObject modelObject) {
            // StationBuilder.Build returns a Station, which this check accepts.
            return modelObject is Station;
        }
    }
}
