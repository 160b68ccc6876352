/*
 * Story-chapter triggers that each watch one kind of game event and call the base OnEventTriggered
 * once their condition holds. Most listen through a C# event on Ctx.Deps.EventManager or its
 * StartListening/StopListening channel, subscribing in the constructor and unsubscribing in
 * Destroy; RedCategoryHintTrigger instead polls on fixed updates. Most handlers return early when
 * HasBeenTriggered reports an earlier firing. Triggers whose progress or settings must survive a
 * save carry a nested [Serializable] SavedTriggerState that copies those fields, and its Load
 * rebuilds a fresh trigger through the constructor, restores the fields, then passes it to
 * LoadBase.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Contract;
using Game.Context;
using Game.Hud.SystemUpgrades;
using Game.Railroad;
using Game.Train;
using UnityEngine;
using Timetable = Game.Schedule.Timetable;

namespace Game.Story.Triggers
{
    /// <summary>
    /// Fires when the whole timetable has run out. It checks each time a train finishes its
    /// schedule, and needs no scheduled trains, no trains waiting to spawn, and every train on the
    /// board finished and departed from its last visited stop.
    /// </summary>
    public class AllTrainsDispatchedTrigger : AbstractChapterTrigger<object>
    {
        public AllTrainsDispatchedTrigger() : base()
        {
            Ctx.Deps.EventManager.StartListening(Ctx.Deps.EventManager.TrainScheduleFinished, CheckAndTrigger);
        }

        /// <summary>
        /// The event arguments are ignored. The three checks read live controller state, so the
        /// result depends only on the game state at the moment TrainScheduleFinished is raised.
        /// </summary>
        private void CheckAndTrigger(params object[] args)
        {
            if (Ctx.Deps.GameControllers.Timetable.GetScheduledTrainsCount() > 0)
            {
                return;
            }

            if (Ctx.Deps.GameControllers.TrainSpawnController.WaitingTrains.Count > 0)
            {
                return;
            }

            // A train blocks firing if it has not finished its schedule, or has finished but not
            // yet departed its last visited stop. On an empty board Any is false, so this check
            // passes.
            if (Ctx.Deps.GameControllers.TrainSpawnController.TrainsOnBoard.Any(train => !train.FinishedSchedule || !train.LastVisited.Departed))
            {
                return;
            }

            OnEventTriggered();
        }

        public override void Destroy()
        {
            base.Destroy();
            Ctx.Deps.EventManager.StopListening(Ctx.Deps.EventManager.TrainScheduleFinished, CheckAndTrigger);
        }
    }

    /// <summary>
    /// Fires on the first AutoblockBought event; the bought AutoBlock itself is not inspected.
    /// </summary>
    public class AutoblockBoughtTrigger : AbstractChapterTrigger<object>
    {
        public AutoblockBoughtTrigger() : base()
        {
            Ctx.Deps.EventManager.AutoblockBought += OnAutoblockBought;
        }

        public override void Destroy()
        {
            Ctx.Deps.EventManager.AutoblockBought -= OnAutoblockBought;
        }

        private void OnAutoblockBought(AutoBlock autoBlock)
        {
            if (HasBeenTriggered()) return;

            OnEventTriggered();
        }
    }

    /// <summary>
    /// Fires the first time a semaphore of the type given to the constructor is built.
    /// </summary>
    public class AutoSignalBuiltTrigger : AbstractChapterTrigger<object>
    {
        private readonly Semaphore.SemaphoreType semaphoreType;

        public AutoSignalBuiltTrigger(Semaphore.SemaphoreType semaphoreType) : base()
        {
            this.semaphoreType = semaphoreType;
            Ctx.Deps.EventManager.SemaphoreBuilt += OnSemaphoreBuilt;
        }

        public override void Destroy()
        {
            Ctx.Deps.EventManager.SemaphoreBuilt -= OnSemaphoreBuilt;
        }

        private void OnSemaphoreBuilt(Semaphore semaphore)
        {
            if (HasBeenTriggered()) return;

            // For a null semaphore, semaphore?.Type is null, which is unequal to every
            // SemaphoreType, so null events are skipped along with other types.
            if (semaphore?.Type != semaphoreType) return;

            OnEventTriggered();
        }

        /// <summary>
        /// Persists only the semaphore type. Load constructs a new trigger with it, which
        /// subscribes again to SemaphoreBuilt, before LoadBase applies the shared saved state.
        /// </summary>
        [Serializable]
        public class AutoSignalBuiltTriggerState : SavedTriggerState
        {
            private readonly Semaphore.SemaphoreType semaphoreType;

            private AutoSignalBuiltTriggerState()
            {
            }

            public AutoSignalBuiltTriggerState(AutoSignalBuiltTrigger item) : base(item)
            {
                this.semaphoreType = item.semaphoreType;
            }

            public override AbstractChapterTrigger<object> Load()
            {
                var autosignalBuiltTrigger = new AutoSignalBuiltTrigger(semaphoreType);
                LoadBase(autosignalBuiltTrigger);

                return autosignalBuiltTrigger;
            }
        }
    }

    /// <summary>
    /// Counts clicks on Auto signals that are not Allocated and fires once the count reaches
    /// numOfClicksToTrigger.
    /// </summary>
    public class AutoSignalClickedTrigger : AbstractChapterTrigger<object>
    {
        /// <summary>
        /// Running click count, saved and restored by AutoSignalClickedTriggerState so progress
        /// carries across a reload.
        /// </summary>
        private int numOfSignalsClicks = 0;
        private readonly int numOfClicksToTrigger;

        public AutoSignalClickedTrigger(int numOfClicksToTrigger, Timer timer) : base(timer)
        {
            this.numOfClicksToTrigger = numOfClicksToTrigger;
            Ctx.Deps.EventManager.StartListening(Ctx.Deps.EventManager.NodeClicked, OnNodeClicked);
        }

        public override void Destroy()
        {
            base.Destroy();
            Ctx.Deps.EventManager.StopListening(Ctx.Deps.EventManager.NodeClicked, OnNodeClicked);
        }

        private void OnNodeClicked(params object[] args)
        {
            if (HasBeenTriggered()) return;

            // The type test runs before the casts. args[1] is then unboxed to Node.State, so any
            // NodeClicked sender passing a Semaphore must pass a Node.State second, or the cast
            // throws.
            if (!(args[0] is Semaphore)) return;

            var semaphore = (Semaphore)args[0];
            var state = (Node.State)args[1];

            if (semaphore?.Type != Semaphore.SemaphoreType.Auto) return;

            // Clicks on an Allocated signal are not counted. With a threshold of 2: a
            // non-allocated auto signal gives 1, an Allocated one leaves it at 1, another
            // non-allocated one gives 2 and fires.
            if (state == Node.State.Allocated) return;

            numOfSignalsClicks++;

            // Because the test is >= rather than ==, a threshold of 0 or less fires on the first
            // counted click.
            if (numOfSignalsClicks >= numOfClicksToTrigger)
            {
                OnEventTriggered();
            }
        }

        /// <summary>
        /// Saves both the threshold and the running count, so a reloaded trigger resumes partway
        /// through.
        /// </summary>
        [Serializable]
        public class AutoSignalClickedTriggerState : SavedTriggerState
        {
            private int numOfClicksToTrigger;
            private int numOfSignalsClicks;

            private AutoSignalClickedTriggerState()
            {
            }

            public AutoSignalClickedTriggerState(AutoSignalClickedTrigger item) : base(item)
            {
                this.numOfClicksToTrigger = item.numOfClicksToTrigger;
                this.numOfSignalsClicks = item.numOfSignalsClicks;
            }

            public override AbstractChapterTrigger<object> Load()
            {
                // The object initializer runs after the constructor, so the restored count
                // replaces the initial 0 before LoadBase is called.
                var autoSignalClickedTrigger = new AutoSignalClickedTrigger(numOfClicksToTrigger, null)
                {
                    numOfSignalsClicks = numOfSignalsClicks
                };
                LoadBase(autoSignalClickedTrigger);

                return autoSignalClickedTrigger;
            }
        }
    }
    
    /// <summary>
    /// Fires when either RegionalContracts or OneTimeContractsFr research completes; every other
    /// completed research falls through the switch.
    /// </summary>
    public class BuildDispatcherOfficeHintTrigger : AbstractChapterTrigger<object>
    {
        public BuildDispatcherOfficeHintTrigger() : base()
        {
            Ctx.Deps.EventManager.ResearchCompleted += OnResearchCompleted;
        }

        public override void Destroy()
        {
            base.Destroy();
            Ctx.Deps.EventManager.ResearchCompleted -= OnResearchCompleted;
        }

        private void OnResearchCompleted(ResearchController.ResearchItem researchItem)
        {
            if (HasBeenTriggered()) return;

            switch (researchItem.Research)
            {
                case ResearchController.Research.RegionalContracts:
                case ResearchController.Research.OneTimeContractsFr:
                    OnEventTriggered();
                    break;
            }
        }

        /// <summary>
        /// Adds nothing beyond the base saved state. Load only recreates the trigger, which
        /// subscribes again to ResearchCompleted.
        /// </summary>
        [Serializable]
        public class BuildDispatcherOfficeHintTriggerState : SavedTriggerState
        {
            private BuildDispatcherOfficeHintTriggerState()
            {
            }

            public BuildDispatcherOfficeHintTriggerState(BuildDispatcherOfficeHintTrigger item) : base(item)
            {
            }

            public override AbstractChapterTrigger<object> Load()
            {
                var buildDispatcherOfficeHintTrigger = new BuildDispatcherOfficeHintTrigger();
                LoadBase(buildDispatcherOfficeHintTrigger);

                return buildDispatcherOfficeHintTrigger;
            }
        }
    }

    /// <summary>
    /// Fires for an accepted contract whose first leg starts at a station with at least two tracks
    /// and whose MaxCount is not 1.
    /// </summary>
    public class ContractAcceptedHintTrigger : AbstractChapterTrigger<object>
    {
        public ContractAcceptedHintTrigger(Timer timer = null) : base(timer)
        {
            Ctx.Deps.EventManager.ContractAccepted += OnContractAccepted;
        }

        public override void Destroy()
        {
            base.Destroy();
            Ctx.Deps.EventManager.ContractAccepted -= OnContractAccepted;
        }

        private void OnContractAccepted(Contract.Contract contract)
        {
            // First() throws InvalidOperationException when the contract has no legs, so the
            // handler needs at least one leg. There is no HasBeenTriggered check, so each
            // qualifying acceptance calls OnEventTriggered.
            var firstContractLeg = contract.Legs.First();

            if (firstContractLeg.Origin.Station.Tracks.Count < 2) return;

            if (contract.MaxCount == 1) return;

            OnEventTriggered();
        }

        [Serializable]
        public class ContractAcceptedHintTriggerState : SavedTriggerState
        {
            private ContractAcceptedHintTriggerState()
            {
            }

            public ContractAcceptedHintTriggerState(ContractAcceptedHintTrigger item) : base(item)
            {
            }

            public override AbstractChapterTrigger<object> Load()
            {
                var contractAcceptedHintTrigger = new ContractAcceptedHintTrigger();
                LoadBase(contractAcceptedHintTrigger);

                return contractAcceptedHintTrigger;
            }
        }
    }

    /// <summary>
    /// Fires the first time the offered-contracts panel is shown.
    /// </summary>
    public class ContractMenuOpenedTrigger : AbstractChapterTrigger<object>
    {
        public ContractMenuOpenedTrigger(Timer timer) : base(timer)
        {
            Ctx.Deps.EventManager.OfferedContractsPanelShown += OnOfferedContractsPanelShown;
        }

        public override void Destroy()
        {
            base.Destroy();
            Ctx.Deps.EventManager.OfferedContractsPanelShown -= OnOfferedContractsPanelShown;
        }

        private void OnOfferedContractsPanelShown()
        {
            if (HasBeenTriggered()) return;

            OnEventTriggered();
        }

        [Serializable]
        public class ContractMenuOpenedTriggerState : SavedTriggerState
        {
            private ContractMenuOpenedTriggerState()
            {
            }

            public ContractMenuOpenedTriggerState(ContractMenuOpenedTrigger item) : base(item)
            {
            }

            public override AbstractChapterTrigger<object> Load()
            {
                var contractMenuOpenedTrigger = new ContractMenuOpenedTrigger(null);
                LoadBase(contractMenuOpenedTrigger);

                return contractMenuOpenedTrigger;
            }
        }
    }
    
    /// <summary>
    /// Fires when a contract is rejected from any status other than OFFERED. Declines of fresh
    /// offers are the ones OfferedContractDeclinedTrigger counts instead.
    /// </summary>
    public class ContractRejectedHintTrigger : AbstractChapterTrigger<object>
    {
        public ContractRejectedHintTrigger(Timer timer = null) : base(timer)
        {
            Ctx.Deps.EventManager.ContractRejected += OnContractRejected;
        }

        public override void Destroy()
        {
            base.Destroy();
            Ctx.Deps.EventManager.ContractRejected -= OnContractRejected;
        }

        private void OnContractRejected(Contract.Contract contract, ContractStatus oldStatus)
        {
            if (oldStatus == ContractStatus.OFFERED) return;

            OnEventTriggered();
        }

        [Serializable]
        public class ContractRejectedHintTriggerState : SavedTriggerState
        {
            private ContractRejectedHintTriggerState()
            {
            }

            public ContractRejectedHintTriggerState(ContractRejectedHintTrigger item) : base(item)
            {
            }

            public override AbstractChapterTrigger<object> Load()
            {
                var contractRejectedHintTrigger = new ContractRejectedHintTrigger();
                LoadBase(contractRejectedHintTrigger);

                return contractRejectedHintTrigger;
            }
        }
    }

    /// <summary>
    /// Fires when the reject confirmation is shown for a contract that is ACCEPTED or FULFILLED.
    /// Confirmations for contracts in any other status leave the switch without effect.
    /// </summary>
    public class ContractRejectWarningTrigger : AbstractChapterTrigger<object>
    {
        public ContractRejectWarningTrigger(Timer timer = null) : base(timer)
        {
            Ctx.Deps.EventManager.RejectContractConfirmationShown += RejectContractConfirmationShown;
        }

        public override void Destroy()
        {
            base.Destroy();
            Ctx.Deps.EventManager.RejectContractConfirmationShown -= RejectContractConfirmationShown;
        }

        private void RejectContractConfirmationShown(Contract.Contract contract)
        {
            switch (contract.Status)
            {
                case ContractStatus.ACCEPTED:
                case ContractStatus.FULFILLED:
                    OnEventTriggered();
                    break;
            }
        }

        [Serializable]
        public class ContractRejectWarningTriggerState : SavedTriggerState
        {
            private ContractRejectWarningTriggerState()
            {
            }

            public ContractRejectWarningTriggerState(ContractRejectWarningTrigger item) : base(item)
            {
            }

            public override AbstractChapterTrigger<object> Load()
            {
                var contractRejectWarningTrigger = new ContractRejectWarningTrigger();
                LoadBase(contractRejectWarningTrigger);

                return contractRejectWarningTrigger;
            }
        }
    }

    /// <summary>
    /// Counts finished time cycles. On reaching the threshold it fires with a bool that is true
    /// when at most four trains first scheduled in the just-ended cycle had a visit that was not on
    /// time.
    /// </summary>
    public class CycleFinishedTrigger : AbstractChapterTrigger<bool>
    {
        /// <summary>
        /// Bounds of the cycle just finished, recomputed on every TimeCycleFinished before the
        /// threshold is checked.
        /// </summary>
        private TimeSpan finishedCycleStartTime;
        private TimeSpan finishedCycleEndTime;
        private readonly int numOfFinishedCyclesToTrigger;
        private int numOfFinishedCycles = 0;

        public CycleFinishedTrigger(int numOfFinishedCyclesToTrigger = 1, Timer timer = null) : base(timer)
        {
            this.numOfFinishedCyclesToTrigger = numOfFinishedCyclesToTrigger;
            Ctx.Deps.EventManager.TimeCycleFinished += OnTimeCycleFinished;
        }

        public override void Destroy()
        {
            base.Destroy();
            Ctx.Deps.EventManager.TimeCycleFinished -= OnTimeCycleFinished;
        }

        private void OnTimeCycleFinished()
        {
            if (HasBeenTriggered()) return;

            numOfFinishedCycles++;

            // The window is the hour before CurrentCycleStart, start included and end excluded.
            // With CurrentCycleStart at 10:00 it covers 09:00 up to but not including 10:00, so a
            // train first scheduled at exactly 10:00 is outside it.
            finishedCycleEndTime = Ctx.Deps.GameControllers.TimeController.CurrentCycleStart;
            finishedCycleStartTime = finishedCycleEndTime.Subtract(TimeSpan.FromHours(1));

            // The counter is not reset here. With the default threshold of 1, the first finished
            // cycle reaches it.
            if (numOfFinishedCycles >= numOfFinishedCyclesToTrigger)
            {
                // A train with no FirstScheduled makes both lifted comparisons false, so it is
                // never counted. Example: 3 counted trains gives 3 <= 4 and passes true; 5 counted
                // trains passes false.
                OnEventTriggered(Ctx.Deps.TrainRepository.Trains.Count(train =>
                    !train.AllVisitsOnTime &&
                    train.FirstScheduled?.From >= finishedCycleStartTime &&
                    train.FirstScheduled?.From < finishedCycleEndTime) <= 4);
            }
        }

        /// <summary>
        /// Saves the threshold and the cycles counted so far.
        /// </summary>
        [Serializable]
        public class CycleFinishedTriggerState : SavedTriggerState
        {
            private int numOfFinishedCyclesToTrigger;
            private int numOfFinishedCycles;

            private CycleFinishedTriggerState()
            {
            }

            public CycleFinishedTriggerState(CycleFinishedTrigger item) : base(item)
            {
                numOfFinishedCyclesToTrigger = item.numOfFinishedCyclesToTrigger;
                numOfFinishedCycles = item.numOfFinishedCycles;
            }

            public override AbstractChapterTrigger<bool> Load()
            {
                // The initializer restores the cycle count after the constructor sets it to 0.
                var cycleFinishedTrigger = new CycleFinishedTrigger(numOfFinishedCyclesToTrigger)
                {
                    numOfFinishedCycles = numOfFinishedCycles
                };
                
                LoadBase(cycleFinishedTrigger);

                return cycleFinishedTrigger;
            }
        }
    }


    /// <summary>
    /// Fires with the clicked Auto signal as a one-element node list, but only while at least one
    /// possible routing destination is Free.
    /// </summary>
    public class LearnAutoSignalTrigger : AbstractChapterTrigger<List<Node>>
    {
        public LearnAutoSignalTrigger() : base()
        {
            Ctx.Deps.EventManager.StartListening(Ctx.Deps.EventManager.NodeClicked, OnNodeClicked);
        }

        public override void Destroy()
        {
            Ctx.Deps.EventManager.StopListening(Ctx.Deps.EventManager.NodeClicked, OnNodeClicked);
        }

        private void OnNodeClicked(params object[] args)
        {
            if (HasBeenTriggered()) return;

            if (!(args[0] is Semaphore)) return;

            var semaphore = (Semaphore)args[0];

            if (semaphore.Type != Semaphore.SemaphoreType.Auto) return;

            // All returns true on an empty sequence, so when there are no possible destinations
            // the handler also returns without firing.
            if (Ctx.Deps.RoutingController.GetPossibleDestinations().All(node => node.AllocationState != Node.State.Free)) return;

            OnEventTriggered(new List<Node> { semaphore });
        }

        [Serializable]
        public class LearnAutoSignalTriggerState : SavedTriggerState
        {
            private LearnAutoSignalTriggerState()
            {
            }

            public LearnAutoSignalTriggerState(LearnAutoSignalTrigger item) : base(item)
            {
            }

            public override AbstractChapterTrigger<List<Node>> Load()
            {
                var learnAutosignalTrigger = new LearnAutoSignalTrigger();
                LoadBase(learnAutosignalTrigger);

                return learnAutosignalTrigger;
            }
        }
    }

    /// <summary>
    /// Counts connection speed increases and fires each time the count reaches
    /// numOfTrackUpdateTimesToActivate, which defaults to 3.
    /// </summary>
    public class MultipleTrackSpeedUpgradesTrigger : AbstractChapterTrigger<object>
    {
        private readonly int numOfTrackUpdateTimesToActivate;
        private int numOfUpdateTimes = 0;

        public MultipleTrackSpeedUpgradesTrigger(Timer timer = null, int numOfTrackUpdateTimesToActivate = 3) : base(timer)
        {
            this.numOfTrackUpdateTimesToActivate = numOfTrackUpdateTimesToActivate;
            Ctx.Deps.EventManager.ConnectionSpeedChanged += OnConnectionSpeedChanged;
        }

        public override void Destroy()
        {
            base.Destroy();
            Ctx.Deps.EventManager.ConnectionSpeedChanged -= OnConnectionSpeedChanged;
        }

        private void OnConnectionSpeedChanged(Connection connection, int oldSpeed, int newSpeed)
        {
            if (HasBeenTriggered()) return;

            // Equal or lower new speeds are skipped, so downgrades and unchanged speeds never add
            // to the count.
            if (newSpeed <= oldSpeed) return;

            numOfUpdateTimes++;

            if (numOfUpdateTimes >= numOfTrackUpdateTimesToActivate)
            {
                // The counter is cleared before OnEventTriggered. With the default 3: 50 to 80, 80
                // to 60 (skipped), 60 to 100, then 100 to 120 fires on the last change and leaves
                // the count at 0.
                numOfUpdateTimes = 0;
                OnEventTriggered();
            }
        }

        [Serializable]
        public class MultipleTrackSpeedUpgradesTriggerState : SavedTriggerState
        {
            private readonly int numOfTrackUpdateTimesToActivate;
            private int numOfUpdateTimes;

            private MultipleTrackSpeedUpgradesTriggerState()
            {
            }

            public MultipleTrackSpeedUpgradesTriggerState(MultipleTrackSpeedUpgradesTrigger item) : base(item)
            {
                this.numOfTrackUpdateTimesToActivate = item.numOfTrackUpdateTimesToActivate;
                this.numOfUpdateTimes = item.numOfUpdateTimes;
            }

            public override AbstractChapterTrigger<object> Load()
            {
                // The saved threshold goes in as the second argument after a null timer, and the
                // partial count is restored through the initializer.
                var multipleTrackSpeedUpgradesTrigger = new MultipleTrackSpeedUpgradesTrigger(null, numOfTrackUpdateTimesToActivate)
                {
                    numOfUpdateTimes = numOfUpdateTimes
                };
                LoadBase(multipleTrackSpeedUpgradesTrigger);

                return multipleTrackSpeedUpgradesTrigger;
            }
        }
    }

    /// <summary>
    /// Counts contracts declined straight from the OFFERED status and fires once
    /// numOfDeclinedContractsToTrigger is reached.
    /// </summary>
    public class OfferedContractDeclinedTrigger : AbstractChapterTrigger<object>
    {
        private int numOfDeclinedContracts = 0;
        private readonly int numOfDeclinedContractsToTrigger;

        public OfferedContractDeclinedTrigger(int numOfDeclinedContractsToTrigger) : base()
        {
            this.numOfDeclinedContractsToTrigger = numOfDeclinedContractsToTrigger;
            Ctx.Deps.EventManager.ContractRejected += OnContractRejected;
        }

        public override void Destroy()
        {
            Ctx.Deps.EventManager.ContractRejected -= OnContractRejected;
        }

        private void OnContractRejected(Contract.Contract contract,ContractStatus oldStatus)
        {
            if (HasBeenTriggered()) return;

            // Rejections from any other status are not counted here; ContractRejectedHintTrigger
            // reacts to those.
            if (oldStatus != ContractStatus.OFFERED) return;

            numOfDeclinedContracts++;

            if (numOfDeclinedContracts >= numOfDeclinedContractsToTrigger)
            {
                OnEventTriggered();
            }
        }

        /// <summary>
        /// Saves the threshold and the decline count, so a reload keeps the progress toward the
        /// threshold.
        /// </summary>
        [Serializable]
        public class OfferedContractDeclinedTriggerState : SavedTriggerState
        {
            private int numOfDeclinedContractsToTrigger;
            private int numOfDeclinedContracts;

            private OfferedContractDeclinedTriggerState()
            {
            }

            public OfferedContractDeclinedTriggerState(OfferedContractDeclinedTrigger item) : base(item)
            {
                numOfDeclinedContracts = item.numOfDeclinedContracts;
                numOfDeclinedContractsToTrigger = item.numOfDeclinedContractsToTrigger;
            }

            public override AbstractChapterTrigger<object> Load()
            {
                var offeredContractDeclinedTrigger = new OfferedContractDeclinedTrigger(numOfDeclinedContractsToTrigger)
                {
                    numOfDeclinedContracts = numOfDeclinedContracts
                };
                LoadBase(offeredContractDeclinedTrigger);

                return offeredContractDeclinedTrigger;
            }
        }
    }

    /// <summary>
    /// Fires on the first platform purchase; the bought track is not inspected.
    /// </summary>
    public class OnPlatformBoughtTrigger : AbstractChapterTrigger<object>
    {
        public OnPlatformBoughtTrigger() : base()
        {
            Ctx.Deps.EventManager.PlatformBought += OnPlatformBought;
        }

        public override void Destroy()
        {
            Ctx.Deps.EventManager.PlatformBought -= OnPlatformBought;
        }

        private void OnPlatformBought(Track track)
        {
            if (HasBeenTriggered()) return;

            OnEventTriggered();
        }
    }

    /// <summary>
    /// Has no event subscription. It polls on every fixed update and fires once the system-upgrades
    /// menu is shown with its Red research page visible.
    /// </summary>
    public class RedCategoryHintTrigger : AbstractChapterTrigger<object>
    {
        /// <summary>
        /// Cached result of the scene search for the Red upgrades page, filled lazily once the
        /// upgrades menu is open.
        /// </summary>
        private SystemUpgradesPage redSystemUpgradesPage;

        public RedCategoryHintTrigger(Timer timer = null) : base(timer)
        {
        }

        public override void OnFixedUpdateCall()
        {
            // The base call comes before the early returns, so it runs on every fixed update
            // whatever this trigger's state.
            base.OnFixedUpdateCall();

            if (HasBeenTriggered()) return;

            if (!Ctx.Deps.MenuController.SystemUpgradesShown) return;

            // `is null` tests only the reference, so the scene search repeats each update until a
            // page is found, then stops. FindObjectsOfType returns only active objects, so an
            // inactive Red page is not found yet.
            if (redSystemUpgradesPage is null)
            {
                redSystemUpgradesPage = UnityEngine.Object.FindObjectsOfType<SystemUpgradesPage>()
                    .FirstOrDefault(page => page.PageUpgradeType == ResearchController.ResearchType.Red);
            }

            // This == null goes through Unity's overloaded equality, which also treats a destroyed
            // object as null. If no page is found yet, the check simply runs again on a later
            // update.
            if (redSystemUpgradesPage == null || !redSystemUpgradesPage.IsPageShown) return;

            OnEventTriggered();
        }

        [Serializable]
        public class RedCategoryHintTriggerState : SavedTriggerState
        {
            private RedCategoryHintTriggerState()
            {
            }

            public RedCategoryHintTriggerState(RedCategoryHintTrigger item) : base(item)
            {
            }

            public override AbstractChapterTrigger<object> Load()
            {
                var redCategoryHintTrigger = new RedCategoryHintTrigger();
                LoadBase(redCategoryHintTrigger);

                return redCategoryHintTrigger;
            }
        }
    }

    /// <summary>
    /// Fires the first time a Green award leaves the current Green tier progress at 8 or more. A
    /// later qualifying award on an instance that already fired sets CanNotBeActivatedAnymore
    /// instead of firing again.
    /// </summary>
    public class RedContractsHintTrigger : AbstractChapterTrigger<object>
    {
        /// <summary>
        /// Set when this trigger fires and saved by RedContractsHintTriggerState, so the fire-once
        /// rule holds across a reload.
        /// </summary>
        private bool triggeredBefore;
        
        public RedContractsHintTrigger() : base()
        {
            Ctx.Deps.EventManager.ExperiencePointsAwarded += OnExperiencePointsAwarded;
        }

        private void OnExperiencePointsAwarded(ResearchController.ResearchType tierType, int amount, int maxPointsPerCycleBeforeAward)
        {
            // Awards for other research types are dropped before any other check.
            if (tierType != ResearchController.ResearchType.Green) return;
     
            if (HasBeenTriggered()) return;

            if (Ctx.Deps.ResearchController.GetCurrentTierProgress(ResearchController.ResearchType.Green) < 8) return;

            // Reached only when HasBeenTriggered is false even though this instance, or the saved
            // state it was loaded from, fired before.
            if (triggeredBefore)
            {
                CanNotBeActivatedAnymore = true;
                return;
            }

            triggeredBefore = true;
            OnEventTriggered();
        }

        public override void Destroy()
        {
            base.Destroy();
            Ctx.Deps.EventManager.ExperiencePointsAwarded -= OnExperiencePointsAwarded;
        }

        /// <summary>
        /// Saves only whether the hint already fired; the progress itself is read live from the
        /// research controller.
        /// </summary>
        [Serializable]
        public class RedContractsHintTriggerState : SavedTriggerState
        {
            private bool triggeredBefore;

            private RedContractsHintTriggerState()
            {
            }

            public RedContractsHintTriggerState(RedContractsHintTrigger item) : base(item)
            {
                triggeredBefore = item.triggeredBefore;
            }

            public override AbstractChapterTrigger<object> Load()
            {
                var redContractsHintTrigger = new RedContractsHintTrigger
                {
                    triggeredBefore = triggeredBefore
                };
                LoadBase(redContractsHintTrigger);

                return redContractsHintTrigger;
            }
        }
    }
    
    /// <summary>
    /// Fires when a clicked Auto signal has at least numOfPossiblePathsToTrigger possible
    /// destinations and none of them is Free.
    /// </summary>
    public class RoutingQueueTrigger : AbstractChapterTrigger<object>
    {
        private readonly int numOfPossiblePathsToTrigger;

        public RoutingQueueTrigger(int numOfPossiblePathsToTrigger, Timer timer = null) : base(timer)
        {
            this.numOfPossiblePathsToTrigger = numOfPossiblePathsToTrigger;
            Ctx.Deps.EventManager.StartListening(Ctx.Deps.EventManager.NodeClicked, OnNodeClicked);
        }

        public override void Destroy()
        {
            base.Destroy();
            Ctx.Deps.EventManager.StopListening(Ctx.Deps.EventManager.NodeClicked, OnNodeClicked);
        }

        private void OnNodeClicked(params object[] args)
        {
            if (HasBeenTriggered()) return;

            if (!(args[0] is Semaphore)) return;

            var semaphore = (Semaphore)args[0];

            if (semaphore.Type != Semaphore.SemaphoreType.Auto) return;

            var possibleDestinations = Ctx.Deps.Interlocking.GetPossibleDestinations(semaphore, false, true, false).ToList();

            // An empty destination list returns here, so even a threshold of 0 cannot fire for a
            // signal with no destinations.
            if (possibleDestinations.Count == 0) return;

            // With a threshold of 2: three destinations, all not Free, fires. Three destinations
            // with one Free does not fire, and neither does a single destination that is not Free.
            var numOfFreeDestinations = possibleDestinations.Count(destination => destination.AllocationState == Node.State.Free);
            if (possibleDestinations.Count >= numOfPossiblePathsToTrigger && numOfFreeDestinations == 0)
            {
                OnEventTriggered();
            }
        }

        /// <summary>
        /// Saves only the path threshold, because the firing check reads live interlocking state on
        /// every click.
        /// </summary>
        [Serializable]
        public class RoutingQueueTriggerState : SavedTriggerState
        {
            private int numOfPossiblePathsToTrigger;

            private RoutingQueueTriggerState()
            {
            }

            public RoutingQueueTriggerState(RoutingQueueTrigger item) : base(item)
            {
                numOfPossiblePathsToTrigger = item.numOfPossiblePathsToTrigger;
            }

            public override AbstractChapterTrigger<object> Load()
            {
                var routingQueueTrigger = new RoutingQueueTrigger(numOfPossiblePathsToTrigger);
                LoadBase(routingQueueTrigger);

                return routingQueueTrigger;
            }
        }
    }

    /// <summary>
    /// Fires the first time a SinkEntry node is clicked; clicks on other node types are ignored.
    /// </summary>
    public class SinkNoteTrigger : AbstractChapterTrigger<object>
    {
        public SinkNoteTrigger() : base()
        {
            Ctx.Deps.EventManager.StartListening(Ctx.Deps.EventManager.NodeClicked, OnNodeClicked);
        }

        public override void Destroy()
        {
            Ctx.Deps.EventManager.StopListening(Ctx.Deps.EventManager.NodeClicked, OnNodeClicked);
        }

        private void OnNodeClicked(params object[] args)
        {
            if (HasBeenTriggered()) return;

            if (!(args[0] is SinkEntry)) return;

            OnEventTriggered();
        }
    }

    /// <summary>
    /// Fires on the first StationLimitReached event.
    /// </summary>
    public class StationLimitReachedTrigger : AbstractChapterTrigger<object>
    {
        public StationLimitReachedTrigger() : base()
        {
            Ctx.Deps.EventManager.StationLimitReached += OnStationLimitReached;
        }

        public override void Destroy()
        {
            Ctx.Deps.EventManager.StationLimitReached -= OnStationLimitReached;
        }

        private void OnStationLimitReached()
        {
            if (HasBeenTriggered()) return;

            OnEventTriggered();
        }
    }
}
