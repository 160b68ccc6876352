/*
 * A station sign entry that RouteConfigurationView creates in its columns. SetStation fills the
 * sign, stores the station with remove and reset callbacks, and sets which buttons and warnings
 * are visible. The two click methods then call back with that stored station, and before
 * SetStation they do nothing because the callbacks are still null.
 */
using System;
using Game.Hud;
using Game.Placeables.Items;
using Utils;
using UnityEngine;
using UnityEngine.UI;

namespace Game.FocusViews.RoutingSensor
{
    public class RouteStationView : MovableBoardPlaceable
    {
        [SerializeField]
        private StationSignUi stationSignUi;
        [SerializeField]
        private GameObject resetButton;
        [SerializeField]
        private GameObject removeButton;
        [SerializeField]
        private Image warningBorder;
        [SerializeField]
        private GameObject warningIcon;
        [SerializeField]
        private Image stationSignBackground;

        private Railroad.Station station;
        private Action<Railroad.Station> onRemoveClicked;
        private Action<Railroad.Station> onResetClicked;

        public void SetStation(
            Railroad.Station station,
            Action<Railroad.Station> onRemoveClicked,
            Action<Railroad.Station> onResetClicked,
            bool showRemoveButton,
            bool showOverrideWarning)
        {
            stationSignUi.SetStation(station);
            this.station = station;
            this.onRemoveClicked = onRemoveClicked;
            this.onResetClicked = onResetClicked;
            removeButton.SetActiveWithCheck(showRemoveButton);
            // The reset button, warning border and warning icon all follow showOverrideWarning
            // together.
            resetButton.SetActiveWithCheck(showOverrideWarning);
            warningBorder.enabled = showOverrideWarning;
            warningIcon.SetActiveWithCheck(showOverrideWarning);
            // Keeps the sign's RGB and changes only alpha: 1 for removable stations, 0.5 for ones
            // that cannot be removed.
            Color color = stationSignBackground.color;
            stationSignBackground.color = new Color(color.r, color.g, color.b, showRemoveButton ? 1 : 0.5f);
        }

        public void RemoveStationClicked()
        {
            onRemoveClicked?.Invoke(station);
        }

        public void ResetClicked()
        {
            onResetClicked?.Invoke(station);
        }
    }
}
