/*
 * Runs a tutorial step in which the player builds one shunting sensor and programs it with
 * commands. Activation buys every station track and limits construction to a shunting sensor at
 * one grid point. It then takes the level's only train and adds tasks to wait for that train at
 * Damascus and to build the sensor. OnTaskFulfilled adds the configuration and command tasks once
 * the sensor exists, restarts the command tasks after a failure, and shows the closing dialog when
 * the schedule is finished.
 */
using System;
using System.Linq;
using Game.Board;
using Game.Building;
using Game.Building.ShuntingSensor;
using Game.Building.ShuntingSensor.FocusView;
using Game.Context;
using Game.Contract;
using Game.Hud;
using Game.Railroad;
using Game.Shunting.GoToPlatform;
using Game.Shunting.GoToSignal;
using Game.Shunting.Reverse;
using Game.Tasks;
using Game.Train;
using UnityEngine;

namespace Game.Story.Tutorial.MiniTutorialChapters
{
    public class ShuntingSensorTutorialChapter : Chapter
    {
        /// <summary>
        /// Grid points of the sensor site and of the two signals read from the board; they must
        /// match the level layout.
        /// </summary>
        private readonly Vector2 sensorGridPoint = new Vector2(8, 12);
        private readonly Vector2 southSemaphoreGridPoint = new Vector2(12, 7);
        private readonly Vector2 sensorSemaphoreGridPoint = new Vector2(9, 12);

        private Station stationDamascus;
        private Semaphore southSemaphore;
        private Semaphore sensorSemaphore;

        public override bool ShouldActivate => true;

        private Contract.Contract acceptedContract;
        /// <summary>
        /// Stays null until the sensor-building task is fulfilled; the failure branch and
        /// AddCommandsTasks use it afterwards.
        /// </summary>
        private ShuntingSensor shuntingSensor;
        private Train.Train train;

        protected override void AfterActivationOrLoadAsActive()
        {
            base.AfterActivationOrLoadAsActive();
            Ctx.Deps.EventManager.TaskFulfilled += OnTaskFulfilled;
        }

        public override void OnActivate()
        {
            base.OnActivate();

            Ctx.Deps.ResearchController.CompleteResearch(ResearchController.Research.ShuntingCommands, false);

            stationDamascus = Ctx.Deps.StationRepository.GetStationByName("Damascus");

            southSemaphore =
                Ctx.Deps.GameBoard.GetObject<BoardSemaphore>(southSemaphoreGridPoint).Semaphore;
            sensorSemaphore =
                Ctx.Deps.GameBoard.GetObject<BoardSemaphore>(sensorSemaphoreGridPoint).Semaphore;

            Ctx.Deps.StationRepository.GetStations().SelectMany(s => s.Tracks.Values)
                .ForEach(t => Ctx.Deps.GameControllers.BuyController.BuyNode(t));

            // Only a ShuntingSensorBuilder doing a Build action at sensorGridPoint satisfies the
            // constraint.
            Ctx.Deps.ConstructionController.BuildingConstraint = (gridPoint, constructionWorker, constructionAction) =>
                constructionWorker is ShuntingSensorBuilder &&
                constructionAction.ActionType == ConstructionAction.Type.Build &&
                gridPoint == sensorGridPoint;

            // Single() throws unless the repository holds exactly one train.
            train = Ctx.Deps.TrainRepository.Trains.Single();

            // Both tasks are added up front. OnTaskFulfilled reacts to the wait task only if it
            // fails.
            Ctx.Deps.GameControllers.TasksController.AddTask(WaitForTrainTransferTask.Create(
                train, stationDamascus.Tracks.First().Value,
                "task_wait_for_train_arrival_at_damascus"));
            Ctx.Deps.GameControllers.TasksController.AddTask(BuildShuntingSensorTask.Create(sensorGridPoint));
        }

        private void OnTaskFulfilled(Task task)
        {
            if (task is BuildShuntingSensorTask)
            {
                // The sensor exists only after construction, so it is read from the board here
                // rather than in OnActivate.
                shuntingSensor = Ctx.Deps.GameBoard.GetObject<BoardShuntingSensor>(sensorGridPoint).ShuntingSensor;

                // The configuration task is given the new sensor and the semaphore at grid point
                // (9, 12).
                Ctx.Deps.GameControllers.TasksController.AddTask(
                    ConfigureShuntingSensorTask.Create(shuntingSensor, sensorSemaphore));

                AddCommandsTasks();
                return;
            }

            // Any failed task clears the list, asks for the sensor's commands to be cleared and
            // re-adds the command tasks. The build and configuration tasks are not added again.
            if (task.Failed)
            {
                Ctx.Deps.GameControllers.TasksController.Clear();
                Ctx.Deps.GameControllers.TasksController.AddTask(
                    ClearShuntingSensorCommandsTask.Create(shuntingSensor));
                AddCommandsTasks();
                return;
            }

            if (task is FinishTrainsScheduleTask)
            {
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
        /// Command positions 0 to 2 set the order: go to the south signal, reverse, go to platform.
        /// After these, the sensor focus view must be closed before the schedule-finishing task.
        /// </summary>
        private void AddCommandsTasks()
        {
            Ctx.Deps.GameControllers.TasksController.AddTask(
                AddShuntingSensorCommandTask<GoToSignalShuntingCommand>.Create(shuntingSensor,
                    new GoToSignalShuntingCommand(southSemaphore),
                    0, checkByTypeOnly: false, "task_add_shunting_sensor_command1",
                    "subtask_add_go_to_signal_command"));
            Ctx.Deps.GameControllers.TasksController.AddTask(
                AddShuntingSensorCommandTask<ReverseShuntingCommand>.Create(shuntingSensor,
                    new ReverseShuntingCommand(),
                    1, checkByTypeOnly: false, "task_add_shunting_sensor_command2",
                    "subtask_add_reverse_command"));
            Ctx.Deps.GameControllers.TasksController.AddTask(
                AddShuntingSensorCommandTask<GoToPlatformShuntingCommand>.Create(shuntingSensor,
                    new GoToPlatformShuntingCommand(),
                    2, checkByTypeOnly: false, "task_add_shunting_sensor_command3",
                    "subtask_add_go_to_platform_command"));
            Ctx.Deps.GameControllers.TasksController.AddTask(CloseSensorFocusViewTask<
                ShuntingSensorFocusView>.Create());
            Ctx.Deps.GameControllers.TasksController.AddTask(FinishTrainsScheduleTask.Create());
        }

        /// <summary>
        /// Removes the handler that AfterActivationOrLoadAsActive added.
        /// </summary>
        public override void OnDestroy()
        {
            base.OnDestroy();
            Ctx.Deps.EventManager.TaskFulfilled -= OnTaskFulfilled;
        }

        public override SavedChapterState GetSavedState()
        {
            return null;
        }
    }
}
