/*
 * Builder for survey offices: creates a station-less model and its placeable, and after the base
 * topology check draws the board connector from the office toward its station.
 */
using Game.Building.Office;
using Game.Placeables.Items;
using UnityEngine;
using Utils;

namespace Game.Building.SurveyOffice
{
    public class SurveyOfficeBuilder : OfficeBuilder<Building.SurveyOffice.SurveyOffice, BoardSurveyOffice, SurveyOfficeItem>
    {
        protected override Building.SurveyOffice.SurveyOffice CreateModelObject()
        {
            return new SurveyOffice(GridPoint, null);
        }

        protected override BuildablePlaceable<Building.SurveyOffice.SurveyOffice> CreatePlaceable(Building.SurveyOffice.SurveyOffice modelObject)
        {
            return new SurveyOfficePlaceable(null, modelObject);
        }

        protected override void EvaluateTopology(out bool canBuild, out CachedLocalizedString buildingMessage)
        {
            base.EvaluateTopology(out canBuild, out buildingMessage);
            
            // initializedWith is cast directly, so it must be a survey office here.
            Railroad.Station station = ((Building.SurveyOffice.SurveyOffice)initializedWith).Station;
            BoardSurveyOffice board = GetOwnBoardObject();
            Vector3 connectorPosition = Board.GameBoard.ScalePoint(GridPoint, 0.5f);
            // Null when there is no station or the station has no grid point; both points use the
            // same half scaling.
            Vector3? componentPosition = station?.GridPoint.HasValue == true ? Board.GameBoard.ScalePoint(station.GridPoint.Value, 0.5f) : null;

            board.UpdateConnector(connectorPosition, componentPosition);
        }
    }
}
