/*
 * Builds a tutorial task that has the player add a shunting command to a train's queue, and grades
 * the result. Create chains subtasks that open the train detail, open its commands view and add
 * the command at commandIndex, then optionally change the reuse time and close the commands view.
 * Every fixed update fails the task as soon as the slot at commandIndex holds the wrong command.
 * The task succeeds once the commands view is closed and the queue contains an equal command. When
 * closing was requested, the task's own fulfilment lifts the time speed constraint.
 */
using System.Linq;
using Game.Context;
using Game.Tasks.SubTasks;
using Game.FocusViews;
using Game.Railroad;
using Game.Shunting;
using Game.Shunting.Reuse;
using Game.Train;
using UnityEngine;
using JetBrains.Annotations;

namespace Game.Tasks
{
    public class AddShuntingCommandTask<TShuntingCommand> : Task
        where TShuntingCommand : IShuntingCommand
    {
        private readonly Train.Train train;
        private readonly IShuntingCommand shuntingCommand;
        private readonly Semaphore semaphore;
        private readonly int commandIndex;
        /// <summary>
        /// When true, only the runtime type of the queued command is compared, not equality with
        /// shuntingCommand.
        /// </summary>
        private readonly bool checkByTypeOnly;

        private readonly bool withCloseFocusView;

        public static AddShuntingCommandTask<TShuntingCommand> Create(Train.Train train, IShuntingCommand shuntingCommand,
            int commandIndex, bool checkByTypeOnly,
            string taskLsKey,
            string subtaskLsKey,
            bool withChangeReuseTime = false, bool withCloseCommandsFocusView = false
        )
        {
            var task = new AddShuntingCommandTask<TShuntingCommand>(train, shuntingCommand, commandIndex,
                checkByTypeOnly,
                taskLsKey, withCloseFocusView: withCloseCommandsFocusView
            );

            task.AddSubTask(new OpenTrainDetailSubTask(train));

            task.AddSubTask(new OpenCommandsFocusViewSubTask(train));

            task.AddSubTask(new AddShuntingCommandSubTask<TShuntingCommand>(train, shuntingCommand, commandIndex,
                checkByTypeOnly, subtaskLsKey));

            // The reuse subtask receives shuntingCommand cast with as, which gives null when the
            // command is not a ReuseShuntingCommand.
            if (withChangeReuseTime)
                task.AddSubTask(new ChangeReuseCommandTimeSubTask<TShuntingCommand>(train,
                    shuntingCommand as ReuseShuntingCommand));
            
            if (withCloseCommandsFocusView)
                task.AddSubTask(new CloseFocusViewSubtask<TrainShuntingQueueFocusView>(lsKey: "subtask_close_commands_focus_view"));

            return task;
        }

        private AddShuntingCommandTask(Train.Train train, IShuntingCommand shuntingCommand, int commandIndex,
            bool checkByTypeOnly,
            string taskLsKey, bool withCloseFocusView,
            [CanBeNull] string uuid = null) : base(uuid)
        {
            this.train = train;
            this.shuntingCommand = shuntingCommand;
            this.commandIndex = commandIndex;
            this.checkByTypeOnly = checkByTypeOnly;
            this.withCloseFocusView = withCloseFocusView;

            var description = new Utils.CachedLocalizedString(
                Ctx.Deps.LocalizationController.TutorialTableReference,
                taskLsKey);
            SetDescription(description);

            // Both handlers stay attached to the shared event manager until OnDestroy removes
            // them.
            Ctx.Deps.EventManager.TaskFulfilled += OnTaskFulfilled;
            Ctx.Deps.EventManager.FocusViewStateChanged += OnFocusViewStateChanged;
        }

        private void OnFocusViewStateChanged(bool focusViewActive)
        {
            // The bool argument is ignored. Success is checked only after the commands focus view
            // is no longer active, and an equal command at any queue position counts, not just at
            // commandIndex.
            if (Ctx.Deps.FocusViewController.IsFocusViewActive<TrainShuntingQueueFocusView>())
                return;

            if (train.ShuntingQueue.Queue.ToList().Any(command => command.Equals(shuntingCommand)))
            {
                OnPrincipalGoalFulfilled();
            }
        }

        public override void OnFixedUpdate()
        {
            base.OnFixedUpdate();

            if (Failed) return;

            // With a queue of 2 commands, index 3 fails here, index 2 waits below for the command
            // to be added, and index 0 or 1 is compared against the expected command.
            if (commandIndex > train.ShuntingQueue.Queue.Count)
            {
                OnPrincipalGoalFailed();
                return;
            }
            
            if (commandIndex > train.ShuntingQueue.Queue.Count - 1)
                return;

            if (checkByTypeOnly)
            {
                if (train.ShuntingQueue.Queue.ToList()[commandIndex].GetType() != shuntingCommand.GetType())
                {
                    OnPrincipalGoalFailed();
                }
            }
            else
            {
                if (!train.ShuntingQueue.Queue.ToList()[commandIndex].Equals(shuntingCommand))
                {
                    OnPrincipalGoalFailed();
                }
            }
        }

        private void OnTaskFulfilled(Task task)
        {
            // TaskFulfilled fires for every task, so only this task's own fulfilment is handled.
            if (task != this)
                return;

            if (!withCloseFocusView)
                return;

            Ctx.Deps.GameControllers.TimeController.TimeSpeedConstraint = null;
            Ctx.Deps.GameControllers.TimeController.Time5();
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            Ctx.Deps.EventManager.TaskFulfilled -= OnTaskFulfilled;
            Ctx.Deps.EventManager.FocusViewStateChanged -= OnFocusViewStateChanged;
        }

        public override SavedTaskState GetSavedState()
        {
            return null;
        }
    }
}
