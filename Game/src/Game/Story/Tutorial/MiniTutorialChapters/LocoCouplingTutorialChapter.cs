/*
 * Runs a tutorial chapter in which a train waits at Damascus while the player builds a shunting
 * sensor and programs it. The program detaches the locomotive, turns it around through three
 * signals and attaches it to the train again. OnActivate unlocks shunting research, buys station
 * tracks and caches stations, signals and the sensor track from fixed grid points. It then limits
 * building to the shunting sensor and queues the wait and build tasks. OnTaskFulfilled adds the
 * configuration and command tasks once the sensor exists, rebuilds the command tasks after a
 * failed task, and shows the completion dialog when the schedule finishes.
 */
using System.Linq;
using Game.Board;
using Game.Board.Sensor;
using Game.Building;
using Game.Building.ShuntingSensor;
using Game.Building.ShuntingSensor.FocusView;
using Game.Context;
using Game.Hud;
using Game.Railroad;
using Game.Shunting.DetachLoco;
using Game.Shunting.GoToSignal;
using Game.Shunting.Reverse;
using Game.Shunting.AttachLoco;
using Game.Tasks;
using Game.Tasks.SubTasks;
using Game.Train;
using UnityEngine;

namespace Game.Story.Tutorial.MiniTutorialChapters
{
    public class LocoCouplingTutorialChapter : Chapter
    {
        // Assets
        private readonly Vector2 sensorGridPoint = new Vector2(18.5f, 12);
        private readonly Vector2 detachLocoSignalGridPoint = new Vector2(21, 12);
        private readonly Vector2 goToSignal1SignalGridPoint = new Vector2(28, 12);
        private readonly Vector2 goToSignal2SignalGridPoint = new Vector2(16, 11);
        private readonly Vector2 goToSignal3SignalGridPoint = new Vector2(9, 13);

        // Blackboard
        private Station stationDamascus;
        private Station stationAleppo;
        private Semaphore sensorSemaphore;
        private Semaphore detachSemaphore;
        private Semaphore goToSignal1Signal;
        private Semaphore goToSignal2Signal;
        private Semaphore goToSignal3Signal;
        private Track homsTrack1;
        private Contract.Contract acceptedContract;
        /// <summary>
        /// Null until BuildShuntingSensorTask is fulfilled. Every command task and the
        /// clear-commands task target this instance.
        /// </summary>
        private ShuntingSensor shuntingSensor;
        /// <summary>
        /// Both the Damascus wait task and AttachLocoShuntingCommand take this train.
        /// </summary>
        private Train.Train train;

        public override bool ShouldActivate => true;

        protected override void AfterActivationOrLoadAsActive()
        {
            base.AfterActivationOrLoadAsActive();
            Ctx.Deps.EventManager.TaskFulfilled += OnTaskFulfilled;
        }

        public override void OnActivate()
        {
            base.OnActivate();

            // Setup game mechanics
            Ctx.Deps.ResearchController.CompleteResearch(ResearchController.Research.ShuntingCommands);
            // Both research items are completed before the first task, so shunting commands and
            // loco coupling are already available.
            Ctx.Deps.ResearchController.CompleteResearch(ResearchController.Research.LocoCoupling, true);

            // Setup blackboard
            stationDamascus = Ctx.Deps.StationRepository.GetStationByName("Damascus");
            stationAleppo = Ctx.Deps.StationRepository.GetStationByName("Aleppo");
            homsTrack1 = Ctx.Deps.GameBoard.GetObject<BoardTrack>(sensorGridPoint).Track;
            detachSemaphore =
                Ctx.Deps.GameBoard.GetObject<BoardSemaphore>(detachLocoSignalGridPoint).Semaphore;
            goToSignal1Signal =
                Ctx.Deps.GameBoard.GetObject<BoardSemaphore>(goToSignal1SignalGridPoint).Semaphore;
            goToSignal2Signal =
                Ctx.Deps.GameBoard.GetObject<BoardSemaphore>(goToSignal2SignalGridPoint).Semaphore;
            goToSignal3Signal =
                Ctx.Deps.GameBoard.GetObject<BoardSemaphore>(goToSignal3SignalGridPoint).Semaphore;
            // Read from the detach signal's grid point (21, 12). ConfigureShuntingSensorTask and
            // the detach command therefore both get the signal found at that position.
            sensorSemaphore = Ctx.Deps.GameBoard.GetObject<BoardSemaphore>(detachLocoSignalGridPoint).Semaphore;
            // Buys every track of every station, so the shunting moves never reach unbought track.
            Ctx.Deps.StationRepository.GetStations().SelectMany(s => s.Tracks.Values)
                .ForEach(t => Ctx.Deps.GameControllers.BuyController.BuyNode(t));

            // Setup gestures
            Ctx.Deps.ConstructionController.BuildingConstraint = (gridPoint, constructionWorker, constructionAction) =>
            {
                if (!(constructionWorker is ShuntingSensorBuilder)) return false;
                if (!(constructionAction.ActionType == ConstructionAction.Type.Build)) return false;
                return Ctx.Deps.GameBoard.GetObjects<BoardTrack>(gridPoint).Contains(homsTrack1.BoardTrack);
            };

            // Setup game controller
            train = Ctx.Deps.TrainRepository.Trains.First();

            // Setup tasks
            Ctx.Deps.GameControllers.TasksController.AddTask(WaitForTrainTransferTask.Create(train,
                stationDamascus.Tracks.First().Value, "task_wait_for_train_arrival_at_damascus_loco"));
            Ctx.Deps.GameControllers.TasksController
                .AddTask(BuildShuntingSensorTask.Create(sensorGridPoint));
        }

