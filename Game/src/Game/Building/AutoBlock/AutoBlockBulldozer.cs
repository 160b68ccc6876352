/*
 * Handles an existing auto block in construction mode, giving it speed upgrade and downgrade
 * prices taken from the wallet's connection costs. Outside the editor it strips every bulldoze
 * action and forces canBulldoze to false, so only non-bulldoze actions remain there. In the
 * editor, bulldozing removes the auto block through GameBoard and updates its points.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Board;
using Game.Board.Build;
using Game.Context;
using static Game.Score.Wallet;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Game.Building.AutoBlock
{
    public class AutoBlockBulldozer : ConnectionBulldozer<BoardAutoBlock, AutoBlockItem>
    {
        protected override Vector2 GridPoint => GetOwnPoint().GridPoint;
        public override IFocusable Focused { get; }

        public override IList<ConstructionAction> EvaluateConstructionActions(Vector2 gridPoint)
        {
            var constructionActions = base.EvaluateConstructionActions(gridPoint).ToList();

            if (!InEditor)
            {
                constructionActions.RemoveAll(action => action.ActionType == ConstructionAction.Type.Bulldoze);
            }

            return constructionActions;
        }

        public override void Reevaluate()
        {
            base.Reevaluate();

            if (!InEditor)
            {
                // Runs after base.Reevaluate so it overrides the base result outside the editor.
                canBulldoze = false;
            }
        }

        protected override void PerformBulldozing()
        {
            GameBoard.RemoveAutoBlockAndUpdatePoints(GetOwnBoardObject());
        }

        /// <summary>
        /// Negated, so an upgrade is charged the connection upgrade cost, while a downgrade below
        /// returns the reward as a positive change.
        /// </summary>
        protected override BalanceChange SpeedUpgradeBalanceChange =>
            new BalanceChange(-Ctx.Deps.GameControllers.Wallet.ConnectionUpgradeCost(Connection));

        protected override BalanceChange SpeedDowngradeBalanceChange =>
            new BalanceChange(Ctx.Deps.GameControllers.Wallet.ConnectionDowngradeReward(Connection));
    }
}
