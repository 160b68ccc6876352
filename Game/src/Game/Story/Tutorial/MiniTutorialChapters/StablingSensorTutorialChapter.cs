/*
 * Runs a scripted stabling sensor tutorial. On activation it unlocks shunting commands, prepares
 * stations, signals and tracks, allows only one sensor at one grid point, creates and accepts a
 * two-leg regional contract, and queues the first two tasks. OnTaskFulfilled then drives the rest
 * as tasks complete: it pauses time when the train reaches Hama, queues the command tasks once the
 * sensor exists, re-queues them after a failure, resumes time when the sensor view closes, and
 * shows a closing dialog when the schedule finishes. No saved state is produced.
 */
using System.Linq;
using Game.Board;
using Game.Building;
using Game.Building.StablingSensor;
using Game.Building.StablingSensor.FocusView;
using Game.Context;
using Game.Contract;
using Game.Hud;
using Game.Narrations;
using Game.Railroad;
using Game.Shunting;
using Game.Shunting.GoToPlatform;
using Game.Shunting.GoToShuntingGroup;
using Game.Shunting.GoToSignal;
using Game.Shunting.Reuse;
using Game.Shunting.Reverse;
using Game.Story.Triggers;
using Game.Tasks;
using Game.Train;
using UnityEngine;

namespace Game.Story.Tutorial.MiniTutorialChapters
{
    public class StablingSensorTutorialChapter : Chapter
    {
        /// <summary>
        /// These are board grid coordinates: the signal points are read as BoardSemaphore objects
        /// in OnActivate, and the sensor point is the only place the construction constraint
        /// accepts.
        /// </summary>
        private readonly Vector2 stablingTrackWestSignalGridPoint = new Vector2(20, 9);
        private readonly Vector2 stablingSensorGridPoint = new Vector2(18, 12);
        private readonly Vector2 homsEastSignalGridPoint = new Vector2(21, 12);

        private Station stationAleppo;
        private Station stationHama;
        private Station stationHoms;
        private Station stationDamascus;
        private Station stationLatakia;
        private Semaphore stablingTrackWestAutoSignal;
        private Semaphore stationHomsEastAutoSignal;
        private global::Game.Contract.Contract acceptedContract;
        private global::Game.Building.StablingSensor.StablingSensor stablingSensor;
        private global::Game.Train.Train regTrain;

        public override bool ShouldActivate => true;

        protected override void AfterActivationOrLoadAsActive() {
            base.AfterActivationOrLoadAsActive();
            Ctx.Deps.EventManager.TaskFulfilled += OnTaskFulfilled;
        }

        public override void OnActivate() {
            base.OnActivate();

            //Allow starting the level without the punch in ticket
            Ctx.Deps.ResearchController.CompleteResearch(ResearchController.Research.ShuntingCommands, false);

            //Find required stations
            stationAleppo = Ctx.Deps.StationRepository.GetStationByName("Aleppo");
            // The lookups are used below without null checks, so all five station names must exist
            // on the board.
            stationHama = Ctx.Deps.StationRepository.GetStationByName("Hama");
            stationHoms = Ctx.Deps.StationRepository.GetStationByName("Homs");
            stationDamascus = Ctx.Deps.StationRepository.GetStationByName("Damascus");
            stationLatakia = Ctx.Deps.StationRepository.GetStationByName("Latakia");

            //Allow stations 
            stationAleppo.AutoAccept = true;
            stationDamascus.AutoAccept = true;

            //Get autmatic signals on desired tracks
            stablingTrackWestAutoSignal = Ctx.Deps.GameBoard.GetObject<BoardSemaphore>(stablingTrackWestSignalGridPoint).Semaphore;
            stationHomsEastAutoSignal = Ctx.Deps.GameBoard.GetObject<BoardSemaphore>(homsEastSignalGridPoint).Semaphore;

            //Buy all tracks
            Ctx.Deps.StationRepository.GetStations().SelectMany(s => s.Tracks.Values).ForEach(t => Ctx.Deps.GameControllers.BuyController.BuyNode(t, false));

            //Allow building stabling sensor at selected place
            Ctx.Deps.ConstructionController.BuildingConstraint = (gridPoint, constructionWorker, constructionAction) => {
                // All other construction is refused. For example, a StablingSensorBuilder building
                // at (18, 12) gets true; the same builder at (18, 13), or with a non-build action,
                // gets false; any other worker always gets false.
                return constructionWorker is StablingSensorBuilder && constructionAction.ActionType == ConstructionAction.Type.Build ? gridPoint == stablingSensorGridPoint : false;
            };

            // This must come before the next line, because it sets regTrain, which the wait task
            // receives.
            GenerateRegionalContract();

            // The wait task watches the first track of Hama, the first leg's destination.
            Ctx.Deps.GameControllers.TasksController.AddTask(WaitForTrainTransferTask.Create(regTrain, stationHama.Tracks.First().Value, "task_wait_for_train_arrival_at_hama"));
            Ctx.Deps.GameControllers.TasksController.AddTask(BuildStablingSensorTask.Create(stablingSensorGridPoint));
        }

