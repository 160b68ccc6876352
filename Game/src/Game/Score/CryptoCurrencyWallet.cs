/*
 * Runs the money side of the game as a Unity wallet component built on Wallet. Enable subscribes
 * it to game events: it charges upkeep when a time cycle ends, pays trains when their schedules
 * finish and pays contract trial runs when conditions are accepted, and it deducts penalties for
 * delays, wrong platforms, run-throughs and entering occupied segments. Building, bulldozing and
 * connection speed changes are priced here, with building items drawn from inventory first when
 * the level has one. Most money changes are also recorded in CurrentCycleBalance, which
 * CycleFinished moves into history, checks against achievement thresholds and replaces with a
 * fresh balance. SavedWallet snapshots this state and restores it, recomputing the per-cycle
 * maxima on load.
 */
using DG.Tweening;
using Game.Board;
using Game.Building;
using Game.Context;
using Game.Contract;
using Game.Railroad;
using Game.Schedule;
using Game.Train;
using Game.Achievements;
using Game.Level;
using MessagePack;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using FMODUnity;
using Cinemachine;
using TMPro;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.Localization;
using Utils;

namespace Game.Score
{
    using Time = UnityEngine.Time;
    using Train = Game.Train.Train;

    /// <summary>
    /// Money moves only through the inherited Plus and Minus; each caller here also books the
    /// amount in CurrentCycleBalance under building, bulldozing, penalties, upkeep or rewards.
    /// </summary>
    public class CryptoCurrencyWallet : Wallet
    {
        /// <summary>
        /// Price per 100000 length units, used by ConnectionBuyPrice.
        /// </summary>
        private const int ConnectionBuyUnitPrice = 4000;

        /// <summary>
        /// Entry i is the unit price of raising a connection from speed index i to i + 1;
        /// downgrading from index i refunds entry i - 1.
        /// </summary>
        public static readonly int[] ConnectionUpgradeUnitPrice = {1200, 3000, 5000};

        [Header("Localizations")]
        public CachedLocalizedString LsComplete;
        public CachedLocalizedString LsDelay;
        public CachedLocalizedString LsBadPlatform;
        public CachedLocalizedString LsFee;
        public CachedLocalizedString LsRunThrough;
        public CachedLocalizedString LsOccupiedSegment;
        
        [Header("Ui Elements")]
        public Transform UIHolder;
        public FloatingText FloatingMoneyPrefab;
        public FloatingText FloatingResearchPrefab;
        [SerializeField]
        private Transform primaryPointIcon;
        [SerializeField]
        private Transform secondaryPointIcon;
        [SerializeField]
        private Transform moneyWalletIcon;

        [Space]
        public EventReference MoneyPenaltySound;
        public EventReference TrainFinishedSound;

        /// <summary>
        /// The sequences are kept so a new shake starts only after the previous one ends;
        /// SetAutoKill(false) keeps them alive until OnDestroy kills them.
        /// </summary>
        private Sequence primaryPointIconShakeTween;
        private Sequence secondaryPointIconShakeTween;
        private Sequence moneyIconShakeTween;

        [Serializable]
        public class SavedWallet
        {
            /// <summary>
            /// Read only by Load, and only when moneyAmountLong is null.
            /// </summary>
            [Obsolete("For loading old saves")]
            private readonly int moneyAmount;

            /// <summary>
            /// Nullable so that a save lacking this field leaves it null and Load falls back to
            /// moneyAmount.
            /// </summary>
            private readonly long? moneyAmountLong;

            /// <summary>
            /// Holds the wallet's TrainsOnTime count.
            /// </summary>
            private readonly int experiencePoints;

            private readonly bool economyEnabled;

            private readonly bool hasCheated;

            private readonly int researchPointsPrimary;

            private readonly int researchPointsSecondary;

            private readonly CycleBalance currentCycleBalance;

            private readonly IList<CycleBalance> cycleBalancesHistory;

            private readonly bool allowNegativeSpending;

            private SavedWallet() { }

            public SavedWallet(Wallet wallet)
            {
                moneyAmountLong = wallet.MoneyAmount;
                experiencePoints = wallet.TrainsOnTime;
                economyEnabled = wallet.EconomyEnabled;
                hasCheated = wallet.HasCheated;
                researchPointsPrimary = wallet.ResearchPointsPrimary;
                researchPointsSecondary = wallet.ResearchPointsSecondary;
                // Balances are cloned so that later changes to the live wallet do not alter the
                // snapshot.
                currentCycleBalance = wallet.CurrentCycleBalance.Clone();
                cycleBalancesHistory = wallet.CycleBalancesHistory.Select((CycleBalance cycleBalance) => cycleBalance.Clone()).ToList();
                allowNegativeSpending = wallet.AllowNegativeSpending;
            }

