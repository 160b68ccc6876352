/*
 * Tutorial chapter that offers one commuter contract and walks the player through accepting it and
 * running its trial train. Registering it restricts contract rejection, stops contract generation
 * and loops the music. Activating it places a generated offered contract at the conductor office
 * of the train's first station and adds an AcceptContractTask. Handlers then play hints, track
 * whether the trial train fails or completes, and offer a fresh contract each time the decline
 * narration ends. OnDestroy undoes the registration settings and unsubscribes the handlers.
 */
using Game.Building;
using Game.Building.ConductorOffice;
using Game.Context;
using Game.Contract;
using Game.Level;
using Game.Narrations;
using Game.Railroad;
using Game.Schedule;
using Game.Tasks;
using Game.Train;
using System;
using System.Linq;
using AcceptContractTask = Game.Tasks.AcceptContractTask;

namespace Game.Story.Tutorial
{
    public class AcceptContractsChapter : Chapter
    {
        public AcceptContractsChapter() { }
        /// <summary>
        /// Used only by the saved state, to restore the contract already offered.
        /// </summary>
        private AcceptContractsChapter(Game.Contract.Contract contractToAccept)
        {
            
            this.contractToAccept = contractToAccept;
        }

        /// <summary>
        /// Always ready, so it activates as soon as no chapter earlier in priority order does.
        /// </summary>
        public override bool ShouldActivate => true;

        protected override void AfterActivationOrLoadAsActive()
        {
            base.AfterActivationOrLoadAsActive();
            Ctx.Deps.EventManager.TaskFulfilled += TaskFulfilled;
            Ctx.Deps.EventManager.NarrationStopped += OnNarrationStopped;
            Ctx.Deps.EventManager.TrainArrivedToStation += OnTrainArrivedToStation;
            Ctx.Deps.EventManager.StartListening(Ctx.Deps.EventManager.TrainPassedPoint, OnTrainReachedSwitch, false);
            Ctx.Deps.EventManager.StartListening(Ctx.Deps.EventManager.TrainDisposed, OnTrainDisposed);
            Ctx.Deps.EventManager.StartListening(Ctx.Deps.EventManager.TrainScheduleFinished, OnTrainScheduleFinished);
            Ctx.Deps.GameControllers.TimeController.TimeZero();
        }
        public override void OnDestroy()
        {
            base.OnDestroy();
            Ctx.Deps.MusicController.ClearIntensityOverride();
            // The building constraint cleared here is the one SavedStoryController sets when
            // loading a save that contains this chapter.
            Ctx.Deps.ContractController.ContractRejectionConstraint = null;
            Ctx.Deps.ContractController.GenerationEnabled = true;
            Ctx.Deps.ConstructionController.BuildingConstraint = null;
            Ctx.Deps.MusicController.Looping = false;
            Ctx.Deps.EventManager.TaskFulfilled -= TaskFulfilled;
            Ctx.Deps.EventManager.NarrationStopped -= OnNarrationStopped;
            Ctx.Deps.EventManager.TrainArrivedToStation -= OnTrainArrivedToStation;
            Ctx.Deps.EventManager.StopListening(Ctx.Deps.EventManager.TrainPassedPoint, OnTrainReachedSwitch);
            Ctx.Deps.EventManager.StopListening(Ctx.Deps.EventManager.TrainDisposed, OnTrainDisposed);
            Ctx.Deps.EventManager.StopListening(Ctx.Deps.EventManager.TrainScheduleFinished, OnTrainScheduleFinished);
            lastTask = null;
        }

        public override void OnRegister()
        {
            base.OnRegister();
            // The constraint is false only for contracts whose status is ACCEPTED.
            Ctx.Deps.ContractController.ContractRejectionConstraint = (contract) => contract.Status != ContractStatus.ACCEPTED;
            Ctx.Deps.ContractController.GenerationEnabled = false;
            Ctx.Deps.MusicController.Looping = true;
        }

        void OnNarrationStopped(Narration narration)
        {
            // Closes the decline loop: TaskFulfilled plays this narration when the accept task
            // completes without the contract being held, and when the narration stops a new
            // contract and task replace it.
            if (narration.Voiceover == "contract_select_decline")
            {
                GenerateOfferedContract();
                Ctx.Deps.GameControllers.TasksController.AddTask(AcceptContractTask.CreateForSoJ(contractToAccept));

            }
        }

        void OnTrainReachedSwitch(object[] args)
        {
            Game.Train.Train train = args[0] as Game.Train.Train;
            Switch reachedSwitch = args[1] as Switch;
            Switch switch33_32 = (Switch)Ctx.Deps.NodeRepository.GetNodeByName("Node:Switch:33:32");
            if (train == null || reachedSwitch == null || contractToAccept == null) { return; }
            // Plays each time the contract's prototype train reaches that switch with at most one
            // recorded visit.
            if (Equals(train.ContractLeg.Contract, contractToAccept)
            && train.IsPrototype
            && reachedSwitch == switch33_32
            && train.ActualVisits.Count <= 1)
            {
                Ctx.Deps.NarrationController.Play(new NarrationDefinition("contracts_hint1"));
            }
        }

        void OnTrainArrivedToStation(Game.Train.Train train, StationVisit scheduledVisit)
        {
            // Played at most once; the flag is saved with the chapter.
            if (contractToAccept == null || bubnyHintWasPlayed) { return; }
            // Fires when the prototype's last visited station is its second scheduled stop, at
            // index 1.
            if (Equals(train.ContractLeg.Contract, contractToAccept)
            && train.IsPrototype
            && train.LastVisited.Station == train.ScheduledVisits[1].Station)
            {
                bubnyHintWasPlayed = true;
                Ctx.Deps.NarrationController.Play(new NarrationDefinition("trial_train_hint"));
            }
        }