        private void OnTaskFulfilled(Task task) {
            if (task is WaitForTrainTransferTask) {
                // Time stays stopped from here until the sensor configuration view is closed.
                Ctx.Deps.GameControllers.TimeController.Stopped = true;
            } else if (task is BuildStablingSensorTask) {
                // Single throws unless Homs has exactly one track and exactly one stabling sensor
                // among that platform's accessories.
                stablingSensor = stationHoms.Tracks.Single().Value.Platform.BelongsTo.TrackAccessories.OfType<global::Game.Building.StablingSensor.StablingSensor>().Single();

                // EndPoints[1] is converted with as, so an endpoint that is not a Semaphore
                // arrives as null.
                Ctx.Deps.GameControllers.TasksController.AddTask(OpenStablingSensorCommandsViewTask.Create(stablingSensor, stablingSensor.BelongsTo.Connection.EndPoints[1] as Semaphore));
                AddCommandsTasks();
            } else if (task.Failed) {
                Ctx.Deps.GameControllers.TasksController.Clear();
                Ctx.Deps.GameControllers.TasksController.AddTask(ClearStablingSensorCommandsTask.Create(stablingSensor));
                AddCommandsTasks();
            } else if (task is CloseSensorFocusViewTask<StablingSensorConfigurationFocusView>) {
                Ctx.Deps.GameControllers.TimeController.Stopped = false;
            } else if (task is FinishTrainsScheduleTask) {
                // The dialog cannot be closed, so its one button is the only way on. The button
                // raises LevelCompleted for the current level, returns to the save and hides the
                // overlay, in that order.
                ModalDialogUiController.CreateStatic()
                    .WithTitle(TutorialTableReference, "tutorial_finished_dialog_title")
                    .WithButton(TutorialTableReference, "tutorial_finished_dialog_button_text", () => {
                        Ctx.Deps.EventManager.TriggerEvent(Ctx.Deps.EventManager.LevelCompleted, Ctx.Deps.LevelController.CurrentLevel);
                        GameController.ReturnBackToSave((GameController)Ctx.Deps.GameController);
                        Ctx.Deps.OverlayController.HideOverlay();
                    })
                    .IsCloseable(false)
                    .HidesOtherUIForFocus(true)
                    .Show();
            }
        }

        /// <summary>
        /// Queues five command tasks with indexes 0 to 4: go to the Homs east signal, go to
        /// shunting group B, reverse, reuse after five minutes, and go to platform. Closing the
        /// sensor view and finishing the schedule follow. Only the reuse task passes
        /// checkByTypeOnly as true.
        /// </summary>
        private void AddCommandsTasks() {
            Ctx.Deps.GameControllers.TasksController.AddTask(
                AddStablingSensorCommandTask<GoToSignalShuntingCommand>.Create(
                    stablingSensor,
                    new GoToSignalShuntingCommand(stationHomsEastAutoSignal),
                    0,
                    checkByTypeOnly: false,
                    "task_add_stabling_sensor_command1",
                    subtaskLsKey: "subtask_add_go_to_signal_command"));

            Ctx.Deps.GameControllers.TasksController.AddTask(
                AddStablingSensorCommandTask<GoToShuntingGroupShuntingCommand>.Create(
                    stablingSensor,
                    new GoToShuntingGroupShuntingCommand("B"),
                    1,
                    checkByTypeOnly: false,
                    "task_add_stabling_sensor_command2",
                    subtaskLsKey: "subtask_add_stabling_sensor_command1"));

            Ctx.Deps.GameControllers.TasksController.AddTask(
                AddStablingSensorCommandTask<ReverseShuntingCommand>.Create(
                    stablingSensor,
                    new ReverseShuntingCommand(),
                    2,
                    checkByTypeOnly: false,
                    "task_add_command2",
                    subtaskLsKey: "subtask_add_reverse_command"));

            Ctx.Deps.GameControllers.TasksController.AddTask(
                AddStablingSensorCommandTask<ReuseShuntingCommand>.Create(
                    stablingSensor,
                    new ReuseShuntingCommand(System.TimeSpan.FromMinutes(5)),
                    3,
                    checkByTypeOnly: true,
                    "task_add_command3",
                    subtaskLsKey: "subtask_add_reuse_train_command"));

            Ctx.Deps.GameControllers.TasksController.AddTask(
                AddStablingSensorCommandTask<GoToPlatformShuntingCommand>.Create(
                    stablingSensor,
                    new GoToPlatformShuntingCommand(),
                    4,
                    checkByTypeOnly: false,
                    "task_add_command4",
                    subtaskLsKey: "subtask_add_go_to_platform_command"));

            Ctx.Deps.GameControllers.TasksController.AddTask(CloseSensorFocusViewTask<StablingSensorConfigurationFocusView>.Create());
            Ctx.Deps.GameControllers.TasksController.AddTask(FinishTrainsScheduleTask.Create());
        }

