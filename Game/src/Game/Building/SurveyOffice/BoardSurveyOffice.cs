/*
 * Board object for the survey office that offers no configuration.
 */
using Game.Board;
using Game.Building.Office;

namespace Game.Building.SurveyOffice
{
    public class BoardSurveyOffice : BoardOffice<Building.SurveyOffice.SurveyOffice>
    {
        public override bool HasConfiguration => false;
    }
}
