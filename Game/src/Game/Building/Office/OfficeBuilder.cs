/*
 * The shared builder for offices. While the player places an office, it requires at least one
 * active station, picks the nearest one and draws a connector to it on the board. The chosen
 * station stays in nearestStation, which subclasses read when they create the placeable.
 */
using System.Linq;
using Game.Board;
using Game.Building.Placeable;
using Game.Context;
using Game.Placeables;
using Game.Railroad;
using UnityEngine;

namespace Game.Building.Office
{
    public abstract class OfficeBuilder<TOffice, TBoardOffice, TOfficeItem> :
        PlaceableBuilder<TOffice, TBoardOffice, TOfficeItem>
        where TOffice : Office
        where TBoardOffice : BoardOffice<TOffice>
        where TOfficeItem : IBuildingItem
    {
        [SerializeField] private Utils.CachedLocalizedString lsActiveStationRequired;

        /// <summary>
        /// This is set on each topology check and read by subclass CreatePlaceable methods.
        /// </summary>
        protected Station nearestStation;

        public override bool BuildableOnWalls => true;

        protected override void EvaluateTopology(out bool canBuild, out Utils.CachedLocalizedString buildingMessage)
        {
            base.EvaluateTopology(out canBuild, out buildingMessage);

            // Without any active station the building is refused with a message, before the
            // nearest station is searched for.
            if (!Ctx.Deps.StationRepository.GetStations().Any(station => station.Active))
            {
                buildingMessage = lsActiveStationRequired;
                canBuild = false;
                return;
            }

            // The closest active station with a grid point wins. For an office at (0,0) with
            // stations at (3,4) and (1,1), the distances are 5 and about 1.41, so (1,1) is chosen.
            // On a tie the later station wins. If no active station has a grid point,
            // DefaultIfEmpty gives one null element and the result is null.
            nearestStation = Ctx.Deps.StationRepository.GetStations()
                .Where(station => station.Active && station.GridPoint.HasValue)
                .DefaultIfEmpty()
                .Aggregate((s1, s2) => DistanceToStation(s1) < DistanceToStation(s2) ? s1 : s2);

            var boardOffice = (TBoardOffice) GetOwnBoardObject();
            // Both ends are scaled by 0.5, the same scaling OfficePlaceable uses for positions,
            // and a null end means no connector line is drawn.
            boardOffice.UpdateConnector(
                Board.GameBoard.ScalePoint(GridPoint, 0.5f),
                nearestStation?.GridPoint == null
                    ? null
                    : Board.GameBoard.ScalePoint(nearestStation.GridPoint.Value, 0.5f)
            );
        }

        public override void Deselect()
        {
            base.Deselect();

            var boardOffice = (TBoardOffice) GetOwnBoardObject();
            // The zero origin and null end clear the preview connector when the builder is
            // deselected.
            boardOffice.UpdateConnector(Vector3.zero, null);
        }

        /// <summary>
        /// This needs a grid point, which the filter above guarantees.
        /// </summary>
        private float DistanceToStation(Station station) => (station.GridPoint.Value - GridPoint).magnitude;
    }
}
