/*
 * Drives the platform configuration panel from its PlatformConfigurationPlaceable: a header with
 * the station name, platform number and station colours, a station selector, and four sink
 * checkboxes. North and east both control the east/north end of the track, and south and west
 * control the west/south end. Only one pair is shown, depending on whether the track runs
 * vertically. Each checkbox handler checks an addition, applies it through the placeable, then
 * reloads every checkbox from the model, so a sink removed at the opposite end shows up too.
 * SetPlaceable must run before any handler.
 */
using Game.Automation;
using Game.Hud;
using Game.Placeables.Items;
using Game.Placeables;
using TMPro;
using UIElements;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using Utils;

namespace Game.FocusViews.Placeables.Stations
{
    public class PlatformConfigurationView : MovableBoardPlaceable
    {
        [Header("Panel Visuals")]
        [SerializeField]
        private TextMeshProUGUI platformName;
        [SerializeField]
        private Image dashedLine;
        [SerializeField]
        private Image headerBorder;
        [SerializeField]
        private Image headerBackground;
        
        [Header("Configuration")]
        [SerializeField]
        private SelectObject stationSelector;
        
        [Space]
        [SerializeField]
        private CustomCheckbox northSinkCheckbox;
        [SerializeField]
        private CustomCheckbox eastSinkCheckbox;
        [SerializeField]
        private CustomCheckbox southSinkCheckbox;
        [SerializeField]
        private CustomCheckbox westSinkCheckbox;
        [SerializeField]
        private Tooltip northSinkTooltip;
        [SerializeField]
        private Tooltip eastSinkTooltip;
        [SerializeField]
        private Tooltip southSinkTooltip;
        [SerializeField]
        private Tooltip westSinkTooltip;
        
        private PlatformConfigurationPlaceable platformConfigurationPlaceable;

        public override void SetPlaceable(IPlaceable placeable)
        {
            base.SetPlaceable(placeable);
            platformConfigurationPlaceable = (PlatformConfigurationPlaceable) placeable;
            // Preselects the platform's current station in the selector.
            stationSelector.OnStationSelected(platformConfigurationPlaceable.AssignedStation,false);
            UpdatePlatformData();
        }

        private void UpdatePlatformData()
        {
            // The header reads like "Name | 3", using the station's localized name and the
            // platform number.
            platformName.text = $"{platformConfigurationPlaceable.StationName} | {platformConfigurationPlaceable.PlatformNumber}";
            headerBackground.color = platformConfigurationPlaceable.StationSignColor;
            // Unity multiplies every channel, alpha included, so a channel of 0.5 becomes 0.6 on
            // the border and the dashed line; channels can go above 1.
            dashedLine.color = headerBorder.color = platformConfigurationPlaceable.StationSignColor * 1.2f;
            platformName.color = platformConfigurationPlaceable.StationTextColor;
            UpdateSinkCheckboxVisibility();
        }

        public void SetLinkedStation()
        {
            // Picking the station the platform already belongs to changes nothing, which avoids a
            // renumbering and a bulldoze/build event pair.
            if(platformConfigurationPlaceable.AssignedStation == stationSelector.SelectedStation)
            {
                return;
            }
            platformConfigurationPlaceable.SetLinkedStation(stationSelector.SelectedStation);
            // Refreshes the header, because the station name, number and colours change with the
            // move.
            UpdatePlatformData();
        }

        private void UpdateSinkCheckboxVisibility()
        {
            // SetIsOnWithoutNotify updates the boxes without re-entering the Changed handlers.
            northSinkCheckbox.SetIsOnWithoutNotify(platformConfigurationPlaceable.EastNorthSinkPresent);
            eastSinkCheckbox.SetIsOnWithoutNotify(platformConfigurationPlaceable.EastNorthSinkPresent);
            southSinkCheckbox.SetIsOnWithoutNotify(platformConfigurationPlaceable.WestSouthSinkPresent);
            westSinkCheckbox.SetIsOnWithoutNotify(platformConfigurationPlaceable.WestSouthSinkPresent);
            northSinkCheckbox.Interactable = eastSinkCheckbox.Interactable = platformConfigurationPlaceable.EastNorthSinkChangeable;
            southSinkCheckbox.Interactable = westSinkCheckbox.Interactable = platformConfigurationPlaceable.WestSouthSinkChangeable;
            // A tooltip is active only on a locked checkbox, meaning an end that is neither a sink
            // nor a bare track end.
            northSinkTooltip.enabled = !northSinkCheckbox.Interactable;
            eastSinkTooltip.enabled = !eastSinkCheckbox.Interactable;
            southSinkTooltip.enabled = !southSinkCheckbox.Interactable;
            westSinkTooltip.enabled = !westSinkCheckbox.Interactable;

            var pointsOnSameColumn = platformConfigurationPlaceable.ArePointsOnSameColumn;
            // A vertical track shows the north/south pair; any other track shows east/west.
            northSinkCheckbox.gameObject.SetActive(pointsOnSameColumn);
            southSinkCheckbox.gameObject.SetActive(pointsOnSameColumn);
            eastSinkCheckbox.gameObject.SetActive(!pointsOnSameColumn);
            westSinkCheckbox.gameObject.SetActive(!pointsOnSameColumn);
        }

        public void NorthSinkCheckboxChanged()
        {
            // An addition the placeable rejects is undone silently and leaves the board untouched;
            // turning a box off always goes through.
            if(northSinkCheckbox.IsOn && !platformConfigurationPlaceable.CanEastNorthSinkBeAdded())
            {
                northSinkCheckbox.SetIsOnWithoutNotify(false);
                return;
            }
            platformConfigurationPlaceable.ToggleEastNorthSink(northSinkCheckbox.IsOn);
            // Reloads all the boxes, since adding a sink here may have removed the sink at the
            // other end.
            UpdateSinkCheckboxVisibility();
        }

        /// <summary>
        /// Same flow as the north handler, for the east checkbox, which shares the east/north end.
        /// </summary>
        public void EastSinkCheckboxChanged()
        {
            if(eastSinkCheckbox.IsOn && !platformConfigurationPlaceable.CanEastNorthSinkBeAdded())
            {
                eastSinkCheckbox.SetIsOnWithoutNotify(false);
                return;
            }
            platformConfigurationPlaceable.ToggleEastNorthSink(eastSinkCheckbox.IsOn);
            UpdateSinkCheckboxVisibility();
        }

        /// <summary>
        /// Mirrors the north handler for the west/south end.
        /// </summary>
        public void SouthSinkCheckboxChanged()
        {
            if(southSinkCheckbox.IsOn && !platformConfigurationPlaceable.CanWestSouthSinkBeAdded())
            {
                southSinkCheckbox.SetIsOnWithoutNotify(false);
                return;
            }
            platformConfigurationPlaceable.ToggleWestSouthSink(southSinkCheckbox.IsOn);
            UpdateSinkCheckboxVisibility();
        }

        public void WestSinkCheckboxChanged()
        {
            if(westSinkCheckbox.IsOn && !platformConfigurationPlaceable.CanWestSouthSinkBeAdded())
            {
                westSinkCheckbox.SetIsOnWithoutNotify(false);
                return;
            }
            platformConfigurationPlaceable.ToggleWestSouthSink(westSinkCheckbox.IsOn);
            UpdateSinkCheckboxVisibility();
        }
    }
}
