/*
 * Runs a tutorial chapter in which the player builds a perpetual circuit on one signal and then
 * creates a route from it to a station platform. OnActivate stops time, unlocks the research, buys
 * station tracks and caches the signal, platform and station. It then allows building only at that
 * signal and queues the build task. OnTaskFulfilled, attached in AfterActivationOrLoadAsActive and
 * detached in OnDestroy, queues the route and watch tasks after the build. It shows the completion
 * dialog when the watch task is fulfilled.
 */
using System.Linq;
using Game.Board;
using Game.Building;
using Game.Building.PerpetualCircuit;
using Game.Context;
using Game.Hud;
using Game.Level;
using Game.Railroad;
using Game.Tasks;
using Game.Train;
using UnityEngine;

namespace Game.Story.Tutorial.MiniTutorialChapters
{
    public class PerpetualCircuitTutorialChapter : Chapter
    {
        // Assets
        private readonly Vector2 autoSignalGridPoint = new Vector2(9, 14);

        // Blackboard
        private Semaphore autoSignal;
        private Track railRoutePlatform;
        private Station railRouteStation;

        public override bool ShouldActivate => true;

        protected override void AfterActivationOrLoadAsActive()
        {
            base.AfterActivationOrLoadAsActive();
            Ctx.Deps.EventManager.TaskFulfilled += OnTaskFulfilled;
        }

        public override void OnActivate()
        {
            base.OnActivate();

            // Setup game controller
            Ctx.Deps.GameControllers.TimeController.Stopped = true;
            Ctx.Deps.GameControllers.TimeController.TimeZero();
            Ctx.Deps.GameControllers.TimeController.TimeSpeedConstraint = 0;

            // Setup game mechanics
            Ctx.Deps.ResearchController.CompleteResearch(ResearchController.Research.PerpetualCircuit);

            // Setup game repositories
            TrainLibray.Setup(Ctx.Deps.StationRepository.GetStationMap());

            // Setup blackboard
            autoSignal = Ctx.Deps.GameBoard.GetObject<BoardSemaphore>(autoSignalGridPoint).Semaphore;
            railRouteStation = Ctx.Deps.StationRepository.GetStationByName("Rail Route <3");
            // The platform at (16, 14) is the route target passed to CreatePerpetualRouteTask.
            railRoutePlatform = Ctx.Deps.GameBoard.GetObject<BoardTrack>(new Vector2(16, 14)).Track;
            // Buys every track of every station, so the perpetual route reaches bought platforms.
            Ctx.Deps.StationRepository.GetStations().SelectMany(s => s.Tracks.Values)
                .ForEach(t => Ctx.Deps.GameControllers.BuyController.BuyNode(t));

            // Setup gestures
            Ctx.Deps.ConstructionController.BuildingConstraint = (gridPoint, constructionWorker, constructionAction) =>
            {
                if (!(gridPoint == autoSignalGridPoint || gridPoint == autoSignalGridPoint)) return false;
                if (!(constructionWorker is PerpetualCircuitBuilder)) return false;
                if (!(constructionAction.ActionType == ConstructionAction.Type.Build)) return false;
                return true;
            };

            // Setup tasks
            Ctx.Deps.GameControllers.TasksController.AddTask(BuildPerpetualCircuitTask.Create(autoSignalGridPoint));
        }

        private void OnTaskFulfilled(Tasks.Task task)
        {
            // The route and watch tasks are queued only after the build is fulfilled, and the
            // route task takes the cached signal.
            if (task is BuildPerpetualCircuitTask)
            {
                // Create the rest of the tasks
                Ctx.Deps.GameControllers.TasksController.AddTask(CreatePerpetualRouteTask
                    .Create(autoSignal, railRoutePlatform));
                // Stored in lastTask. It watches with stop reason Station at the cached station,
                // and its fulfilment ends the level through the branch below.
                lastTask = Ctx.Deps.GameControllers.TasksController.AddTask(WatchSensorWorkingTask.Create(3,
                    StopReason.Station, new System.Collections.Generic.List<Station> { railRouteStation }));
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

        public override void OnDestroy()
        {
            base.OnDestroy();
            Ctx.Deps.EventManager.TaskFulfilled -= OnTaskFulfilled;
        }

        public override SavedChapterState GetSavedState()
        {
            // Returns null, so nothing chapter-specific is saved.
            return null;
        }
    }
}
