/*
 * Builds arrival sensors off the platforms and links each one to the station found at the track's
 * centre. When a sensor is built into an existing container, a sensor already there that belongs
 * to another station is removed first. Removal happens only if that station has no arrival sensor
 * in any of its platform containers. Otherwise the existing sensor is reused. New sensors are
 * created with the station when one is found, and without it otherwise. The item sets the sensor's
 * menu entry, its price of 15000, its research and its own exclusion group. On registration, it
 * also registers the prefab for the ArrivalSensor node type.
 */
namespace Game.Building.Sensor;

using Board;
using Board.Sensor;
using Railroad;
using Railroad.Sensor;
using Utils;
using static Context.Ctx;
using static TrackUtils;

public class ArrivalSensorBuilder
    : TrackAccessoryBuilder<ArrivalSensor, BoardAutoSignalSensor, ArrivalSensorItem> {
    protected override bool BuildableInStation => false;

    protected override bool BuildableOutsideStation => true;

    protected override TrackAccessory.AccessoryType AccessoryType =>
        TrackAccessory.AccessoryType.ArrivalSensor;

    /// <summary>
    /// Finds the station at the track centre, gets or creates the container at the current grid
    /// point, and then reuses or creates the sensor in it.
    /// </summary>
    protected override ArrivalSensor BuildOnTrack(Track track) {
        UnityEngine.Debug.Log(string.Format("Placing track accessory container on track: {0}",
            CurrentGridPoint));
        Station station = FindStation(track.GetCenter());
        TrackAccessoryContainer container =
            ((INodeAccessoryHolder)ExpandedNode).GetOrCreateTrackAccessoryContainer(
                CurrentGridPoint);
        ArrivalSensor sensor = BuildInStationContainer(container, station);
        return sensor;
    }

    protected override ArrivalSensor BuildInTrackAccessoryContainer(
        TrackAccessoryContainer container) {
        // The target station is the one owning the container's connection.
        Station searchedNewStation = container.BelongsTo.BelongsTo;
        Station oldStation =
            (container.FindTrackAccessoryOfType<ArrivalSensor>() as
                StationArrivalSensor)?.Station;
        // The old sensor is replaced only when its station is different from the target and can be
        // detached.
        if (oldStation != null && searchedNewStation != oldStation &&
            CanBeDetachedFromStation(oldStation)) {
            container.RemoveTrackAccessory(
                container.FindTrackAccessoryOfType<ArrivalSensor>());
        }

        ArrivalSensor accessory =
            BuildInStationContainer(container, searchedNewStation);
        // The sensor starts listening for changes before the built event is raised.
        accessory.ListenToChanges(null);
        Deps.EventManager.TriggerEvent(Deps.EventManager.TrackAccessoryBuilt, accessory);
        return accessory;
    }

    /// <summary>
    /// Returns a sensor already in the container unchanged, without checking its station. Otherwise
    /// it creates one bound to the station, or unbound when the station is null.
    /// </summary>
    private ArrivalSensor BuildInStationContainer(
        TrackAccessoryContainer container,
        Station station) {
        ArrivalSensor accessory = container.FindTrackAccessoryOfType<ArrivalSensor>();
        if (accessory == null) {
            if (station == null) {
                return (ArrivalSensor)GameBoard.CreateTrackAccessory(container,
                    AccessoryType);
            }

            return (ArrivalSensor)GameBoard.CreateTrackAccessory(container, AccessoryType,
                station);
        }

        return accessory;
    }

    /// <summary>
    /// True when none of the station's platform connections has a container holding an arrival
    /// sensor. A station with no platform connections counts as detachable.
    /// </summary>
    private static bool CanBeDetachedFromStation(Station station) {
        return station.PlatformConnections.TrueForAll(platform =>{
                   return platform.TrackAccessoryContainers.TrueForAll(
                       container =>{
                          return container.FindTrackAccessoryOfType<ArrivalSensor>() ==
                              null;
                      });
               });
    }
}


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

    public override int? Upkeep => 0;

    public override bool IsConstructionMenuItem => true;

    public override bool IsAvailableInGame => true;

    public override bool IsInventoryItem => true;

    /// <summary>
    /// No other item shown uses group -1, so the exclusion check in TrackAccessoryBuilder does not
    /// block the arrival sensor against departure or routing sensors.
    /// </summary>
    public override int? ExclusionGroup => -1;

    protected override string PrefabAddress =>
        "Assets/Prefabs/Automation/Arrival Sensor Prefab.prefab";

    public ArrivalSensorItem() : base(ResearchController.Research.ArrivalSensor) { }

    public override void OnRegistration() {
        Context.Ctx.Deps.NodeRepository.RegisterPrefab(typeof(ArrivalSensor), PrefabAddress);
    }

    /// <summary>
    /// The test uses is, so ArrivalSensor subclasses also pass.
    /// </summary>
    public override bool CanBuild(IModelObject modelObject) {
        return modelObject is ArrivalSensor;
    }
}