            public void Load(CryptoCurrencyWallet wallet)
            {
                // Prefers the long amount; the int amount is used only when the long one is null.
                wallet.MoneyAmount = moneyAmountLong ?? moneyAmount;
                wallet.TrainsOnTime = experiencePoints;
                wallet.EconomyEnabled = economyEnabled;
                wallet.HasCheated = hasCheated;
                wallet.ResearchPointsPrimary = researchPointsPrimary;
                wallet.ResearchPointsSecondary = researchPointsSecondary;
                // The stored balance objects are assigned as they are, not cloned, so the wallet
                // takes them over.
                wallet.CurrentCycleBalance = currentCycleBalance;
                wallet.CycleBalancesHistory = cycleBalancesHistory;
                wallet.AllowNegativeSpending = allowNegativeSpending;
                // Fills in an empty balance for the current cycle and an empty history when the
                // save has none.
                wallet.CurrentCycleBalance ??= new CycleBalance(Ctx.Deps.GameControllers.TimeController.CurrentCycleOrdinal, 0, 0, 0, 0, 0);
                wallet.CycleBalancesHistory ??= new List<CycleBalance>();
                // The current cycle joins the history for the maxima, so the sequence is never
                // empty and the Max calls below always have at least one element.
                IEnumerable<CycleBalance> cycleBalances = wallet.CycleBalancesHistory.Concat(new CycleBalance[] { wallet.CurrentCycleBalance });
                cycleBalances.ForEach(cb => cb.FixAffectingTrains());
                // Max over nullable values skips nulls and returns null when every value is null,
                // which becomes 0 here.
                wallet.PrimaryPointsPerCycleReachedMax = cycleBalances.Max(balance => balance.PrimaryPoints) ?? 0;
                wallet.SecondaryPointsPerCycleReachedMax = cycleBalances.Max(balance => balance.SecondaryPoints) ?? 0;
                wallet.TertiaryPointsPerCycleReachedMax = cycleBalances.Max(balance => balance.TertiaryPoints) ?? 0;
                wallet.ScoreReachedMax = cycleBalances.Max(balance => balance.ScorePoints);
            }
        }

        /// <summary>
        /// Resets money, research points, balances and maxima; TrainsOnTime, EconomyEnabled and
        /// AllowNegativeSpending keep their values.
        /// </summary>
        public override void InitWallet(long initialAmount)
        {
            MoneyAmount = initialAmount;
            ResearchPointsPrimary = 0;
            ResearchPointsSecondary = 0;
            CurrentCycleBalance = new CycleBalance(Ctx.Deps.GameControllers.TimeController.CurrentCycleOrdinal, 0, 0, 0, 0, 0);
            CycleBalancesHistory = new List<CycleBalance>();
            PrimaryPointsPerCycleReachedMax = 0;
            SecondaryPointsPerCycleReachedMax = 0;
            TertiaryPointsPerCycleReachedMax = 0;
            ScoreReachedMax = 0;
            HasCheated = false;
        }

        /// <summary>
        /// Enable and Disable must be paired: the subscriptions use +=, so a second Enable without
        /// a Disable in between would run every handler twice per event.
        /// </summary>
        public override void Enable()
        {
            EconomyEnabled = true;
            Ctx.Deps.EventManager.TimeCycleFinished += CycleFinished;
            Ctx.Deps.EventManager.TrainArrivedToStation += PenalizeAfterTrainStopped;
            Deps.EventManager.StartListening(Deps.EventManager.TrainScheduleFinished, RewardAfterTrainScheduleFinished);
            Deps.EventManager.ContractConditionsAccepted += RewardAfterContractConditionsAccepted;
            Deps.EventManager.ContractRejected += ContractRejected;
            Deps.EventManager.ContractAccepted += OnContractAccepted;
            Deps.EventManager.ContractAccepted += OnContractConditionsAccepted;
            Deps.EventManager.TrainScheduleChanged += OnTrainScheduleChanged;
            Deps.EventManager.StartListening(Deps.EventManager.RunThrough, RunThrough);
            Deps.EventManager.StartListening(Deps.EventManager.OccupiedSegmentEntered, OccupiedSegmentEntered);
            Deps.EventManager.StartListening(Deps.EventManager.LevelStarted, OnLevelStarted);


            // Fetches each message string once here, ahead of the handlers that show it.
            LsOccupiedSegment.GetLocalizedString();
            LsComplete.GetLocalizedString();
            LsDelay.GetLocalizedString();
            LsBadPlatform.GetLocalizedString();
            LsFee.GetLocalizedString();
            LsRunThrough.GetLocalizedString();
        }

        /// <summary>
        /// Zeroes the wallet through InitWallet, then removes exactly the handlers Enable added.
        /// </summary>
        public override void Disable()
        {
            InitWallet(0);
            EconomyEnabled = false;
            Ctx.Deps.EventManager.TimeCycleFinished -= CycleFinished;
            Ctx.Deps.EventManager.TrainArrivedToStation -= PenalizeAfterTrainStopped;
            Deps.EventManager.StopListening(Deps.EventManager.TrainScheduleFinished, RewardAfterTrainScheduleFinished);
            Deps.EventManager.ContractConditionsAccepted -= RewardAfterContractConditionsAccepted;
            Deps.EventManager.ContractRejected -= ContractRejected;
            Deps.EventManager.ContractAccepted -= OnContractAccepted;
            Deps.EventManager.ContractAccepted -= OnContractConditionsAccepted;
            Deps.EventManager.TrainScheduleChanged -= OnTrainScheduleChanged;
            Deps.EventManager.StopListening(Deps.EventManager.RunThrough, RunThrough);
            Deps.EventManager.StopListening(Deps.EventManager.OccupiedSegmentEntered, OccupiedSegmentEntered);
            Deps.EventManager.StopListening(Deps.EventManager.LevelStarted, OnLevelStarted);
        }

