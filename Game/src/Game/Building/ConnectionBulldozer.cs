/*
 * Adds speed upgrade and downgrade actions to a bulldozer that sits on a connection's board node.
 * EvaluateConstructionActions takes the base bulldozer actions and appends an UpgradeSpeedAction
 * and a DowngradeSpeedAction whenever each has a target speed, switching two menu hotkeys to
 * match, and Deselect turns both hotkeys back on. Each nested action reads the connection through
 * its bulldozer and checks it in EventualResult. On execution it raises the speed-changed event,
 * changes the connection's speed and lets the board sanitize trivial switches, deselecting the
 * bulldozer when that reports true. Subclasses supply the cost of each direction through the two
 * abstract balance changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Building.Track;
using Game.Context;
using Utils;
using Game.Railroad;
using Game.Score;
using UnityEngine;
using UnityEngine.InputSystem;
using BalanceChange = Game.Score.Wallet.BalanceChange;

namespace Game.Building
{
    /// <summary>
    /// Provides bulldozing of parts of the Board every Connection must have to exist. 
    /// </summary>
    /// <typeparam name="TBoardNode">The type of the Nodes on the Board</typeparam>
    /// <typeparam name="TBuildingItem">The type of the BuildingItem used to place the Bulldozer</typeparam>
    public abstract class ConnectionBulldozer<TBoardNode, TBuildingItem> :
        AbstractBulldozer<TBoardNode, TBuildingItem>
        where TBoardNode : BoardNode
        where TBuildingItem : IBuildingItem
    {
        /// <summary>
        /// Charged through the ExecutionResult when an upgrade passes its checks; the downgrade
        /// counterpart below is used the same way by DowngradeSpeedAction.
        /// </summary>
        protected abstract BalanceChange SpeedUpgradeBalanceChange { get; }
        protected abstract BalanceChange SpeedDowngradeBalanceChange { get; }

        /// <summary>
        /// The bulldozer's own board object must be a BoardNode whose Node is a Connection,
        /// otherwise a cast throws InvalidCastException. Both nested actions reach the connection
        /// only through this property, so it is re-read on every access.
        /// </summary>
        protected virtual Connection Connection => (Connection)((BoardNode)GetOwnBoardObject()).Node;

        public override IList<ConstructionAction> EvaluateConstructionActions(Vector2 gridPoint)
        {
            var actions = base.EvaluateConstructionActions(gridPoint);

            // The contracts toggle hotkey follows whether an upgrade is offered: it is disabled
            // while an upgrade target exists and enabled again otherwise, so it is refreshed on
            // every evaluation.
            var upgradeSpeedAction = new UpgradeSpeedAction(this);
            if (upgradeSpeedAction.TargetSpeed.HasValue)
            {
                actions.Add(upgradeSpeedAction);
                Deps.UI.MenuButtonsController.UpdateContractsToggleHotkeyState(false);
            }
            else
            {
                Deps.UI.MenuButtonsController.UpdateContractsToggleHotkeyState(true);
            }

            // Same pattern for the build toggle hotkey, keyed on whether a slower speed exists
            // below the current index.
            var downgradeSpeedAction = new DowngradeSpeedAction(this);
            if (downgradeSpeedAction.TargetSpeed.HasValue)
            {
                actions.Add(downgradeSpeedAction);
                Deps.UI.MenuButtonsController.UpdateBuildToggleHotkeyState(false);
            }
            else
            {
                Deps.UI.MenuButtonsController.UpdateBuildToggleHotkeyState(true);
            }


            return actions;
        }

        public override void Deselect()
        {
            // Re-enables both hotkeys that EvaluateConstructionActions may have disabled, so they
            // do not stay off after the bulldozer is deselected.
            base.Deselect();
            Deps.UI.MenuButtonsController.UpdateContractsToggleHotkeyState(true);
            Deps.UI.MenuButtonsController.UpdateBuildToggleHotkeyState(true);
        }

        public override bool AmendsBuilding(IBuildingItem buildingItem)
        {
            // Only track items count as amendments of this bulldozer's building.
            return buildingItem is TrackItem;
        }

        /// <summary>
        /// The refund is listed as one unit of the bulldozer's own building item, while
        /// AmountToRefund stays null, so no fixed amount is given.
        /// </summary>
        public override IList<Tuple<IBuildingItem, int>> ItemsToRefund => new List<Tuple<IBuildingItem, int>>()
        {
            new Tuple<IBuildingItem, int>((IBuildingItem)GetBuildingItem(), 1),
        };
        public override int? AmountToRefund => null;
        
        private class UpgradeSpeedAction : ConstructionAction
        {
            private readonly ConnectionBulldozer<TBoardNode, TBuildingItem> bulldozer;
            public override Type ActionType => Type.NextType;

            public override Mode OperationMode => Mode.SingleStage;

            /// <summary>
            /// Icon of the track item whose speed index is one above the current maximum; Single
            /// throws unless exactly one item has that index.
            /// </summary>
            public override string FontIcon => Ctx.Deps.BuildingItemRepository
                .GetItems<TrackItem>()
                .Single(item => item.TrackSpeedIdx == Connection.MaxSpeedIdx + 1)
                .FontIcon;
            public override CachedLocalizedString ActionDescription => Ctx.Deps.LocalizationController.LsUpgrade;
            public override InputAction InputAction { get; set; } = Context.Ctx.Deps.InputActions.ConstructionControls.ConstructionUpgradeSpeed;

            /// <summary>
            /// Null when no faster speed exists. Example: Speeds has 3 entries and MaxSpeedIdx is
            /// 2, so 3 &lt;= 3 gives null; with MaxSpeedIdx 1 the result is Speeds[2].
            /// </summary>
            public int? TargetSpeed =>
                Connection.Speeds.Count <= Connection.MaxSpeedIdx + 1
                    ? (int?)null
                    : Connection.Speeds[Connection.MaxSpeedIdx + 1];

            public override ExecutionResult EventualResult
            {
                get
                {
                    // The checks run on every read, so the result reflects the connection's state
                    // at that moment.
                    var check = ConnectionUpgradeCheck(Connection);

                    if (check == ConnectionUpgradability.Ok)
                    {
                        return new ExecutionResult(true, null, bulldozer.SpeedUpgradeBalanceChange, Connection, Connection);
                    }

                    // Each failed check maps to a message, and reaching the top speed maps to no
                    // message at all. A failed result carries a zero balance change, so nothing is
                    // charged.
                    var message = check switch
                    {
                        ConnectionUpgradability.NokInactive => Context.Ctx.Deps.LocalizationController.LsInactive,
                        ConnectionUpgradability.NokMaxSpeedReached => null,
                        ConnectionUpgradability.NokSpeedNotResearched => Context.Ctx.Deps.LocalizationController
                            .LsUpgradeNotInstalled,
                        ConnectionUpgradability.NokOccupied => bulldozer.UnsuitableAllocationStateMessage,
                        _ => throw new ArgumentOutOfRangeException()
                    };

                    return new ExecutionResult(false, message, new BalanceChange(0), Connection, Connection);
                }
            }


            private Connection Connection => bulldozer.Connection;

            public UpgradeSpeedAction(ConnectionBulldozer<TBoardNode, TBuildingItem> bulldozer)
            {
                this.bulldozer = bulldozer;
            }

            public override ExecutionResult ExecuteInternal()
            {
                // Re-evaluates the checks at execution time and returns a failure unchanged,
                // without touching the connection.
                var eventualResult = EventualResult;

                if (!eventualResult.Executable)
                {
                    return eventualResult;
                }
                
                // The event is raised before UpgradeSpeed is called, with the old and new speeds
                // read from Speeds at the current MaxSpeedIdx and at the next index.
                Context.Ctx.Deps.EventManager.TriggerConnectionSpeedChanged(Connection, Connection.Speeds[Connection.MaxSpeedIdx], Connection.Speeds[Connection.MaxSpeedIdx + 1]);
                Connection.UpgradeSpeed();

                // When the board reports that it sanitized switches on this connection, the
                // bulldozer is deselected.
                if (Ctx.Deps.GameBoard.SanitizeTrivialSwitches(Connection))
                {
                    bulldozer.Deselect();
                }

                return eventualResult;
            }

            private enum ConnectionUpgradability
            {
                Ok,
                NokInactive,
                NokMaxSpeedReached,
                NokSpeedNotResearched,
                NokOccupied,
            }
            
            /// <summary>
            /// Checks run in order: an inactive connection fails first, then one that is not
            /// Upgradable, then research. The research check is skipped when there is no research
            /// controller or the bulldozer is in the editor. Example: a researched value of 120 and
            /// a requested next speed of 160 gives NokSpeedNotResearched, while a researched value
            /// of 160 passes.
            /// </summary>
            private ConnectionUpgradability ConnectionUpgradeCheck(Connection connection)
            {
                if (!connection.Active)
                {
                    return ConnectionUpgradability.NokInactive;
                }

                if (!connection.Upgradable)
                {
                    return ConnectionUpgradability.NokMaxSpeedReached;
                }

                if (Context.Ctx.Deps.ResearchController != null && !bulldozer.InEditor)
                {
                    var researchedSpeed = Context.Ctx.Deps.ResearchController.ResearchedValue(ResearchController.Research.TrackSpeed);
                    var requestedSpeed = Connection.Speeds[connection.MaxSpeedIdx + 1];
                    if (researchedSpeed < requestedSpeed)
                    {
                        return ConnectionUpgradability.NokSpeedNotResearched;
                    }
                }

                return ConnectionUpgradability.Ok;
            }
        
        }
        
        private class DowngradeSpeedAction : ConstructionAction
        {
            private readonly ConnectionBulldozer<TBoardNode, TBuildingItem> bulldozer;
            public override Type ActionType => Type.PreviousType;

            public override Mode OperationMode => Mode.SingleStage;

            /// <summary>
            /// Icon of the track item one speed index below the current maximum; Single throws
            /// unless exactly one such item exists.
            /// </summary>
            public override string FontIcon => Ctx.Deps.BuildingItemRepository
                .GetItems<TrackItem>()
                .Single(item => item.TrackSpeedIdx == Connection.MaxSpeedIdx - 1)
                .FontIcon;
            public override CachedLocalizedString ActionDescription => Ctx.Deps.LocalizationController.LsDowngrade;
            public override InputAction InputAction { get; set; } = Context.Ctx.Deps.InputActions.ConstructionControls.ConstructionDowngradeSpeed;

            /// <summary>
            /// Null at index 0 because no slower speed exists; otherwise the speed one index lower,
            /// e.g. MaxSpeedIdx 2 gives Speeds[1].
            /// </summary>
            public int? TargetSpeed =>
                Connection.MaxSpeedIdx <= 0
                    ? (int?)null
                    : Connection.Speeds[Connection.MaxSpeedIdx - 1];

            public override ExecutionResult EventualResult
            {
                get
                {
                    var check = ConnectionDowngradeCheck(Connection);

                    if (check == ConnectionDowngradability.Ok)
                    {
                        return new ExecutionResult(true, null, bulldozer.SpeedDowngradeBalanceChange, Connection, Connection);
                    }

                    var message = check switch
                    {
                        ConnectionDowngradability.NokInactive => Context.Ctx.Deps.LocalizationController.LsInactive,
                        ConnectionDowngradability.NokMinSpeedReached => null,
                        ConnectionDowngradability.NokOccupied => bulldozer.UnsuitableAllocationStateMessage,
                        _ => throw new ArgumentOutOfRangeException()
                    };

                    return new ExecutionResult(false, message, new BalanceChange(0), Connection, Connection);
                }
            }


            private Connection Connection => bulldozer.Connection;

            public DowngradeSpeedAction(ConnectionBulldozer<TBoardNode, TBuildingItem> bulldozer)
            {
                this.bulldozer = bulldozer;
            }

            public override ExecutionResult ExecuteInternal()
            {
                var eventualResult = EventualResult;

                if (!eventualResult.Executable)
                {
                    return eventualResult;
                }
                
                // As with upgrades, the event carries the current speed and the next lower speed,
                // both read before DowngradeSpeed is called.
                Context.Ctx.Deps.EventManager.TriggerConnectionSpeedChanged(Connection, Connection.Speeds[Connection.MaxSpeedIdx], Connection.Speeds[Connection.MaxSpeedIdx - 1]);
                Connection.DowngradeSpeed();

                if (Ctx.Deps.GameBoard.SanitizeTrivialSwitches(Connection))
                {
                    bulldozer.Deselect();
                }

                return eventualResult;
            }

            private enum ConnectionDowngradability
            {
                Ok,
                NokInactive,
                NokMinSpeedReached,
                NokOccupied,
            }
            
            /// <summary>
            /// Only the connection's active state is checked here; EvaluateConstructionActions adds
            /// the action only when TargetSpeed has a value, which is null at index 0.
            /// </summary>
            private ConnectionDowngradability ConnectionDowngradeCheck(Connection connection)
            {
                if (!connection.Active)
                {
                    return ConnectionDowngradability.NokInactive;
                }

                return ConnectionDowngradability.Ok;
            }
        
        }
    }

}
