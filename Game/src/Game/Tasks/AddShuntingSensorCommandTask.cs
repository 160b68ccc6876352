/*
 * Builds a tutorial task that has the player add a command to a shunting sensor's queue and checks
 * the outcome. Create adds subtasks that open the sensor's focus view, click the edit-queue
 * control and add the command at commandIndex. Only the sensor's first shunting rule is inspected.
 * Each fixed update fails the task when the slot at commandIndex holds a different command.
 * Closing the focus view fulfils the task if that rule's queue contains an equal command, and the
 * task's own fulfilment clears the time speed constraint.
 */
using System.Linq;
using Game.Building.ShuntingSensor;
using Game.Building.ShuntingSensor.FocusView;
using Game.Context;
using Game.FocusViews;
using Game.Railroad;
using Game.Shunting;
using Game.Tasks.SubTasks;
using JetBrains.Annotations;
using UnityEngine;

namespace Game.Tasks
{
    public class AddShuntingSensorCommandTask<TShuntingCommand> : Task
        where TShuntingCommand : IShuntingCommand
    {
        private readonly ShuntingSensor shuntingSensor;
        private readonly IShuntingCommand shuntingCommand;
        private readonly Semaphore semaphore;
        private readonly int commandIndex;
        private readonly bool checkByTypeOnly;

        public static AddShuntingSensorCommandTask<TShuntingCommand> Create(
            ShuntingSensor shuntingSensor, IShuntingCommand shuntingCommand,
            int commandIndex, bool checkByTypeOnly,
            string taskLsKey,
            string subtaskLsKey)
        {
            var task = new AddShuntingSensorCommandTask<TShuntingCommand>(shuntingSensor, shuntingCommand,
                commandIndex, checkByTypeOnly,
                taskLsKey);

            task.AddSubTask(new ShowConfigurationPanelSubtask<ShuntingSensorFocusView>(
                shuntingSensor,
                lsKey: "subtask_open_sensor_focus_view"
            ));

            task.AddSubTask(new ClickShuntingSensorEditQueueSubtask());

            task.AddSubTask(new AddShuntingSensorCommandSubTask<TShuntingCommand>(shuntingSensor, shuntingCommand,
                commandIndex, checkByTypeOnly, subtaskLsKey));

            return task;
        }

        private AddShuntingSensorCommandTask(ShuntingSensor shuntingSensor, IShuntingCommand shuntingCommand,
            int commandIndex, bool checkByTypeOnly,
            string taskLsKey, [CanBeNull] string uuid = null) : base(uuid)
        {
            this.shuntingSensor = shuntingSensor;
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
            // Success is judged only after the sensor focus view has closed; the bool argument is
            // not read.
            if (Ctx.Deps.FocusViewController.IsFocusViewActive<ShuntingSensorFocusView>())
                return;

            // With no rules, FirstOrDefault gives null, the comparison with true is false, and
            // nothing happens.
            if (shuntingSensor.ShuntingRules.FirstOrDefault()?.ShuntingQueue.Queue.ToList().Any(command => command.Equals(shuntingCommand)) == true)
            {
                OnPrincipalGoalFulfilled();
            }
        }

        public override void OnFixedUpdate()
        {
            base.OnFixedUpdate();

            if (Failed) return;

            // If the sensor has no rules, Count is a null int?, both lifted comparisons are false,
            // and the code falls through to the null checks below. With a count of 2, index 3
            // fails, index 2 waits and lower indexes are compared.
            if (commandIndex > shuntingSensor.ShuntingRules.FirstOrDefault()?.ShuntingQueue.Queue.Count)
            {
                OnPrincipalGoalFailed();
                return;
            }
            
            if (commandIndex > shuntingSensor.ShuntingRules.FirstOrDefault()?.ShuntingQueue.Queue.Count - 1)
                return;

            if (checkByTypeOnly)
            {
                // The null-conditional chain yields a null type when there is no first rule, which
                // ends the check without failing.
                var type = shuntingSensor.ShuntingRules.FirstOrDefault()?.ShuntingQueue.Queue
                    .ToList()[commandIndex].GetType();
                if (type == null)
                    return;

                if (type != shuntingCommand.GetType())
                {
                    OnPrincipalGoalFailed();
                }
            }
            else
            {
                // result is a bool? for the same reason: null means there is no rule, and false
                // means a different command sits at commandIndex.
                var result = shuntingSensor.ShuntingRules.FirstOrDefault()?.ShuntingQueue.Queue
                    .ToList()[commandIndex].Equals(shuntingCommand);
                if (result == null)
                    return;

                if (result == false)
                {
                    OnPrincipalGoalFailed();
                }
            }
        }

        private void OnTaskFulfilled(Task task)
        {
            // Only this task's own fulfilment resets the time controller: the speed constraint is
            // cleared and Time5 is called.
            if (task != this)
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
