/*
 * Unity components for the contract office configuration prefab. The outer view passes its
 * placeable to the inner base, which sets up the station selector and shows two warnings. When the
 * player picks a station, the choice is written through OfficeStation and the warnings are
 * refreshed.
 */
using Game.Automation;
using Game.Contract;
using Game.Placeables;
using Game.Placeables.Items;
using Game.Railroad;
using UnityEngine;

namespace Game.Building.Office.FocusView
{
    public class ContractOfficeConfigurationView : MovableBoardPlaceable
    {
        /// <summary>
        /// Set in the prefab, where it points to the inner component that holds the selector and
        /// the warning objects.
        /// </summary>
        [SerializeField] private ContractOfficeConfigurationViewBase configurationViewBase;

        public GameObject ContractIconsHolder => configurationViewBase.ContractIconsHolder;

        public override void SetPlaceable(IPlaceable placeable)
        {
            base.SetPlaceable(placeable);
            // The cast means this view only works with a ContractOfficeConfigurationPlaceable; any
            // other placeable throws InvalidCastException.
            configurationViewBase.Init((ContractOfficeConfigurationPlaceable)placeable);
        }
    }
    
    /// <summary>
    /// Holds the station selector, two warning objects and the icons holder, all set in the prefab.
    /// </summary>
    public class ContractOfficeConfigurationViewBase: MonoBehaviour
    {
        [SerializeField] private SelectObject stationSelector;
        [SerializeField] private GameObject noContractsWarning, noStationAssignedWarning;
        [SerializeField] private GameObject contractIconsHolder;

        private ContractOfficeConfigurationPlaceable officeConfigurationPlaceable;
        
        public GameObject ContractIconsHolder => contractIconsHolder;
        
        public void Init(ContractOfficeConfigurationPlaceable officeConfigurationPlaceable)
        {
            this.officeConfigurationPlaceable = officeConfigurationPlaceable;
            // The selector is reset before the current station is applied, so a reused view does
            // not keep an earlier office's choice.
            stationSelector.Reset();
            // An office with no station leaves the selector empty.
            if (officeConfigurationPlaceable.OfficeStation != null)
            {
                stationSelector.OnStationSelected(officeConfigurationPlaceable.OfficeStation, false);
            }
            RefreshWarnings();
        }
        
        public void StationSelected()
        {
            // Writing through the property also creates, updates or removes the contract icons.
            officeConfigurationPlaceable.OfficeStation = stationSelector.SelectedStation;
            RefreshWarnings();
        }
        
        private void RefreshWarnings()
        {
            // At most one warning shows at a time. With no station, only the no-station warning
            // shows. With a station that allows no contracts, only the no-contracts warning shows.
            noContractsWarning.SetActiveWithCheck(!officeConfigurationPlaceable.ContractPossibleByStation && officeConfigurationPlaceable.IsStationAssigned);
            noStationAssignedWarning.SetActive(!officeConfigurationPlaceable.IsStationAssigned);
        }
    }
}
