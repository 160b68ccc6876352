/*
 * Runs a relay-sensor tutorial on a fixed map. OnActivate sets everything up: it unlocks the
 * relay-sensor research, reads signals and tracks from fixed grid points and stations by name, and
 * buys every station track. It then allows building only at two points and queues the build task.
 * OnTaskFulfilled moves the chapter on. It is attached in AfterActivationOrLoadAsActive and
 * detached in OnDestroy. Once both sensors exist, it queues their configuration, the view closing
 * and a watch task. When the watch task completes, it shows the closing dialog.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Board;
using Game.Board.Sensor;
using Game.Building;
using Game.Building.RelaySensor;
using Game.Building.RelaySensor.FocusView;
using Game.Building.DispatcherOffice;
using Game.Building.Sensor;
using Game.Contract;
using Game.Context;
using Game.Hud;
using Game.Level;
using Game.Railroad;
using Game.Railroad.Sensor;
using Game.Schedule;
using Game.Tasks;
using Game.Train;
using UnityEngine;

namespace Game.Story.Tutorial.MiniTutorialChapters {
    /// <summary>
    /// Tutorial chapter in which the player builds two relay sensors and configures each to its own
    /// signal and target platform, then watches trains stop at the Aleppo and Tartus platforms.
    /// </summary>
    public class RelaySensorTutorialChapter : Chapter {
        /// <summary>
        /// These two points are read by the construction constraint, by the build task and by the
        /// sensor lookups in OnTaskFulfilled. Changing one here changes all three together.
        /// </summary>
        private readonly Vector2 relaySensorGridPoint1 = new Vector2(7, 9);
        private readonly Vector2 relaySensorGridPoint2 = new Vector2(12, 9);

        /// <summary>
        /// sensor1Signal and sensor2Signal are paired with the first and second relay sensor in the
        /// configure tasks. The Aleppo and Tartus signals and tracks are passed only to the watch
        /// task.
        /// </summary>
        private Semaphore sensor1Signal;
        private Semaphore sensor2Signal;
        private Semaphore aleppoPlatformSignal;
        private Semaphore tartusPlatformSignal;
        /// <summary>
        /// Latakia and Damascus supply the target platforms for the two sensors, and Aleppo and
        /// Tartus are the stations the watch task checks.
        /// </summary>
        private Station aleppoStation;
        private Station damascusStation;
        private Station latakiaStation;
        private Station tartusStation;
        private Track aleppoPerpetualTrack;
        private Track tartusPerpetualTrack;

        public override bool ShouldActivate => true;

        /// <summary>
        /// The subscription made here is removed in OnDestroy, so the handler lives only as long as
        /// the chapter.
        /// </summary>
        protected override void AfterActivationOrLoadAsActive() {
            base.AfterActivationOrLoadAsActive();

            Ctx.Deps.EventManager.TaskFulfilled += OnTaskFulfilled;
        }

        public override void OnActivate() {
            base.OnActivate();

            // Time is frozen and speed locked at 0 for the whole chapter. No step here ever
            // unpauses it.
            Ctx.Deps.GameControllers.TimeController.Stopped = true;
            Ctx.Deps.GameControllers.TimeController.TimeZero();
            Ctx.Deps.GameControllers.TimeController.TimeSpeedConstraint = 0;
            // TrainLibray.Setup receives the station map before any task is queued.
            TrainLibray.Setup(Ctx.Deps.StationRepository.GetStationMap());
            // The relay-sensor research is completed directly, so the player does not have to
            // research it.
            Ctx.Deps.ResearchController.CompleteResearch(ResearchController.Research.RelaySensor, false);

            // These coordinates must match the level layout. Each lookup reads a member straight
            // off the returned board object.
            sensor1Signal = Ctx.Deps.GameBoard.GetObject<BoardSemaphore>(new Vector2(8, 8)).Semaphore;
            sensor2Signal = Ctx.Deps.GameBoard.GetObject<BoardSemaphore>(new Vector2(11, 8)).Semaphore;
            aleppoPlatformSignal = Ctx.Deps.GameBoard.GetObject<BoardSemaphore>(new Vector2(4, 10)).Semaphore;
            tartusPlatformSignal = Ctx.Deps.GameBoard.GetObject<BoardSemaphore>(new Vector2(16, 11)).Semaphore;
            aleppoPerpetualTrack = Ctx.Deps.GameBoard.GetObject<BoardTrack>(new Vector2(5, 10)).Track;
            tartusPerpetualTrack = Ctx.Deps.GameBoard.GetObject<BoardTrack>(new Vector2(14, 11)).Track;
            aleppoStation = Ctx.Deps.StationRepository.GetStationByName("Aleppo");
            damascusStation = Ctx.Deps.StationRepository.GetStationByName("Damascus");
            latakiaStation = Ctx.Deps.StationRepository.GetStationByName("Latakia");
            tartusStation = Ctx.Deps.StationRepository.GetStationByName("Tartus");
            // Every track of every station is bought, not only the tracks the tutorial uses.
            Ctx.Deps.StationRepository.GetStations()
                .SelectMany(s => s.Tracks.Values)
                .ForEach(t => Ctx.Deps.GameControllers.BuyController.BuyNode(t));

            // Only relay-sensor builds at the two given points pass. Any other point or action is
            // rejected.
            Ctx.Deps.ConstructionController.BuildingConstraint = (gridPoint, constructionWorker, constructionAction) =>
            {
                // The point is checked first, then the builder and the action. For example,
                // building a relay sensor at (7, 9) passes, while demolishing at (7, 9) or
                // building anything at (8, 9) returns false.
                if (gridPoint == relaySensorGridPoint1 || gridPoint == relaySensorGridPoint2)
                {
                    return constructionWorker is RelaySensorBuilder && constructionAction.ActionType == ConstructionAction.Type.Build;
                }
                return false;
            };
            

            // The sensors are then looked up at these same points, so the points in this list and
            // in the constraint must match.
            Ctx.Deps.GameControllers.TasksController.AddTask(BuildRelaySensorsTask.Create(new List<Vector2>{
                relaySensorGridPoint1, relaySensorGridPoint2 }));
        }

        private void OnTaskFulfilled(Task task)
        {
            if (task is BuildRelaySensorsTask)
            {
                // Both lookups run only after the build task completes. They rely on a relay
                // sensor standing at each point, which the constraint ensures.
                RelaySensor relaySensor1 = Ctx.Deps.GameBoard.GetObject<BoardRelaySensor>(
                    relaySensorGridPoint1).RelaySensor;
                RelaySensor relaySensor2 = Ctx.Deps.GameBoard.GetObject<BoardRelaySensor>(
                    relaySensorGridPoint2).RelaySensor;

                // Each configure task is followed by closing the focus view, so the second sensor
                // is configured from a fresh view.
                Ctx.Deps.GameControllers.TasksController.AddTask(ConfigureRelaySensorTask.Create(
                        relaySensor1, sensor1Signal, latakiaStation.Tracks[2],
                        "task_configure_relay_sensor"));
                
                Ctx.Deps.GameControllers.TasksController.AddTask(CloseSensorFocusViewTask<RelaySensorConfigurationFocusView>.Create());

                // The second sensor targets Damascus track key 1, while the first targets Latakia
                // track key 2. Swapping the keys or the stations changes which platform each
                // sensor must be set to.
                Ctx.Deps.GameControllers.TasksController.AddTask(ConfigureRelaySensorTask.Create(
                        relaySensor2, sensor2Signal, damascusStation.Tracks[1],
                        "task_configure_relay_sensor_2nd"));
                
                Ctx.Deps.GameControllers.TasksController.AddTask(CloseSensorFocusViewTask<RelaySensorConfigurationFocusView>.Create());

                // lastTask is set here, on the task whose completion shows the closing dialog.
                lastTask = Ctx.Deps.GameControllers.TasksController.AddTask(WatchSensorWorkingTask.Create(1, 
                    StopReason.Station, new List<Station> { aleppoStation, tartusStation },
                    new List<Semaphore>{aleppoPlatformSignal, tartusPlatformSignal}, 
                    new List<Track> { aleppoPerpetualTrack, tartusPerpetualTrack }));
            }
            else if (task is WatchSensorWorkingTask)
            {
                // The dialog cannot be closed, so its button is the only exit. The button raises
                // LevelCompleted, returns to the save and hides the overlay, in that order.
                ModalDialogUiController.CreateStatic()
                    .WithTitle(TutorialTableReference, "tutorial_finished_dialog_title")
                    .WithButton(TutorialTableReference, "tutorial_finished_dialog_button_text", () => {
                        Ctx.Deps.EventManager.TriggerEvent(Ctx.Deps.EventManager.LevelCompleted, Ctx.Deps.LevelController.CurrentLevel);
                        GameController.ReturnBackToSave((GameController)Ctx.Deps.GameController);
                        Ctx.Deps.OverlayController.HideOverlay();
                    })
                    .IsCloseable(false).HidesOtherUIForFocus(true).Show();
            }
        }

        /// <summary>
        /// Detaches the handler, so fulfilled tasks from later chapters are not routed here.
        /// </summary>
        public override void OnDestroy() {
            base.OnDestroy();

            Ctx.Deps.EventManager.TaskFulfilled -= OnTaskFulfilled;
        }

        /// <summary>
        /// No chapter-specific state is saved.
        /// </summary>
        public override SavedChapterState GetSavedState() {
            return null;
        }
    }
}
