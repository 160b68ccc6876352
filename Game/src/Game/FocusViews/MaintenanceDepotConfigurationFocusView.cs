using Game.Context;
using Game.FocusViews.Placeables;
using Game.FocusViews.Placeables.Configuration;
using Game.Hud.InGame.BottomBar;
using Game.Hud.InGame.BottomBar.Variants;
using Game.Maintenance;
using Game.Maintenance.Routes;
using Game.Placeables;
using Multiplayer.Commands.Game;
using UnityEngine;

namespace Game.FocusViews {
    public class MaintenanceDepotConfigurationFocusView : FocusView<MaintenanceDepot> {
        private MaintenanceDepotConfigurationPlaceable placeable;
        private MaintenanceDepotRoutesConfigurationPlaceable routesWindow;

        // Multiplier on the 96-unit step that places the routes window to the
        // right of the depot window.
        private const float RoutesWindowOffset = 6f;

        /// <summary>
        /// The view stays where it is; it neither zooms to the windows nor sets camera bounds.
        /// </summary>
        public override bool ZoomToPlaceables => false;
        public override Bounds CameraBoundingBox => default;

        public override void PrepareView(PlaceableGroup placeableGroup) {
            (Ctx.Deps.MaintenanceOverlayController as MaintenanceOverlayController)
                ?.ShowOverlay(Hud.InGame.InfoPanel.InfoPanelModel.PanelOwnership.FocusView);

            // Raise the windows above the depot so they never overlap the
            // underlying station grid.
            Vector3 interactionPoint = Ctx.Deps.InputController.GetInteractionPositionInWorldPoint()
                + Vector3.up * 96f;

            placeable = new MaintenanceDepotConfigurationPlaceable(Model);
            // The entry marker is added without a position, unlike the window that follows.
            placeableGroup.Add(new NodePointSpritePlaceable(Model.Entry));
            placeableGroup.Add(placeable, interactionPoint);

            // The service-automation routes window only appears once the player
            // owns the research. Guards against a missing research controller.
            IResearchController researchController = Ctx.Deps.ResearchController;
            // The null check comes first, so a missing controller simply hides the routes window.
            if (researchController != null && researchController.HasResearched(ResearchController.Research.ServiceAutomation)) {
                routesWindow = new MaintenanceDepotRoutesConfigurationPlaceable(
                    Model,
                    OnCreateRoute,
                    OnEditRoute,
                    OnDispatchRoute,
                    OnDeleteRoute,
                    OnToggleAutoRoute,
                    OnStepRoutePeriod,
                    OnStepRouteFirstAt);

                // A different world-space position, so it opens as its own focus window.
                placeableGroup.Add(routesWindow, interactionPoint + Vector3.right * 96f * RoutesWindowOffset);

                // Subscribed only when the window exists; Destroy unsubscribes anyway, which has
                // no effect if nothing was added.
                Ctx.Deps.EventManager.ServiceLocoRosterChanged += OnServiceLocoRosterChanged;
            }
        }

        public override void Destroy() {
            (Ctx.Deps.MaintenanceOverlayController as MaintenanceOverlayController)?.HideOverlay();
            Ctx.Deps.EventManager.ServiceLocoRosterChanged -= OnServiceLocoRosterChanged;
            // Cleared so late roster events find no window to refresh.
            routesWindow = null;
            base.Destroy();
        }

        private void OnServiceLocoRosterChanged(MaintenanceDepot depot) {
            // Roster events for other depots are ignored.
            if (!ReferenceEquals(depot, Model)) return;
            routesWindow?.Refresh();
        }

        // Opens the route editor over a fresh route.
        private void OnCreateRoute() {
            ServiceRoute fresh = new ServiceRoute();
            Ctx.Deps.FocusViewController.ShowView(
                new ServiceRouteEditorFocusView(),
                new ServiceRouteEditorModel(Model, fresh, isNew: true));
        }

        // Opens the route editor over a clone of an existing route.
        private void OnEditRoute(string uuid) {
            ServiceRoute existing = Model.GetRoute(uuid);
            if (existing == null) return;
            Ctx.Deps.FocusViewController.ShowView(
                new ServiceRouteEditorFocusView(),
                new ServiceRouteEditorModel(Model, existing.Clone(), isNew: false));
        }

        // Manual single-route dispatch; logs whether the route was sent.
        private void OnDispatchRoute(string uuid) {
            ServiceRoute route = Model.GetRoute(uuid);
            if (route == null) return;
            // Runs straight through the local controller, unlike deletion, which is sent as a
            // command.
            bool sent = Ctx.Deps.ServiceRouteController.RunNow(route);
            Debug.Log($"[ServiceRoute] RunNow '{route.Name}' -> {sent}.");
            routesWindow?.Refresh();
        }

        private void OnDeleteRoute(string uuid) {
            // An unknown uuid sends no command.
            if (Model.GetRoute(uuid) == null) return;
            // Deletion is sent as a command so every client applies the same change.
            Ctx.Deps.CommandController.SendCommand(new DeleteServiceRouteCommand {
                Depot = Model,
                RouteUuid = uuid,
            });
        }

        // Toggles the route's auto-fire flag.
        private void OnToggleAutoRoute(string uuid, bool enabled) {
            ServiceRoute route = Model.GetRoute(uuid);
            if (route == null) return;
            // This is a local change to the route and is not sent as a command.
            route.Enabled = enabled;
            routesWindow?.Refresh();
        }

        // Up/down stepper handlers: step Period or FirstOffset and reset the
        // schedule's fired bookkeeping.
        private void OnStepRoutePeriod(string uuid, int direction) {
            ServiceRoute route = Model.GetRoute(uuid);
            if (route?.Schedule == null) return;
            route.Schedule.Period = ServiceRouteSchedule.StepPeriod(route.Schedule.Period, direction);
            // Changing the period makes the old fired records meaningless, so they are cleared;
            // without this, firings could be skipped or repeated.
            route.Schedule.ResetFiredBookkeeping();
            routesWindow?.Refresh();
        }

        private void OnStepRouteFirstAt(string uuid, int direction) {
            ServiceRoute route = Model.GetRoute(uuid);
            if (route?.Schedule == null) return;
            route.Schedule.FirstOffset = ServiceRouteSchedule.StepFirstOffset(
                route.Schedule.FirstOffset, direction);
            // Same reset for a moved first offset.
            route.Schedule.ResetFiredBookkeeping();
            routesWindow?.Refresh();
        }

        public override BottomBarPlaceable DefaultBottomBarModel => new FocusBottomBarPlaceable();
    }
}
