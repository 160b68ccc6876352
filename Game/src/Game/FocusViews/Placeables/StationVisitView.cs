using System.Collections.Generic;
using Game.Placeables;
using Game.Placeables.Items;
using TMPro;
using UIElements;
using UnityEngine;
using Utils;

namespace Game.FocusViews.Placeables
{
    /// <summary>
    /// View of one station visit: station name, arrival and departure times, and one toggle per
    /// active platform of the station; clicking a toggle moves the visit to that platform.
    /// </summary>
    public class StationVisitView : BoardPlaceable
    {
        [SerializeField] private TextMeshProUGUI stationName;
        [SerializeField] private TextMeshProUGUI arrivalTime;
        [SerializeField] private TextMeshProUGUI departureTime;
        [SerializeField] private Transform platformToggleContainer;
        [SerializeField] private ToggleButton platformTogglePrefab;

        private readonly List<ToggleButton> platformToggles = new List<ToggleButton>();
        private readonly List<int> platformNumbers = new List<int>();

        private StationVisitPlaceable visit;

        /// <summary>
        /// Whether the view may be dragged around; panels that pin it turn this off.
        /// </summary>
        public bool DragEnabled { get; set; } = true;

        public override void SetPlaceable(IPlaceable placeable)
        {
            base.SetPlaceable(placeable);
            visit = placeable as StationVisitPlaceable;
            RebuildPlatformToggles();
            RefreshTexts();
        }

        public ToggleButton GetPlatformToggle(int index)
        {
            return index >= 0 && index < platformToggles.Count ? platformToggles[index] : null;
        }

        private void RefreshTexts()
        {
            if (visit == null)
            {
                return;
            }

            if (stationName != null)
            {
                stationName.text = visit.Station.Name;
            }

            if (arrivalTime != null)
            {
                arrivalTime.text = StringUtils.TimeHHMM(visit.ArrivalTime);
            }

            if (departureTime != null)
            {
                departureTime.text = StringUtils.TimeHHMM(visit.DepartureTime);
            }

            for (int i = 0; i < platformToggles.Count; i++)
            {
                platformToggles[i].SetIsOnWithoutNotify(visit.SelectedPlatform == platformNumbers[i]);
            }
        }

        private void RebuildPlatformToggles()
        {
            foreach (ToggleButton toggle in platformToggles)
            {
                Destroy(toggle.gameObject);
            }

            platformToggles.Clear();
            platformNumbers.Clear();
            if (visit == null || platformTogglePrefab == null)
            {
                return;
            }

            foreach (int platformNumber in visit.PlatformsNumbers)
            {
                ToggleButton toggle = Instantiate(platformTogglePrefab, platformToggleContainer);
                int number = platformNumber;
                toggle.Interactable = visit.IsPlatformModificationAllowed;
                // Clicking the selected platform again clears the choice, so any platform of the
                // station may be used.
                toggle.OnClick.AddListener(() =>
                {
                    visit.ChangePlatform(visit.SelectedPlatform == number ? null : number);
                    RefreshTexts();
                });
                platformToggles.Add(toggle);
                platformNumbers.Add(number);
            }
        }
    }
}
