/*
 * Places station signs for an existing station given through InitWith, or for a new one. For a new
 * station, Build asks the repository for the next level char. A zero char means the station limit
 * is reached, so a dialog is shown and nothing is built. Otherwise the localised base name is
 * numbered until it is unique, the station is registered, and it is placed at the builder's grid
 * point. Sign placement is then started as a coroutine. Topology never blocks placement and
 * nothing is paid.
 */
using System;
using System.Collections.Generic;
using Game.Board;
using Game.Context;
using Game.Hud;
using Game.Placeables;
using Game.Railroad;
using UnityEngine;
using Utils;
using Debug = UnityEngine.Debug;

namespace Game.Building.StationSign {
    public class StationBuilder : AbstractBuilder<Station, Board.StationSign, StationSignItem> {
        public CachedLocalizedString LsNewStation;
        
        public CachedLocalizedString LsStationLimitTitle;
        public CachedLocalizedString LsStationLimitText;
        
        public override bool HalfCell => true;
        public Station Station { get; private set; }

        protected override void EvaluateTopology(out bool canBuildByTopology, out CachedLocalizedString buildingMessageByTopology) {
            buildingMessageByTopology = null;
            canBuildByTopology = true;
        }

        /// <summary>
        /// Tries "base 1", "base 2" and so on until the name is free. For example, with "base 1"
        /// and "base 2" taken, it creates "base 3".
        /// </summary>
        private Station CreateNewStation(char levelChar) {
            int newIndex = 1;
            string name;
            
            do {
                name = $"{LsNewStation.GetLocalizedString()} {newIndex:D}";
                newIndex++;
            } while (Deps.StationRepository.ContainStation(name));

            var station = new Station(name, levelChar) {
                GridPoint = this.GridPoint,
            };
            // Registering here makes later calls number past this station.
            Deps.StationRepository.AddStation(station);
            return station;
        }

        /// <returns>True when limit was reached and alerted to the user, false otherwise</returns>
        private bool ReachedStationsLimit(char levelChar) {
            // A zero char from the repository means no more stations can be made; the dialog shows
            // the current station count.
            if (levelChar == 0) {
                ModalDialogUiController.CreateTopmostModalDialog()
                    .WithTitle(LsStationLimitTitle)
                    .WithText(LsStationLimitText, Deps.StationRepository.GetStationsCount())
                    .DefaultButton(null)
                    .Show();
                return true;
            }

            return false;
        }

        protected override IModelObject Build() {
            // Non-null only after InitWith received a station; null means a new station is
            // created.
            Station station = initializedWith as Station;

            if (station == null) {
                var levelChar = Deps.StationRepository.GetNextChar();
                
                if (ReachedStationsLimit(levelChar)) {
                    // Returning null builds nothing and skips base.Build.
                    return null;
                }
                
                station = CreateNewStation(levelChar);
            }

            Debug.LogFormat($"Placing station: {station.Name} at: {GridPoint}");
            // An existing station is moved to the current grid point; a new one already has it.
            station.GridPoint = GridPoint;
            
            var placeableObject = new StationSignPlaceable(station);
            Ctx.Deps.PlaceableController.PlaceCoroutine(placeableObject);
            
            base.Build();
            return station;
        }

        public override void InitWith(IModelObject initializer, Vector2 at) {
            if (initializer is Station initStation) {
                this.initializedWith = initStation;
                Station = initStation;
                // The board sign shows the station's localised name right away.
                this.GetOwnBoardObject().GetComponent<Board.StationSign>().SetName(Station.LocalizedName);
            }
        }

        protected override ISet<Node> GetExpandedNodes() {
            return null;
        }

        /// <summary>
        /// A station sign costs nothing, so no items are bought or refunded.
        /// </summary>
        public override int? AmountToPay => 0;
        public override Tuple<IBuildingItem, int> ItemsToBuy => null;
        public override Tuple<IBuildingItem, int> ItemsToRefund => null;
    }
}