        /// <summary>
        /// Reads the Green research tier before and after adding points and fires the new-tier
        /// event only when the tier rose; the next two methods do the same for Red and Blue.
        /// </summary>
        public override void AddResearchPointsPrimary(int count, Train train = null)
        {
            var oldTier = Deps.ResearchController.GetCurrentTier(ResearchController.ResearchType.Green, false);
            base.AddResearchPointsPrimary(count, train);
            var tier = Deps.ResearchController.GetCurrentTier(ResearchController.ResearchType.Green, false);
            if(oldTier < tier)
                Deps.EventManager.TriggerNewUpgradeTierReached(ResearchController.ResearchType.Green, tier);
        }
        public override void AddResearchPointsSecondary(int count, Train train = null)
        {
            var oldTier = Deps.ResearchController.GetCurrentTier(ResearchController.ResearchType.Red, false);
            base.AddResearchPointsSecondary(count, train);
            var tier = Deps.ResearchController.GetCurrentTier(ResearchController.ResearchType.Red, false);
            if(oldTier < tier)
                Deps.EventManager.TriggerNewUpgradeTierReached(ResearchController.ResearchType.Red, tier);
        }
        public override void AddResearchPointsTertiary(int count, Train train = null)
        {
            var oldTier = Deps.ResearchController.GetCurrentTier(ResearchController.ResearchType.Blue, false);
            base.AddResearchPointsTertiary(count, train);
            var tier = Deps.ResearchController.GetCurrentTier(ResearchController.ResearchType.Blue, false);
            if(oldTier < tier)
                Deps.EventManager.TriggerNewUpgradeTierReached(ResearchController.ResearchType.Blue, tier);
        }
        

        /// <summary>
        /// Nodes and placed objects requiring upkeep are merged and de-duplicated, so an object
        /// found by both queries is charged and notified once; OnUpkeepCollected runs for each one
        /// while the sum is taken.
        /// </summary>
        private void CycleFinished()
        {
            int paidUpkeep = Deps.NodeRepository.GetNodes().OfType<IRequiringUpkeep>()
                .Concat(Deps.PlaceableController.GetModelObjectsOfType<IRequiringUpkeep>())
                .Distinct().Sum(upkeepHolder =>
                {
                    upkeepHolder.OnUpkeepCollected();
                    return upkeepHolder.Upkeep;
                });

            Minus(paidUpkeep);

            // The same total is booked as upkeep in the closing cycle's balance.
            CurrentCycleBalance.AdjustUpKeep(paidUpkeep);

            // Read now so the fresh balance is labelled with the time controller's current
            // ordinal.
            int nextCycleOrdinal = Ctx.Deps.GameControllers.TimeController.CurrentCycleOrdinal;
            // Recalculated before archiving so the stored balance carries its final potential
            // rewards.
            CurrentCycleBalance?.RecalculatePotentialMaxRewards();
            // A balance for cycle 0, or a missing balance, is not archived.
            if (CurrentCycleBalance?.Cycle > 0)
            {
                CycleBalancesHistory.Add(CurrentCycleBalance);
                // The balance just added sits at the last index of the history.
                var prevCycleIndex = CycleBalancesHistory.Count - 1;
                // Thresholds are checked on the archived balance; for example 150 score points
                // unlock the 100 achievement but not the 200 one.
                if (CycleBalancesHistory[prevCycleIndex].OperationalTurnover >= 100000)
                    Ctx.Deps.AchievementController.UnlockAchievement(AchievementController.AchievementIdentifier.EndlessOperationalTurnover100K);
                if (CycleBalancesHistory[prevCycleIndex].ScorePoints >= 100)
                    Ctx.Deps.AchievementController.UnlockAchievement(AchievementController.AchievementIdentifier.Dispatch100TrainsOnTimePerCycle);
                if (CycleBalancesHistory[prevCycleIndex].ScorePoints >= 200)
                    Ctx.Deps.AchievementController.UnlockAchievement(AchievementController.AchievementIdentifier.Dispatch200TrainsOnTimePerCycle);
            }

            LevelDefinition level = Deps.LevelController.CurrentLevel.LevelDefinition;
            // Scores are submitted only for Economy scoring levels once the ordinal is above 1.
            if (level.ScoringModel == ScoringModel.Economy && Ctx.Deps.GameControllers.TimeController.CurrentCycleOrdinal > 1)
            {
                string discriminator = Deps.StorageController.LevelDiscriminator(Deps.LevelController.StartSettings);
                Deps.GameControllers.IncreasingScore.SubmitScore(level, discriminator);
            }

            // The fresh balance is in place before the report event fires, so listeners find the
            // closed cycle in history.
            CurrentCycleBalance = new CycleBalance(nextCycleOrdinal, 0, 0, 0, 0, 0);
            CurrentCycleBalance.RecalculatePotentialMaxRewards();
            Ctx.Deps.EventManager.TriggerCycleReportReady();
        }
        

