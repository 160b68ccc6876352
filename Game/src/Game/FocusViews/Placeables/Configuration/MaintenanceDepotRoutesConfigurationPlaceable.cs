using System;
using Game.Railroad;
using Game.Maintenance.Routes;
using Game.Placeables;
using Game.Placeables.Items;

namespace Game.FocusViews.Placeables.Configuration
{
    /// <summary>
    /// Focus-view widget listing a depot's <see cref="ServiceRoute"/>s plus a create-new button. Each row
    /// forwards its edit, dispatch, delete, auto-dispatch toggle and period / first-run stepper actions
    /// to the callbacks given here, keyed by the route's UUID.
    /// </summary>
    public class MaintenanceDepotRoutesConfigurationPlaceable : AddressablePlaceable, IFocusViewCollisionDynamicPlaceable,
        ISavedPositionPlaceable
    {
        /// <summary>
        /// Every callback may be null; the view invokes them with null-conditional calls.
        /// </summary>
        public readonly Action OnCreate;
        /// <summary>
        /// The string argument is the route's UUID, not its index, so the key stays valid when rows
        /// are rebuilt or reordered.
        /// </summary>
        public readonly Action<string> OnEdit;
        public readonly Action<string> OnDispatch;
        public readonly Action<string> OnDelete;
        public readonly Action<string, bool> OnToggleAuto;
        /// <summary>
        /// The int argument is a step direction: -1 for down, 1 for up.
        /// </summary>
        public readonly Action<string, int> OnStepPeriod;
        public readonly Action<string, int> OnStepFirstAt;
        public override bool UsingCanvas => true;
        public MaintenanceDepot Depot { get; }

        public MaintenanceDepotRoutesConfigurationPlaceable(
            MaintenanceDepot depot,
            Action onCreate,
            Action<string> onEdit,
            Action<string> onDispatch,
            Action<string> onDelete,
            Action<string, bool> onToggleAuto,
            Action<string, int> onStepPeriod,
            Action<string, int> onStepFirstAt) : base("Assets/Prefabs/Placeables/Focus Views/Maintenance Depot/Maintenance Depot Routes Configuration View.prefab", null)
        {
            Depot = depot;
            OnCreate = onCreate;
            OnEdit = onEdit;
            OnDispatch = onDispatch;
            OnDelete = onDelete;
            OnToggleAuto = onToggleAuto;
            OnStepPeriod = onStepPeriod;
            OnStepFirstAt = onStepFirstAt;
        }

        /// <summary>
        /// Saved panel positions are keyed per depot name, so two depots with the same name share
        /// one cached position.
        /// </summary>
        public string KeyForPositionCache => Depot.Name + "_routes";
        /// <summary>
        /// The cached position is stored relative to the depot's entry node.
        /// </summary>
        public Node NodeForPositionCache => Depot.Entry;
    }
}
