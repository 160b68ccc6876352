/*
 * A tutorial chapter that teaches regional train contracts by adding one task at a time, each
 * started when an earlier one is fulfilled. OnActivate pauses time, looks up five stations plus a
 * stabling track, a signal and a departure sensor, buys every station track, allows only one
 * dispatcher office build, and adds the first task. OnTaskFulfilled then moves the sequence
 * forward by task type: office built, regional contract offered and accepted, first leg
 * dispatched, sensor rule added, stabling, reuse and finish. A TrainPassedPoint handler injects an
 * already accepted commuter contract and the stabling task.
 */
using System;
using System.Linq;
using Game.Board;
using Game.Board.Sensor;
using Game.Building;
using Game.Building.RelaySensor;
using Game.Building.DispatcherOffice;
using Game.Building.RoutingSensor.FocusView;
using Game.Building.Sensor;
using Game.Contract;
using Game.Context;
using Game.Hud;
using Game.Level;
using Game.Railroad;
using Game.Railroad.Sensor;
using Game.Schedule;
using Game.Story.Tutorial;
using Game.Tasks;
using Game.Train;
using UnityEngine;
using AcceptContractTask = Game.Tasks.AcceptContractTask;

namespace Game.Story.Tutorial.MiniTutorialChapters {
    public class RegionalTrainTutorialChapter : Chapter {
        /// <summary>
        /// The only grid point where the construction constraint from OnActivate permits building;
        /// CreateAcceptContractTask later reads the built office back from this same point.
        /// </summary>
        private readonly Vector2 dispatcherOfficeGridPoint = new Vector2(12, 19);
        
        private Station stationAleppo;
        private Station stationHama;
        private Station stationHoms;
        private Station stationDamascus;
        private Station stationLatakia;
        private Track stablingTrack;
        private Semaphore stationHomsSignal;
        private DepartureSensor hamaDepartureSensor;
        private DispatcherOffice dispatcherOffice;
        
        /// <summary>
        /// Stays null until a train first passes the Homs node; once set, OnOccupiedSegmentEntered
        /// ignores every later TrainPassedPoint event.
        /// </summary>
        private Contract.Contract acceptedContract;
        private Contract.Contract regContract;
        private Train.Train regTrain;
        
        public override bool ShouldActivate => true;

        /// <summary>
        /// Both subscriptions made here are removed again in OnDestroy.
        /// </summary>
        protected override void AfterActivationOrLoadAsActive() {
            base.AfterActivationOrLoadAsActive();
            
            Ctx.Deps.EventManager.TaskFulfilled += OnTaskFulfilled;
            Ctx.Deps.EventManager.StartListening(Ctx.Deps.EventManager.TrainPassedPoint, OnOccupiedSegmentEntered);
        }

        /// <summary>
        /// Reacts only once: the first time a train passes the first endpoint of Homs' single
        /// track, it creates the accepted commuter contract and adds the stabling task.
        /// </summary>
        private void OnOccupiedSegmentEntered(object[] args) {
            if (acceptedContract != null) {
                return;
            }
            // If args[1] is not a Node, the as cast gives null and the comparison below fails.
            var node = args[1] as Node;
            // Single() throws unless Homs has exactly one track.
            if (node == stationHoms.Tracks.Values.Single().EndPoints[0]) {
                GenerateAcceptedContract();
                Ctx.Deps.GameControllers.TasksController.AddTask(RouteToStablingTrackTask.Create(stablingTrack, stationHomsSignal));
                return;
            }
            return;
        }

