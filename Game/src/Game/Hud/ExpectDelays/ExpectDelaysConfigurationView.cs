/*
 * Runs the expect-delays settings panel: checkboxes and dropdowns that mirror an
 * IExpectDelaysSettingsSource and write edits back to it. Bind attaches a source and Refresh
 * copies its values into the widgets without firing their callbacks. The public On*Changed
 * handlers read a widget and store it in the source, then raise Changed. UpdateVisibility shows
 * the detail rows only while the enable checkbox is on and the DLC is owned, and it shows the
 * get-DLC text otherwise. The same view works with live, new-game or pending sources, because it
 * only talks to the interface.
 */
using System;
using Game;
using Game.Level;
using Game.Maintenance;
using TMPro;
using UIElements;
using UnityEngine;

namespace Game.Hud.ExpectDelays
{
    public class ExpectDelaysConfigurationView : MonoBehaviour
    {
        [SerializeField] private CustomCheckbox enableCheckbox;
        [SerializeField] private TMP_Dropdown degradationSpeedDropdown;
        [SerializeField] private TMP_Dropdown startingDegradationDropdown;
        [SerializeField] private TMP_Dropdown arrivalVariationDropdown;
        [SerializeField] private TMP_Dropdown disruptionFrequencyDropdown;

        [SerializeField] private CustomCheckbox incidentWeatherCheckbox;
        [SerializeField] private CustomCheckbox incidentElectricalCheckbox;
        [SerializeField] private CustomCheckbox incidentLateArrivalsCheckbox;
        [SerializeField] private CustomCheckbox incidentTrainBreakdownCheckbox;
        [SerializeField] private CustomCheckbox constructionTimeCheckbox;

        [SerializeField] private GameObject degradationSpeedRow;
        [SerializeField] private GameObject startingDegradationRow;
        [SerializeField] private GameObject arrivalVariationRow;
        [SerializeField] private GameObject disruptionFrequencyRow;
        [SerializeField] private GameObject incidentCategoriesRow;
        [SerializeField] private GameObject constructionTimeRow;
        [SerializeField] private GameObject getExpectDelaysText;

        /// <summary>
        /// Raised after any setting is pushed to the source, including enable toggles.
        /// </summary>
        public event Action Changed;
        /// <summary>
        /// Raised only for changes of the enable state, always just before Changed.
        /// </summary>
        public event Action EnabledChanged;

        private IExpectDelaysSettingsSource source;
        /// <summary>
        /// Lets callers hide the starting-degradation row even when the other rows are shown, and
        /// UpdateVisibility honours it.
        /// </summary>
        private bool startingDegradationRowAllowed = true;

        /// <summary>
        /// Binding refreshes at once, so the widgets show the new source's values before any user
        /// edit.
        /// </summary>
        public void Bind(IExpectDelaysSettingsSource source)
        {
            this.source = source;
            Refresh();
        }

        /// <summary>
        /// Does nothing until Bind has supplied a source. Enum values are cast straight to dropdown
        /// indices, so each dropdown's options must be listed in enum order. The incident
        /// checkboxes each test one flag of the source's combined mask.
        /// </summary>
        public void Refresh()
        {
            if (source == null) return;

            if (enableCheckbox != null) enableCheckbox.SetIsOnWithoutNotify(source.ExpectDelaysEnabled);
            if (disruptionFrequencyDropdown != null) disruptionFrequencyDropdown.SetValueWithoutNotify((int)source.DisruptionFrequency);
            if (degradationSpeedDropdown != null) degradationSpeedDropdown.SetValueWithoutNotify((int)source.DegradationSpeed);
            if (startingDegradationDropdown != null) startingDegradationDropdown.SetValueWithoutNotify((int)source.StartingDegradation);
            if (arrivalVariationDropdown != null) arrivalVariationDropdown.SetValueWithoutNotify((int)source.ArrivalJitterAmount);

            RandomIncidentTypes incidents = source.EnabledIncidents;
            if (incidentWeatherCheckbox != null) incidentWeatherCheckbox.SetIsOnWithoutNotify((incidents & RandomIncidentTypes.Weather) != 0);
            if (incidentElectricalCheckbox != null) incidentElectricalCheckbox.SetIsOnWithoutNotify((incidents & RandomIncidentTypes.Electrical) != 0);
            if (incidentLateArrivalsCheckbox != null) incidentLateArrivalsCheckbox.SetIsOnWithoutNotify((incidents & RandomIncidentTypes.LateArrivals) != 0);
            if (incidentTrainBreakdownCheckbox != null) incidentTrainBreakdownCheckbox.SetIsOnWithoutNotify((incidents & RandomIncidentTypes.TrainBreakdown) != 0);
            if (constructionTimeCheckbox != null) constructionTimeCheckbox.SetIsOnWithoutNotify(source.ConstructionTimeEnabled);

            UpdateVisibility();
        }

