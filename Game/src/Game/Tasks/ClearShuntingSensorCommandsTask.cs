/*
 * Tutorial task that opens a shunting sensor's configuration panel and enters its queue editor.
 * The player then empties the command queue of the sensor's first shunting rule. It uses the same
 * description key as the train and stabling variants and produces no saved state.
 */
using System.Linq;
using Game.Building.ShuntingSensor;
using Game.Building.ShuntingSensor.FocusView;
using Game.Context;
using Game.Railroad;
using Game.Tasks.SubTasks;
using Utils;

namespace Game.Tasks {
    public class ClearShuntingSensorCommandsTask : Task {
        public static ClearShuntingSensorCommandsTask Create(ShuntingSensor shuntingSensor) {
            ClearShuntingSensorCommandsTask task = new ClearShuntingSensorCommandsTask();

            task.AddSubTask(new ShowConfigurationPanelSubtask<ShuntingSensorFocusView>(shuntingSensor));
            task.AddSubTask(new ClickShuntingSensorEditQueueSubtask());
            // First() throws if the sensor has no shunting rules, so Create needs a sensor with at
            // least one; only that first rule's queue is used.
            task.AddSubTask(new ClearCommandsQueueSubTask(shuntingSensor.ShuntingRules.First().ShuntingQueue));

            return task;
        }

        private ClearShuntingSensorCommandsTask(string uuid = null) : base(uuid) {
            CachedLocalizedString sentence =
                new CachedLocalizedString(Ctx.Deps.LocalizationController.TutorialTableReference,
                    "task_clear_commands_queue");
            SetDescription(sentence);
        }


        public override SavedTaskState GetSavedState() { return null; }
    }
}
