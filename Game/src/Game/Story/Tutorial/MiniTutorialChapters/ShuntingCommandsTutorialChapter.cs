/*
 * Runs a tutorial step in which the player builds shunting circuits and queues shunting commands
 * on a regional train. Activation buys every station track and limits construction to shunting
 * circuits at four fixed grid points. It then creates and accepts a two-leg regional contract and
 * waits for that contract's train to reach Homs. OnTaskFulfilled drives the rest: the arrival
 * unlocks the circuit and command tasks, a failed task clears and restarts the command tasks, and
 * finishing the schedule shows the closing dialog. A second, commuter contract is created once,
 * when a train passes the first end point of the Homs track.
 */
using System;
using System.Linq;
using Game.Board;
using Game.Building;
using Game.Building.ShuntingCircuit;
using Game.Context;
using Game.Contract;
using Game.Hud;
using Game.Railroad;
using Game.Schedule;
using Game.Shunting;
using Game.Shunting.GoToPlatform;
using Game.Shunting.GoToSignal;
using Game.Shunting.Reuse;
using Game.Shunting.Reverse;
using Game.Tasks;
using Game.Time;
using Game.Train;
using UnityEngine;

namespace Game.Story.Tutorial.MiniTutorialChapters
{
    public class ShuntingCommandsTutorialChapter : Chapter
    {
        /// <summary>
        /// Board grid points of the signals this chapter reads or lets the player build on. The
        /// same values feed the board lookups, the construction constraint and the circuit task, so
        /// all of them must match the level layout.
        /// </summary>
        private readonly Vector2 homsEastSignalGridPoint = new Vector2(21, 12);
        private readonly Vector2 homsWestSignalGridPoint = new Vector2(16, 12);
        private readonly Vector2 stablingTrackEastSignalGridPoint = new Vector2(23, 10);
        private readonly Vector2 stablingTrackWestSignalGridPoint = new Vector2(20, 9);

        private Station stationAleppo;
        private Station stationHama;
        private Station stationHoms;
        private Station stationDamascus;
        private Station stationLatakia;
        /// <summary>
        /// These semaphores are resolved from the board in OnActivate; of the three, only the west
        /// stabling signal is used afterwards, as the target of the first queued command.
        /// </summary>
        private Semaphore stationHomsEastAutoSignal;
        private Semaphore stablingTrackEastAutoSignal;
        private Semaphore stablingTrackWestAutoSignal;

        public override bool ShouldActivate => true;

        /// <summary>
        /// Stays null until the commuter contract is created, and OnOccupiedSegmentEntered uses it
        /// as a once-only guard.
        /// </summary>
        private Contract.Contract acceptedContract;
        /// <summary>
        /// The regional train, looked up after the regional contract is accepted; every command
        /// task targets it.
        /// </summary>
        private Train.Train regTrain;

        /// <summary>
        /// Both handlers are subscribed here, and OnDestroy removes the same two, so the pairs must
        /// be kept in step.
        /// </summary>
        protected override void AfterActivationOrLoadAsActive()
        {
            base.AfterActivationOrLoadAsActive();
            Ctx.Deps.EventManager.TaskFulfilled += OnTaskFulfilled;
            Ctx.Deps.EventManager.StartListening(
                Ctx.Deps.EventManager.TrainPassedPoint, OnOccupiedSegmentEntered);
        }

        private void OnOccupiedSegmentEntered(object[] args)
        {
            var node = args[1] as Node;

            // Once a contract exists, every later pass is ignored, so the commuter contract is
            // created at most once.
            if (acceptedContract != null)
            {
                return;
            }

            // Single() expects Homs to have exactly one track and throws otherwise; only that
            // track's first end point triggers the contract.
            if (node == stationHoms.Tracks.Values.Single().EndPoints[0])
            {
                GenerateAcceptedContract();
            }
        }

