/*
 * A Wallet with no money limits. Every cost, upgrade cost and reward is 0, and every purchase,
 * upgrade and affordability check succeeds. Every balance update returns a zero BalanceChange, and
 * initializing, enabling, disabling and the balance animation do nothing.
 */
using Game.Railroad;
using UnityEngine;

namespace Game.Score {
    public class UnlimitedWallet : Wallet {
        public override void InitWallet(long initialAmount) { }

        public override int AmountToPay(BalanceChange balanceChange) {
            return 0;
        }

        public override bool CanAfford(BalanceChange balanceChange) {
            return true;
        }

        public override BalanceChange UpdateWallet(BalanceChange balanceChange) {
            // A new zero change is returned instead of the one passed in, so callers see no money
            // moving.
            return new BalanceChange(0);
        }

        public override bool BuyAutoBlock(AutoBlock autoBlock) {
            return true;
        }

        public override bool BuyStation(int boughtStationCount) {
            return true;
        }

        public override int ConnectionUpgradeCost(Connection connection) {
            return 0;
        }

        public override bool CanUpgradeConnection(Connection connection) {
            return true;
        }

        public override BalanceChange ConnectionUpgrade(Connection connection) {
            // Upgrades and downgrades both return a zero change, matching the zero cost and reward
            // reported above.
            return new BalanceChange(0);
        }

        public override int ConnectionDowngradeReward(Connection connection) {
            return 0;
        }

        public override int ConnectionSpeedChangeBalance(Connection connection, int toSpeedIdx) {
            return 0;
        }

        public override BalanceChange ConnectionDowngrade(Connection connection) {
            return new BalanceChange(0);
        }
        public override void Disable() { }
        public override void Enable() { }

        public override void AnimateBalanceIncrease(int moneyToAdd, int moneyIncrementMin, int moneyIncrementMax, float animationTime, Vector2 startingLocation) { }
    }
}
