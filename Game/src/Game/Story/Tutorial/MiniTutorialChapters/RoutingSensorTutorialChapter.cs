/*
 * Runs a routing-sensor tutorial on a fixed map. OnActivate freezes time, completes the
 * routing-sensor research and reads three stations, four tracks and two signals from fixed names
 * and grid points. It then buys every station track, allows a build only at routingSensorGridPoint
 * and queues the build task. OnTaskFulfilled, attached in AfterActivationOrLoadAsActive and
 * detached in OnDestroy, does the rest. When the build completes, it stores the built sensor and
 * queues the whole configuration chain. When the watch task completes, it shows the closing
 * dialog.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Board;
using Game.Board.Sensor;
using Game.Building;
using Game.Building.RelaySensor;
using Game.Building.DispatcherOffice;
using Game.Building.RoutingSensor;
using Game.Building.RoutingSensor.FocusView;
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
    /// Tutorial chapter in which the player builds one routing sensor and routes West End and
    /// Central trains to their tracks, sending all other trains to a fallback track.
    /// </summary>
    public class RoutingSensorTutorialChapter : Chapter {
        /// <summary>
        /// This one point is shared by the construction constraint, the build task and the
        /// post-build lookup.
        /// </summary>
        private readonly Vector2 routingSensorGridPoint = new Vector2(6, 5);
        /// <summary>
        /// sensorSignal, at (10, 5), is the signal linked to the sensor. platformSignal, at (5, 5),
        /// is the one the watch task observes.
        /// </summary>
        private Semaphore sensorSignal;
        private Semaphore platformSignal;
        private Station westEndStation;
        private Station centralStation;
        private Station southBridgeStation;
        /// <summary>
        /// westEndTrack and centralTrack are the route targets for their stations, othersTrack is
        /// the fallback, and southBridgeTrack goes to the watch task.
        /// </summary>
        private Track westEndTrack; 
        private Track centralTrack;
        private Track othersTrack;
        private Track southBridgeTrack;
        /// <summary>
        /// This stays null until the build task completes. It must be set before
        /// CreateTheRestOfTheTasks runs, because every configuration task receives it.
        /// </summary>
        private RoutingSensor routingSensor;

        public override bool ShouldActivate => true;

        protected override void AfterActivationOrLoadAsActive() {
            base.AfterActivationOrLoadAsActive();

            Ctx.Deps.EventManager.TaskFulfilled += OnTaskFulfilled;
        }

        public override void OnActivate() {
            base.OnActivate();

            // No step in this chapter sets Stopped back to false, so time stays frozen with speed
            // locked at 0.
            Ctx.Deps.GameControllers.TimeController.Stopped = true;
            Ctx.Deps.GameControllers.TimeController.TimeZero();
            Ctx.Deps.GameControllers.TimeController.TimeSpeedConstraint = 0;
            TrainLibray.Setup(Ctx.Deps.StationRepository.GetStationMap());
            // The research item is fetched before the research is completed, and the return value
            // is discarded.
            Ctx.Deps.ResearchController.GetResearchItem(ResearchController.Research.RoutingSensor);
            Ctx.Deps.ResearchController.CompleteResearch(ResearchController.Research.RoutingSensor, false);

            southBridgeStation = Ctx.Deps.StationRepository.GetStationByName("South Bridge");
            westEndStation = Ctx.Deps.StationRepository.GetStationByName("West End");
            centralStation = Ctx.Deps.StationRepository.GetStationByName("Central");
            westEndTrack = Ctx.Deps.GameBoard.GetObject<BoardTrack>(new Vector2(11, 11)).Track;
            centralTrack = Ctx.Deps.GameBoard.GetObject<BoardTrack>(new Vector2(13, 11)).Track;
            othersTrack = Ctx.Deps.GameBoard.GetObject<BoardTrack>(new Vector2(15, 5)).Track;
            southBridgeTrack = Ctx.Deps.GameBoard.GetObject<BoardTrack>(new Vector2(7, 5)).Track;
            platformSignal = Ctx.Deps.GameBoard.GetObject<BoardSemaphore>(new Vector2(5, 5)).Semaphore;
            sensorSignal = Ctx.Deps.GameBoard.GetObject<BoardSemaphore>(new Vector2(10, 5)).Semaphore;
            Ctx.Deps.StationRepository.GetStations()
                .SelectMany(s => s.Tracks.Values)
                .ForEach(t => Ctx.Deps.GameControllers.BuyController.BuyNode(t));

            // The grid point is compared component by component, so only that exact point accepts
            // a routing-sensor build.
            Ctx.Deps.ConstructionController.BuildingConstraint = (gridPoint, constructionWorker, constructionAction) =>
                constructionWorker is RoutingSensorBuilder &&
                constructionAction.ActionType == ConstructionAction.Type.Build &&
                gridPoint.x.Equals(routingSensorGridPoint.x) && gridPoint.y.Equals(routingSensorGridPoint.y);
            
            Ctx.Deps.GameControllers.TasksController.AddTask(BuildRoutingSensorTask.Create(routingSensorGridPoint));
        }

        private void OnTaskFulfilled(Task task)
        {
            // The sensor is stored before the follow-up tasks are created, since they read this
            // field.
            if (task is BuildRoutingSensorTask)
            {
                // The cast assumes the sensor built at this point is a RoutingSensor. The
                // constraint above permits only that builder there.
                this.routingSensor = (RoutingSensor)Ctx.Deps.GameBoard.GetObject<BoardAutoSignalSensor>(routingSensorGridPoint).AutoSignalSensor;
                CreateTheRestOfTheTasks();
            }
            else if (task is WatchSensorWorkingTask)
            {
                // The dialog cannot be closed, and its button completes the level, returns to the
                // save and hides the overlay.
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
        /// The tasks are queued in this order: link the signal, add the two station rules, set the
        /// fallback track, close the view, then watch 3 trains stop at the South Bridge semaphore.
        /// </summary>
        private void CreateTheRestOfTheTasks() {
            // All six tasks are added in a single call of this method, right after the build.
            Ctx.Deps.GameControllers.TasksController.AddTask(ConfigureRoutingSensorTask.Create(this.routingSensor, this.sensorSignal));
            Ctx.Deps.GameControllers.TasksController.AddTask(AddRoutingSensorRouteItemTask.Create(this.routingSensor, westEndStation, westEndTrack));
            Ctx.Deps.GameControllers.TasksController.AddTask(AddRoutingSensorRouteItemTask.Create(this.routingSensor, centralStation, centralTrack));
            Ctx.Deps.GameControllers.TasksController.AddTask(ConfigureRoutingSensorOthersToTask.Create(this.routingSensor, othersTrack));
            Ctx.Deps.GameControllers.TasksController.AddTask(CloseSensorFocusViewTask<RoutingSensorConfigurationFocusView>.Create());
            // Unlike the relay chapter, which waits for 1 station stop, this task waits for 3
            // trains stopped by a semaphore. lastTask holds the value AddTask returns for it.
            lastTask = Ctx.Deps.GameControllers.TasksController.AddTask(WatchSensorWorkingTask.Create(3, 
                StopReason.Semaphore, new List<Station> { southBridgeStation },
                new List<Semaphore>{platformSignal}, 
                new List<Track> { southBridgeTrack }));
        }

        /// <summary>
        /// Detaches the handler attached in AfterActivationOrLoadAsActive.
        /// </summary>
        public override void OnDestroy() {
            base.OnDestroy();

            Ctx.Deps.EventManager.TaskFulfilled -= OnTaskFulfilled;
        }

        /// <summary>
        /// Returning null saves no progress for this chapter.
        /// </summary>
        public override SavedChapterState GetSavedState() {
            return null;
        }
    }
}