        public override void OnActivate()
        {
            base.OnActivate();

            Ctx.Deps.ResearchController.CompleteResearch(ResearchController.Research.ShuntingCommands, true);

            stationAleppo = Ctx.Deps.StationRepository.GetStationByName("Aleppo");
            stationHama = Ctx.Deps.StationRepository.GetStationByName("Hama");
            stationHoms = Ctx.Deps.StationRepository.GetStationByName("Homs");
            stationDamascus = Ctx.Deps.StationRepository.GetStationByName("Damascus");
            stationLatakia = Ctx.Deps.StationRepository.GetStationByName("Latakia");

            stationAleppo.AutoAccept = true;
            stationDamascus.AutoAccept = true;

            stationHomsEastAutoSignal =
                Ctx.Deps.GameBoard.GetObject<BoardSemaphore>(homsEastSignalGridPoint).Semaphore;
            stablingTrackEastAutoSignal =
                Ctx.Deps.GameBoard.GetObject<BoardSemaphore>(stablingTrackEastSignalGridPoint).Semaphore;
            stablingTrackWestAutoSignal =
                Ctx.Deps.GameBoard.GetObject<BoardSemaphore>(stablingTrackWestSignalGridPoint).Semaphore;

            // Buys the node of every track at every station before any contract routing is
            // determined.
            Ctx.Deps.StationRepository.GetStations().SelectMany(s => s.Tracks.Values)
                .ForEach(t => Ctx.Deps.GameControllers.BuyController.BuyNode(t));

            // The constraint holds only for a ShuntingCircuitBuilder doing a Build action at one
            // of the four signal points. The west Homs point is allowed here, although the circuit
            // task asks for only the other three.
            Ctx.Deps.ConstructionController.BuildingConstraint = (gridPoint, constructionWorker, constructionAction) =>
                constructionWorker is ShuntingCircuitBuilder &&
                constructionAction.ActionType == ConstructionAction.Type.Build &&
                (gridPoint == homsEastSignalGridPoint ||
                 gridPoint == homsWestSignalGridPoint ||
                 gridPoint == stablingTrackEastSignalGridPoint ||
                 gridPoint == stablingTrackWestSignalGridPoint);

            // This must run before the task below, because it assigns regTrain.
            GenerateRegionalContract();

            // The first task waits for the regional train to reach the first Homs track, and its
            // fulfilment starts the rest of the chapter.
            Ctx.Deps.GameControllers.TasksController.AddTask(WaitForTrainTransferTask.Create(
                regTrain, stationHoms.Tracks.First().Value,
                "task_wait_for_train_arrival_at_homs"));
        }

        /// <summary>
        /// The branches are checked in order, so a WaitForTrainTransferTask takes the first branch
        /// whether or not it failed.
        /// </summary>
        private void OnTaskFulfilled(Task task)
        {
            if (task is WaitForTrainTransferTask)
            {
                Ctx.Deps.GameControllers.TasksController.AddTask(
                    BuildShuntingCircuitsTask.Create(
                        new()
                        {
                            homsEastSignalGridPoint,
                            stablingTrackEastSignalGridPoint,
                            stablingTrackWestSignalGridPoint
                        }));
                AddCommandsTasks();
                return;
            }

            // Any other failed task clears the task list, asks for the train's command queue to be
            // emptied and re-adds the command tasks. The circuit-building task is not added again.
            if (task.Failed)
            {
                Ctx.Deps.GameControllers.TasksController.Clear();
                Ctx.Deps.GameControllers.TasksController.AddTask(
                    ClearCommandsQueueTask.Create(regTrain));
                AddCommandsTasks();
                return;
            }

            if (task is FinishTrainsScheduleTask)
            {
                // Shows a dialog that cannot be closed; its button raises LevelCompleted for the
                // current level, returns to the save and hides the overlay.
                ModalDialogUiController.CreateStatic()
                    .WithTitle(TutorialTableReference, "tutorial_finished_dialog_title")
                    .WithButton(TutorialTableReference, "tutorial_finished_dialog_button_text",
                        () =>
                        {
                            Ctx.Deps.EventManager.TriggerEvent(Ctx.Deps.EventManager.LevelCompleted,
                                Ctx.Deps.LevelController.CurrentLevel);
                            GameController.ReturnBackToSave((GameController)Ctx.Deps.GameController);
                            Ctx.Deps.OverlayController.HideOverlay();
                        }, "")
                    .IsCloseable(false)
                    .HidesOtherUIForFocus(true)
                    .Show();
            }
        }

        /// <summary>
        /// Adds the command tasks with queue positions 0 to 3, in this order: go to the west
        /// stabling signal, reverse, reuse with a three-minute time, go to platform. The reuse step
        /// is the only one checked by type only, and the schedule-finishing task comes last.
        /// </summary>
        private void AddCommandsTasks()
        {
            Ctx.Deps.GameControllers.TasksController.AddTask(
                AddShuntingCommandTask<GoToSignalShuntingCommand>.Create(regTrain,
                    new GoToSignalShuntingCommand(stablingTrackWestAutoSignal),
                    0, checkByTypeOnly: false, "task_add_command1", "subtask_add_go_to_signal_command"));
            Ctx.Deps.GameControllers.TasksController.AddTask(
                AddShuntingCommandTask<ReverseShuntingCommand>.Create(regTrain, new ReverseShuntingCommand(),
                    1, checkByTypeOnly: false, "task_add_command2", "subtask_add_reverse_command"));
            Ctx.Deps.GameControllers.TasksController.AddTask(
                AddShuntingCommandTask<ReuseShuntingCommand>.Create(regTrain,
                    new ReuseShuntingCommand(TimeSpan.FromMinutes(3)),
                    2, checkByTypeOnly: true, "task_add_command3", "subtask_add_reuse_train_command",
                    withChangeReuseTime: true));
            Ctx.Deps.GameControllers.TasksController.AddTask(
                AddShuntingCommandTask<GoToPlatformShuntingCommand>.Create(regTrain,
                    new GoToPlatformShuntingCommand(),
                    3, checkByTypeOnly: false, "task_add_command4", "subtask_add_go_to_platform_command",
                    withCloseCommandsFocusView: true));
            Ctx.Deps.GameControllers.TasksController.AddTask(FinishTrainsScheduleTask.Create());
        }