        /// <summary>
        /// Expects the train at index 0 and the semaphore at index 1; events with fewer than two
        /// arguments are ignored.
        /// </summary>
        private void OccupiedSegmentEntered(object[] arg)
        {
            if (arg.Length < 2)
            {
                return;
            }
            Train train = (Train)arg[0];
            if (!IsEligibleForXPPointsAndPenalties(train))
            {
                return;
            }
            Semaphore semaphore = (Semaphore)arg[1];
            // A flat 500 is deducted, booked as a penalty, and shown at the semaphore as "-500"
            // followed by the localized label.
            var penalty = 500;
            Minus(penalty);
            CurrentCycleBalance?.AdjustPenalties(penalty);
            RuntimeManager.PlayOneShot(MoneyPenaltySound, semaphore.BoardNode.Position);
            ScrollText.ShowText($"-{penalty} <size=80%>({LsOccupiedSegment.GetLocalizedString()})</size>", semaphore.BoardNode.Position, ScrollText.Type.Alert);
        }

        /// <summary>
        /// Items being removed count as needed units minus what the inventory covers, and items
        /// being returned count negative. Example: money change -200, an item priced 50 with change
        /// -5 and 2 in inventory gives 3 × 50 + 200 = 350. Nothing is taken from the inventory
        /// here.
        /// </summary>
        public override int AmountToPay(BalanceChange balanceChange)
        {
            Dictionary<IBuildingItem, int> negativeInventoryChanges = balanceChange.InventoryChanges.ToDictionary(inventoryChange 
                => inventoryChange.Key,
                inventoryChange => inventoryChange.Value >= 0 
                    ? -inventoryChange.Value
                    : -inventoryChange.Value - FromInventory(inventoryChange.Key, -inventoryChange.Value));
            int amountToPay = -balanceChange.MoneyChange + negativeInventoryChanges.Sum(inventoryChange
                => inventoryChange.Key.BuyPrice.Value * inventoryChange.Value);

            return amountToPay;
            
        }

        /// <summary>
        /// Checks in order: non-positive amounts, editor mode and allowed negative spending all
        /// pass; with the economy off any positive amount is refused; otherwise the balance must
        /// cover it.
        /// </summary>
        private bool CanSpend(int amount)
        {
            if (amount <= 0)
            {
                return true;
            }

            if (Deps.CurrentMode == GameMode.Editor)
            {
                return true;
            }
            
            if (AllowNegativeSpending)
            {
                return true;
            }

            if (!EconomyEnabled)
            {
                return false;
            }

            return MoneyAmount >= amount;
        }

        public override bool CanAfford(BalanceChange balanceChange) => CanSpend(AmountToPay(balanceChange));

        /// <summary>
        /// A negative money change is spent through Build and any other value is refunded through
        /// Bulldoze; each inventory entry with a negative count is built and any other count is
        /// bulldozed. A refused Build adds a zero change instead of failing, so callers check
        /// CanAfford first.
        /// </summary>
        public override BalanceChange UpdateWallet(BalanceChange balanceChange)
        {
            var moneyChange = balanceChange.MoneyChange;
            var result = moneyChange < 0 ? Build(-moneyChange) : Bulldoze(moneyChange);
            foreach (var (buildingItem, count) in balanceChange.InventoryChanges)
            {
                result += count < 0
                    ? Build(buildingItem, -count)
                    : Bulldoze(buildingItem, count);
            }
            return result;
        }

        /// <summary>
        /// Inventory covers what it can and the rest is paid at buy price. Example: count 5 with 2
        /// held removes 2 items, charges 3 × price and records -2 in the inventory changes.
        /// </summary>
        private BalanceChange Build(IBuildingItem buildingItem, int count)
        {
            int fromInventory = FromInventory(buildingItem, count);
            if (fromInventory > 0)
            {
                Deps.InventoryController.RemoveItem(buildingItem, fromInventory);
                count -= fromInventory;
            }
            
            BalanceChange balanceChange = Build(count * buildingItem.BuyPrice.Value);
            balanceChange.UpdateInventoryChanges(buildingItem, -fromInventory);
            return balanceChange;
        }
        
        /// <summary>
        /// When the amount cannot be spent, nothing is charged and a zero change is returned.
        /// </summary>
        private BalanceChange Build(int amount)
        {
            if (!CanSpend(amount))
            {
                return new BalanceChange(0);
            }

            Minus(amount);
            CurrentCycleBalance?.AdjustBuilding(amount);
            return new BalanceChange(-amount);
        }

        /// <summary>
        /// Returns 0 on levels without inventory; otherwise the smaller of the held and required
        /// counts, e.g. 2 held and 5 required gives 2.
        /// </summary>
        private int FromInventory(IBuildingItem buildingItem, int requiredCount)
        {
            if (!Deps.LevelController.CurrentLevel.LevelDefinition.HasInventory)
            {
                return 0;
            }
            
            return Math.Min(Deps.InventoryController.GetAmountInInventory(buildingItem), requiredCount);
        }
        
        /// <summary>
        /// On inventory levels with the economy off, removed items go back to the inventory instead
        /// of being refunded as money.
        /// </summary>
        private BalanceChange Bulldoze(IBuildingItem buildingItem, int count)
        {
            if (Deps.LevelController.CurrentLevel.LevelDefinition.HasInventory
                && !EconomyEnabled)
            {
                Deps.InventoryController.AddItem(buildingItem, count);
                return new BalanceChange(buildingItem, count);
            }
            
            return Bulldoze(count * buildingItem.BuyPrice.Value);
        }

        /// <summary>
        /// Refunds the amount and books it as bulldozing income.
        /// </summary>
        private BalanceChange Bulldoze(int amount)
        {
            Plus(amount);
            CurrentCycleBalance?.AdjustBulldozing(amount);
            return new BalanceChange(amount);
        }