        public override void OnActivate() {
            base.OnActivate();

            // Time is stopped first, so nothing moves while the player builds the office.
            UpdateTimeStatus(true);
            Ctx.Deps.ResearchController.CompleteResearch(ResearchController.Research.RegionalContracts, false);

            stationAleppo = Ctx.Deps.StationRepository.GetStationByName("Aleppo");
            stationHama = Ctx.Deps.StationRepository.GetStationByName("Hama");
            stationHoms = Ctx.Deps.StationRepository.GetStationByName("Homs");
            stationDamascus = Ctx.Deps.StationRepository.GetStationByName("Damascus");
            stationLatakia = Ctx.Deps.StationRepository.GetStationByName("Latakia");
            stationAleppo.AutoAccept = true;
            stationDamascus.AutoAccept = true;
            // The as cast leaves this field null if the second endpoint is not a Semaphore.
            stationHomsSignal = stationHoms.Tracks.Values.Single().EndPoints[1] as Semaphore;
            stablingTrack = Ctx.Deps.GameBoard.GetObject<BoardTrack>(new Vector2(23, 11)).Track;
            // A direct cast, so it throws InvalidCastException if the sensor at (10, 17) is not a
            // DepartureSensor.
            hamaDepartureSensor = (DepartureSensor)Ctx.Deps.GameBoard.GetObject<BoardAutoSignalSensor>(new Vector2(10, 17)).AutoSignalSensor;
            
            // Every track of every station is bought up front.
            Ctx.Deps.StationRepository.GetStations()
                .SelectMany(s => s.Tracks.Values)
                .ForEach(t => Ctx.Deps.GameControllers.BuyController.BuyNode(t));
            
            // The constraint returns true only for a DispatcherOfficeBuilder doing a Build action
            // at dispatcherOfficeGridPoint; building at (12, 20) or demolishing at (12, 19) is
            // rejected.
            Ctx.Deps.ConstructionController.BuildingConstraint = (gridPoint, constructionWorker, constructionAction) =>
                constructionWorker is DispatcherOfficeBuilder && constructionAction.ActionType == ConstructionAction.Type.Build &&
                gridPoint == dispatcherOfficeGridPoint;
            
            Ctx.Deps.GameControllers.TasksController.AddTask(BuildDispatcherOfficeTask.Create(dispatcherOfficeGridPoint));
        }
        
