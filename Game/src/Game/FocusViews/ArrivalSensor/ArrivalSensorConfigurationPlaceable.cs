/*
 * Backs the arrival sensor's configuration panel: it exposes the sensor's semaphore, station and
 * platform lists for display and applies signal, station and platform choices to the sensor.
 * Platform clicks arrive from the platform entries and are interpreted according to research state
 * and the any-stop or any-pass mode. Changing the signal or station, or a paste or clear from the
 * copy/paste buttons, invokes the handler given by the focus view so the whole layout is rebuilt.
 */
using System.Linq;
using Game.Building.Placeable;
using Game.Context;
using Game.FocusViews.Common;
using Game.Railroad;
using Game.Railroad.Sensor;
using System;
using UnityEngine;
using Game.Placeables.Items;

namespace Game.FocusViews.ArrivalSensor
{
    public class ArrivalSensorConfigurationPlaceable : TrackAccessoryConfigurationPlaceable, Game.Placeables.IFocusViewCollisionDynamicPlaceable, ISavedPositionPlaceable
    {
        /// <summary>
        /// Mode used by PlatformClicked once the advanced research is done: true sends clicks to
        /// any-stop routes, false to passing routes.
        /// </summary>
        public bool SelectingAnyStop = true;

        public readonly Railroad.Sensor.ArrivalSensor ArrivalSensor;
        private readonly Action recreateViewHandler;

        public override bool UsingCanvas => true;

        public Semaphore Signal => ArrivalSensor.Semaphore;

        public bool AllSelected => ArrivalSensor.Semaphore != null && ArrivalSensor.Station != null;

        public Station Station => ArrivalSensor.Station;

        public bool StationReachable => ArrivalSensor.IsStationReachable();

        public bool ShouldStartSelectSignal => ArrivalSensor.Semaphore == null;

        /// <summary>
        /// True only when a semaphore is chosen but no station is yet, so selection goes signal
        /// first, then station.
        /// </summary>
        public bool ShouldStartSelectStation => !ShouldStartSelectSignal && ArrivalSensor.Station == null;

        /// <summary>
        /// Platform station numbers as text, in the order the sensor returns them.
        /// </summary>
        public string[] AnyStopPlatforms => ArrivalSensor.GetAnyStopPlatforms().Select(connection => connection.Platform.StationNumber.ToString()).ToArray();
        public string[] AnyPassPlatforms => ArrivalSensor.GetAnyPassPlatforms().Select(connection => connection.Platform.StationNumber.ToString()).ToArray();

        /// <summary>
        /// Static and read from research on each access, so it can change while the view is open;
        /// platform views recheck it on each refresh.
        /// </summary>
        public static bool AdvancedSensor => Ctx.Deps.ResearchController.HasResearched(ResearchController.Research.AdvancedArrivalSensor);

        /// <summary>
        /// For example, a sensor whose ToString is S gives S_config; a null node gives just
        /// _config.
        /// </summary>
        public string KeyForPositionCache => NodeForPositionCache?.ToString() + "_config";
        public Node NodeForPositionCache => ArrivalSensor;
        public bool IsactingUnidirectionally => ArrivalSensor.TowardsPoint != null;

        public ArrivalSensorConfigurationPlaceable(Railroad.Sensor.ArrivalSensor arrivalSensor, Action recreateViewHandler) : base(arrivalSensor, "Assets/Prefabs/Placeables/Focus Views/Arrival Sensor/Arrival Sensor Configuration View.prefab")
        {
            this.ArrivalSensor = arrivalSensor;
            this.recreateViewHandler = recreateViewHandler;
        }

        protected override void OnBoardObjectLoaded(BoardPlaceable boardPlaceable)
        {
            base.OnBoardObjectLoaded(boardPlaceable);

            var copyPasteView = boardPlaceable.GetComponentInChildren<CopyPasteButtonsView>();
            if (copyPasteView != null)
            {
                // Copy changes nothing on the sensor, so only paste, paste-to-all and clear
                // rebuild the view.
                copyPasteView.RegisterCallbacks(() => { }, () => recreateViewHandler?.Invoke(), () => recreateViewHandler?.Invoke(), () => recreateViewHandler?.Invoke());
            }
        }


        public void SignalSelected(Semaphore node)
        {
            // Ignored before the board object exists and when reselecting the current semaphore,
            // which avoids a needless rebuild.
            if (BoardPlaceable == null || node == ArrivalSensor.Semaphore)
                return;

            ArrivalSensor.Semaphore = node;
            BoardPlaceable.Refresh();
            // Changing the semaphore changes which routes and platforms exist, so the layout is
            // rebuilt.
            recreateViewHandler?.Invoke();
        }

        public void StationSelected(Station station)
        {
            if (BoardPlaceable == null || station == ArrivalSensor.Station)
                return;

            ArrivalSensor.Station = station;
            BoardPlaceable.Refresh();
            recreateViewHandler?.Invoke();
        }

        public void PlatformClicked(IPlatformConnection connection)
        {
            // Without the research there is a single default platform: clicking the current one
            // clears it, and clicking another replaces it.
            if (!AdvancedSensor)
            {
                if (ArrivalSensor.GetAnyStopPlatforms().Contains(connection))
                {
                    ArrivalSensor.SetDefaultPlatform(null);
                }
                else
                {
                    ArrivalSensor.SetDefaultPlatform(connection);
                }
            }
            else if (SelectingAnyStop)
            {
                ArrivalSensor.SetPlatformRouteAny(connection);
            }
            else
            {
                ArrivalSensor.SetPlatformRoutePassing(connection);
            }

            // Refreshes only this panel; the calling platform entry refreshes the platform views
            // itself.
            Refresh();
        }

        public void SetSelectingAnyStop()
        {
            SelectingAnyStop = true;
            Refresh();
        }

        public void SetSelectingAnyPass()
        {
            SelectingAnyStop = false;
            Refresh();
        }
    }
}