        /// <summary>
        /// Refused only when the economy is on, money is short and negative spending is off; in
        /// every other case the cost is deducted and booked as building.
        /// </summary>
        public override bool BuyStation(int boughtStationCount)
        {
            var cost = NextStationCost(boughtStationCount);
            if (EconomyEnabled && MoneyAmount < cost && !AllowNegativeSpending)
            {
                return false;
            }

            Minus(cost);
            CurrentCycleBalance?.AdjustBuilding(cost);
            return true;
        }
        /// <summary>
        /// Grows linearly: the first station is free, and after 3 bought the next costs 1500.
        /// </summary>
        public static int NextStationCost(int boughtStationCount) => 500 * boughtStationCount;

        /// <summary>
        /// Same refusal rule as BuyStation, priced by ConnectionBuyPrice.
        /// </summary>
        public override bool BuyAutoBlock(AutoBlock autoBlock)
        {
            var amount = ConnectionBuyPrice(autoBlock);
            if (EconomyEnabled && MoneyAmount < amount && !AllowNegativeSpending)
            {
                return false;
            }

            Minus(amount);
            CurrentCycleBalance?.AdjustBuilding(amount);
            return true;
        }

        /// <summary>
        /// Rounds up to the next hundred; for example length 1234 gives 4000 × 1234 / 100000 =
        /// 49.36, rounded up to 50, times 100 = 5000.
        /// </summary>
        public static int ConnectionBuyPrice(Connection connection) => (int) Math.Ceiling(ConnectionBuyUnitPrice * connection.Length / 100000f) * 100;
        /// <summary>
        /// Connections that are not upgradable are refused outright, before any money rule applies.
        /// </summary>
        public override bool CanUpgradeConnection(Connection connection)
        {
            if (!connection.Upgradable)
                return false;
            
            return !EconomyEnabled || AllowNegativeSpending || MoneyAmount >= ConnectionUpgradeCost(connection);
        }

        /// <summary>
        /// One step up the speed index; the balance for an upgrade is negative, so its negation is
        /// the cost.
        /// </summary>
        public override int ConnectionUpgradeCost(Connection connection)
        {
            return -ConnectionSpeedChangeBalance(connection, connection.MaxSpeedIdx + 1);
        }

        /// <summary>
        /// Charges without an affordability check; CanUpgradeConnection is that check.
        /// </summary>
        public override BalanceChange ConnectionUpgrade(Connection connection)
        {
            var upgradeCost = ConnectionUpgradeCost(connection);
            Minus(upgradeCost);
            CurrentCycleBalance?.AdjustBuilding(upgradeCost);
            return new BalanceChange(-upgradeCost);
        }

        /// <summary>
        /// One step down; the result is a positive refund.
        /// </summary>
        public override int ConnectionDowngradeReward(Connection connection)
        {
            return ConnectionSpeedChangeBalance(connection, connection.MaxSpeedIdx - 1);
        }

        /// <summary>
        /// The price scale is the grid track count for tracks, length / 200 for auto blocks and
        /// length / 100 for other connections. Each step is rounded up separately. Example: a track
        /// of 4 grid tracks going from index 0 to 1 gives -ceil(1200 × 4) = -4800, and going back
        /// down refunds the same 4800.
        /// </summary>
        public override int ConnectionSpeedChangeBalance(Connection connection, int toSpeedIdx)
        {
            if (toSpeedIdx == connection.MaxSpeedIdx)
            {
                return 0;
            }
            
            // Target equal to the current index returns 0 before any pricing.
            float boardLength = connection switch
            {
                Track track => track.BoardTrack.GetGridTracksCount(),
                AutoBlock autoBlock => autoBlock.Length / 200,
                _ => connection.Length / 100
            };

            var balance = 0;
            // Going down adds the price of each step from the current index down to the target,
            // e.g. 2 to 0 adds entries 1 and 0.
            if (toSpeedIdx < connection.MaxSpeedIdx)
            {
                for (int i = connection.MaxSpeedIdx; i > toSpeedIdx; i--)
                {
                    balance += (int) Math.Ceiling(ConnectionUpgradeUnitPrice[i - 1] * boardLength);
                }
            }
            else
            {
                for (int i = connection.MaxSpeedIdx; i < toSpeedIdx; i++)
                {
                    balance -= (int) Math.Ceiling(ConnectionUpgradeUnitPrice[i] * boardLength);
                }
            }
            return balance;
        }

        /// <summary>
        /// Pays the downgrade refund and books it as bulldozing income.
        /// </summary>
        public override BalanceChange ConnectionDowngrade(Connection connection)
        {
            var downgradeReward = ConnectionDowngradeReward(connection);
            Plus(downgradeReward);
            CurrentCycleBalance?.AdjustBulldozing(downgradeReward);
            return new BalanceChange(downgradeReward);
        }

        /// <summary>
        /// Expects the train at index 0. Potential rewards are recalculated when the last scheduled
        /// visit starts outside the current cycle, then the train is paid.
        /// </summary>
        private void RewardAfterTrainScheduleFinished(object[] args)
        {
            var train = (Train) args[0];
            if (!IsEligibleForXPPointsAndPenalties(train)) return;
            if ( !CurrentCycleBalance.InCycle(train.ScheduledVisits.Last().From) )
                CurrentCycleBalance?.RecalculatePotentialMaxRewards();
            AddRewardWithAnimation(train);
            
        }
        