        private void OnTaskFulfilled(Tasks.Task task)
        {
            // The order of checks matters. A fulfilled build task is handled first, then any
            // failed task, then FinishTrainsScheduleTask. A failed FinishTrainsScheduleTask
            // therefore restarts the commands instead of ending the level.
            if (task is BuildShuntingSensorTask)
            {
                shuntingSensor = Ctx.Deps.GameBoard.GetObject<BoardShuntingSensor>(sensorGridPoint).ShuntingSensor;
                Ctx.Deps.GameControllers.TasksController.AddTask(ConfigureShuntingSensorTask.Create(
                    shuntingSensor, sensorSemaphore, stationAleppo));
                AddCommandsTasks();
            }
            else if (task.Failed)
            {
                // Drops every queued task. The player then clears the sensor's commands before the
                // full sequence is queued again, so indexes 0 to 6 are re-entered from the start.
                Ctx.Deps.GameControllers.TasksController.Clear();
                Ctx.Deps.GameControllers.TasksController.AddTask(ClearShuntingSensorCommandsTask.Create(shuntingSensor));
                AddCommandsTasks();
            }
            else if (task is FinishTrainsScheduleTask)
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
        /// Queues the commands in sensor order. Index 0 detaches at (21, 12), indexes 1 to 5 form
        /// one turn-around task, and index 6 attaches the train. Closing the focus view and
        /// finishing the schedule follow.
        /// </summary>
        private void AddCommandsTasks()
        {
            Ctx.Deps.GameControllers.TasksController.AddTask(AddShuntingSensorCommandTask<DetachLocoShuntingCommand>
                .Create(shuntingSensor, new DetachLocoShuntingCommand(detachSemaphore), 0, false,
                    "task_add_detach_loco_command", "subtask_add_detach_loco_command"));
            // Kept in a variable so its subtasks can be extended after the task is queued.
            var turnAroundCommands = AddShuntingSensorCommandTask<GoToSignalShuntingCommand>
                .Create(shuntingSensor, new GoToSignalShuntingCommand(goToSignal1Signal), 1, false,
                    "task_add_turn_around_commands", "subtask_add_go_to_signal_command");
            Ctx.Deps.GameControllers.TasksController.AddTask(turnAroundCommands);
            // Create adds three subtasks (open the view, edit the queue, the index 1 command); each
            // insert follows the previous one, so the commands run index 1, 2, 3, 4, 5.
            turnAroundCommands.InsertSubTask(3, new AddShuntingSensorCommandSubTask<ReverseShuntingCommand>
            (shuntingSensor, new ReverseShuntingCommand(), 2, false,
                "subtask_add_reverse_command"));
            turnAroundCommands.InsertSubTask(4, new AddShuntingSensorCommandSubTask<GoToSignalShuntingCommand>
            (shuntingSensor, new GoToSignalShuntingCommand(goToSignal2Signal), 3, false,
                "subtask_add_go_to_signal_command"));
            turnAroundCommands.InsertSubTask(5, new AddShuntingSensorCommandSubTask<GoToSignalShuntingCommand>
            (shuntingSensor, new GoToSignalShuntingCommand(goToSignal3Signal), 4, false,
                "subtask_add_go_to_signal_command"));
            turnAroundCommands.InsertSubTask(6, new AddShuntingSensorCommandSubTask<ReverseShuntingCommand>
            (shuntingSensor, new ReverseShuntingCommand(), 5, false,
                "subtask_add_reverse_command"));
            Ctx.Deps.GameControllers.TasksController.AddTask(AddShuntingSensorCommandTask<AttachLocoShuntingCommand>
                .Create(shuntingSensor, new AttachLocoShuntingCommand(train), 6, true,
                    "task_add_attach_loco_command", "subtask_add_attach_loco_command"));
            // The shunting focus view must be closed before FinishTrainsScheduleTask, whose
            // fulfilment opens the completion dialog.
            Ctx.Deps.GameControllers.TasksController.AddTask(CloseSensorFocusViewTask<ShuntingSensorFocusView>.Create());
            Ctx.Deps.GameControllers.TasksController.AddTask(FinishTrainsScheduleTask.Create());
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            // Pairs with the subscription in AfterActivationOrLoadAsActive, so a destroyed chapter
            // stops reacting to task events.
            Ctx.Deps.EventManager.TaskFulfilled -= OnTaskFulfilled;
        }

        public override SavedChapterState GetSavedState()
        {
            // Returns null, so the chapter supplies no state of its own for saving.
            return null;
        }
    }
}