        /// <summary>
        /// Each branch matches one task type and returns; other fulfilled tasks, such as
        /// WaitForTrainTransferTask or ReuseTrainTask, have no effect here.
        /// </summary>
        private void OnTaskFulfilled(Task task) {
            if (task is BuildDispatcherOfficeTask) {
                CreateAcceptContractTask();
                return;
            }

            if (task is AcceptContractTask) {
                // If the contract is not active when the accept task completes, a fresh regional
                // contract is generated and offered again, so this repeats until it is active.
                if (regContract.IsActive) {
                    UpdateTimeStatus(false);
                    // First throws unless a REG train exists by now; its first scheduled visit is
                    // then pinned to Aleppo's first track.
                    regTrain = Ctx.Deps.TrainRepository.Trains.First(train => train.TrainType == TrainType.REG);
                    regTrain.FirstScheduled.Platform = stationAleppo.Tracks.Values.First();
                    Ctx.Deps.GameControllers.TasksController.AddTask(DispatchTrainsOnTimeTask.Create(1, default(TimeSpan), false, 
                        "task_dispatch_first_leg", "subtask_dispatch_first_leg"));
                }
                else
                {
                    CreateAcceptContractTask();
                }
                return;
            }

            if (task is DispatchTrainsOnTimeTask) {
                // Time is stopped while the player sets up the departure sensor rule; the
                // AddDepartureSensorRouteItemTask branch restarts it.
                UpdateTimeStatus(true);
                // Here Tracks is indexed by key 1, whereas elsewhere station tracks are taken from
                // Values.
                regTrain.ScheduledVisits.Last().Platform = stationHama.Tracks[1];
                Ctx.Deps.GameControllers.TasksController.AddTask(AddDepartureSensorRouteItemTask.Create(hamaDepartureSensor,
                    stationHoms, stationHoms.Tracks.Values.Single(), "task_departure_sensor_regional_rule"));
                Ctx.Deps.GameControllers.TasksController.AddTask(CloseSensorFocusViewTask<RoutingSensorConfigurationFocusView>.Create());
                // Three tasks are queued together: the sensor rule, closing the routing sensor
                // focus view, and waiting for the train's transfer at Homs.
                Ctx.Deps.GameControllers.TasksController.AddTask(WaitForTrainTransferTask.Create(regTrain, stationHoms.Tracks.First().Value,
                    "task_wait_for_transfer_next_leg", true));
                return;
            }

            if (task is AddDepartureSensorRouteItemTask) {
                UpdateTimeStatus(false);
                return;
            }

            // RouteToStablingTrackTask is added by OnOccupiedSegmentEntered, not by this method;
            // its fulfilment queues the last three tasks.
            if (task is RouteToStablingTrackTask) {
                Ctx.Deps.GameControllers.TasksController.AddTask(WaitForIntermissionTimeTask.Create(regTrain));
                Ctx.Deps.GameControllers.TasksController.AddTask(ReuseTrainTask.Create(regTrain));
                Ctx.Deps.GameControllers.TasksController.AddTask(FinishTrainsScheduleTask.Create());
                return;
            }

            if (task is FinishTrainsScheduleTask) {
                // The dialog cannot be closed, so its button is the way out: it raises
                // LevelCompleted for the current level, returns to the save and hides the overlay.
                ModalDialogUiController.CreateStatic()
                    .WithTitle(TutorialTableReference, "tutorial_finished_dialog_title")
                    .WithButton(TutorialTableReference, "tutorial_finished_dialog_button_text", () => {
                        Ctx.Deps.EventManager.TriggerEvent(Ctx.Deps.EventManager.LevelCompleted, Ctx.Deps.LevelController.CurrentLevel);
                        GameController.ReturnBackToSave((GameController)Ctx.Deps.GameController);
                        Ctx.Deps.OverlayController.HideOverlay();
                    })
                    .IsCloseable(false).HidesOtherUIForFocus(true).Show();
                return;
            }
        }

        /// <summary>
        /// With true, time is stopped, set to zero and the speed constraint is fixed at 0; with
        /// false, it runs at the Time5 speed and the constraint is lifted.
        /// </summary>
        private void UpdateTimeStatus(bool hasToPause) {
            Ctx.Deps.GameControllers.TimeController.Stopped = hasToPause;
            if (hasToPause) {
                Ctx.Deps.GameControllers.TimeController.TimeZero();
                Ctx.Deps.GameControllers.TimeController.TimeSpeedConstraint = 0;
            }
            else
            {
                Ctx.Deps.GameControllers.TimeController.Time5();
                Ctx.Deps.GameControllers.TimeController.TimeSpeedConstraint = null;
            }
        }

        /// <summary>
        /// The office must already stand at dispatcherOfficeGridPoint, because
        /// GenerateRegionalContract finds the offered-contracts placeable by this office; so the
        /// lookup has to come before that call.
        /// </summary>
        private void CreateAcceptContractTask() {
            
            dispatcherOffice = Ctx.Deps.GameBoard.GetObject<BoardDispatcherOffice>(dispatcherOfficeGridPoint).
                OfficePlaceable.Office;
            GenerateRegionalContract();
            Ctx.Deps.GameControllers.TasksController.AddTask(AcceptContractTask.CreateForRegionalTrainsTutorial(regContract));
        }

