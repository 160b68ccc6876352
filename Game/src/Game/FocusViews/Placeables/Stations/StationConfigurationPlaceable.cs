/*
 * Holds the state behind a station's configuration panel and writes the panel's edits back to the
 * Station. That covers auto accept, auto reverse, colour, name, weights and the may-be-initial
 * flag. It also owns a nested contract-icons placeable and decides when that placeable is placed,
 * hidden or refreshed. Research and placed offices are read live each time a property is queried,
 * so the view sees the current values whenever it refreshes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Board;
using Game.Building.ConductorOffice;
using Game.Building.DispatcherOffice;
using Game.Context;
using Game.Contract;
using Game.Hud;
using Game.Level;
using Game.Placeables;
using Game.Placeables.Items;
using Game.Railroad;
using UnityEngine;

namespace Game.FocusViews.Placeables.Stations
{
    public class StationConfigurationPlaceable : AddressablePlaceable, IPlaceableContainer
    {
        /// <summary>
        /// Built once in the constructor but only placed in the board once this placeable has a
        /// GameObject holding a StationConfigurationView.
        /// </summary>
        private readonly ContractIconsPlaceable contractIconsPlaceable;
        public override bool UsingCanvas => true;
        public Station Station { get; }
        public Color StationSignColor => Colors.GetStationColor(Station);

        /// <summary>
        /// Picks the contrast text colour unless the station colour calls for contrast, in which
        /// case the default content colour is used.
        /// </summary>
        public Color StationTextColor =>
            Colors.GetStationColorRequireContrast(Station)
                ? Ctx.Deps.Colors.ContentDefaultColor
                : Ctx.Deps.Colors.ContentDefaultContrastColor;

        public string StationName => Station.LocalizedName;
        public string LocalizedName => Station.LocalizedName;
        public bool InEditor => Ctx.Deps.CurrentMode == GameMode.Editor;
        public bool CanSetAutoAccept => Ctx.Deps.ResearchController.HasResearched(ResearchController.Research.AutomationAutoAccept);
        public bool IsAutoReverse => Station.AutoReverse;
        public bool CanSetAutoReverse => Ctx.Deps.ResearchController.HasResearched(ResearchController.Research.AutomationAutoReverse);
        public bool IsAutoAccept => Station.AutoAccept;
        public int StationColorIndex => Station.StationColorIndex;
        /// <summary>
        /// True when any train type has a positive weight; an empty weight table counts as serving
        /// nothing.
        /// </summary>
        private bool ServesContracts => Station.Weights.Values.Any(i => i > 0);
        public bool ServesGreenContracts => contractIconsPlaceable.ServesGreenContract;
        public bool ServesRedContracts => contractIconsPlaceable.ServesRedContract;

        /// <summary>
        /// Red contracts count as unlocked if any one of the three listed research items is done.
        /// </summary>
        public bool AnyRedContractsUnlocked => Ctx.Deps.ResearchController.HasResearched(ResearchController.Research.OneTimeContractsFr) ||
                                               Ctx.Deps.ResearchController.HasResearched(ResearchController.Research.UrbanContracts) || 
                                               Ctx.Deps.ResearchController.HasResearched(ResearchController.Research.RegionalContracts);

        /// <summary>
        /// Scans currently placed dispatcher offices for one tied to this station; the conductor
        /// check works the same way.
        /// </summary>
        public bool DispatcherOfficeBuilt =>
            Ctx.Deps.PlaceableController.GetPlaceablesOfType<DispatcherOfficePlaceable>()
                .Any(dispatcherOfficePlaceable => dispatcherOfficePlaceable.Office.Station == Station);

        public bool ConductorOfficeBuilt =>
            Ctx.Deps.PlaceableController.GetPlaceablesOfType<ConductorOfficePlaceable>()
                .Any(conductorOfficePlaceable => conductorOfficePlaceable.Office.Station == Station);

        public bool MayBeInitial => Station.MayBeInitial;

        public bool IsRushHourMap => Ctx.Deps.LevelController.CurrentLevel.LevelDefinition.ScoringModel == ScoringModel.RushHour;

        public List<IPlaceable> NestedPlaceables { get; } = new List<IPlaceable>();

        public StationConfigurationPlaceable(Station station) : base("Assets/Prefabs/Placeables/Focus Views/Station/Station Configuration View.prefab")
        {
            Station = station;
            contractIconsPlaceable = new ContractIconsPlaceable(Station, true, true, 4);
        }

        /// <summary>
        /// The contract icons need this object's view to find their holder, so they can only be
        /// placed after the base places the object.
        /// </summary>
        public override void PlaceObject(GameObject gameObject, Vector3 position, bool inBuildMode = true)
        {
            base.PlaceObject(gameObject, position, inBuildMode);
            if (ServesContracts) UpdateContractIconsVisibility();
        }

        public void SetAutoAccept(bool enabled)
        {
            Station.AutoAccept = enabled;
        }

        public void SetAutoReverse(bool enabled)
        {
            Station.AutoReverse = enabled;
        }

        /// <summary>
        /// The event lets every listener, including this station's view, recolour itself.
        /// </summary>
        public void SetStationColor(int selectedStationColorIndex)
        {
            Station.StationColorIndex = selectedStationColorIndex;
            Ctx.Deps.EventManager.TriggerStationColorChanged();
        }

        /// <summary>
        /// Placed at the holder's origin and tracked as nested so it belongs to this container.
        /// </summary>
        private void PlaceContractIconsPlaceable(GameObject holder)
        {
            Ctx.Deps.PlaceableController.PlaceCoroutine(contractIconsPlaceable, Vector2.zero, holder);
            NestedPlaceables.Add(contractIconsPlaceable);
        }

        public int GetWeight(TrainType trainType) => Station.Weights[trainType];

        public bool ContainsWeight(TrainType trainType)
        {
            return Station.Weights.ContainsKey(trainType);
        }

        /// <summary>
        /// Every weight edit re-evaluates the icons, since a station may start or stop serving
        /// contracts.
        /// </summary>
        public void OnWeightChanged(TrainType trainType, int value)
        {
            Station.Weights[trainType] = value;
            UpdateContractIconsVisibility();
        }

        /// <summary>
        /// The duplicate check uses the trimmed name, while the repository receives the name as
        /// typed. Returns false and changes nothing when the trimmed name already exists.
        /// </summary>
        public bool RenameStation(string name)
        {
            var stationRepository = Ctx.Deps.StationRepository;
            if (!stationRepository.ContainStation(name.Trim()))
            {
                stationRepository.RenameStation(Station, name);
                Ctx.Deps.EventManager.TriggerStationsLocalizationChanged();
                return true;
            }

            return false;
        }

        public void OnMayBeInitialChanged(bool mayBeInitial)
        {
            Station.MayBeInitial = mayBeInitial;
        }

        /// <summary>
        /// Three cases: if the station serves no contracts, existing icons are hidden. If it serves
        /// some but the icons have no GameObject yet, they are placed into the view's holder.
        /// Otherwise the icons are shown again and refreshed.
        /// </summary>
        public void UpdateContractIconsVisibility()
        {
            if (!ServesContracts)
            {
                if (contractIconsPlaceable?.GameObject != null)
                {
                    contractIconsPlaceable.GameObject.SetActive(false);
                }

                return;
            }

            if (contractIconsPlaceable.GameObject == null)
            {
                var stationView = GameObject.GetComponent<StationConfigurationView>();
                PlaceContractIconsPlaceable(stationView.ContractIconsHolder);
            }
            else
            {
                contractIconsPlaceable.GameObject.SetActive(true);
                contractIconsPlaceable.UpdateIconsVisibility();
            }
        }
    }
}
