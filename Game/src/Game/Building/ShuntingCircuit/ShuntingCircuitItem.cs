/*
 * Describes the shunting circuit as a buildable item. It sets the localization keys, the signals
 * build category, the icon, a context video, a buy price and upkeep of 1000 each, and availability
 * in the construction menu and the inventory. The item is gated behind the shunting commands
 * research.
 */
using Game.Building.Placeable;
using Game.Building.Track;
using Game.Placeables.Items;

namespace Game.Building.ShuntingCircuit
{
    public class ShuntingCircuitItem : SingleResearchBuildingItem
    {
        public override string Id => "shuntingCircuit";
        protected override string LsKey => "buttons_build_shunting_circuit_title";
        protected override string LsDescriptionTitleKey => "building_item_shunting_circuit_description_title";
        protected override string LsDescriptionTextKey => "building_item_shunting_circuit_description_text";
        public override BuildingCategory Category => BuildingCategory.Signals;
        public override string FontIcon => "\ue01d";
        public override string ContextVideo => "Sprites/upgrades/shunting-commands.webm";
        public override string ContextImage => null;

        public override int? BuyPrice => 1000;
        public override int? Upkeep => 1000;

        public override bool IsConstructionMenuItem => true;
        public override bool IsAvailableInGame => true;
        public override bool IsInventoryItem => true;
        protected override string PrefabAddress => "Assets/Prefabs/Shunting Circuit Prefab.prefab";
        
        public ShuntingCircuitItem() : base(ResearchController.Research.ShuntingCommands)
        {
        }

        /// <summary>
        /// Accepts only shunting circuit model objects, so this item cannot build any other kind of
        /// object.
        /// </summary>
        public override bool CanBuild(IModelObject modelObject)
        {
            return modelObject is ShuntingCircuit;
        }
    }
}
