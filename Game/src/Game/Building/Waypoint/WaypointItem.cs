/*
 * Defines the waypoint as an inventory item in the Connections category of the construction menu,
 * with a fixed price and no upkeep. The item is always available in game and is gated by one
 * research. On registration it maps the waypoint model to its prefab, and it builds only waypoint
 * model objects.
 */
#nullable enable

using Game.Board;
using Game.Contract;
using Game.Context;
using Game.Railroad;

namespace Game.Building.Waypoint {
    public class WaypointItem : SingleResearchBuildingItem<WaypointBuilder> {
        /// <summary>
        /// Kept public and constant so that FontIcon and any other reader share one glyph value.
        /// </summary>
        public const string IconGlyph = "\uE052";

        public override string Id => "waypoint";

        protected override string LsKey => "buttons_build_waypoint_title";
        protected override string LsDescriptionTitleKey => "building_item_waypoint_description_title";
        protected override string LsDescriptionTextKey => "building_item_waypoint_description_text";
        public override BuildingCategory Category => BuildingCategory.Connections;
        public override string FontIcon => IconGlyph;

        public override string? ContextVideo => null;
        public override string? ContextImage => null;

        /// <summary>
        /// Costs 2000 per waypoint and has no upkeep.
        /// </summary>
        public override int? BuyPrice => 2000;
        public override int? Upkeep => null;
        public override bool IsConstructionMenuItem => true;
        public override bool IsAvailableInGame => true;
        public override bool IsInventoryItem => true;
        public override int? ExclusionGroup => null;

        protected override string PrefabAddress => "Assets/Prefabs/Building/Waypoint/Waypoint.prefab";

        /// <summary>
        /// Passes Research.Waypoint to the base class; it is the only research this item names.
        /// </summary>
        public WaypointItem() : base(ResearchController.Research.Waypoint) {
        }

        /// <summary>
        /// Maps the Waypoint model type to its prefab so the node repository can spawn it.
        /// </summary>
        public override void OnRegistration() {
            Ctx.Deps.NodeRepository.RegisterPrefab(typeof(Game.Building.Waypoint.Waypoint), this.PrefabAddress);
        }

        /// <summary>
        /// Only the Waypoint type matches, so the backing Station that the builder creates
        /// alongside it is not accepted here.
        /// </summary>
        public override bool CanBuild(IModelObject modelObject) {
            return modelObject is Game.Building.Waypoint.Waypoint;
        }
    }
}
