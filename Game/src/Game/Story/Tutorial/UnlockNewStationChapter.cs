/*
 * Runs a tutorial step that asks the player to unlock one chosen station, then build a conductor
 * office there and accept a contract that serves it. A timer trigger starts it, OnTrigger gives up
 * for good once the target station or too many stations are already active, and activation plays
 * the intro narration with time held at zero until OnFinish restores normal speed. After that the
 * chapter moves forward only through event handlers: each narration's end adds the next task, and
 * task, platform, contract and narration events choose between the success and failure paths. The
 * chapterFailed flag and lastTask are the state those handlers share.
 */
using System;
using System.Linq;
using Game.Building.ConductorOffice;
using Game.Context;
using Game.Contract;
using Game.Level;
using Game.Narrations;
using Game.Railroad;
using Game.Story.Triggers;
using Game.Tasks;
using Game.Train;
using UnityEngine;

namespace Game.Story.Tutorial
{
    public class UnlockNewStationChapter : TriggerBasedChapter<object>
    {
        /// <summary>
        /// The station the player is meant to unlock; platform, office and contract checks all
        /// compare against it.
        /// </summary>
        private readonly Station stationToUnlock;
        private readonly int moneyToGet;
        /// <summary>
        /// Set when the first platform bought at some still-inactive station belongs to a different
        /// station; it replaces the unlock task and the office intro with the failure narration.
        /// </summary>
        private bool chapterFailed;

        /// <summary>
        /// Upper bound on stations that may already be active; with more than this the chapter
        /// never activates.
        /// </summary>
        private readonly int activeStationsAllowed;
        /// <summary>
        /// The offered contract built by GenerateOfferedContract, kept so a second offer is skipped
        /// unless the player rejected this one.
        /// </summary>
        private Contract.Contract contractToAccept;
        protected override bool DelayedActivationAllowed => false;

        public UnlockNewStationChapter(Station stationToUnlock, int moneyToGet, int activeStationsAllowed, Timer timer = null)
        {
            this.moneyToGet = moneyToGet;
            this.stationToUnlock = stationToUnlock;
            this.activeStationsAllowed = activeStationsAllowed;
            // The timer may be null, as it is when Load rebuilds the chapter.
            SetTrigger(new TimerTrigger(timer));
        }

        /// <summary>
        /// Every subscription made here is removed in OnDestroy; TimeZero holds game time until
        /// OnFinish calls TimeNormal.
        /// </summary>
        protected override void AfterActivationOrLoadAsActive()
        {
            base.AfterActivationOrLoadAsActive();
            Ctx.Deps.EventManager.NarrationStopped += OnNarrationStopped;
            Ctx.Deps.EventManager.NarrationStarted += OnNarrationStarted;
            Ctx.Deps.EventManager.PlatformBought += OnPlatformBought;
            Ctx.Deps.EventManager.TaskFulfilled += OnTaskFulfilled;
            Ctx.Deps.EventManager.ContractAccepted += OnContractAccepted;
            Ctx.Deps.GameControllers.TimeController.TimeZero();
        }

        protected override bool OnTrigger(object context)
        {
            // Example: with activeStationsAllowed 2 and three active stations, the count 3 exceeds
            // 2, so the chapter marks itself unactivatable and returns false; an already active
            // target station does the same.
            if (stationToUnlock.Active || Ctx.Deps.StationRepository.GetStations().Count(station => station.Active) > activeStationsAllowed)
            {
                CanNotBeActivatedAnymore = true;
            }

            return !CanNotBeActivatedAnymore;
        }

        public override void OnActivate()
        {
            base.OnActivate();
            Ctx.Deps.NarrationController.Play(new NarrationDefinition("unlock_station_intro"));
            // Clearing the trigger once the intro is playing keeps it from firing again while the
            // chapter runs.
            trigger.Clear();
        }

