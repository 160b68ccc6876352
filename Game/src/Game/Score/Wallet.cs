/*
 * Tracks the player's money, research points, per-cycle maxima and passenger mood counters. It
 * also declares the pricing, paying and refunding members that concrete wallets implement for
 * building items, stations, auto blocks and connection speed changes. Money moves only through
 * Plus and the protected Minus, and both do nothing while EconomyEnabled is false. The research
 * point adders raise the running totals and feed the current cycle balance when a train is given.
 * They then raise the per-cycle maxima from that balance before announcing the award.
 * BalanceChange carries a money delta plus per-item inventory deltas, and two changes can be added
 * or subtracted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Achievements;
using Game.Building;
using Game.Building.Track;
using Game.Context;
using Game.Controller;
using Game.Railroad;
using Game.Train;
using UnityEngine;
using Utils;

namespace Game.Score {
    public abstract class Wallet : AbstractController {

        #region abstract

        /// <summary>
        /// Objects expose an Upkeep amount and an OnUpkeepCollected callback through this contract;
        /// nothing shown here reads or calls either.
        /// </summary>
        public interface IRequiringUpkeep {
            int Upkeep {
                get;
            }

            void OnUpkeepCollected();
        }

        public abstract void InitWallet(long initialAmount);

        public abstract int AmountToPay(BalanceChange balanceChange);
        public abstract bool CanAfford(BalanceChange balanceChange);
        /// <summary>
        /// Pricing, affordability checks and applying a BalanceChange are left to subclasses;
        /// UpdateWallet hands back a BalanceChange of its own.
        /// </summary>
        public abstract BalanceChange UpdateWallet(BalanceChange balanceChange);

        public abstract bool BuyAutoBlock(AutoBlock autoBlock);
        public abstract bool BuyStation(int boughtStationCount);

        public abstract int ConnectionUpgradeCost(Connection connection);
        public abstract bool CanUpgradeConnection(Connection connection);
        public abstract BalanceChange ConnectionUpgrade(Connection connection);
        public abstract int ConnectionDowngradeReward(Connection connection);
        public abstract int ConnectionSpeedChangeBalance(Connection connection, int toSpeedIdx);
        public abstract BalanceChange ConnectionDowngrade(Connection connection);

        public abstract void Disable();
        public abstract void Enable();

        public abstract void AnimateBalanceIncrease(int moneyToAdd, int moneyIncrementMin, int moneyIncrementMax, float animationTime, Vector2 startingLocation);

        /// <summary>
        /// Held as long, so totals past the int range fit, while Minus and the BalanceChange money
        /// delta work in int.
        /// </summary>
        public long MoneyAmount { get; protected set; }
        public CycleBalance CurrentCycleBalance { get; protected set; }
        public IList<CycleBalance> CycleBalancesHistory { get; protected set; }

        #endregion

        /// <summary>
        /// Gates Plus, Minus and IsEligibleForXPPointsAndPenalties; while false, money stays frozen
        /// and no train is eligible.
        /// </summary>
        public bool EconomyEnabled {
            get;
            set;
        }
        public int ResearchPointsPrimary { get; protected set; }
        public int ResearchPointsSecondary { get; protected set; }
        public int ResearchPointsTertiary { get; protected set; }

        public int PrimaryPointsPerCycleReachedMax { get; protected set; }
        public int SecondaryPointsPerCycleReachedMax { get; protected set; }
        public int TertiaryPointsPerCycleReachedMax { get; protected set; }
        public int ScoreReachedMax { get; protected set; }

        public int OverallHappiness { get; protected set; }
        public int HappyPassengers { get; protected set; }
        public int OptemisticPassengers { get; protected set; }
        public int UnhappyPassengers { get; protected set; }
        public bool HasCheated { get; protected set; }

        public bool HadMultiplayer { get; set; }
        public int TrainsOnTime { get; protected set; }
        public bool AllowNegativeSpending { get; protected set; }


        /// <summary>
        /// The count is added to the total even when it is zero or negative, but only a positive
        /// count touches the cycle balance and the maxima, and only a positive count raises the
        /// event. Example: the maximum is 40 and the cycle's primary points go from 35 to 45 after
        /// adding 10. The maximum becomes 45, and the event receives 10 with a beforeChange of 40.
        /// </summary>
        public virtual void AddResearchPointsPrimary(int count, Train.Train train = null) {
            ResearchPointsPrimary += count;
            if (count > 0) {
                if (train != null) {
                    // Without a train, the points count toward the total but are not credited to
                    // the cycle balance.
                    CurrentCycleBalance?.IncreasePrimaryPoints(count, train);
                }
                // Captured before the maximum is raised, so the event reports the value from
                // before this award.
                int beforeChange = PrimaryPointsPerCycleReachedMax;

                // With no current cycle balance the comparison is against 0, so a non-negative
                // maximum stays where it was.
                PrimaryPointsPerCycleReachedMax = Math.Max(PrimaryPointsPerCycleReachedMax, CurrentCycleBalance?.PrimaryPoints ?? 0);
                ScoreReachedMax = Math.Max(ScoreReachedMax, CurrentCycleBalance?.ScorePoints ?? 0);
                Deps.EventManager.TriggerExperiencePointsAwarded(ResearchController.ResearchType.Green, count, beforeChange);
            }
        }

        public virtual void AddResearchPointsSecondary(int count, Train.Train train = null) {
            ResearchPointsSecondary += count;
            if (count > 0) {
                if (train != null) {
                    CurrentCycleBalance?.IncreaseSecondaryPoints(count, train);
                }
                int beforeChange = PrimaryPointsPerCycleReachedMax;
                SecondaryPointsPerCycleReachedMax = Math.Max(SecondaryPointsPerCycleReachedMax, CurrentCycleBalance?.SecondaryPoints ?? 0);
                ScoreReachedMax = Math.Max(ScoreReachedMax, CurrentCycleBalance?.ScorePoints ?? 0);
                Deps.EventManager.TriggerExperiencePointsAwarded(ResearchController.ResearchType.Red, count, beforeChange);
            }
        }

        public virtual void AddResearchPointsTertiary(int count, Train.Train train = null) {
            ResearchPointsTertiary += count;
            if (count > 0) {
                if (train != null) {
                    CurrentCycleBalance?.IncreaseTertiaryPoints(count, train);
                }
                int beforeChange = PrimaryPointsPerCycleReachedMax;
                TertiaryPointsPerCycleReachedMax = Math.Max(TertiaryPointsPerCycleReachedMax, CurrentCycleBalance?.TertiaryPoints ?? 0);
                Deps.EventManager.TriggerExperiencePointsAwarded(ResearchController.ResearchType.Blue, count, beforeChange);
            }
        }

        /// <summary>
        /// Missed points go only into the current cycle balance; totals and maxima are untouched,
        /// and nothing is recorded when there is no cycle balance.
        /// </summary>
        public void AddResearchPointsPrimaryMissed(int count, Train.Train train) {
            CurrentCycleBalance?.IncreasePrimaryPointsMissed(count, train);
        }

        public void AddResearchPointsSecondaryMissed(int count, Train.Train train) {
            CurrentCycleBalance?.IncreaseSecondaryPointsMissed(count, train);
        }

        public void AddResearchPointsTertiaryMissed(int count, Train.Train train) {
            CurrentCycleBalance?.IncreaseTertiaryPointsMissed(count, train);
        }

        /// <summary>
        /// Only stored here; whatever effect it has lies in the code that reads
        /// AllowNegativeSpending.
        /// </summary>
        public void SetAllowNegativeSpending(bool allowed) {
            AllowNegativeSpending = allowed;
        }

        /// <summary>
        /// One-way flag: nothing in this class sets HasCheated back to false.
        /// </summary>
        public void RecordCheating() {
            HasCheated = true;
        }

        /// <summary>
        /// The addend may be negative. The thresholds are checked after every addition while the
        /// balance is above them, so the unlock call repeats on each later Plus. Crossing
        /// 100,000,000 in one step unlocks both achievements.
        /// </summary>
        public void Plus(long addend) {
            if (!EconomyEnabled) {
                return;
            }

            MoneyAmount += addend;

            if (MoneyAmount >= 10_000_000) {
                Ctx.Deps.AchievementController.UnlockAchievement(AchievementController.AchievementIdentifier.CollectEndless10MCash);
            }
            if (MoneyAmount >= 100_000_000) {
                Ctx.Deps.AchievementController.UnlockAchievement(AchievementController.AchievementIdentifier.CollectEndless100MCash);
            }
        }

        /// <summary>
        /// Protected, so only subclasses spend money.
        /// </summary>
        protected void Minus(int subtrahend) {
            if (!EconomyEnabled) {
                return;
            }

            MoneyAmount -= subtrahend;
        }

        /// <summary>
        /// A train qualifies only while the economy is on and its contract leg has a contract. A
        /// prototype train qualifies only if that contract's MaxCount is exactly 1. The train
        /// itself must not be null, because its ContractLeg is read directly.
        /// </summary>
        public bool IsEligibleForXPPointsAndPenalties(Train.Train train) {
            if (!EconomyEnabled) {
                return false;
            }

            if (train.ContractLeg?.Contract == null) {
                return false;
            }

            if (train.IsPrototype && train.ContractLeg.Contract.MaxCount != 1) {
                return false;
            }

            return true;
        }

        /// <summary>
        /// MoneyChange is fixed at construction. The inventory map never keeps a zero entry, which
        /// lets IsEmpty and IsInventoryChange rely on the entry count alone.
        /// </summary>
        public class BalanceChange
        {
            public int MoneyChange { get; }
            public Dictionary<IBuildingItem, int> InventoryChanges { get; } = new Dictionary<IBuildingItem, int>();

            public BalanceChange(int moneyChange) {
                MoneyChange = moneyChange;
            }
            /// <summary>
            /// A zero change adds no entry, so the result is empty, the same as new
            /// BalanceChange(0).
            /// </summary>
            public BalanceChange(IBuildingItem buildingItem, int change) {
                MoneyChange = 0;
                if (change != 0) {
                    InventoryChanges.Add(buildingItem, change);
                }
            }

            public bool IsEmpty => MoneyChange == 0 && InventoryChanges.Count == 0;
            public bool IsMoneyChange => MoneyChange != 0;
            public bool IsInventoryChange => InventoryChanges.Count != 0;
            public bool IsMixingMoneyWithInventory => IsMoneyChange && IsInventoryChange;
            /// <summary>
            /// Also true for an empty change, because All over no entries is true and 0 &lt;= 0.
            /// </summary>
            public bool IsPurelyNegative => MoneyChange <= 0 && InventoryChanges.Values.All(balance => balance <= 0);

            /// <summary>
            /// Entries are summed per item and dropped when they reach zero. Example: an item at 3
            /// receiving -3 goes to 0 and is removed.
            /// </summary>
            public void UpdateInventoryChanges(IBuildingItem buildingItem, int change) {
                if (change == 0) {
                    return;
                }

                if (!InventoryChanges.ContainsKey(buildingItem)) {
                    InventoryChanges[buildingItem] = 0;
                }

                InventoryChanges[buildingItem] += change;

                if (InventoryChanges[buildingItem] == 0) {
                    InventoryChanges.Remove(buildingItem);
                }
            }

            /// <summary>
            /// Builds a new instance and leaves both operands unchanged. Example: {rail: 5} minus
            /// {rail: 2, switch: 1} gives {rail: 3, switch: -1}, with the money deltas subtracted
            /// the same way.
            /// </summary>
            public static BalanceChange operator -(BalanceChange minuend, BalanceChange subtrahend) 
            {
                var ret = new BalanceChange(minuend.MoneyChange - subtrahend.MoneyChange);
                ret.Register(minuend, 1);
                ret.Register(subtrahend, -1);
                return ret;
            }
            /// <summary>
            /// Entries that cancel out, such as +2 and -2 for one item, disappear from the result.
            /// </summary>
            public static BalanceChange operator +(BalanceChange summand1, BalanceChange summand2) {
                var ret = new BalanceChange(summand1.MoneyChange + summand2.MoneyChange);
                ret.Register(summand1, 1);
                ret.Register(summand2, 1);
                return ret;
            }

            /// <summary>
            /// Merges every inventory entry of the given change into this one, scaled by factor,
            /// which is 1 to add or -1 to subtract.
            /// </summary>
            private void Register(BalanceChange minuend, int factor = 1) {
                foreach (KeyValuePair<IBuildingItem, int> currentChange in minuend.InventoryChanges) {
                    UpdateInventoryChanges(currentChange.Key, factor * currentChange.Value);
                }
            }

            /// <summary>
            /// Writes one line per item as the formatted change, " × " and the localized name.
            /// Track items also get their speed appended.
            /// </summary>
            public string InventoryChangeToString() {
                var ret = new System.Text.StringBuilder();
                foreach (KeyValuePair<IBuildingItem, int> keyValuePair in InventoryChanges) {
                    IBuildingItem item = keyValuePair.Key;
                    int change = keyValuePair.Value;
                    ret.Append(change.FormatBalanceChange());
                    ret.Append(" × ");
                    // Newlines inside a name are replaced with spaces so each item stays on its
                    // own line.
                    ret.Append((item is TrackItem trackItem
                            ? item.Name.GetLocalizedString() + " " + trackItem.ResearchValue.Kmph()
                            : item.Name.GetLocalizedString())
                        .Replace("\n", " "));
                    ret.Append("\n");
                }
                // Drops the trailing newline of the last item; an empty change yields an empty
                // string.
                if (ret.Length > 0) {
                    ret.Remove(ret.Length - 1, 1);
                }
                return ret.ToString();
            }
        }
    }
}
