/*
 * Runs an arrival-sensor tutorial in three steps: build the sensor, configure it, then watch it
 * work. Each step's task is added only after the previous one is fulfilled. OnActivate stops time
 * and reads the signals, stations and track it needs from fixed board points and station names. It
 * also buys every station track and restricts construction to a single action. OnTaskFulfilled is
 * subscribed after activation and removed in OnDestroy; it chains the remaining tasks and ends
 * with a non-closeable dialog that completes the level. GetSavedState returns null, so no chapter
 * state is saved.
 */
using System.Collections.Generic;
using System.Linq;
using Game.Board;
using Game.Board.Sensor;
using Game.Building;
using Game.Building.Sensor;
using Game.Context;
using Game.FocusViews.ArrivalSensor;
using Game.Hud;
using Game.Level;
using Game.Railroad;
using Game.Railroad.Sensor;
using Game.Story;
using Game.Tasks;
using Game.Train;
using UnityEngine;
using static Game.Context.Ctx;


namespace Game.Story.Tutorial.MiniTutorialChapters {
    public class ArrivalSensorTutorialChapter : Chapter {
        /// <summary>
        /// The only grid point the construction constraint accepts, and the point OnTaskFulfilled
        /// later reads the built sensor from.
        /// </summary>
        private readonly Vector2 arrivalSensorGridPoint = new Vector2(6, 4);

        private Semaphore sensorSignal;
        private Semaphore platformSignal;
        private Station westEndStation;
        private Station sensorStation;
        private Track westEndTrack;

        public override bool ShouldActivate => true;

        public ArrivalSensorTutorialChapter() {

        }

        protected override void AfterActivationOrLoadAsActive() {
            base.AfterActivationOrLoadAsActive();
            // OnDestroy removes this handler again.
            Ctx.Deps.EventManager.TaskFulfilled += OnTaskFulfilled;
        }

        public override void OnActivate() {
            base.OnActivate();

            // Time is stopped, reset to zero and held at a speed constraint of 0 while the player
            // builds.
            Ctx.Deps.GameControllers.TimeController.Stopped = true;
            Ctx.Deps.GameControllers.TimeController.TimeZero();
            Ctx.Deps.GameControllers.TimeController.TimeSpeedConstraint = 0;

            TrainLibray.Setup(Ctx.Deps.StationRepository.GetStationMap());

            Ctx.Deps.ResearchController.CompleteResearch(ResearchController.Research.ArrivalSensor);

            // These board coordinates and station names must match the level layout; the fields
            // feed the configure and watch tasks added later.
            sensorSignal = Ctx.Deps.GameBoard.GetObject<BoardSemaphore>(new Vector2(9, 4)).Semaphore;
            platformSignal = Ctx.Deps.GameBoard.GetObject<BoardSemaphore>(new Vector2(5, 4)).Semaphore;
            westEndStation = Ctx.Deps.StationRepository.GetStationByName("West End");
            sensorStation = Ctx.Deps.StationRepository.GetStationByName("Central");
            westEndTrack = Ctx.Deps.GameBoard.GetObject<BoardTrack>(new Vector2(7, 4)).Track;

            // Every track of every station is bought, passing false as the second argument of
            // BuyNode.
            Ctx.Deps.StationRepository.GetStations()
                .SelectMany(s => s.Tracks.Values)
                .ForEach(t => Ctx.Deps.GameControllers.BuyController.BuyNode(t, false));

            // An action is allowed only if all three checks pass. For example, building an arrival
            // sensor at (6,4) returns true, while building at (5,4) or a non-Build action at (6,4)
            // returns false.
            Ctx.Deps.ConstructionController.BuildingConstraint = (gridPoint, constructionWorker, constructionAction) => {
                if (gridPoint != arrivalSensorGridPoint) {
                    return false;
                }
                
                if (!(constructionWorker is ArrivalSensorBuilder)) {
                    return false;
                }

                if (constructionAction.ActionType != ConstructionAction.Type.Build) {
                    return false;
                }

                return true;
            };

            // Only the build task is added here; the others are added from OnTaskFulfilled.
            Ctx.Deps.GameControllers.TasksController.AddTask(BuildArrivalSensorTask.Create());
        }

        private void OnTaskFulfilled(Task task) {
            if (task is BuildArrivalSensorTask) {
                // The sensor is read from the same grid point the constraint allowed, so the build
                // task must have placed it there.
                var arrivalSensor = Ctx.Deps.GameBoard.GetObject<BoardArrivalSensor>(arrivalSensorGridPoint).ArrivalSensor;
                Ctx.Deps.GameControllers.TasksController.AddTask(ConfigureArrivalSensorTask.Create(arrivalSensor, sensorSignal, sensorStation));
                Ctx.Deps.GameControllers.TasksController.AddTask(CloseSensorFocusViewTask<ArrivalSensorConfigurationFocusView>.Create());
            } else if (task is ConfigureArrivalSensorTask) {
                // The watch task is stored as lastTask; its arguments reuse the signal, station
                // and track captured in OnActivate.
                lastTask = Ctx.Deps.GameControllers.TasksController.AddTask(WatchSensorWorkingTask.Create(6, StopReason.Station, new List<Station> { westEndStation }, new List<Semaphore> { platformSignal }, new List<Track> { westEndTrack }));
            } else if (task is WatchSensorWorkingTask) {
                // Reached after the watch task. The dialog cannot be closed, so its button is the
                // only way to continue.
                ModalDialogUiController.CreateStatic()
                    .WithTitle(TutorialTableReference, "tutorial_finished_dialog_title")
                    .WithButton(TutorialTableReference, "tutorial_finished_dialog_button_text", () => {
                        // Order: first raise LevelCompleted for the current level, then return to
                        // the save, then hide the overlay.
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