        void TaskFulfilled(Task task)
        {
            // Any fulfilled task restores normal time after the TimeZero call made when the
            // chapter was activated or loaded.
            Ctx.Deps.GameControllers.TimeController.TimeNormal();
            switch (task)
            {
                case AcceptContractTask:
                    {
                        // The contract is absent from the controller's list when the player did
                        // not accept it.
                        if (!Ctx.Deps.ContractController.Contracts.Contains(contractToAccept))
                        {
                            Ctx.Deps.NarrationController.Play(new NarrationDefinition("contract_select_decline"));
                            break;
                        }
                        // The trial train is the prototype of the contract's first leg, the same
                        // train the schedule and disposal handlers check.
                        lastTask = Ctx.Deps.GameControllers.TasksController.AddTask(RunTrailTrainTask.Create(contractToAccept.Legs.First().Prototype));
                        break;
                    }
                case RunTrailTrainTask:
                    {
                        // A failed trial has already played its own narration.
                        if (trialTrainFailed) { break; }
                        // Rejectable contracts get the accepted narration, all others the declined
                        // one.
                        Ctx.Deps.NarrationController.Play(contractToAccept.IsRejectable ? new NarrationDefinition("contract_accepted") : new NarrationDefinition("contract_declined"));
                        break;
                    }
            }
        }
        void OnTrainScheduleFinished(object[] args)
        {
            if ((Game.Train.Train)args[0] != contractToAccept.Legs.First().Prototype) { return; }
            Ctx.Deps.NarrationController.Play(new NarrationDefinition("trial_train_end", false).Immediately());
        }

        void OnTrainDisposed(object[] args)
        {
            Game.Train.Train train = (Game.Train.Train)args[0];
            // A failure is the prototype being disposed before it finished its schedule.
            if (IsTrialTrainFailed(train))
            {
                trialTrainFailed = true;
                Ctx.Deps.NarrationController.Play(new NarrationDefinition("trial_train_failed", false).Immediately());
            }
        }

        bool IsTrialTrainFailed(Game.Train.Train train) => train == contractToAccept.Legs.First().Prototype && !train.FinishedSchedule;

        public override void OnActivate()
        {
            base.OnActivate();
            Ctx.Deps.OverlayController.HideBlackoutOverlay(0.5f);
            Ctx.Deps.ActiveDetailPanel.Hide();
            GenerateOfferedContract();
            Ctx.Deps.GameControllers.TasksController.AddTask(AcceptContractTask.CreateForSoJ(contractToAccept));
        }

        void GenerateOfferedContract()
        {
            // Falls back to 999 when no number is available; a number of 12 gives a train named
            // Com12 and contract number "12".
            int? number = Ctx.Deps.ContractController.GenerateContractNumber();
            if (number == null) { number = 999; }
            Game.Train.Train offeredTrain = TrainLibray.DejviceBubnyDejvice("Com" + number, TimeSpan.Zero);
            Station startingStation = offeredTrain.ScheduledVisits.First().Station;
            contractToAccept = Ctx.Deps.ContractController.CreateContractFromPrototype(offeredTrain, TrainType.COMMUTER, startingStation, ReuseMode.ARRIVE_EXIT, contractNumber: number.Value.ToString(), stopsAtEveryStation: true, period: TimeSpan.FromHours(1), mandatoryCount: 3, null, 4000, 400, 100, 33, status: ContractStatus.OFFERED);
            // Single requires exactly one offered-contracts placeable at the starting station and
            // throws otherwise; the contract is added by a coroutine running on the
            // GameController.
            Ctx.Deps.GameController.StartCoroutine(Ctx.Deps.PlaceableController.GetPlaceablesOfType<ConductorOfficeOfferedContractsPlaceable>().Single(placeable => placeable.Office.Station == startingStation).AddOfferedContract(contractToAccept).AsIEnumerator());
        }
        public override void OnFinish()
        {
            base.OnFinish();

            Ctx.Deps.GameControllers.TimeController.TimeNormal();
        }
        private Game.Contract.Contract contractToAccept;
        private bool bubnyHintWasPlayed;
        private bool trialTrainFailed;

        public override SavedChapterState GetSavedState() => new AcceptContractsChapterState(this);

        [Serializable]
        public class AcceptContractsChapterState : SavedChapterState
        {
            private AcceptContractsChapterState() { }
            public AcceptContractsChapterState(AcceptContractsChapter item) : base(item)
            {
                // Both fields are saved only when a contract exists; otherwise Load builds a
                // chapter with no contract and the hint flag false.
                if (item.contractToAccept != null)
                {
                    contract = new Game.Contract.Contract.SavedContractReference(item.contractToAccept);
                    bubnyHintWasPlayed = item.bubnyHintWasPlayed;
                }
            }

            public override Chapter Load()
            {
                var chapter = contract == null ? new AcceptContractsChapter() : new AcceptContractsChapter(contract.Load());
                chapter.bubnyHintWasPlayed = bubnyHintWasPlayed;
                LoadBase(chapter);

                return chapter;
            }

            private Game.Contract.Contract.SavedContractReference contract;

            private bool bubnyHintWasPlayed;

        }

    }
}
