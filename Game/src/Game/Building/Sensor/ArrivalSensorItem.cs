/*
 * Defines the arrival sensor as a building item tied to the ArrivalSensor research, with its menu
 * text, price and prefab; it registers that prefab for the ArrivalSensor type and accepts only
 * ArrivalSensor model objects as buildable.
 */
namespace Game.Building.Sensor;

using Board;
using Board.Sensor;
using Railroad;
using Railroad.Sensor;
using Utils;
using static Context.Ctx;

// Moved here from ArrivalSensor.cs: that file's ArrivalSensorBuilder is an older twin of ArrivalSensorBuilder.cs and stays out of the build (Game.csproj).
public class ArrivalSensorItem : SingleResearchBuildingItem<ArrivalSensorBuilder> {
    public override string Id => "arrivalSensor";

    protected override string LsKey => "buttons_build_platform_sensor_title";

    protected override string LsDescriptionTitleKey =>
        "building_item_arrival_sensor_description_title";

    protected override string LsDescriptionTextKey =>
        "building_item_arrival_sensor_description_text";

    public override BuildingCategory Category => BuildingCategory.Sensors;

    public override string FontIcon => "\uE000";

    public override string ContextVideo => "Sprites/upgrades/platform-sensor.webm";

    public override string ContextImage => null;

    public override int? BuyPrice => 15000;

    /// <summary>
    /// Zero rather than null, so the item states an upkeep of nothing instead of leaving it unset.
    /// </summary>
    public override int? Upkeep => 0;

    public override bool IsConstructionMenuItem => true;

    public override bool IsAvailableInGame => true;

    public override bool IsInventoryItem => true;

    public override int? ExclusionGroup => -1;

    protected override string PrefabAddress =>
        "Assets/Prefabs/Automation/Arrival Sensor Prefab.prefab";

    /// <summary>
    /// Binds the item to the ArrivalSensor research entry through the base constructor.
    /// </summary>
    public ArrivalSensorItem() : base(ResearchController.Research.ArrivalSensor) { }

    public override void OnRegistration() {
        // Uses the same PrefabAddress the item exposes, so the repository entry and the item name
        // one prefab.
        Context.Ctx.Deps.NodeRepository.RegisterPrefab(typeof(ArrivalSensor), PrefabAddress);
    }

    public override bool CanBuild(IModelObject modelObject) {
        // A plain type test: subclasses of ArrivalSensor also match, and null or any other model
        // object gives false.
        return modelObject is ArrivalSensor;
    }
}