        /// <summary>
        /// Pays each leg's prototype through AddRewardWithAnimation, then recalculates potential
        /// rewards once after all legs.
        /// </summary>
        private void RewardAfterContractConditionsAccepted(Contract.Contract contract)
        {
            // Only a prototype that has run (its trial) has a run to pay.
            foreach (ContractLeg contractLeg in contract.Legs.Where(leg => leg.Prototype.LastVisited != null))
            {
                AddRewardWithAnimation(contractLeg.Prototype);
            }
            
            CurrentCycleBalance?.RecalculatePotentialMaxRewards();
        }

        /// <summary>
        /// Prototypes, ineligible trains and stops without a scheduled visit get no penalty.
        /// Intermediate non-stop passes only log their delay; the final scheduled visit is judged
        /// even when it is non-stop.
        /// </summary>
        private void PenalizeAfterTrainStopped(Train train, StationVisit scheduledVisit) 
        {
            if (!IsEligibleForXPPointsAndPenalties(train)) return;
            if (train.IsPrototype)
            {
                return;//no penalty for prototypes
            }
            if (scheduledVisit is null) return;
            var actualVisit = train.LastVisited;
            if (scheduledVisit.NonStop && scheduledVisit != train.LastScheduled)
            {
                TimeSpan delay = actualVisit.From.Subtract(scheduledVisit.From);
                Debug.Log($"Delay for train {train.ReportingNumber}[{actualVisit.Station.Name}]: {delay}");
                return;
            }
            (int delayPenalty, bool onTime) = ComputeDelayPenalization(train, actualVisit, scheduledVisit);
            TimeSpan delayMinutes = actualVisit.From.Subtract(scheduledVisit.From);
            // Once any stop is late, AllVisitsOnTime stays false for the rest of the schedule,
            // which withholds research points at schedule end.
            train.AllVisitsOnTime &= onTime;
            // Minutes is the minutes component of the delay, so a delay under one minute shows no
            // message.
            if (delayPenalty > 0 && delayMinutes.Minutes > 0)
            {
                // The formatted delay text arrives in the callback, which queues it through
                // NewMessage.
                LsDelay.FillLocalizedStringOnce(delay =>
                {
                    StartCoroutine(NewMessage(train, delay, ScrollText.Type.Alert));
                }, delayMinutes.Minutes);
                RuntimeManager.PlayOneShot(MoneyPenaltySound, train.BoardTrain.transform.position);
            }
            // Unlike the delay, a wrong platform is charged immediately and booked as a penalty.
            int badPlatformPenalty = ComputeBadPlatformPenalty(train, actualVisit, scheduledVisit);

            if (badPlatformPenalty > 0)
            {
                Minus(badPlatformPenalty);
                CurrentCycleBalance?.AdjustPenalties(badPlatformPenalty);

                StartCoroutine(NewMessage(train, LsBadPlatform.GetLocalizedString() + $" -{badPlatformPenalty}", ScrollText.Type.Alert));
            }
            
        }

        /// <summary>
        /// Recalculates only when the schedule's end moved across the current cycle boundary, e.g.
        /// from inside the cycle to after it; a missing train or empty schedule is ignored.
        /// </summary>
        private void OnTrainScheduleChanged(Train train, IEnumerable<StationVisit> updatedVisits, TimeSpan? oldScheduleEnd)
        {
            if (train == null || train.ScheduledVisits.Count <= 0)
                return;
            
            if (CurrentCycleBalance.InCycle(oldScheduleEnd)
                == CurrentCycleBalance.InCycle(train.ScheduledVisits.Last().To))
                return;
            
            CurrentCycleBalance.RecalculatePotentialMaxRewards();
        }

        /// <summary>
        /// Potential rewards are always recalculated, but the rejection penalty is charged only
        /// when the contract had been ACCEPTED.
        /// </summary>
        private void ContractRejected(Contract.Contract contract, ContractStatus oldStatus)
        {
            CurrentCycleBalance?.RecalculatePotentialMaxRewards();
            if (oldStatus != ContractStatus.ACCEPTED)
            {
                return;
            }
            
            Minus(contract.RejectPenalization);
            CurrentCycleBalance?.AdjustPenalties(contract.RejectPenalization);
        }

        private void OnContractAccepted(Contract.Contract contract)
        {
            CurrentCycleBalance?.RecalculatePotentialMaxRewards();
        }

        private void OnContractConditionsAccepted(Contract.Contract contract)
        {
            CurrentCycleBalance?.RecalculatePotentialMaxRewards();
        }

        private void OnLevelStarted(object[] arg0)
        {
            CurrentCycleBalance?.RecalculatePotentialMaxRewards();
        }

