/*
 * Catalog entry for the stabling sensor: a researchable, buyable sensor with its price, upkeep,
 * localisation keys, icon, context video and prefab. When registered, it links the StablingSensor
 * model type to its prefab in the node repository. It can only build StablingSensor objects.
 */
using UnityEngine;
using Game.Railroad;
using Game.Placeables;
using Game.Context;

namespace Game.Building.StablingSensor {
    public class StablingSensorItem : SingleResearchBuildingItem<StablingSensorBuilder> {
        public override string Id => "stablingSensor";
        protected override string LsKey => "buttons_build_stabling_sensor_title";
        protected override string LsDescriptionTitleKey => "building_item_stabling_sensor_description_title";
        protected override string LsDescriptionTextKey => "building_item_stabling_sensor_description_text";
        public override BuildingCategory Category => BuildingCategory.Sensors;
        public override string FontIcon => "\uE03E";
        public override string ContextVideo => "Sprites/upgrades/stabling-sensor.webm";
        public override string ContextImage => null;
        public override int? BuyPrice => 10000;
        /// <summary>
        /// StablingSensor.Upkeep reads this value through the building item repository and shows it
        /// when upkeep is collected.
        /// </summary>
        public override int? Upkeep => 4000;
        public override bool IsConstructionMenuItem => true;
        public override bool IsAvailableInGame => true;
        public override bool IsInventoryItem => true;
        public override int? ExclusionGroup => -1;

        protected override string PrefabAddress => "Assets/Prefabs/Building/StablingSensor/Stabling Sensor.prefab";
        /// <summary>
        /// The item is tied to the StablingSensor research.
        /// </summary>
        public StablingSensorItem() : base(ResearchController.Research.StablingSensor) { }

        public override void OnRegistration() {
            Ctx.Deps.NodeRepository.RegisterPrefab(typeof(StablingSensor), this.PrefabAddress);
        }

        public override bool CanBuild(IModelObject modelObject) {
            return modelObject is StablingSensor;
        }
    }
}
