/*
 * Describes the canvas-based configuration widget for one maintenance depot, loaded from its
 * addressable prefab; the depot passed in is what the matching view later reads when the placeable
 * is set on it.
 */
using Game.Maintenance;
using Game.Placeables;
using Game.Placeables.Items;

namespace Game.FocusViews.Placeables.Configuration
{
    /// <summary>
    /// Configuration-menu widget for a maintenance depot.
    /// </summary>
    public class MaintenanceDepotConfigurationPlaceable : AddressablePlaceable, IFocusViewCollisionDynamicPlaceable
    {
        public override bool UsingCanvas => true;
        public MaintenanceDepot Depot { get; private set; }

        public MaintenanceDepotConfigurationPlaceable(MaintenanceDepot depot) : base("Assets/Prefabs/Placeables/Focus Views/Maintenance Depot Configuration View.prefab", null)
        {
            Depot = depot;
        }
    }
}