        /// <summary>
        /// Throttles messages per train using unscaled time: one shown within a second of the last
        /// is stamped a second later and waits one second. Example: last message at 10.0, new one
        /// at 10.4 is stamped 11.4 and shown after the wait. The node is captured first, so the
        /// text appears where the train was when queued.
        /// </summary>
        private IEnumerator NewMessage(Train train, string message, ScrollText.Type type)
        {
            Node targetNode = train.OccupiedNodes.FirstOrDefault();
            if (train.LastMessageTime + 1f > Time.fixedUnscaledTime)
            {
                train.LastMessageTime = Time.fixedUnscaledTime + 1f;
                // WaitForSeconds counts scaled time, while the stamps use unscaled time.
                yield return new WaitForSeconds(1f);
            }
            else
            {
                train.LastMessageTime = Time.fixedUnscaledTime;
            }
            if(targetNode != null && targetNode.BoardNode is not null)
                yield return NewMessage(targetNode, message, type);
            yield return null;
        }
        /// <summary>
        /// Shows the text at the node at once; the caller has already checked that the node has a
        /// board node.
        /// </summary>
        private IEnumerator NewMessage(Node targetNode, string message, ScrollText.Type type = ScrollText.Type.Default)
        {
            ScrollText.ShowText(message, targetNode.BoardNode.Position, type);
            yield return null;
        }

        /// <summary>
        /// Expects the switch at index 0 and the train at index 1, the reverse of
        /// OccupiedSegmentEntered; a flat 500 is deducted and shown at the switch.
        /// </summary>
        private void RunThrough(object[] args)
        {
            var train = (Train) args[1];
            if (!IsEligibleForXPPointsAndPenalties(train)) return;
            var penalty = 500;
            Minus(penalty);
            CurrentCycleBalance?.AdjustPenalties(penalty);
            var switch_ = (Switch) args[0];
            RuntimeManager.PlayOneShot(MoneyPenaltySound, switch_.BoardNode.Position);
            ScrollText.ShowText($"-{penalty} <size=80%>({LsRunThrough.GetLocalizedString()})</size>", switch_.BoardNode.Position, ScrollText.Type.Alert);
            
        }

        /// <summary>
        /// No penalty when no platform was scheduled, when the platform connections match by name,
        /// or when the stop is non-stop or a terminus; otherwise the contract's wrong-platform
        /// amount is returned.
        /// </summary>
        private static int ComputeBadPlatformPenalty(Train train, StationVisit actualStop,
            StationVisit scheduledStop)
        {
            if (scheduledStop.Platform == null || actualStop.Platform.PlatformConnection.EqualsByName(scheduledStop.Platform.PlatformConnection) ||
                scheduledStop.NonStop || scheduledStop.Terminus)
            {
                return 0;
            }

            Debug.Log("Bad platform for train " + train.ReportingNumber);
            return train.ContractLeg.Contract.WrongPlatformPenalization;
        }

        /// <summary>
        /// Whole minutes of delay are charged: 7m50s late gives 7 × DelayPenalization. An early
        /// arrival gives a negative penalty. On time requires the delay to be strictly below the
        /// allowance, so a delay equal to it is late.
        /// </summary>
        public static (int penalty, bool onTime) ComputeDelayPenalization(Train train, StationVisit actualStop, StationVisit scheduledStop)
        {
            TimeSpan delay = actualStop.From.Subtract(scheduledStop.From);

            Debug.Log($"Delay for train {train.ReportingNumber}[{actualStop.Station.Name}]: {delay}");

            int delayPenalty = (int) delay.TotalMinutes * train.ContractLeg.Contract.DelayPenalization;
            var onTime = train.ContractLeg.Contract.AwardAllowance > delay;
            return (delayPenalty, onTime);
        }

        /// <summary>
        /// The on-time bonus is kept while the delay stays strictly under the contract's award
        /// allowance, as in ComputeDelayPenalization.
        /// </summary>
        public static bool IsOnTimeBonusKept(Train train, TimeSpan delay)
        {
            return train.ContractLeg.Contract.AwardAllowance > delay;
        }

