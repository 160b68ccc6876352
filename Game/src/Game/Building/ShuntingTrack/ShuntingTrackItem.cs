/*
 * Describes the shunting track as an inventory item in the connections construction menu, unlocked
 * by one research. It also links the ShuntingTrack model type to its prefab, so built tracks can
 * be instantiated and matched back to this item.
 */
using Game.Placeables;
using Game.Placeables.Items;
using UnityEngine;
using static Game.Context.Ctx;
using Utils;

namespace Game.Building.ShuntingTrack
{
    /// <summary>
    /// Inventory item for shunting tracks: buy price 4000, upkeep 2000, gated by ShuntingTrack
    /// research.
    /// </summary>
    public class ShuntingTrackItem : SingleResearchBuildingItem<ShuntingTrackBuilder>
    {
        public override string Id => "shuntingTrack";
        protected override string LsKey => "buttons_build_shunting_track_title";
        protected override string LsDescriptionTitleKey => "building_item_shunting_track_description_title";
        protected override string LsDescriptionTextKey => "building_item_shunting_track_description_text";
        public override BuildingCategory Category => BuildingCategory.Connections;
        public override string FontIcon => "\uE01E";
        public override string ContextVideo => null;
        public override string ContextImage => null;
        public override int? BuyPrice => 4000;
        /// <summary>
        /// ShuntingTrack.Upkeep reads this value through the item repository, so collecting upkeep
        /// shows -2000 above each track.
        /// </summary>
        public override int? Upkeep => 2000;
        public override bool IsConstructionMenuItem => true;
        public override bool IsAvailableInGame => true;
        public override bool IsInventoryItem => true;
        public override int? ExclusionGroup => 0;
        protected override string PrefabAddress => "Assets/Prefabs/Building/ShuntingTrack/Shunting Track.prefab";

        /// <summary>
        /// The research passed to the base class is the single one that gates this item.
        /// </summary>
        public ShuntingTrackItem() : base(ResearchController.Research.ShuntingTrack)
        {
        }
            

        public override void OnRegistration()
        {
            // This maps the model type to its prefab so the node repository can instantiate it.
            Deps.NodeRepository.RegisterPrefab(typeof(Building.ShuntingTrack.ShuntingTrack), PrefabAddress);
        }

        /// <summary>
        /// Only ShuntingTrack models pass, so this item never claims any other model object,
        /// including other track accessories.
        /// </summary>
        public override bool CanBuild(IModelObject modelObject)
        {
            return modelObject is Building.ShuntingTrack.ShuntingTrack;
        }
    }
}
