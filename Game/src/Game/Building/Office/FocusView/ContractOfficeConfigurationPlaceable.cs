/*
 * A configuration panel for an office that offers contracts. It wraps the office model, finds its
 * view component when placed, and keeps an optional contract-icons placeable in step with the
 * assigned station. The icons can only be created once PlaceObject has found the view, because
 * they are placed inside the view's holder object. Every station change goes through
 * OfficeStation, which updates the model first and then creates, refreshes or destroys the icons.
 */
using Game.Context;
using Game.FocusViews.Placeables.Stations;
using Game.Placeables;
using JetBrains.Annotations;
using Game.Railroad;
using UnityEngine;

namespace Game.Building.Office.FocusView
{
    public abstract class ContractOfficeConfigurationPlaceable : OfficeConfigurationPlaceable
    {
        /// <summary>
        /// This is null when no station is assigned, before placement, or when the subclass does
        /// not need icons.
        /// </summary>
        private ContractIconsPlaceable contractIconsPlaceable;

        protected readonly ContractOffice office;

        public ContractOffice Office => office;

        private ContractOfficeConfigurationView configurationView;

        protected abstract ResearchController.ResearchType ContractsFor { get; }
        protected abstract bool RequiresContractIconsPlaceable { get; }

        /// <summary>
        /// This requires the view, because the icons have nowhere to go before PlaceObject runs.
        /// </summary>
        private bool IsContractIconsPlaceableMissing => RequiresContractIconsPlaceable && contractIconsPlaceable == null && configurationView != null;

        public Station OfficeStation
        {
            get => office.Station;
            // The model is updated before the icons are touched, so the getter below already
            // returns the new value. For example, with icons shown for station A: choosing B calls
            // OnStationChanged(B), clearing the station destroys the icons, and choosing C
            // afterwards creates new icons for C.
            set
            {
                office.SetAssignedStation(value);

                // Offices without icons only need the model update.
                if (!RequiresContractIconsPlaceable) return;

                if (OfficeStation == null)
                {
                    DestroyContractIconsPlaceable();
                }
                else
                {
                    if (IsContractIconsPlaceableMissing)
                    {
                        CreateContractIconsPlaceable(configurationView.ContractIconsHolder);
                    }
                    else
                    {
                        contractIconsPlaceable?.OnStationChanged(value);
                    }
                }
            }
        }

        public bool ContractPossibleByStation => office.ContractPossibleByStation;
        public bool IsStationAssigned => office.Station != null;

        protected ContractOfficeConfigurationPlaceable(ContractOffice office, string address) : base(address)
        {
            this.office = office;
        }

        /// <summary>
        /// The view component must be on the placed prefab, because the icons holder is read from
        /// it.
        /// </summary>
        public override void PlaceObject(GameObject gameObject, Vector3 position, bool inBuildMode = true)
        {
            base.PlaceObject(gameObject, position, inBuildMode);

            configurationView = gameObject.GetComponent<ContractOfficeConfigurationView>();

            // If a station is already assigned when the panel opens, the icons are shown at once.
            if (RequiresContractIconsPlaceable && office.Station != null)
            {
                CreateContractIconsPlaceable(configurationView.ContractIconsHolder);
            }
        }

        private void CreateContractIconsPlaceable(GameObject holder)
        {
            // The green and red flags come from ContractsFor, so only one can be true for a given
            // panel.
            contractIconsPlaceable =
                new ContractIconsPlaceable(OfficeStation, ContractsFor == ResearchController.ResearchType.Green, ContractsFor == ResearchController.ResearchType.Red);
            // The icons are placed at the origin of the holder, so the holder's transform decides
            // where they appear.
            Ctx.Deps.PlaceableController.PlaceCoroutine(contractIconsPlaceable, Vector2.zero, holder);
            // Registering the icons as nested placeables ties them to this panel's container.
            NestedPlaceables.Add(contractIconsPlaceable);
        }

        private void DestroyContractIconsPlaceable()
        {
            // This guard makes clearing the station again, or clearing it before any icons exist,
            // do nothing.
            if (contractIconsPlaceable == null) return;

            NestedPlaceables.Remove(contractIconsPlaceable);
            contractIconsPlaceable.Destroy();
            contractIconsPlaceable = null;
        }
    }
}
