/*
 * Runs a tutorial chapter in which the player builds a departure sensor on the South Bridge track,
 * makes the signal next to it automatic and sets the sensor's routes. OnActivate stops time,
 * unlocks the research, buys the station tracks and caches stations, tracks and a signal from
 * fixed grid points. It then restricts building to the sensor and queues the first task.
 * OnTaskFulfilled is attached in AfterActivationOrLoadAsActive and removed in OnDestroy. It swaps
 * the building constraint and queues the remaining tasks after the sensor build, and opens the
 * completion dialog after the watch task.
 */
using System.Linq;
using Game.Board;
using Game.Board.Sensor;
using Game.Building;
using Game.Building.RoutingSensor.FocusView;
using Game.Building.Sensor;
using Game.Building.Signal;
using Game.Context;
using Game.Hud;
using Game.Level;
using Game.Railroad;
using Game.Railroad.Sensor;
using Game.Tasks;
using Game.Train;
using UnityEngine;

namespace Game.Story.Tutorial.MiniTutorialChapters
{
    public class DepartureSensorTutorialChapter : Chapter
    {
        // Assets
        private readonly Vector2 departureSensorGridPoint = new Vector2(2.5f, 5f);

        // Blackboard
        private Semaphore sensorSignal;
        private Semaphore southBridgeSignal;
        private Station westEndStation;
        private Station centralStation;
        private Station southBridgeStation;
        private Track westEndTrack;
        private Track centralTrack;
        private Track othersTrack;
        private Track southBridgeTrack;
        /// <summary>
        /// Null until the build task is fulfilled, because the sensor does not exist before then.
        /// Both route item tasks and the others-track task take this instance.
        /// </summary>
        private DepartureSensor departureSensor;

        public override bool ShouldActivate => true;

        protected override void AfterActivationOrLoadAsActive()
        {
            base.AfterActivationOrLoadAsActive();
            // Pairs with the unsubscribe in OnDestroy. Without this line, fulfilled tasks would
            // never advance the chapter past the first build.
            Ctx.Deps.EventManager.TaskFulfilled += OnTaskFulfilled;
        }

        public override void OnActivate()
        {
            base.OnActivate();

            // Setup game controller
            Ctx.Deps.GameControllers.TimeController.Stopped = true;
            Ctx.Deps.GameControllers.TimeController.TimeZero();
            Ctx.Deps.GameControllers.TimeController.TimeSpeedConstraint = 0;

            // Setup game repositories
            TrainLibray.Setup(Ctx.Deps.StationRepository.GetStationMap());

            // Setup game mechanics
            Ctx.Deps.ResearchController.GetResearchItem(ResearchController.Research.DepartureSensor);
            // Both research items are completed before any task appears, so the sensor builder and
            // automatic routing are already unlocked.
            Ctx.Deps.ResearchController.CompleteResearch(ResearchController.Research.DepartureSensor);
            Ctx.Deps.ResearchController.CompleteResearch(ResearchController.Research.AutomaticRouting);

            // Setup blackboard
            southBridgeStation = Ctx.Deps.StationRepository.GetStationByName("South Bridge");
            westEndStation = Ctx.Deps.StationRepository.GetStationByName("West End");
            centralStation = Ctx.Deps.StationRepository.GetStationByName("Central");
            // Tracks and the signal come from fixed grid points on this level's board. West End
            // and Central become route item targets, Others is used for the others setting, and
            // the signal at (5, 5) is the one the second constraint allows.
            westEndTrack = Ctx.Deps.GameBoard.GetObject<BoardTrack>(new Vector2(11, 11)).Track;
            centralTrack = Ctx.Deps.GameBoard.GetObject<BoardTrack>(new Vector2(13, 11)).Track;
            othersTrack = Ctx.Deps.GameBoard.GetObject<BoardTrack>(new Vector2(15, 5)).Track;
            southBridgeTrack = Ctx.Deps.GameBoard.GetObject<BoardTrack>(new Vector2(3, 5)).Track;
            southBridgeSignal = Ctx.Deps.GameBoard.GetObject<BoardSemaphore>(new Vector2(5, 5)).Semaphore;
            // Buys every track of every station, so the routes never reach unbought platforms.
            Ctx.Deps.StationRepository.GetStations().SelectMany(s => s.Tracks.Values)
                .ForEach(t => Ctx.Deps.GameControllers.BuyController.BuyNode(t));

            // Setup gestures
            Ctx.Deps.ConstructionController.BuildingConstraint = (gridPoint, constructionWorker, constructionAction) =>
            {
                if (!(constructionWorker is DepartureSensorBuilder)) return false;
                if (!(constructionAction.ActionType == ConstructionAction.Type.Build)) return false;
                return Ctx.Deps.GameBoard.GetObjects<BoardTrack>(gridPoint).Contains(southBridgeTrack.BoardTrack);
            };

            // Setup tasks
            Ctx.Deps.GameControllers.TasksController.AddTask(BuildDepartureSensorTask.Create(departureSensorGridPoint));
        }

