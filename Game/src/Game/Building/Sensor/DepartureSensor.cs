/*
 * Declares the build tool, bulldozer and item for departure sensors. These can only be built on
 * track assigned as a platform. Any other spot is refused with the platform-required message.
 * Removal goes through the shared SensorBulldozer. The item costs 10000 and is unlocked by the
 * DepartureSensor research. It shares exclusion group 1 with routing sensors, so the two can never
 * share a container.
 */
namespace Game.Building.Sensor;

using Board;
using Board.Sensor;
using Railroad;
using Railroad.Sensor;
using Utils;

public class DepartureSensorBuilder
    : TrackAccessoryBuilder<DepartureSensor, BoardAutoSignalSensor, DepartureSensorItem> {
    protected override bool BuildableInStation => true;

    protected override bool BuildableOutsideStation => false;

    /// <summary>
    /// Topology failures show the platform-required message instead of the base builder's default.
    /// </summary>
    protected override CachedLocalizedString CantBuildByTopologyMessage =>
        LsPlatformRequired;

    protected override TrackAccessory.AccessoryType AccessoryType =>
        TrackAccessory.AccessoryType.DepartureSensor;
}


public class DepartureSensorBulldozer
    : SensorBulldozer<BoardAutoSignalSensor, DepartureSensorItem> { }


public class DepartureSensorItem : SingleResearchBuildingItem<DepartureSensorBuilder> {
    public override string Id => "departureSensor";

    protected override string LsKey => "buttons_build_station_sensor_title";

    protected override string LsDescriptionTitleKey =>
        "building_item_departure_sensor_description_title";

    protected override string LsDescriptionTextKey =>
        "building_item_departure_sensor_description_text";

    public override BuildingCategory Category => BuildingCategory.Sensors;

    public override string FontIcon => "\uE003";

    public override string ContextVideo => "Sprites/upgrades/departure-sensor.webm";

    public override string ContextImage => null;

    public override int? BuyPrice => 10000;

    public override int? Upkeep => 0;

    public override bool IsConstructionMenuItem => true;

    public override bool IsAvailableInGame => true;

    public override bool IsInventoryItem => true;

    /// <summary>
    /// Group 1 is shared with RoutingSensorItem.
    /// </summary>
    public override int? ExclusionGroup => 1;

    protected override string PrefabAddress =>
        "Assets/Prefabs/Automation/Departure Sensor Prefab.prefab";

    public DepartureSensorItem() : base(ResearchController.Research.DepartureSensor) { }

    /// <summary>
    /// Registers this prefab for the DepartureSensor node type, so the node repository can find it.
    /// </summary>
    public override void OnRegistration() {
        Context.Ctx.Deps.NodeRepository.RegisterPrefab(typeof(DepartureSensor),
            PrefabAddress);
    }

    public override bool CanBuild(IModelObject modelObject) {
        return modelObject is DepartureSensor;
    }
}
