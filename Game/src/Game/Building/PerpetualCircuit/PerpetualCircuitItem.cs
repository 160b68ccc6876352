/*
 * Describes the perpetual circuit as a purchasable building item in the Signals category that is
 * unlocked by research.
 */
namespace Game.Building.PerpetualCircuit
{
    public class PerpetualCircuitItem: SingleResearchBuildingItem
    {
        public override string Id => "perpetualCircuit";
        protected override string LsKey => "buttons_build_perpetual_circuit_title";
        protected override string LsDescriptionTitleKey => "building_item_perpetual_circuit_description_title";
        protected override string LsDescriptionTextKey => "building_item_perpetual_circuit_description_text";
        public override BuildingCategory Category => BuildingCategory.Signals;
        public override string FontIcon => "\ue051";
        public override string ContextVideo => "Sprites/upgrades/perpetual-circuit.webm";
        public override string ContextImage => null;
        /// <summary>
        /// Costs 2000 with no upkeep; since it is also an inventory item, a circuit can be bought
        /// or taken from the inventory.
        /// </summary>
        public override int? BuyPrice => 2000;
        public override int? Upkeep => null;
        
        public override bool IsConstructionMenuItem => true;
        public override bool IsAvailableInGame => true;
        public override bool IsInventoryItem => true;
        
        protected override string PrefabAddress => "Assets/Prefabs/Perpetual Circuit Prefab.prefab";
        

        /// <summary>
        /// Ties availability to the PerpetualCircuit research through the base class.
        /// </summary>
        public PerpetualCircuitItem() : base(ResearchController.Research.PerpetualCircuit) { }

        public override bool CanBuild(IModelObject modelObject)
        {
            // Only perpetual circuit model objects can be built with this item.
            return modelObject is PerpetualCircuit;
        }

       
    }
}
