/*
 * Builds a tutorial task that has the player add a command to a stabling sensor's queue and grades
 * it against the sensor's first stabling rule. Create adds subtasks that open the sensor's
 * configuration view, click the edit-queue control and add the command at commandIndex. Each fixed
 * update fulfils the task as soon as the slot at commandIndex matches, and fails it when the slot
 * holds something else. Closing the configuration view also fulfils the task if any queued command
 * is equal. The task's own fulfilment clears the time speed constraint.
 */
using System.Linq;
using Game.Building.StablingSensor;
using Game.Building.StablingSensor.FocusView;
using Game.Context;
using Game.FocusViews;
using Game.Railroad;
using Game.Shunting;
using Game.Tasks.SubTasks;
using JetBrains.Annotations;
using UnityEngine;

namespace Game.Tasks
{
    public class AddStablingSensorCommandTask<TShuntingCommand> : Task
        where TShuntingCommand : IShuntingCommand
    {
        private readonly StablingSensor stablingSensor;
        private readonly IShuntingCommand shuntingCommand;
        private readonly Semaphore semaphore;
        private readonly int commandIndex;
        private readonly bool checkByTypeOnly;

        public static AddStablingSensorCommandTask<TShuntingCommand> Create(
            StablingSensor stablingSensor, IShuntingCommand shuntingCommand,
            int commandIndex, bool checkByTypeOnly,
            string taskLsKey,
            string subtaskLsKey)
        {
            var task =
                new AddStablingSensorCommandTask<TShuntingCommand>(stablingSensor, shuntingCommand, commandIndex,
                    checkByTypeOnly,
                    taskLsKey);

            task.AddSubTask(new ShowConfigurationPanelSubtask<StablingSensorConfigurationFocusView>(
                stablingSensor,
                lsKey: "subtask_open_sensor_focus_view"
            ));

            task.AddSubTask(new ClickStablingSensorEditQueueSubtask());

            task.AddSubTask(new AddStablingSensorCommandSubTask<TShuntingCommand>(stablingSensor, shuntingCommand,
                commandIndex, checkByTypeOnly, subtaskLsKey));

            return task;
        }

        private AddStablingSensorCommandTask(StablingSensor stablingSensor, IShuntingCommand shuntingCommand,
            int commandIndex, bool checkByTypeOnly,
            string taskLsKey, [CanBeNull] string uuid = null) : base(uuid)
        {
            this.stablingSensor = stablingSensor;
            this.shuntingCommand = shuntingCommand;
            this.commandIndex = commandIndex;
            this.checkByTypeOnly = checkByTypeOnly;

            var description = new Utils.CachedLocalizedString(
                Ctx.Deps.LocalizationController.TutorialTableReference,
                taskLsKey);
            SetDescription(description);

            Ctx.Deps.EventManager.TaskFulfilled += OnTaskFulfilled;
            Ctx.Deps.EventManager.FocusViewStateChanged += OnFocusViewStateChanged;
        }

        private void OnFocusViewStateChanged(bool focusViewActive)
        {
            // Runs on every focus view change but acts only once the stabling configuration view
            // is closed, accepting an equal command at any queue position.
            if (Ctx.Deps.FocusViewController.IsFocusViewActive<StablingSensorConfigurationFocusView>())
                return;

            if (stablingSensor.StablingRules.FirstOrDefault()?.ShuntingQueue.Queue.ToList()
                    .Any(command => command.Equals(shuntingCommand)) == true)
            {
                OnPrincipalGoalFulfilled();
            }
        }

        public override void OnFixedUpdate()
        {
            base.OnFixedUpdate();

            if (Failed) return;

            // These are lifted int? comparisons: with no stabling rule both tests are false and
            // the null checks below stop the update. With 2 queued commands, index 3 fails, index
            // 2 waits and index 0 or 1 is graded.
            if (commandIndex > stablingSensor.StablingRules.FirstOrDefault()?.ShuntingQueue.Queue.Count)
            {
                OnPrincipalGoalFailed();
                return;
            }

            if (commandIndex > stablingSensor.StablingRules.FirstOrDefault()?.ShuntingQueue.Queue.Count - 1)
                return;

            if (checkByTypeOnly)
            {
                // type is null only when there is no first rule; then nothing is decided this
                // update.
                var type = stablingSensor.StablingRules.FirstOrDefault()?.ShuntingQueue.Queue
                    .ToList()[commandIndex].GetType();
                if (type == null)
                    return;

                // A type match fulfils the task, so with checkByTypeOnly any command of the same
                // class at commandIndex is enough.
                if (type == shuntingCommand.GetType())
                {
                    OnPrincipalGoalFulfilled();
                }
                else
                {
                    OnPrincipalGoalFailed();
                }
            }
            else
            {
                // result is a bool?: null means no rule, true fulfils the task and false fails it.
                var result = stablingSensor.StablingRules.FirstOrDefault()?.ShuntingQueue.Queue
                    .ToList()[commandIndex].Equals(shuntingCommand);
                if (result == null)
                    return;

                if (result == true)
                {
                    OnPrincipalGoalFulfilled();
                }
                else
                {
                    OnPrincipalGoalFailed();
                }
            }
        }

        private void OnTaskFulfilled(Task task)
        {
            // TaskFulfilled is raised for all tasks, so only this task's own fulfilment clears the
            // speed constraint and calls Time5.
            if (task != this)
                return;

            Ctx.Deps.GameControllers.TimeController.TimeSpeedConstraint = null;
            Ctx.Deps.GameControllers.TimeController.Time5();
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            // Removing the handlers here ends the subscriptions made in the constructor.
            Ctx.Deps.EventManager.TaskFulfilled -= OnTaskFulfilled;
            Ctx.Deps.EventManager.FocusViewStateChanged -= OnFocusViewStateChanged;
        }

        public override SavedTaskState GetSavedState()
        {
            return null;
        }
    }
}
