/*
 * Builds the focus view for configuring an arrival sensor: the sensor's configuration panel, its
 * semaphores and station connectors, and for each auto semaphore the routes to platforms of the
 * sensor's station, with one clickable platform entry per route. When the panel changes the
 * semaphore or station, or after a paste, paste-to-all or clear, it calls
 * RecreateConfigurationView, which removes the generated placeables and rebuilds them. While open,
 * the view listens for selection events to switch material transparency between full and focus
 * alpha, and it unsubscribes on Destroy.
 */
using System;
using System.Collections.Generic;
using Game.Building;
using Game.Context;
using Game.FocusViews.Placeables;
using Game.Placeables;
using Game.Railroad;
using Game.Railroad.Sensor;
using UnityEngine;

namespace Game.FocusViews.ArrivalSensor
{
    public class ArrivalSensorConfigurationFocusView : FocusView<Railroad.Sensor.ArrivalSensor>
    {
        public override bool ZoomToPlaceables => false;
        public override Bounds CameraBoundingBox => new Bounds();

        public override void PrepareView(PlaceableGroup placeableGroup)
        {
            // These handlers must be removed in Destroy; otherwise the event manager keeps calling
            // into a closed view.
            Ctx.Deps.EventManager.SelectionStarted += SelectionStarted;
            Ctx.Deps.EventManager.SelectionFinished += SelectionFinished;

            var configurationPlaceable = new ArrivalSensorConfigurationPlaceable(Model, RecreateConfigurationView);
            // The panel is placed 96 units above the interaction point, and
            // RecreateConfigurationView does not remove it, so it survives rebuilds.
            placeableGroup.Add(configurationPlaceable, Ctx.Deps.InputController.GetInteractionPositionInWorldPoint() + Vector3.up * 96);

            CreateConfigurationView();
        }

        public override void Destroy()
        {
            base.Destroy();

            Ctx.Deps.EventManager.SelectionStarted -= SelectionStarted;
            Ctx.Deps.EventManager.SelectionFinished -= SelectionFinished;
        }

        private void SelectionStarted()
        {
            // Full opacity while picking a semaphore or station so all nodes are visible, then
            // back to the focus alpha once selection ends.
            Ctx.Deps.FocusViewController.SetMaterialsAlpha(1f);
        }

        private void SelectionFinished(IModelObject modelobject)
        {
            Ctx.Deps.FocusViewController.SetMaterialsAlpha(FocusViewController.AlphaWhenFocus);
        }

        private void RecreateConfigurationView()
        {
            // Only the generated types are removed and the configuration panel stays. The yield
            // markers are removed too, so the rebuilt batches start clean, and the group is placed
            // again afterwards.
            PlaceableGroup.RemoveAll<TrackPathPlaceable>();
            PlaceableGroup.RemoveAll<NodePointSpritePlaceable>();
            PlaceableGroup.RemoveAll<ConnectorPlaceable>();
            PlaceableGroup.RemoveAll<ArrivalPlatformConfigurationPlaceable>();

            PlaceableGroup.RemoveAllYields();

            CreateConfigurationView();

            Ctx.Deps.FocusViewController.PlaceGroup(PlaceableGroup);
        }

        private void CreateConfigurationView()
        {
            PlaceableGroup.Add(new NodePointSpritePlaceable(Model));

            if (Model.Station != null)
            {
                PlaceableGroup.Add(new ConnectorPlaceable(Model, Model.Station, null, null));
            }

            // Without semaphores, only the sensor marker and the station connector are shown.
            if (Model.Semaphores == null)
            {
                return;
            }

            // Yield markers split placement into batches: sensor, semaphores, route paths, then
            // platform entries, so every route is placed before the platform entries.
            PlaceableGroup.AddYield();

            var trackPathPlaceables = new List<TrackPathPlaceable>();
            var arrivalPlatformConfigurationPlaceables = new List<ArrivalPlatformConfigurationPlaceable>();
            foreach (var semaphore in Model.Semaphores)
            {
                if (semaphore == null)
                    continue;

                PlaceableGroup.Add(new NodePointSpritePlaceable(semaphore));
                PlaceableGroup.Add(new ConnectorPlaceable(Model, semaphore, null, null));

                // Only auto semaphores yield platform routes; the others are shown but get no
                // entries.
                if (semaphore.Type != Semaphore.SemaphoreType.Auto)
                    continue;

                var possibleDestinations = Ctx.Deps.Interlocking
                    .GetPossibleDestinations(semaphore, false, true);

                foreach (var possibleDestination in possibleDestinations)
                {
                    // Skips destinations that are not platform connections assigned as platforms,
                    // or whose platform belongs to another station.
                    if (possibleDestination is not IPlatformConnection { IsAssignedAsPlatform: true } platformConnection
                        || platformConnection.Platform.Station != Model.Station)
                    {
                        continue;
                    }

                    var path = Ctx.Deps.Interlocking.GetPathFrom(semaphore, possibleDestination, false, true);

                    // Each route is drawn in the surface colour, and the matching platform entry
                    // keeps the same path to draw its highlight over it.
                    trackPathPlaceables.Add(new TrackPathPlaceable(path.Route, Ctx.Deps.Colors.SurfaceContentColor, 70, 10, true));
                    arrivalPlatformConfigurationPlaceables.Add(new ArrivalPlatformConfigurationPlaceable(Model, platformConnection, path));
                }
            }

            PlaceableGroup.AddYield();

            foreach (var trackPathPlaceable in trackPathPlaceables)
            {
                PlaceableGroup.Add(trackPathPlaceable);
            }

            PlaceableGroup.AddYield();

            foreach (var arrivalPlatformConfigurationPlaceable in arrivalPlatformConfigurationPlaceables)
            {
                PlaceableGroup.Add(arrivalPlatformConfigurationPlaceable);
            }
        }

    }
}
