/*
 * Decides which contract badges to show for one station and what state each is in, and places the
 * contract-icons prefab. Two flags split the five train types into a green group (commuter,
 * intercity) and a red group (regional, freight, urban). A type counts as served only when its
 * group is shown and the station's weight for it is above zero. ContractIconsView reads these
 * properties each time it redraws, and the office checks scan all placed offices on every read.
 */
using System.Linq;
using Game.Building;
using Game.Building.ConductorOffice;
using Game.Building.DispatcherOffice;
using Game.Contract;
using Game.Context;
using Game.Placeables.Items;
using Game.Railroad;
using UnityEngine;

namespace Game.FocusViews.Placeables.Stations
{
    public class ContractIconsPlaceable : AddressablePlaceable
    {
        private Station station;
        public bool ShowGreenContracts { get; }
        public bool ShowRedContracts { get;  }
        /// <summary>
        /// Optional position among the placed object's siblings; null keeps the order that base
        /// placement gave.
        /// </summary>
        private readonly int? siblingIndex;

        /// <summary>
        /// False when the group is hidden, when the station has no weight entry for the type, or
        /// when the weight is zero or less. For example, a commuter weight of 2 with
        /// ShowGreenContracts set gives true.
        /// </summary>
        public bool ServesCommuterContracts => ShowGreenContracts &&     
                                               station.Weights  .ContainsKey(TrainType.COMMUTER) && station.Weights[TrainType.COMMUTER] > 0;
        public bool ServesIntercityContracts => ShowGreenContracts && 
                                                station.Weights.ContainsKey(TrainType.IC) && station.Weights[TrainType.IC] > 0;
        public bool ServesRegionalContracts => ShowRedContracts && 
                                               station.Weights.ContainsKey(TrainType.REG) && station.Weights[TrainType.REG] > 0;
        public bool ServesFreightContracts => ShowRedContracts && 
                                              station.Weights.ContainsKey(TrainType.FREIGHT) && station.Weights[TrainType.FREIGHT] > 0;
        public bool ServesUrbanContracts => ShowRedContracts && 
                                            station.Weights.ContainsKey(TrainType.URBAN) && station.Weights[TrainType.URBAN] > 0;
        public bool ServesRedContract => ServesFreightContracts || ServesRegionalContracts || ServesUrbanContracts;
        public bool ServesGreenContract => ServesCommuterContracts || ServesIntercityContracts;

        /// <summary>
        /// Recomputed on every read by going through all placed dispatcher offices and matching
        /// each office's station against this one.
        /// </summary>
        public bool DispatcherOfficeBuilt => Ctx.Deps.PlaceableController.GetPlaceablesOfType<DispatcherOfficePlaceable>()
            .Any(dispatcherOfficePlaceable => dispatcherOfficePlaceable.Office.Station == station);
        public bool ConductorOfficeBuilt => Ctx.Deps.PlaceableController.GetPlaceablesOfType<ConductorOfficePlaceable>()
            .Any(conductorOfficePlaceable => conductorOfficePlaceable.Office.Station == station);
        public bool InEditor => Ctx.Deps.CurrentMode == GameMode.Editor;
        
        public ContractIconsPlaceable(Station station, bool showGreenContracts, bool showRedContracts, int? siblingIndex = null) : base("Assets/Prefabs/Placeables/Focus Views/Station/Contract Icons.prefab", null)
        {
            this.station = station;
            ShowGreenContracts = showGreenContracts;
            ShowRedContracts = showRedContracts;
            this.siblingIndex = siblingIndex;
        }

        public override void PlaceObject(GameObject gameObject, Vector3 position, bool inBuildMode = true)
        {
            base.PlaceObject(gameObject, position, inBuildMode);
            // Without an index, the object keeps the position that base.PlaceObject gave it.
            if(!siblingIndex.HasValue) return;
            gameObject.transform.SetSiblingIndex(siblingIndex.Value);
        }

        /// <summary>
        /// Replaces the station that the Serves properties read from, then redraws the badges at
        /// once.
        /// </summary>
        public void OnStationChanged(Station station)
        {
            this.station = station;
            UpdateIconsVisibility();
        }

        public void UpdateIconsVisibility()
        {
            // Needs the placed object to carry ContractIconsView; the view then pulls fresh values
            // from this placeable.
            GameObject.GetComponent<ContractIconsView>().UpdateIconsVisibility();
        }
    }
}
