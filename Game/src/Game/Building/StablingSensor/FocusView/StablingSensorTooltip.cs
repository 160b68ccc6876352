/*
 * Fills a tooltip that shows a rule's route as a first station and a second station taken from a
 * StablingRulePlaceable.
 */
using System.Linq;
using Game.Hud;
using Game.Railroad;
using UnityEngine;
using UnityEngine.Localization.Components;

namespace Game.Building.StablingSensor.FocusView
{
    public class StablingSensorTooltip : MonoBehaviour
    {
        public StationSignUi FirstStation;
        public StationSignUi SecondStation;

        public LocalizeStringEvent SecondStationStringEvent;

        public void SetStations(StablingRulePlaceable placeable)
        {
            // Prefers the sensor's own station if it is in the origin list, then the first origin,
            // then the sensor station for an empty list: origins [X, S], where S is the sensor's
            // station, give S, and [X, Y] give X.
            var firstStation = placeable.Origin.FirstOrDefault(s => s == placeable.SensorStation) ??
                               placeable.Origin.FirstOrDefault() ??
                               placeable.SensorStation;

            FirstStation.SetStation(firstStation);

            Station secondStation = placeable.Direction.FirstOrDefault();

            SecondStation.SetStation(secondStation);

            // With no direction station, the localized string is refreshed; otherwise the string
            // event is disabled so it does not change the sign.
            if (secondStation == null)
            {
                SecondStationStringEvent.RefreshString();
            }
            else
            {
                SecondStationStringEvent.enabled = false;
            }
        }
    }
}
