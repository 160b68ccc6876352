using System.Collections.Generic;
using System.Threading.Tasks;
using Utils;
using JetBrains.Annotations;
using UnityEngine;

namespace Game.Building
{
    /// <summary>
    /// Catalogue entry for one buildable item, covering its texts, prices and research.
    /// </summary>
    public interface IBuildingItem
    {
        /// <summary>
        /// Unique id used for referencing a specific building item.
        /// </summary>
        string Id { get; }

        /// <summary>
        /// The category e.g. signals, sensors, buildings.
        /// </summary>
        BuildingCategory Category { get; }

        /// <summary>
        /// The main name to be displayed in the GUI.
        /// </summary>
        CachedLocalizedString Name { get; }

        /// <summary>
        /// The title for the building's description if available.
        /// </summary>
        CachedLocalizedString DescriptionTitle { get; }

        /// <summary>
        /// The introductory or unique description if available.
        /// </summary>
        CachedLocalizedString DescriptionText { get; }

        /// <summary>
        /// A character used as icon or null.
        /// </summary>
        string FontIcon { get; }
        
        /// <summary>
        /// Optional video URL
        /// </summary>
        [CanBeNull]
        string ContextVideo { get; }
        
        /// <summary>
        /// Optional picture URL
        /// </summary>
        [CanBeNull]
        string ContextImage { get; }

        /// <summary>
        /// The price to buy or null if not available for sale (e.g. if not part of the construction menu).
        /// </summary>
        int? BuyPrice { get; }

        /// <summary>
        /// The upkeep or null if no upkeep applicable.
        /// </summary>
        int? Upkeep { get; }

        /// <summary>
        /// True if this is part of the construction menu and researched.
        /// </summary>
        bool IsResearched { get; }

        /// <summary>
        /// The researches containing this item.
        /// </summary>
        List<ResearchController.Research> UnlockedBy { get; }

        /// Part of the construction menu e.g. signals, sensors, buildings.
        /// By convention only Connector items return false as they can only be used from the Connector tool and not the construction menu
        bool IsConstructionMenuItem { get; }

        /// <summary>
        /// Whether this BuildingItem is still used or rather deprecated.
        /// </summary>
        bool IsAvailableInGame { get; }

        /// <summary>
        /// Whether the item can be stored in and built from the inventory.
        /// </summary>
        bool IsInventoryItem { get; }

        /// <summary>
        /// For exclusion of each BuildingItem in a given group number.
        /// </summary>
        int? ExclusionGroup { get; }

        /// <summary>
        /// Async because the builder prefab is loaded before use.
        /// </summary>
        Task<IBuilder> CreateBuilder(Transform parent);

        /// Put code here to be run when all building items are registered via the RegisterBuildingItems.
        /// Useful e.g. for providing predecessor building items, like which conversions lead to a building
        void OnRegistration();

        /// BuildingItems can define additional constraint logic, like Semaphores being restricted to tracks, a
        /// BoundaryWall not allowed to be build next to platforms/other walls, etc.
        bool CanBuild(IModelObject modelObject);
    }
}
