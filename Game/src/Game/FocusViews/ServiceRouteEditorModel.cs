using Game.Building;

namespace Game.FocusViews
{
    /// <summary>
    /// Plain-data focus-view model for the service-route editor. Holds the depot, the working route
    /// being edited (a brand-new route or a copy of an existing one chosen by the caller) and whether
    /// the route is new.
    /// </summary>
    public class ServiceRouteEditorModel : IFocusViewModel
    {
        /// <summary>
        /// Kept as given; the editor reads and edits WorkingRoute, and whether it is a copy or the
        /// live route depends on the caller.
        /// </summary>
        public readonly MaintenanceDepot Depot;
        public readonly Game.Maintenance.Routes.ServiceRoute WorkingRoute;
        /// <summary>
        /// True when WorkingRoute has no stored counterpart yet, so saving it adds a route instead
        /// of replacing one.
        /// </summary>
        public readonly bool IsNew;

        public ServiceRouteEditorModel(
            MaintenanceDepot depot,
            Game.Maintenance.Routes.ServiceRoute workingRoute,
            bool isNew)
        {
            Depot = depot;
            WorkingRoute = workingRoute;
            IsNew = isNew;
        }
    }
}