        public override void OnFinish()
        {
            base.OnFinish();
            Ctx.Deps.GameControllers.TimeController.TimeNormal();

            // Queues the next tutorial chapter behind a fresh timer of 15 and 5 minutes.
            Ctx.Deps.StoryController.RegisterChapter(new UnlockAutoblocksChapter(new Timer(TimeSpan.FromMinutes(15), TimeSpan.FromMinutes(5))));
        }

        public override void OnDestroy()
        {
            base.OnDestroy();

            Ctx.Deps.EventManager.NarrationStopped -= OnNarrationStopped;
            Ctx.Deps.EventManager.NarrationStarted -= OnNarrationStarted;
            Ctx.Deps.EventManager.PlatformBought -= OnPlatformBought;
            Ctx.Deps.EventManager.TaskFulfilled -= OnTaskFulfilled;
            Ctx.Deps.EventManager.ContractAccepted -= OnContractAccepted;
        }

        private void OnContractAccepted(Contract.Contract contract)
        {
            // lastTask is set only when the conductor office task is added and is cleared on
            // failure, so contracts accepted outside that stage are ignored.
            if (lastTask == null)
            {
                return;
            }

            // A contract whose stations do not include the target only plays a narration; the
            // acceptance itself is left in place.
            if (!contract.Stations.Any(station => Equals(station, stationToUnlock)))
            {
                Ctx.Deps.NarrationController.Play(new NarrationDefinition("wrong_contract_accepted").Immediately());
            }
        }

        private void OnPlatformBought(Track platform)
        {
            // Looking the station up by name reads its current active state, so once the target is
            // unlocked, later purchases are ignored.
            if (Ctx.Deps.StationRepository.GetStationByName(stationToUnlock.Name).Active)
            {
                return;
            }

            // Only the purchase that leaves a station with exactly one active track counts, i.e.
            // the one that unlocked it; a track without a platform gives a null count, which is
            // not 1, so it also returns here.
            if (platform.Platform?.Station.Tracks.Values.Count(track => track.Active) != 1)
            {
                return;
            }

            // Unlocking any other station first fails the chapter; the flag is read when the intro
            // ends or the unlock task is fulfilled.
            if (platform.Platform?.Station != stationToUnlock)
            {
                chapterFailed = true;
            }
        }

        private void OnTaskFulfilled(Task task)
        {
            if (task is UnlockNewStationTask)
            {
                if (chapterFailed)
                {
                    // Clearing lastTask also stops OnContractAccepted from reacting.
                    lastTask = null;
                    RunNarration(new NarrationDefinition("unlock_station_failed").Immediately());
                }
                else
                {
                    Ctx.Deps.NarrationController.Play(new NarrationDefinition("build_conductor_office_intro").Immediately());
                }
            }
        }

        private void OnNarrationStarted(Narration narration)
        {
            if (narration.Voiceover == "open_shop_end")
            {
                Ctx.Deps.CameraController.BoardCamera.AdjustZoom(-500f);
            } else if (narration.Voiceover == "find_contract_start")
            {
                // An office already placed at the target station leads to the contract offer;
                // otherwise the principal goal of the current task is failed.
                if (Ctx.Deps.PlaceableController.GetPlaceablesOfType<ConductorOfficePlaceable>().Any(placeable => placeable.Office.Station == stationToUnlock))
                {
                    GenerateOfferedContract();
                }
                else
                {
                    lastTask.OnPrincipalGoalFailed();    
                }
            }
        }

        private void OnNarrationStopped(Narration narration)
        {
            if (narration.Voiceover == "unlock_station_intro")
            {
                if (!chapterFailed)
                {
                    // If the player unlocked the wrong station while the intro played, no unlock
                    // task is added and the failure narration runs instead.
                    Ctx.Deps.GameControllers.TasksController.AddTask(UnlockNewStationTask.Create(stationToUnlock, moneyToGet));
                }
                else
                {
                    RunNarration(new NarrationDefinition("unlock_station_failed").Immediately());
                }
            }

            if (narration.Voiceover == "build_conductor_office_intro")
            {
                // The returned task becomes lastTask, which arms OnContractAccepted and is the
                // task failed in OnNarrationStarted.
                lastTask = Ctx.Deps.GameControllers.TasksController.AddTask(BuildConductorOfficeTask.Create(stationToUnlock, new Vector2(51, 44), 2000));
            }
        }
        
