/*
 * Holds the five contract badges of the prefab and refreshes them from its ContractIconsPlaceable.
 * SetPlaceable stores the placeable and draws once; later redraws come through
 * UpdateIconsVisibility.
 */
using Game.Placeables;
using Game.Placeables.Items;
using UnityEngine;

namespace Game.FocusViews.Placeables.Stations
{
    public class ContractIconsView : BoardPlaceable
    {

        [SerializeField]
        private ContractIcon commuterContract;
        [SerializeField]
        private ContractIcon interCityContract;
        [SerializeField]
        private ContractIcon regionalContract;
        [SerializeField]
        private ContractIcon freightContract;
        [SerializeField]
        private ContractIcon urbanContract;

        private ContractIconsPlaceable contractIconsPlaceable;
        
        public override void SetPlaceable(IPlaceable placeable)
        {
            base.SetPlaceable(placeable);
            // The cast throws if any other placeable type is passed, and UpdateIconsVisibility
            // relies on this field being set.
            contractIconsPlaceable = (ContractIconsPlaceable) placeable;
            UpdateIconsVisibility();
        }

        public void UpdateIconsVisibility()
        {
            // The group flags decide visibility, but Init still runs on hidden badges, so their
            // state is already current when they are shown.
            commuterContract.gameObject.SetActive(contractIconsPlaceable.ShowGreenContracts);
            // Green badges warn about a missing conductor office, and the red badges from regional
            // on warn about a missing dispatcher office. Each office property rescans the placed
            // offices, so one redraw scans conductor offices twice and dispatcher offices three
            // times.
            commuterContract.Init(contractIconsPlaceable.ServesCommuterContracts, contractIconsPlaceable.ConductorOfficeBuilt, contractIconsPlaceable.InEditor);
            
            interCityContract.gameObject.SetActive(contractIconsPlaceable.ShowGreenContracts);
            interCityContract.Init(contractIconsPlaceable.ServesIntercityContracts, contractIconsPlaceable.ConductorOfficeBuilt, contractIconsPlaceable.InEditor);
            
            regionalContract.gameObject.SetActive(contractIconsPlaceable.ShowRedContracts);
            regionalContract.Init(contractIconsPlaceable.ServesRegionalContracts, contractIconsPlaceable.DispatcherOfficeBuilt, contractIconsPlaceable.InEditor);
            
            freightContract.gameObject.SetActive(contractIconsPlaceable.ShowRedContracts);
            freightContract.Init(contractIconsPlaceable.ServesFreightContracts, contractIconsPlaceable.DispatcherOfficeBuilt, contractIconsPlaceable.InEditor);

            urbanContract.gameObject.SetActive(contractIconsPlaceable.ShowRedContracts);
            urbanContract.Init(contractIconsPlaceable.ServesUrbanContracts, contractIconsPlaceable.DispatcherOfficeBuilt, contractIconsPlaceable.InEditor);
        }
    }
}
