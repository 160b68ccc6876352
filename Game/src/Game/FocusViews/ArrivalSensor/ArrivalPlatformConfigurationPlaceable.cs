/*
 * Represents one selectable arrival platform in the arrival sensor focus view. It draws the
 * platform's connection track, a platform indicator and a priority badge, and while hovered it
 * also draws the full route from the semaphore to that platform. The view forwards pointer events
 * to Highlight, ClearHighlight and PlatformClicked. A click is passed to the sensor configuration
 * placeable, which changes the sensor, and then every platform placeable and priority badge
 * refreshes so their indicators match the new sensor state. Default and Passing are read from the
 * sensor on each refresh rather than stored.
 */
using System.Collections.Generic;
using System.Linq;
using Game.Context;
using Game.FocusViews.Placeables;
using Game.Placeables;
using Game.Placeables.Items;
using Game.Railroad.Sensor;
using UnityEngine;

namespace Game.FocusViews.ArrivalSensor
{
    public class ArrivalPlatformConfigurationPlaceable : AddressablePlaceable, IAutoPositionPlaceable
    {
        private readonly Railroad.Sensor.ArrivalSensor arrivalSensor;
        private readonly Railroad.IPlatformConnection platform;
        private readonly Railroad.Path path;
        /// <summary>
        /// Backing field for Highlighted; the setter, not this field, creates and destroys the
        /// highlighted route.
        /// </summary>
        private bool highlighted;

        private PlatformIndicatorPlaceable platformIndicatorPlaceable;
        private TrackPathPlaceable trackPathPlaceable;
        /// <summary>
        /// Route overlay that exists only while highlighted; it is null otherwise, and DestroyPath
        /// resets it to null.
        /// </summary>
        private TrackPathPlaceable highlightedPath;
        private ArrivalPlatformPriorityPlaceable arrivalPlatformPriorityPlaceable;

        public override bool UsingCanvas { get; } = true;


        public bool Highlighted
        {
            get => highlighted;
            // Setting true while already highlighted does not place a second overlay, because the
            // overlay is only created while null; setting false tears it down. Refresh runs in
            // both cases so the view's border colour follows.
            set
            {
                highlighted = value;
                if (highlighted)
                {
                    if (highlightedPath == null)
                    {
                        highlightedPath = new TrackPathPlaceable(path.Route, Ctx.Deps.Colors.HighlightedColor, 72, 12);
                        Ctx.Deps.PlaceableController.PlaceCoroutine(highlightedPath, Vector3.zero);
                    }
                }
                else if (highlightedPath != null)
                {
                    DestroyPath();
                }

                Refresh();
            }
        }

        /// <summary>
        /// True when this platform is among the sensor's any-stop platforms; the view shows its
        /// default indicator from this.
        /// </summary>
        public bool Default => arrivalSensor.GetAnyStopPlatforms().Contains(platform);

        public bool Passing => arrivalSensor.GetAnyPassPlatforms().Contains(platform);

        public Vector3 PlacingPosition { get; }

        public ArrivalPlatformConfigurationPlaceable(Railroad.Sensor.ArrivalSensor arrivalSensor, Railroad.IPlatformConnection platform, Railroad.Path path) : base("Assets/Prefabs/Placeables/Focus Views/Arrival Sensor/Arrival Platfrom Configuration View.prefab")
        {
            platformIndicatorPlaceable = new PlatformIndicatorPlaceable(platform.Platform, null);
            arrivalPlatformPriorityPlaceable = new ArrivalPlatformPriorityPlaceable(arrivalSensor, platform);
            // The position is copied from the indicator so the auto-positioned configuration view
            // sits on the platform indicator.
            PlacingPosition = platformIndicatorPlaceable.PlacingPosition;

            this.arrivalSensor = arrivalSensor;
            this.platform = platform;
            this.path = path;

            // Only the platform's own connection node is drawn here, in the default colour;
            // Highlight and ClearHighlight recolour it.
            this.trackPathPlaceable = new TrackPathPlaceable(
                new List<Railroad.Node>() { platform.PlatformConnection },
                Ctx.Deps.Colors.DefaultColor, 71, 10);
        }

        protected override void OnBoardObjectLoaded(BoardPlaceable boardPlaceable)
        {
            base.OnBoardObjectLoaded(boardPlaceable);
            // The indicator is bound to a view found inside this prefab, while the track stub and
            // priority badge are placed as separate placeables, which is why Destroy must destroy
            // each of them.
            AbstractPlaceable.CreateFromBoard(platformIndicatorPlaceable, boardPlaceable.GetComponentInChildren<PlatformIndicatorView>());
            Ctx.Deps.PlaceableController.PlaceCoroutine(trackPathPlaceable);
            Ctx.Deps.PlaceableController.PlaceCoroutine(arrivalPlatformPriorityPlaceable);
        }

        public override void Destroy()
        {
            platformIndicatorPlaceable.Destroy();
            trackPathPlaceable.Destroy();
            arrivalPlatformPriorityPlaceable.Destroy();
            // Also removes the highlight overlay when the view is destroyed while hovered.
            DestroyPath();

            base.Destroy();
        }

        public void Highlight()
        {
            trackPathPlaceable.Color = Ctx.Deps.Colors.HighlightedColor;
            Highlighted = true;
        }

        public void ClearHighlight()
        {
            trackPathPlaceable.Color = Ctx.Deps.Colors.DefaultColor;
            Highlighted = false;
        }

        public void PlatformClicked()
        {
            // First expects a sensor configuration placeable to be placed; that placeable applies
            // the click to the sensor according to research state and selection mode.
            Ctx.Deps.PlaceableController
                .GetPlaceablesOfType<ArrivalSensorConfigurationPlaceable>()
                .First()
                .PlatformClicked(platform);

            // One click can change the default or pass status of other platforms, for example by
            // moving the single default platform, so every platform view and priority badge
            // refreshes, not just this one.
            RefreshOthers();
            arrivalPlatformPriorityPlaceable.RefreshOthers();
        }

        private void RefreshOthers()
        {
            foreach (var arrivalPlatformConfigurationPlaceable in Ctx.Deps.PlaceableController.GetPlaceablesOfType<ArrivalPlatformConfigurationPlaceable>())
            {
                arrivalPlatformConfigurationPlaceable.Refresh();
            }
        }

        private void DestroyPath()
        {
            highlightedPath?.Destroy();
            highlightedPath = null;
        }
    }
}