        private void GenerateOfferedContract()
        {
            // A previous contract that is still offered or accepted blocks generation; only a
            // rejected one lets a new offer be built.
            if (contractToAccept != null && contractToAccept.Status != ContractStatus.REJECTED)
            {
                return;
            }

            // Falls back to 995 when the controller gives no number; the same number names the
            // train and the contract.
            var contractNumber = Ctx.Deps.ContractController.GenerateContractNumber() ?? 995;

            var contractTrain = TrainLibray.DejviceHolesoviceDejvice("Com" + contractNumber, TimeSpan.Zero);
            // The contract is owned by the Holesovice station, which also hosts the
            // offered-contracts board used below.
            Station stationToDelivery = Ctx.Deps.StationRepository.GetStationByName("Holesovice");
            
            // A commuter contract stopping at every station, one train per hour, three mandatory
            // runs and no maximum, created as OFFERED so the player still has to accept it.
            contractToAccept = Ctx.Deps.ContractController.CreateContractFromPrototype(
                contractTrain,
                TrainType.COMMUTER,
                owningStation: stationToDelivery,
                ReuseMode.ARRIVE_EXIT,
                contractNumber: contractNumber.ToString(),
                stopsAtEveryStation: true,
                period: TimeSpan.FromHours(1f),
                mandatoryCount: 3,
                maxCount: null,
                paymentPerTrain: 4000,
                delayPenalization: 300,
                wrongPlatformPenalization: 100,
                expectedAverageSpeed: 33,
                primaryResearchPoints: 1,
                secondaryResearchPoints: 0,
                status:ContractStatus.OFFERED
            );

            // Single throws unless exactly one offered-contracts placeable belongs to the delivery
            // station; adding the offer runs as a coroutine on the game controller.
            Ctx.Deps.GameController.StartCoroutine(Ctx.Deps.PlaceableController.GetPlaceablesOfType<ConductorOfficeOfferedContractsPlaceable>().Single(placeable => placeable.Office.Station == stationToDelivery).AddOfferedContract(contractToAccept).AsIEnumerator());
        }

        public override SavedChapterState GetSavedState() => new UnlockNewStationChapterState(this);

        [Serializable]
        public class UnlockNewStationChapterState : TriggerBasedChapterState
        {
            int moneyToGet;
            SavedStationReference stationToUnlock;
            private int activeStationsAllowed;
            private Contract.Contract.SavedContractReference contractToAccept;

            private UnlockNewStationChapterState() { }

            /// <summary>
            /// The cast to TimerTrigger holds because the constructor always sets a TimerTrigger;
            /// the contract reference is stored only when a contract was generated.
            /// </summary>
            public UnlockNewStationChapterState(UnlockNewStationChapter item) : base(item)
            {
                moneyToGet = item.moneyToGet;
                stationToUnlock = new SavedStationReference(item.stationToUnlock);
                activeStationsAllowed = item.activeStationsAllowed;
                trigger = new TimerTrigger.TimerTriggerState((TimerTrigger) item.trigger);
                if (item.contractToAccept != null)
                {
                    contractToAccept = new Contract.Contract.SavedContractReference(item.contractToAccept);
                }
            }
            
            public override Chapter Load()
            {
                // The chapter is rebuilt without a timer and with its contract resolved from the
                // saved reference before LoadBase is applied.
                var chapter = new UnlockNewStationChapter(stationToUnlock.Load(), moneyToGet, activeStationsAllowed)
                {
                    contractToAccept = contractToAccept?.Load()
                };
                LoadBase(chapter);
                return chapter;
            }
        }
    }
}
