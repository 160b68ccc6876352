/*
 * Shop and construction entry for the relay sensor. It is unlocked by the RelaySensor research,
 * costs 5000 to buy with no upkeep, and sits in the Sensors category with exclusion group 1. On
 * registration it maps the RelaySensor node type to its prefab. It can only build RelaySensor
 * models.
 */
using Game.Context;

namespace Game.Building.RelaySensor
{
	public class RelaySensorItem : SingleResearchBuildingItem<RelaySensorBuilder>
	{
		public override string Id => "RelaySensor";
		protected override string LsKey => "buttons_build_relay_sensor_title";
		protected override string LsDescriptionTitleKey => "building_item_relay_sensor_description_title";
		protected override string LsDescriptionTextKey => "building_item_relay_sensor_description_text";
		public override BuildingCategory Category => BuildingCategory.Sensors;
		public override string FontIcon => "\ue04b";
		public override string ContextVideo => "Sprites/upgrades/relay-sensor.webm";
		public override string ContextImage => null;

		protected override string PrefabAddress => "Assets/Prefabs/Building/RelaySensor/Relay Sensor.prefab";

		public override int? BuyPrice => 5000;
		public override int? Upkeep => 0;
		
		public override bool IsConstructionMenuItem => true;
		public override bool IsAvailableInGame => true;
		public override bool IsInventoryItem => true;
		
		public override int? ExclusionGroup => 1;

		public RelaySensorItem() : base(ResearchController.Research.RelaySensor)
		{
		}
		
		public override void OnRegistration()
		{
			// Links the RelaySensor type to the same prefab address the item uses.
			Ctx.Deps.NodeRepository.RegisterPrefab(typeof(RelaySensor), PrefabAddress);
		}

		public override bool CanBuild(IModelObject modelObject) => modelObject is RelaySensor;
	}
}