        private void OnTaskFulfilled(Tasks.Task task)
        {
            if (task is BuildDepartureSensorTask)
            {
                // Set construction constraint
                Ctx.Deps.ConstructionController.BuildingConstraint = (gridPoint, constructionWorker, constructionAction) =>
                {
                    if (!(constructionWorker is AutoSignalBuilder)) return false;
                    if (!(constructionAction.ActionType == ConstructionAction.Type.NextType)) return false;
                    return Equals(gridPoint, southBridgeSignal.GridPoint);
                };

                // Get the departure sensor
                departureSensor =
                    (DepartureSensor)Ctx.Deps.GameBoard.GetObject<BoardAutoSignalSensor>(departureSensorGridPoint)
                        .AutoSignalSensor;

                // Create the rest of the tasks
                CreateTheRestOfTheTasks();
            }
            else if (task is WatchSensorWorkingTask)
            {
                // Level completed, alert user
                ModalDialogUiController.CreateStatic()
                    .WithTitle(TutorialTableReference, "tutorial_finished_dialog_title")
                    .WithButton(TutorialTableReference, "tutorial_finished_dialog_button_text", () =>
                    {
                        Ctx.Deps.EventManager.TriggerEvent(Ctx.Deps.EventManager.LevelCompleted,
                            Ctx.Deps.LevelController.CurrentLevel);
                        GameController.ReturnBackToSave((GameController)Ctx.Deps.GameController);
                        Ctx.Deps.OverlayController.HideOverlay();
                    }).IsCloseable(false)
                    .HidesOtherUIForFocus(true)
                    .Show();
            }
        }

        /// <summary>
        /// Queues the tasks in the order the player does them: make the (5, 5) signal automatic,
        /// add the West End and then the Central route item, set the others track, close the
        /// routing focus view, and watch the sensor work.
        /// </summary>
        private void CreateTheRestOfTheTasks()
        {
            Ctx.Deps.GameControllers.TasksController
                .AddTask(BuildAutoSignalTask.Create(new Vector2(5, 5)));
            Ctx.Deps.GameControllers.TasksController.AddTask(
                AddDepartureSensorRouteItemTask.Create(departureSensor, westEndStation, westEndTrack,
                    "task_add_departure_sensor_route_item"));
            Ctx.Deps.GameControllers.TasksController.AddTask(
                AddDepartureSensorRouteItemTask.Create(departureSensor, centralStation, centralTrack,
                    "task_add_departure_sensor_route_item"));
            Ctx.Deps.GameControllers.TasksController
                .AddTask(ConfigureDepartureSensorOthersToTask.Create(departureSensor, othersTrack));
            Ctx.Deps.GameControllers.TasksController
                .AddTask(CloseSensorFocusViewTask<RoutingSensorConfigurationFocusView>.Create());
            // This watch task is kept in lastTask, and its fulfilment opens the completion dialog.
            lastTask = Ctx.Deps.GameControllers.TasksController.AddTask(WatchSensorWorkingTask.Create(3,
                StopReason.Semaphore, new System.Collections.Generic.List<Station> { southBridgeStation }));
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            Ctx.Deps.EventManager.TaskFulfilled -= OnTaskFulfilled;
        }

        /// <summary>
        /// Returns null, so the chapter supplies no state of its own for saving.
        /// </summary>
        public override SavedChapterState GetSavedState()
        {
            return null;
        }
    }
}