        private void GenerateRegionalContract() {
            // Regional contract to Hama with research awards of 0 and 1, a delay penalty of 1000
            // and a wrong-platform penalty of 500.
            var contract = new global::Game.Contract.Contract((string)null, stationHama, TrainType.REG, "1", false, System.TimeSpan.FromHours(1), 5, null, 100) {
                    PrimaryResearchAward = 0,
                    SecondaryResearchAward = 1,

                    DelayPenalization = 1000,
                    WrongPlatformPenalization = 500
                };

            // The first leg, 1/I, runs from Aleppo to Hama in ARRIVE_KEEP mode with a seven-minute
            // time span.
            var leg1 = new ContractLeg(null,
                "1/I",
                contract,
                ReuseMode.ARRIVE_KEEP,
                new ContractedStationVisit(stationAleppo, true, false),
                null,
                new ContractedStationVisit(stationHama, false, true),
                new System.TimeSpan(0, 7, 0),
                false);

            // Each leg gets its routing before it is added, and both schedules are recalculated
            // only after both legs are in the contract.
            leg1.RoutingResult = Ctx.Deps.ContractController.DetermineRouting(leg1);
            leg1.PaymentPerTrainFixed = 1000;
            leg1.PaymentPerTrainBySpeed = 2000;

            contract.Legs.Add(leg1);

            // The second leg, 1/II, runs from Homs to Latakia in REUSE_EXIT mode with a zero time
            // span.
            var leg2 = new ContractLeg(null,
                "1/II",
                contract,
                ReuseMode.REUSE_EXIT,
                new ContractedStationVisit(stationHoms, false, false),
                null,
                new ContractedStationVisit(stationLatakia, true, true),
                System.TimeSpan.Zero,
                false);

            leg2.RoutingResult = Ctx.Deps.ContractController.DetermineRouting(leg2);
            leg2.PaymentPerTrainFixed = 1000;
            leg2.PaymentPerTrainBySpeed = 2000;

            contract.Legs.Add(leg2);

            Ctx.Deps.ContractController.RecalculateSchedule(leg1);
            Ctx.Deps.ContractController.RecalculateSchedule(leg2);

            (Ctx.Deps.ContractController as ContractController)?.AddContract(contract);
            (Ctx.Deps.ContractController as ContractController)?.AcceptContract(contract);

            // First throws if the repository holds no REG train at this point.
            regTrain = Ctx.Deps.TrainRepository.Trains.First(train => train.TrainType == TrainType.REG);

            // Pins the first scheduled stop to Aleppo's only track; Single throws if Aleppo has
            // more than one track.
            regTrain.FirstScheduled.Platform = stationAleppo.Tracks.Values.Single();
            regTrain.NoBrakingPenalization = true;

            // The follow-on train gets the single tracks of Homs and Latakia; each Single needs
            // exactly one matching visit and exactly one track.
            regTrain.NextLegTrain.ScheduledVisits.Single(visit => visit.Station == stationHoms).Platform = stationHoms.Tracks.Values.Single();
            regTrain.NextLegTrain.ScheduledVisits.Single(visit => visit.Station == stationLatakia).Platform = stationLatakia.Tracks.Values.Single();
            regTrain.NextLegTrain.NoBrakingPenalization = true;
        }

        public override void OnDestroy() {
            base.OnDestroy();
            // Undoes the subscription made in AfterActivationOrLoadAsActive.
            Ctx.Deps.EventManager.TaskFulfilled -= OnTaskFulfilled;
        }

        /// <summary>
        /// Returns null rather than a state object, so none of the fields above are copied into
        /// one.
        /// </summary>
        public override SavedChapterState GetSavedState() {
            return null;
        }
    }
}
