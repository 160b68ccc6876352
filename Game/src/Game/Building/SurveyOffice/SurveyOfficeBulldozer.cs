/*
 * Bulldozer for survey offices that keeps the base construction actions but swaps every bulldoze
 * action for one whose result always refuses, so a survey office cannot be removed this way.
 */
using System.Linq;
using Game.Building.Placeable;
using Game.Placeables.Items;
using static Game.Score.Wallet;
using UnityEngine;
using Utils;

namespace Game.Building.SurveyOffice
{
    public class SurveyOfficeBulldozer : PlaceableBulldozer<Building.SurveyOffice.SurveyOffice, BoardSurveyOffice, SurveyOfficePlaceable, SurveyOfficeItem>
    {
        [SerializeField]
        private CachedLocalizedString lsCanNotBeBulldozed;
        
        public override bool HasConfigurationContextAction => false;

        public override System.Collections.Generic.IList<ConstructionAction> EvaluateConstructionActions(Vector2 gridPoint)
        {
            // Only entries of type Bulldoze are replaced; the others pass through unchanged and in
            // the same order.
            return base.EvaluateConstructionActions(gridPoint).Select(constructionAction => constructionAction.ActionType switch
                {
                    ConstructionAction.Type.Bulldoze => new BulldozeSurveyOfficeAction(this),
                    _ => constructionAction
                }).ToList();
        }

        private class BulldozeSurveyOfficeAction: BulldozeAction
        {
            private readonly SurveyOfficeBulldozer surveyOfficeBulldozer;

            public override ExecutionResult EventualResult
            {
                get
                {
                    ExecutionResult result = base.EventualResult;
                    // Keeps the base construction place and subject but reports failure with the
                    // localized refusal message and a zero balance change.
                    return new ExecutionResult(false, surveyOfficeBulldozer.lsCanNotBeBulldozed, new BalanceChange(0), result.ConstructionPlace, result.Subject);
                }
            }

            public BulldozeSurveyOfficeAction(SurveyOfficeBulldozer bulldozer) : base(bulldozer)
            {
                // Stored to reach the bulldozer's private message field.
                surveyOfficeBulldozer = bulldozer;
            }
        }
    }
}