        private void UpdateVisibility()
        {
            // Reads the checkbox, not the source, so a SetEnabled call without notify still
            // changes what is shown.
            bool show = Enabled && (source?.DlcOwned ?? false);

            if (degradationSpeedRow != null) degradationSpeedRow.SetActiveWithCheck(show);
            if (startingDegradationRow != null) startingDegradationRow.SetActiveWithCheck(show && startingDegradationRowAllowed);
            if (arrivalVariationRow != null) arrivalVariationRow.SetActiveWithCheck(show);
            if (disruptionFrequencyRow != null) disruptionFrequencyRow.SetActiveWithCheck(show);
            if (incidentCategoriesRow != null) incidentCategoriesRow.SetActiveWithCheck(show);
            if (constructionTimeRow != null) constructionTimeRow.SetActiveWithCheck(show);
            // Uses plain SetActive and depends only on DLC ownership, not on the enable checkbox.
            if (getExpectDelaysText != null) getExpectDelaysText.SetActive(!(source?.DlcOwned ?? false));
        }

        public bool Enabled => enableCheckbox != null && enableCheckbox.IsOn;
        public DisruptionFrequency Frequency => (DisruptionFrequency)disruptionFrequencyDropdown.value;
        public DegradationSpeed Degradation => (DegradationSpeed)degradationSpeedDropdown.value;
        /// <summary>
        /// Without a dropdown, this falls back to the source's value and then to Normal when no
        /// source is bound.
        /// </summary>
        public StartingDegradation StartingDegradation => startingDegradationDropdown != null
            ? (StartingDegradation)startingDegradationDropdown.value
            : source?.StartingDegradation ?? StartingDegradation.Normal;
        public ArrivalJitterAmount Jitter => (ArrivalJitterAmount)arrivalVariationDropdown.value;

        /// <summary>
        /// Builds a flag mask from the ticked checkboxes. A missing checkbox leaves its flag out,
        /// so nothing wired gives None.
        /// </summary>
        public RandomIncidentTypes EnabledIncidents
        {
            get
            {
                RandomIncidentTypes result = RandomIncidentTypes.None;
                if (incidentWeatherCheckbox != null && incidentWeatherCheckbox.IsOn) result |= RandomIncidentTypes.Weather;
                if (incidentElectricalCheckbox != null && incidentElectricalCheckbox.IsOn) result |= RandomIncidentTypes.Electrical;
                if (incidentLateArrivalsCheckbox != null && incidentLateArrivalsCheckbox.IsOn) result |= RandomIncidentTypes.LateArrivals;
                if (incidentTrainBreakdownCheckbox != null && incidentTrainBreakdownCheckbox.IsOn) result |= RandomIncidentTypes.TrainBreakdown;
                return result;
            }
        }

        /// <summary>
        /// A missing checkbox counts as on, which matches the true default used by the sources.
        /// </summary>
        public bool ConstructionTimeEnabled => constructionTimeCheckbox == null || constructionTimeCheckbox.IsOn;

        /// <summary>
        /// With notify false, only the checkbox and row visibility change: the source is not
        /// written and no events fire.
        /// </summary>
        public void SetEnabled(bool on, bool notify)
        {
            if (enableCheckbox != null) enableCheckbox.SetIsOnWithoutNotify(on);
            if (notify && source != null) source.ExpectDelaysEnabled = on;
            UpdateVisibility();
            if (notify) { EnabledChanged?.Invoke(); Changed?.Invoke(); }
        }

        public void SetEnableInteractable(bool interactable)
        {
            if (enableCheckbox != null) enableCheckbox.Interactable = interactable;
        }

        /// <summary>
        /// Climbs from the checkbox to the ancestor that is a direct child of this view and toggles
        /// that whole row. If the checkbox isn't under this view, nothing is changed.
        /// </summary>
        public void SetEnableRowVisible(bool visible)
        {
            if (enableCheckbox == null) return;

            Transform t = enableCheckbox.transform;
            while (t.parent != null && t.parent != transform) t = t.parent;
            if (t.parent == transform) t.gameObject.SetActive(visible);
        }

        public void SetStartingDegradationRowVisible(bool visible)
        {
            startingDegradationRowAllowed = visible;
            // Applies the same gate as UpdateVisibility right away, so no full refresh is needed.
            if (startingDegradationRow != null) startingDegradationRow.SetActiveWithCheck(visible && Enabled && (source?.DlcOwned ?? false));
        }

        public void OnEnableToggled()
        {
            // The checkbox is then reset from the source, so a source that ignores the write makes
            // the checkbox snap back. For example, the live source ignores turning off, and the
            // pending source always reports true.
            if (source != null) source.ExpectDelaysEnabled = Enabled;
            if (enableCheckbox != null) enableCheckbox.SetIsOnWithoutNotify(source?.ExpectDelaysEnabled ?? false);
            UpdateVisibility();
            EnabledChanged?.Invoke();
            Changed?.Invoke();
        }

        public void OnFrequencyChanged()
        {
            if (source != null) source.DisruptionFrequency = Frequency;
            Changed?.Invoke();
        }

        public void OnDegradationChanged()
        {
            if (source != null) source.DegradationSpeed = Degradation;
            Changed?.Invoke();
        }

        public void OnStartingDegradationChanged()
        {
            if (source != null) source.StartingDegradation = StartingDegradation;
            Changed?.Invoke();
        }

        public void OnArrivalVariationChanged()
        {
            if (source != null) source.ArrivalJitterAmount = Jitter;
            Changed?.Invoke();
        }

        public void OnIncidentsChanged()
        {
            if (source != null) source.EnabledIncidents = EnabledIncidents;
            Changed?.Invoke();
        }

        public void OnConstructionTimeChanged()
        {
            if (source != null) source.ConstructionTimeEnabled = ConstructionTimeEnabled;
            Changed?.Invoke();
        }
    }
}
