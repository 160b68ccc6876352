/*
 * Drives the arrival sensor configuration panel from an ArrivalSensorConfigurationPlaceable.
 * SetPlaceable binds the model and seeds the signal and station selectors and the two platform
 * toggles, and it shows either the simple any-visit section or the advanced stop and pass sections
 * depending on the static AdvancedSensor flag. Refresh re-reads the model every time, chooses
 * which prompt or content is visible, writes the platform lists and fades the hints. The selector
 * and toggle handlers push user choices back into the model. SetPlaceable must run before Refresh
 * or any handler, since they all dereference the stored placeable.
 */
using DG.Tweening;
using Game.Automation;
using Game.FocusViews.Placeables.Configuration;
using Game.Placeables;
using Game.Placeables.Items;
using Game.Railroad;
using TMPro;
using UIElements;
using UnityEngine;
using UnityEngine.Serialization;
using Utils;

namespace Game.FocusViews.ArrivalSensor
{
    public class ArrivalSensorConfigurationView : MovableBoardPlaceable
    {
        [SerializeField] private SelectObject signalSelector;
        [SerializeField] private SelectObject stationSelector;
        [SerializeField] private TextMeshProUGUI allSelectedLabel;
        [SerializeField] private TextMeshProUGUI stationNotReachableLabel;
        [SerializeField] private TextMeshProUGUI actingUnidirectionallyLabel;
        [SerializeField] private TextMeshProUGUI actingBidirectionallyLabel;
        [SerializeField] private NodeConfigurationView nodeConfigurationView;
        [SerializeField] private GameObject content;

        [Header("Any Visit Platform (simple config)")]
        [SerializeField] private TextMeshProUGUI anyVisitValue;
        [SerializeField] private GameObject anyVisitSection;

        [Header("Any Stop Platforms")]
        [SerializeField] private ToggleButton anyStopPlatformToggle;
        [FormerlySerializedAs("defaultPlatforms")]
        [SerializeField] private TextMeshProUGUI anyStopValue;
        [FormerlySerializedAs("defaultPlatformHint")]
        [SerializeField] private TextMeshProUGUI anyStopHint;
        [SerializeField] private GameObject anyStopSection;

        [Header("Any Pass Platforms")]
        [SerializeField] private ToggleButton anyPassPlatformToggle;
        [FormerlySerializedAs("defaultPlatforms")]
        [SerializeField] private TextMeshProUGUI anyPassValue;
        [FormerlySerializedAs("defaultPlatformHint")]
        [SerializeField] private TextMeshProUGUI anyPassHint;
        [SerializeField] private GameObject anyPassSection;

        [SerializeField] private CachedLocalizedString lsNone;
        
        public SelectObject SignalSelector => this.signalSelector;
        public SelectObject StationSelector => this.stationSelector;
        
        private ArrivalSensorConfigurationPlaceable placeable;
        private string defaultLabelText;
        
        protected override void Awake()
        {
            base.Awake();
            // Content starts hidden and is only shown once Refresh finds the selection complete
            // and the station reachable.
            this.content.gameObject.SetActiveWithCheck(false);
        }

        public override void SetPlaceable(IPlaceable placeable)
        {
            base.SetPlaceable(placeable);
            // The cast throws InvalidCastException if any other placeable type is passed in.
            this.placeable = (ArrivalSensorConfigurationPlaceable)placeable;
            this.nodeConfigurationView.SetNode(this.placeable.ArrivalSensor);
            // Mirrors the model's current signal and station into the selectors, passing false, as
            // Refresh does when it resyncs them.
            this.signalSelector.OnNodeSelected(this.placeable.Signal, false);
            this.stationSelector.OnStationSelected(this.placeable.Station, false);
            if (this.placeable.ShouldStartSelectSignal)
                this.signalSelector.Select();
            if (this.placeable.ShouldStartSelectStation)
                this.stationSelector.Select();

            // Set without notify so AnyStopPlatformToggled and AnyPassPlatformToggled do not fire
            // and write back to the model; exactly one of the two toggles starts on.
            this.anyStopPlatformToggle.SetIsOnWithoutNotify(this.placeable.SelectingAnyStop);
            this.anyPassPlatformToggle.SetIsOnWithoutNotify(!this.placeable.SelectingAnyStop);
            // Simple mode shows only the any-visit section; advanced mode shows the stop and pass
            // sections and the stop toggle instead.
            this.anyVisitSection.SetActive(!ArrivalSensorConfigurationPlaceable.AdvancedSensor);
            this.anyStopSection.SetActive(ArrivalSensorConfigurationPlaceable.AdvancedSensor);
            this.anyPassSection.SetActive(ArrivalSensorConfigurationPlaceable.AdvancedSensor);
            this.anyStopPlatformToggle.gameObject.SetActive(ArrivalSensorConfigurationPlaceable.AdvancedSensor);
        }
        
