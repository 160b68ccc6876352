/*
 * Controller holding a fixed list with one item per building kind, except four track items that
 * differ in their arguments. During Awake it calls OnRegistration on each listed item. It then
 * answers lookups by exact type, category, id or buildable model object. GetBuilder instantiates
 * an item's builder parented to this controller's transform.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Game.Building.AutoBlock;
using Game.Building.ConductorOffice;
using Game.Building.CoachYard;
using Game.Building.DispatcherOffice;
using Game.Building.PerpetualCircuit;
using Game.Building.Platform;
using Game.Building.RelaySensor;
using Game.Building.SchedulerOffice;
using Game.Building.Sensor;
using Game.Building.ShuntingCircuit;
using Game.Building.ShuntingSensor;
using Game.Building.ShuntingTrack;
using Game.Building.Signal;
using Game.Building.StablingSensor;
using Game.Building.StationSign;
using Game.Building.SurveyOffice;
using Game.Building.Track;
using Game.Building.Tunnel;
using Game.Building.Wall;
using Game.Context;
using Game.Controller;
using UnityEngine;

namespace Game.Building
{
    public class BuildingItemRepository : AbstractController, IBuildingItemRepository
    {
        /// <summary>
        /// All four tracks share the TrackItem type, so GetItem&lt;TrackItem&gt;() throws; use
        /// GetItems&lt;TrackItem&gt;() or GetItem(id) for them.
        /// </summary>
        private readonly List<IBuildingItem> buildingItems = new()
        {
            new TrackItem("track0", 0, 800),
            new TrackItem("track1", 1, 2000),
            new TrackItem("track2", 2, 5000),
            new TrackItem("track3", 3, 10000),
            new TunnelItem(),
            new AutoBlockItem(),
            new ManualSignalItem(),
            new AutoSignalItem(),
            new ShuntingCircuitItem(),
            new PerpetualCircuitItem(),
            new RelaySensorItem(),
            new DepartureSensorItem(),
            new ArrivalSensorItem(),
            new RoutingSensorItem(),
            new ShuntingTrackItem(),
            new ShuntingSensorItem(),
            new StablingSensorItem(),
            new PlatformItem(),
            new StationSignItem(),
            new WallItem(),
            new ConductorOfficeItem(),
            new DispatcherOfficeItem(),
            new SurveyOfficeItem(),
            new SchedulerOfficeItem(),
            new CoachYardItem()
        };

        protected override void Awake()
        {
            foreach (IBuildingItem buildItem in buildingItems)
            {
                Register(buildItem);
            }
        }

        /// <summary>
        /// Only runs the item's registration hook; it does not add the item to the list used by the
        /// lookups.
        /// </summary>
        public void Register(IBuildingItem buildingItem)
        {
            buildingItem.OnRegistration();
        }

        public TBuildingItem GetItem<TBuildingItem>() where TBuildingItem : IBuildingItem
        {
            var buildItemType = typeof(TBuildingItem);
            // Matches the exact runtime type, not subclasses, and throws when there is no match or
            // more than one.
            return (TBuildingItem)buildingItems.Single(i => buildItemType == i.GetType());
        }

        public IEnumerable<TBuildingItem> GetItems<TBuildingItem>()
            where TBuildingItem : IBuildingItem =>
            buildingItems.Where(i => typeof(TBuildingItem) == i.GetType()).OfType<TBuildingItem>();

        /// <summary>
        /// With all set to true, items not available in game are included too.
        /// </summary>
        public IEnumerable<IBuildingItem> GetItems(BuildingCategory buildingCategory, bool all) =>
            buildingItems
                .Where(item => item.Category == buildingCategory && (all || item.IsAvailableInGame));

        /// <summary>
        /// Returns null when no item can build the object and throws when more than one can.
        /// </summary>
        public IBuildingItem GetItem(IModelObject toBuild) =>
            buildingItems.SingleOrDefault(item => item.CanBuild(toBuild));

        /// <summary>
        /// Throws if the id is unknown or used by more than one item.
        /// </summary>
        public IBuildingItem GetItem(string buildItemId) => buildingItems.Single(i => buildItemId == i.Id);

        public async Task<IBuilder> GetBuilder<TBuildingItem>() where TBuildingItem : IBuildingItem
        {
            // The builder is parented under this repository's game object.
            return await GetItem<TBuildingItem>().CreateBuilder(gameObject.transform);
        }
    }
}