        /// <summary>
        /// Builds a prototype train Damascus → Homs → Latakia starting at the current game time,
        /// then creates its contract directly with ACCEPTED status, and spawns trains from the
        /// timetable.
        /// </summary>
        private void GenerateAcceptedContract() {
            var trainPrototype = new TrainBuilder("123", Ctx.Deps.GameControllers.TimeController.CurrentTime)
                .WithStop(stationDamascus,  1)
                .WithTransit(TimeSpan.FromMinutes(3))
                .WithStop(stationHoms, 1, TimeSpan.FromMinutes(1))
                .WithTransit(TimeSpan.FromMinutes(1))
                .WithStop(stationLatakia, 1)
                .HavingMaxSpeed(100).HavingLocomotive().HavingPassengerCars(2).HavingLocomotive().Build();
            this.acceptedContract = Ctx.Deps.ContractController.CreateContractFromPrototype(trainPrototype,
                TrainType.COMMUTER, trainPrototype.ScheduledVisits.First().Station, ReuseMode.ARRIVE_EXIT, "101",
                true, TimeSpan.FromHours(1), 1, 1, 4000, 400, 100, null, status: ContractStatus.ACCEPTED);
            Ctx.Deps.GameControllers.TrainSpawnController.SpawnFromTimetable();
        }

        /// <summary>
        /// The contract has two legs, Aleppo to Hama with a seven-minute TimeSpan and Homs to
        /// Latakia with TimeSpan.Zero; nothing in the legs links Hama to Homs, which the later
        /// sensor rule and transfer task address.
        /// </summary>
        private void GenerateRegionalContract() {
            this.regContract = new Contract.Contract(null, stationHama, TrainType.REG, "1",
                false, TimeSpan.FromHours(1), 5,
                null, expectedAverageSpeed: 100)
            {
                PrimaryResearchAward = 0,
                SecondaryResearchAward = 1,
                DelayPenalization = 1000,
                WrongPlatformPenalization = 500
            };

            ContractLeg leg1 = new ContractLeg(null, "1/I", regContract, ReuseMode.ARRIVE_KEEP,
                new ContractedStationVisit(stationAleppo, true, false), null,
                new ContractedStationVisit(stationHama, false, false), TimeSpan.FromMinutes(7), false
            );
            // Routing is determined once the leg's stations are set and before it is added to the
            // contract; leg2 follows the same order.
            leg1.RoutingResult = Ctx.Deps.ContractController.DetermineRouting(leg1);
            leg1.PaymentPerTrainFixed = 1000;
            leg1.PaymentPerTrainBySpeed = 2000;
            this.regContract.Legs.Add(leg1);
            
            ContractLeg leg2 = new ContractLeg(null, "1/II", regContract, ReuseMode.REUSE_EXIT,
                new ContractedStationVisit(stationHoms, false, false), null,
                new ContractedStationVisit(stationLatakia, true, true), TimeSpan.Zero, false
            );
            leg2.RoutingResult = Ctx.Deps.ContractController.DetermineRouting(leg2);
            leg2.PaymentPerTrainFixed = 1000;
            leg2.PaymentPerTrainBySpeed = 2000;
            this.regContract.Legs.Add(leg2);
            (Ctx.Deps.ContractController as ContractController)?.AddContract(regContract);
            // Single throws unless exactly one offered-contracts placeable belongs to
            // dispatcherOffice, so dispatcherOffice must already be assigned.
            var officePlaceable = Ctx.Deps.PlaceableController.GetPlaceablesOfType<DispatcherOfficeOfferedContractsPlaceable>()
                .Single(placeable => placeable.Office == dispatcherOffice);
            Ctx.Deps.ContractController.Contracts.Add(regContract);
            // AddOfferedContract's result is turned into an IEnumerator and run as a coroutine on
            // the game controller, so the offer may finish over several frames.
            Ctx.Deps.GameController.StartCoroutine(officePlaceable.AddOfferedContract(regContract).AsIEnumerator());
        }
        
        public override void OnDestroy() {
            base.OnDestroy();
            
            Ctx.Deps.EventManager.TaskFulfilled -= OnTaskFulfilled;
            // The TrainPassedPoint handler is removed so it does not outlive the chapter.
            Ctx.Deps.EventManager.StopListening(Ctx.Deps.EventManager.TrainPassedPoint, OnOccupiedSegmentEntered);
        }

        public override SavedChapterState GetSavedState() {
            return null;
        }
    }
}
