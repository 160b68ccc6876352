/*
 * Declares the build tool, bulldozer and item for routing sensors. They can be built only away
 * from platforms. Removal goes through SensorBulldozer. The item costs 25000 and is unlocked by
 * the RoutingSensor research. It is in exclusion group 1 with departure sensors, so the two cannot
 * share a container.
 */
namespace Game.Building.Sensor;

using Board;
using Board.Sensor;
using Railroad;
using RoutingSensor;
using Utils;

public class RoutingSensorBuilder
    : TrackAccessoryBuilder<RoutingSensor, BoardAutoSignalSensor, RoutingSensorItem> {
    protected override bool BuildableInStation => false;

    protected override bool BuildableOutsideStation => true;

    protected override TrackAccessory.AccessoryType AccessoryType =>
        TrackAccessory.AccessoryType.RoutingSensor;
}


public class RoutingSensorBulldozer
    : SensorBulldozer<BoardAutoSignalSensor, RoutingSensorItem> { }


public class RoutingSensorItem : SingleResearchBuildingItem<RoutingSensorBuilder> {
    public override string Id => "routingSensor";

    protected override string LsKey => "buttons_build_routing_sensor_title";

    protected override string LsDescriptionTitleKey =>
        "building_item_routing_sensor_description_title";

    protected override string LsDescriptionTextKey =>
        "building_item_routing_sensor_description_text";

    public override BuildingCategory Category => BuildingCategory.Sensors;

    public override string FontIcon => "\uE001";

    public override string ContextVideo => "Sprites/upgrades/routing-sensor.webm";

    public override string ContextImage => null;

    public override int? BuyPrice => 25000;

    public override int? Upkeep => 0;

    public override bool IsConstructionMenuItem => true;

    public override bool IsAvailableInGame => true;

    public override bool IsInventoryItem => true;

    /// <summary>
    /// Group 1 is shared with DepartureSensorItem.
    /// </summary>
    public override int? ExclusionGroup => 1;

    protected override string PrefabAddress =>
        "Assets/Prefabs/Automation/Routing Sensor Prefab.prefab";

    public RoutingSensorItem() : base(ResearchController.Research.RoutingSensor) { }

    public override void OnRegistration() {
        Context.Ctx.Deps.NodeRepository.RegisterPrefab(typeof(RoutingSensor),
            PrefabAddress);
    }

    public override bool CanBuild(IModelObject modelObject) {
        // Unlike the other sensor items, it compares exact types, so subclasses of RoutingSensor
        // are not accepted.
        return modelObject.GetType() == typeof(RoutingSensor);
    }
}
