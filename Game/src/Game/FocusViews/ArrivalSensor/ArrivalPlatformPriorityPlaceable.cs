/*
 * Holds the priority badge placed next to one platform of an arrival sensor. It reads the
 * platform's priority from the sensor, decides whether the badge is shown, and changes the
 * priority by one step per click. After each change every badge refreshes, since the sensor may
 * shift other platforms' priorities, and the sensor configuration placeable also refreshes if one
 * is placed.
 */
using System.Linq;
using Game.Context;
using Game.Placeables;
using Game.Placeables.Items;
using UnityEngine;

namespace Game.FocusViews.ArrivalSensor
{
    public class ArrivalPlatformPriorityPlaceable : AddressablePlaceable, IAutoPositionPlaceable
    {
        private readonly Railroad.Sensor.ArrivalSensor arrivalSensor;
        private readonly Railroad.IPlatformConnection platform;

        public override bool UsingCanvas => true;

        public string Priority => arrivalSensor.GetPriority(platform).ToString();

        public Vector3 PlacingPosition { get; set; }

        /// <summary>
        /// Shown only once the advanced sensor research is done and the platform is in the sensor's
        /// any-stop or any-pass set.
        /// </summary>
        public bool ShowPriority => ArrivalSensorConfigurationPlaceable.AdvancedSensor
            && (arrivalSensor.GetAnyStopPlatforms().Contains(platform) || arrivalSensor.GetAnyPassPlatforms().Contains(platform));

        public ArrivalPlatformPriorityPlaceable(Railroad.Sensor.ArrivalSensor arrivalSensor, Railroad.IPlatformConnection platform) : base("Assets/Prefabs/Placeables/Focus Views/Arrival Sensor/Arrival platform Priority View.prefab")
        {
            this.arrivalSensor = arrivalSensor;
            this.platform = platform;

            // The cast requires the platform connection to be a Track.
            var track = (Railroad.Track)platform;
            var positionOnTrack = track.GetPositionOnTrack(platform.Platform.GridPoint);
            var endPoint = track.EndPointGridPoints.First();
            // Offsets the badge 96 along the track from the platform, going back instead when
            // forward would pass the track length. For example, with length 200 and the platform
            // at 150, 246 exceeds 200, so the badge goes at 54; a platform at 50 gives 146.
            PlacingPosition = track.GetWorldPositionEnRoute(endPoint, positionOnTrack + 96 > track.Length ? positionOnTrack - 96 : positionOnTrack + 96);
        }

        public void RefreshOthers()
        {
            foreach (var arrivalPlatformPriorityPlaceable in Ctx.Deps.PlaceableController.GetPlaceablesOfType<ArrivalPlatformPriorityPlaceable>())
            {
                arrivalPlatformPriorityPlaceable.Refresh();
            }
        }

        public void PriorityDown()
        {
            arrivalSensor.ChangePlatformPriority(platform, -1);
            RefreshOthers();
            // FirstOrDefault with ?. makes this a no-op when no sensor configuration placeable is
            // placed.
            Ctx.Deps.PlaceableController
                .GetPlaceablesOfType<ArrivalSensorConfigurationPlaceable>()
                .FirstOrDefault()
                ?.Refresh();
        }

        public void PriorityUp()
        {
            arrivalSensor.ChangePlatformPriority(platform, 1);
            RefreshOthers();
            Ctx.Deps.PlaceableController
                .GetPlaceablesOfType<ArrivalSensorConfigurationPlaceable>()
                .FirstOrDefault()
                ?.Refresh();
        }
    }
}