        /// <summary>
        /// Builds a prototype train that stops at Damascus, Homs and Latakia, with transits of
        /// three and then two minutes. Its consist is a locomotive, two passenger cars and a second
        /// locomotive. The prototype becomes an accepted commuter contract that starts at its first
        /// scheduled stop, Damascus.
        /// </summary>
        private void GenerateAcceptedContract()
        {
            Train.Train trainPrototype = new TrainBuilder("123", Ctx.Deps.GameControllers.TimeController.CurrentTime)
                .WithStop(stationDamascus, 1).WithTransit(TimeSpan.FromMinutes(3)).WithStop(stationHoms, 1)
                .WithTransit(TimeSpan.FromMinutes(2)).WithStop(stationLatakia, 1)
                .HavingMaxSpeed(100).HavingLocomotive().HavingPassengerCars(2).HavingLocomotive()
                .Build();

            acceptedContract = Ctx.Deps.ContractController.CreateContractFromPrototype(trainPrototype,
                TrainType.COMMUTER, trainPrototype.ScheduledVisits.First().Station, ReuseMode.ARRIVE_EXIT, "101",
                stopsAtEveryStation: true, period: TimeSpan.FromHours(1),
                mandatoryCount: 1, maxCount: 1, paymentPerTrain: 4000, delayPenalization: 400,
                wrongPlatformPenalization: 100, expectedAverageSpeed: null, primaryResearchPoints: 1,
                secondaryResearchPoints: 0, status: ContractStatus.ACCEPTED);

            Ctx.Deps.GameControllers.TrainSpawnController.SpawnFromTimetable();
        }

        /// <summary>
        /// Builds the regional contract from two legs, Aleppo to Hama and Homs to Latakia. Each
        /// leg's routing is set before both schedules are recalculated. The contract is then added
        /// and accepted, and its train is picked and given platforms.
        /// </summary>
        private void GenerateRegionalContract()
        {
            Contract.Contract contract = new Contract.Contract(null, stationHama, TrainType.REG, "1",
                false, TimeSpan.FromHours(1), 5, null, 100)
            {
                PrimaryResearchAward = 0,
                SecondaryResearchAward = 1,
                DelayPenalization = 1000,
                WrongPlatformPenalization = 500
            };
            ContractLeg leg1 =
                new ContractLeg(null, "1/I", contract, ReuseMode.ARRIVE_KEEP,
                    new ContractedStationVisit(stationAleppo, true, false),
                    null,
                    new ContractedStationVisit(stationHama, false, true), TimeSpan.FromMinutes(7));
            leg1.RoutingResult = Ctx.Deps.ContractController.DetermineRouting(leg1);
            leg1.PaymentPerTrainFixed = 1000;
            leg1.PaymentPerTrainBySpeed = 2000;
            contract.Legs.Add(leg1);
            ContractLeg leg2 =
                new ContractLeg(null, "1/II", contract, ReuseMode.REUSE_EXIT,
                    new ContractedStationVisit(stationHoms, false, false),
                    null,
                    new ContractedStationVisit(stationLatakia, true, true), TimeSpan.Zero);
            leg2.RoutingResult = Ctx.Deps.ContractController.DetermineRouting(leg2);
            leg2.PaymentPerTrainFixed = 1000;
            leg2.PaymentPerTrainBySpeed = 2000;
            contract.Legs.Add(leg2);

            // Schedules are recalculated only after both legs have routing and are in
            // contract.Legs.
            Ctx.Deps.ContractController.RecalculateSchedule(leg1);
            Ctx.Deps.ContractController.RecalculateSchedule(leg2);
            (Ctx.Deps.ContractController as ContractController)?.AddContract(contract);
            (Ctx.Deps.ContractController as ContractController)?.AcceptContract(contract);
            // The train is looked up after acceptance, and First() throws if no REG train is in
            // the repository.
            regTrain = Ctx.Deps.TrainRepository.Trains.First(train => train.TrainType == TrainType.REG);

            // Pins each visit to the single track of its station: Aleppo for the first scheduled
            // visit, and Homs and Latakia on the follow-on leg's train. Each Single() throws if a
            // station has more than one track or more than one matching visit.
            regTrain.FirstScheduled.Platform =
                stationAleppo.Tracks.Values.Single();
            regTrain.NextLegTrain.ScheduledVisits.Single(visit => visit.Station == stationHoms).Platform =
                stationHoms.Tracks.Values.Single();
            regTrain.NextLegTrain.ScheduledVisits.Single(visit => visit.Station == stationLatakia).Platform =
                stationLatakia.Tracks.Values.Single();
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            Ctx.Deps.EventManager.TaskFulfilled -= OnTaskFulfilled;
            Ctx.Deps.EventManager.StopListening(
                Ctx.Deps.EventManager.TrainPassedPoint, OnOccupiedSegmentEntered);
        }

        public override SavedChapterState GetSavedState()
        {
            return null;
        }
    }
}
