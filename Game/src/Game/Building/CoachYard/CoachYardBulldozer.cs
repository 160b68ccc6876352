/*
 * Removes a coach yard together with its entry, and swaps the standard bulldoze action for one
 * that refuses while the yard is not empty. After removal it clears the station's link to the
 * yard, so CoachYardBuilder no longer treats that station as taken and it can get a new yard.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Board;
using Game.Board.Build;
using Game.Railroad;
using static Game.Score.Wallet;
using UnityEngine;
using Utils;
using Node = Game.Railroad.Node;

namespace Game.Building.CoachYard
{
    public class CoachYardBulldozer : PointBulldozer<BoardCoachYardEntry, CoachYardItem>
    {
        private global::Game.CoachYard CoachYard => GetOwnBoardObject().CoachYardEntry.CoachYard;

        public CachedLocalizedString LsNotEmpty;

        public override IList<ConstructionAction> EvaluateConstructionActions(Vector2 gridPoint)
        {
            // Only Bulldoze-type actions are replaced; every other action passes through
            // unchanged.
            return base.EvaluateConstructionActions(gridPoint).Select(constructionAction =>
                constructionAction.ActionType == ConstructionAction.Type.Bulldoze
                    ? new CoachYardBulldozeAction(this)
                    : constructionAction).ToList();
        }

        protected override void PerformBulldozing()
        {
            var boardCoachYard = GetOwnBoardObject();

            var coachYard = RemoveConnectionWithEntryPoints<global::Game.CoachYard, global::Game.Railroad.CoachYardEntry>(
                gridCell => boardCoachYard.CoachYardEntry,
                _ => Deps.GameBoard.RemoveCoachYard(boardCoachYard.CoachYardEntry.CoachYard),
                coachYardEntry => Deps.GameBoard.RemoveCoachYardEntry(boardCoachYard.CoachYardEntry));

            // The station link is cleared only when a yard came back with a station set.
            if (coachYard?.Station != null)
            {
                coachYard.Station.CoachYard = null;
            }
        }

        private class CoachYardBulldozeAction : BulldozeAction
        {
            private readonly CoachYardBulldozer coachYardBulldozer;

            public override ExecutionResult EventualResult
            {
                get
                {
                    var result = base.EventualResult;
                    // Only an otherwise executable result is replaced; the refusal shows
                    // LsNotEmpty with a zero balance change and keeps the original place and
                    // subject.
                    if (result.Executable && !coachYardBulldozer.CoachYard.Empty)
                    {
                        return new ExecutionResult(false, coachYardBulldozer.LsNotEmpty, new BalanceChange(0), result.ConstructionPlace, result.Subject);
                    }

                    return result;
                }
            }

            public CoachYardBulldozeAction(CoachYardBulldozer coachYardBulldozer) : base(coachYardBulldozer)
            {
                this.coachYardBulldozer = coachYardBulldozer;
            }
        }
    }
}