        public override void Refresh()
        {
            // Exactly one of three states is visible: this prompt while the selection is
            // incomplete, the unreachable label when it is complete but the station cannot be
            // reached, or the content when both conditions hold.
            this.allSelectedLabel.gameObject.SetActiveWithCheck(!this.placeable.AllSelected);
            this.stationNotReachableLabel.gameObject.SetActiveWithCheck(this.placeable.AllSelected && !this.placeable.StationReachable);
            // The unidirectional and bidirectional labels are exclusive, so exactly one is always
            // shown.
            this.actingUnidirectionallyLabel.gameObject.SetActiveWithCheck(this.placeable.IsactingUnidirectionally);
            this.actingBidirectionallyLabel.gameObject.SetActiveWithCheck(!this.placeable.IsactingUnidirectionally);
            this.content.gameObject.SetActiveWithCheck(this.placeable.AllSelected && this.placeable.StationReachable);

            var anyStopPlatforms = this.placeable.AnyStopPlatforms;
            // An empty list shows the localized none text. Otherwise the entries are joined, so
            // ["A", "B"] becomes "A, B". The simple any-visit field reuses the any-stop list.
            if(anyStopPlatforms.Length == 0)
            {
                this.lsNone.FillLocalizedStringOnce(s => this.anyVisitValue.text = s);
                this.lsNone.FillLocalizedStringOnce(s => this.anyStopValue.text = s);
            }
            else
            {
                this.anyVisitValue.text = string.Join(", ", anyStopPlatforms); 
                this.anyStopValue.text = string.Join(", ", anyStopPlatforms);
            }
            // The stop hint fades to alpha 1 over 0.2 s in stop mode and to 0 otherwise; the pass
            // hint below does the opposite.
            DOTweenModuleUI.DOFade(this.anyStopHint, this.placeable.SelectingAnyStop ? 1 : 0, 0.2f).Play();

            var anyPassPlatforms = this.placeable.AnyPassPlatforms;
            if(anyPassPlatforms.Length == 0)
            {
                this.lsNone.FillLocalizedStringOnce(s => this.anyPassValue.text = s);
            }
            else
            {
                this.anyPassValue.text = string.Join(", ", anyPassPlatforms);
            }
            DOTweenModuleUI.DOFade(this.anyPassHint, this.placeable.SelectingAnyStop ? 0 : 1, 0.2f).Play();

            // The selectors are only resynced when they differ from the model, using the same
            // non-notifying false argument as SetPlaceable.
            if (signalSelector.SelectedNode != placeable.Signal) //update showed selected node upon updating for valid node
                signalSelector.OnNodeSelected(this.placeable.Signal, false);
            if (stationSelector.SelectedStation != placeable.Station)
                stationSelector.OnStationSelected(this.placeable.Station, false);

            // Toggles are corrected without notify so a model change does not loop back through
            // the toggle handlers.
            if (this.anyStopPlatformToggle.IsOn != this.placeable.SelectingAnyStop)
                this.anyStopPlatformToggle.SetIsOnWithoutNotify(this.placeable.SelectingAnyStop);
            if (this.anyPassPlatformToggle.IsOn != !this.placeable.SelectingAnyStop)
                this.anyPassPlatformToggle.SetIsOnWithoutNotify(!this.placeable.SelectingAnyStop);
        }

        /// <summary>
        /// The selected node is cast to Semaphore, which throws for any other node type. If the
        /// model still wants a station afterwards, the station selector opens straight away so the
        /// two picks chain.
        /// </summary>
        public void SignalSelected()
        {
            this.placeable.SignalSelected((Semaphore) this.signalSelector.SelectedNode);
            if (this.placeable.ShouldStartSelectStation)
                this.stationSelector.Select();
        }
        
        public void StationSelected() => this.placeable.StationSelected(this.stationSelector.SelectedStation);
        
        /// <summary>
        /// Behaves like a radio button. Pass is switched off, and turning stop off by clicking it
        /// again is reverted, so one mode always stays on. The model is only changed when stop is
        /// actually on.
        /// </summary>
        public void AnyStopPlatformToggled()
        {
            this.anyPassPlatformToggle.SetIsOnWithoutNotify(false);
            
            if (this.anyStopPlatformToggle.IsOn)
            {
                this.placeable.SetSelectingAnyStop();
            }
            else
            {
                this.anyStopPlatformToggle.SetIsOnWithoutNotify(true);
            }
        }
        
        /// <summary>
        /// Mirror of AnyStopPlatformToggled for the pass mode.
        /// </summary>
        public void AnyPassPlatformToggled()
        {
            this.anyStopPlatformToggle.SetIsOnWithoutNotify(false);
            
            if (this.anyPassPlatformToggle.IsOn)
            {
                this.placeable.SetSelectingAnyPass();
            }
            else
            {
                this.anyPassPlatformToggle.SetIsOnWithoutNotify(true);
            }
        }
    }
}