        /// <summary>
        /// The delay penalty is clamped to the payment. Example: payment 1000, 50 per minute,
        /// 12m30s late gives 600, so 400 is paid; 30 minutes late gives 1500, clamped to 1000, so
        /// nothing is paid; early arrival clamps to 0.
        /// </summary>
        private void AddRewardWithAnimation(Train train)
        {
            int primaryResearchReward = train.ContractLeg.Contract.PrimaryResearchAward;
            int secondaryResearchReward = train.ContractLeg.Contract.SecondaryResearchAward;
            int paymentForPath = train.ContractLeg.PaymentPerTrainActual;

            var (delayPenalty, onTime) = ComputeDelayPenalization(train, train.LastVisited, train.LastScheduled);

            delayPenalty = Mathf.Clamp(delayPenalty, 0, paymentForPath);
            int reward = paymentForPath - delayPenalty;

            Plus(reward);

            if (train.BoardTrain is not null)
            {
                RuntimeManager.PlayOneShot(TrainFinishedSound, train.BoardTrain.transform.position);
            }
            else
            {
                RuntimeManager.PlayOneShot(TrainFinishedSound);
            }

            // Scales are read before the guards, and a new shake starts only when the old one has
            // stopped, so a mid-shake enlarged scale never becomes the return size.
            Vector3 originalMoneySize = moneyWalletIcon.transform.localScale;
            Vector3 originalRedSize = primaryPointIcon.transform.localScale;
            Vector3 originalGreenSize = secondaryPointIcon.transform.localScale;
            if (moneyIconShakeTween == null || !moneyIconShakeTween.IsPlaying())
            {
                moneyIconShakeTween = DOTween.Sequence().Join(moneyWalletIcon.DOScale(originalMoneySize * 1.5f, 0.3f))
                        .Join(moneyWalletIcon.DOShakeRotation(0.3f, Vector3.forward * 90f))
                        .Append(moneyWalletIcon.DOScale(originalMoneySize, 0.2f)).SetAutoKill(false).Play();
            }

            // Research points are awarded only when every stop was on time and the final stop was
            // on time or the train is a prototype; in every other case they are recorded as
            // missed.
            if (train.AllVisitsOnTime)
            {

                if (onTime || train.IsPrototype)
                {
                    TrainsOnTime += 1;
                    if (primaryResearchReward > 0)
                    {
                        AddResearchPointsPrimary(primaryResearchReward, train);

                        if (primaryPointIconShakeTween == null || !primaryPointIconShakeTween.IsPlaying())
                        {
                            primaryPointIconShakeTween = DOTween.Sequence().Join(primaryPointIcon.DOScale(originalRedSize * 1.5f, 0.3f))
                                .Join(primaryPointIcon.DOShakeRotation(0.3f, Vector3.forward * 90f))
                                .Append(primaryPointIcon.DOScale(originalRedSize, 0.2f)).SetAutoKill(false).Play();
                        }

                    }
                    if (secondaryResearchReward > 0)
                    {
                        AddResearchPointsSecondary(secondaryResearchReward, train);

                        if (secondaryPointIconShakeTween == null || !secondaryPointIconShakeTween.IsPlaying())
                        {
                            secondaryPointIconShakeTween = DOTween.Sequence().Join(secondaryPointIcon.DOScale(originalGreenSize * 1.5f, 0.3f))
                                 .Join(secondaryPointIcon.DOShakeRotation(0.3f, Vector3.forward * 90f))
                                 .Append(secondaryPointIcon.DOScale(originalGreenSize, 0.2f)).SetAutoKill(false).Play();
                        }

                    }
                }
                else
                {
                    if (primaryResearchReward > 0)
                    {
                        AddResearchPointsPrimaryMissed(primaryResearchReward, train);
                    }
                    if (secondaryResearchReward > 0)
                    {
                        AddResearchPointsSecondaryMissed(secondaryResearchReward, train);
                    }
                }
            }
            else
            {
                if (primaryResearchReward > 0)
                {
                    AddResearchPointsPrimaryMissed(primaryResearchReward, train);
                }
                if (secondaryResearchReward > 0)
                {
                    AddResearchPointsSecondaryMissed(secondaryResearchReward, train);
                }
            }

            
            // The full payment is booked as a reward and the clamped delay as a penalty, so the
            // pair nets to the money actually added.
            CurrentCycleBalance?.AdjustRewards(paymentForPath);
            CurrentCycleBalance?.AdjustPenalties(delayPenalty);
        }
      

        /// <summary>
        /// Splits the amount into random chunks between the min and max, trimming the last one to
        /// what remains. Each chunk flies as pooled floating text to a point near the top centre,
        /// and its money is added only when that text's completion callback runs, so the balance
        /// rises as texts land. The increments must be positive, or the loop never ends. These
        /// additions are not booked in CurrentCycleBalance.
        /// </summary>
        public override void AnimateBalanceIncrease(int moneyToAdd, int moneyIncrementMin, int moneyIncrementMax, float animationTime, Vector2 startingLocation)
        {
            Vector3 proportionalMoneyPosition = new Vector3(Screen.width / 2 - 70f, Screen.height - 50f);
            int remainingMoney = moneyToAdd;
            float totalAnimationTime = 0;

            while (remainingMoney > 0)
            {
                int moneyIncrement = UnityEngine.Random.Range(moneyIncrementMin, moneyIncrementMax);
                if (moneyIncrement > remainingMoney)
                {
                    moneyIncrement = remainingMoney;
                }
                remainingMoney -= moneyIncrement;
                float moneyAnimationTime = MathUtils.Map((float)moneyIncrement, (float)moneyIncrementMin, moneyIncrementMax, animationTime / 4f,
                    animationTime);

                Vector3 randomizedStartingLocation = new Vector3(startingLocation.x + UnityEngine.Random.Range(-150, 150), startingLocation.y, 0f);
                // Each chunk's share of the animation time is accumulated, so later chunks get a
                // larger running total; e.g. 1000 split into four chunks of 250 over 2 seconds
                // gives 0.5, 1.0, 1.5 and 2.0.
                float totalTime = (float)moneyIncrement / (float)moneyToAdd * animationTime;
                totalAnimationTime += totalTime;
                // Larger chunks get a larger text size, mapped from the increment range onto 60 to
                // 100.
                int size = MathUtils.Map(moneyIncrement, moneyIncrementMin, moneyIncrementMax, 60, 100);
                FloatingText floatingText = FloatingMoneyPrefab.GetPooledInstance<FloatingText>(UIHolder);
                floatingText.transform.position = randomizedStartingLocation;
                floatingText.Init(proportionalMoneyPosition, moneyAnimationTime, moneyIncrement, totalAnimationTime, size,
                    null,
                    () => {
                        Plus(moneyIncrement);
                    });
            }
        }


        /// <summary>
        /// The shake sequences were created with auto-kill off, so they are killed here to keep
        /// them from outliving the component.
        /// </summary>
        private void OnDestroy()
        {
            moneyIconShakeTween?.Kill();
            moneyIconShakeTween = null;

            primaryPointIconShakeTween?.Kill();
            primaryPointIconShakeTween = null;

            secondaryPointIconShakeTween?.Kill();
            secondaryPointIconShakeTween = null;
        }
    }
}
