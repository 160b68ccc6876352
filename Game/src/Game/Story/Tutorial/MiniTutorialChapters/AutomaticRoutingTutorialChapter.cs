/*
 * Runs an automatic-routing tutorial with one train. The train goes from Central track 2 to East
 * End track 1, is reversed there, and is routed to Central track 1. OnActivate looks up tracks by
 * station name and index, turns off auto reversing at East End, and flips switches that are set
 * along the outgoing path. It then queues three tasks in order, keeping the last as lastTask.
 * OnTaskFulfilled shows the finishing dialog once a routing task is fulfilled and the train has
 * finished its schedule.
 */
using System.Linq;
using Game.Context;
using Game.Hud;
using Game.Railroad;
using Game.Tasks;
using UnityEngine;
using static Game.Context.Ctx;


namespace Game.Story.Tutorial.MiniTutorialChapters {
    public class AutomaticRoutingTutorialChapter : Chapter {
        private Track centralTrack1;
        private Track centralTrack2;
        private Track eastEnd1Track;

        private Semaphore central2Semaphore;
        private Semaphore eastSemaphore;

        private Train.Train train;

        public override bool ShouldActivate => true;

        public AutomaticRoutingTutorialChapter() {

        }

        protected override void AfterActivationOrLoadAsActive() {
            base.AfterActivationOrLoadAsActive();
            Ctx.Deps.EventManager.TaskFulfilled += OnTaskFulfilled;
        }

        public override void OnActivate() {
            base.OnActivate();

            Level.TrainLibray.Setup(Ctx.Deps.StationRepository.GetStationMap());

            centralTrack1 = Ctx.Deps.StationRepository.GetStationByName("Central").Tracks[1];
            centralTrack2 = Ctx.Deps.StationRepository.GetStationByName("Central").Tracks[2];
            eastEnd1Track = Ctx.Deps.StationRepository.GetStationByName("East End").Tracks[1];
            // With auto reverse off at East End, reversing is left to the ReverseTrainTask queued
            // below.
            eastEnd1Track.Platform.Station.AutoReverse = false;

            // The casts throw if these endpoints are not semaphores. Track 2's EndPoints[1] starts
            // the outgoing route and East End's EndPoints[0] the return route.
            central2Semaphore = (Semaphore)centralTrack2.EndPoints[1];
            eastSemaphore = (Semaphore)eastEnd1Track.EndPoints[0];

            // Turn the switches on the path away from the route
            Path path = Ctx.Deps.Interlocking.GetPathFrom(central2Semaphore, eastEnd1Track, false, false);
            // Each index i is checked with its neighbours i-1 and i+1. For a route of 7 items, i
            // runs 1 to 4, so items 5 and 6 are never treated as switches.
            for (int i = 1; i < path.Route.Count - 2; i++) {
                // A switch is flipped only when it currently leads from the previous track to the
                // next one in the path.
                if (path.Route[i] is Switch switchItem &&
                path.Route[i - 1] is Track fromTrack &&
                    path.Route[i + 1] is Track toTrack &&
                    switchItem.GetNextInPath(fromTrack) == toTrack) {
                    switchItem.ChangeConnectionForward();
                }
            }

            // Single throws unless exactly one train exists.
            train = Ctx.Deps.TrainRepository.Trains.Single();

            // Task order is route out, reverse at East End, route back; lastTask is the return
            // routing task.
            Ctx.Deps.GameControllers.TasksController.AddTask(LearnAutomaticRoutingTask.Create(train, eastEnd1Track, central2Semaphore));
            Ctx.Deps.GameControllers.TasksController.AddTask(ReverseTrainTask.Create(train, eastSemaphore, false));
            lastTask = Ctx.Deps.GameControllers.TasksController.AddTask(LearnAutomaticRoutingTask.Create(train, centralTrack1, eastSemaphore));

        }

        private void OnTaskFulfilled(Task task) {
            // Both routing tasks are LearnAutomaticRoutingTask, so FinishedSchedule decides which
            // fulfilment ends the tutorial.
            if (task is LearnAutomaticRoutingTask && train.FinishedSchedule) {
                ModalDialogUiController.CreateStatic()
                    .WithTitle(TutorialTableReference, "tutorial_finished_dialog_title")
                    .WithButton(TutorialTableReference, "tutorial_finished_dialog_button_text", () => {
                        Ctx.Deps.EventManager.TriggerEvent(Ctx.Deps.EventManager.LevelCompleted, Ctx.Deps.LevelController.CurrentLevel);
                        GameController.ReturnBackToSave((GameController)Ctx.Deps.GameController);
                        Ctx.Deps.OverlayController.HideOverlay();
                    }, "")
                    .IsCloseable(false)
                    .HidesOtherUIForFocus(true)
                    .Show();
            }
        }

        public override void OnDestroy() {
            base.OnDestroy();
            Ctx.Deps.EventManager.TaskFulfilled -= OnTaskFulfilled;
        }

        /// <summary>
        /// Returning null means no progress of this chapter is saved.
        /// </summary>
        public override SavedChapterState GetSavedState() {
            return null;
        }
    }
}
