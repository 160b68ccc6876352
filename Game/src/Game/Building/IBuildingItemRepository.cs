using System.Collections.Generic;
using System.Threading.Tasks;
using JetBrains.Annotations;

namespace Game.Building
{
    /// <summary>
    /// Registry of all building items, looked up by type, id, category or model.
    /// </summary>
    public interface IBuildingItemRepository
    {
        /// <summary>
        /// Items must be registered before any OnRegistration callback runs.
        /// </summary>
        void Register(IBuildingItem buildingItem);
        
        /// <summary>
        /// Returns every registered item of the given type.
        /// </summary>
        IEnumerable<TBuildingItem> GetItems<TBuildingItem>() where TBuildingItem : IBuildingItem;

        /// <summary>
        /// When all is false, the result is filtered, going by IsConstructionMenuItem and
        /// IsResearched.
        /// </summary>
        IEnumerable<IBuildingItem> GetItems(BuildingCategory buildingCategory, bool all);

        /// This function assumes there only one BuildingItem of given type. For filtering for
        /// buildings of multiple same types, use GetItemsForType
        TBuildingItem GetItem<TBuildingItem>() where TBuildingItem : IBuildingItem;

        /// Returns BuildingItem to given IModelObject corresponding semantically or null if BuildingItemId null or no model
        /// corresponding
        IBuildingItem GetItem(IModelObject toBuild);

        /// Returns BuildingItem to given BuildingItemId or null if BuildingItemId is null or no BuildingItem corresponding
        IBuildingItem GetItem(string buildItemId);

        /// <summary>
        /// Async because CreateBuilder loads the prefab.
        /// </summary>
        Task<IBuilder> GetBuilder<TBuildingItem>() where TBuildingItem : IBuildingItem;
    }
}
