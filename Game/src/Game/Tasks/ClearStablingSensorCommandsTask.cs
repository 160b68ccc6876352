/*
 * Tutorial task that opens a stabling sensor's configuration panel and enters its queue editor.
 * The player then empties the shunting queue of the sensor's first stabling rule. It uses the same
 * description key as the train and shunting variants and produces no saved state.
 */
using System.Linq;
using Game.Building.StablingSensor;
using Game.Building.StablingSensor.FocusView;
using Game.Context;
using Game.Railroad;
using Game.Tasks.SubTasks;
using Utils;

namespace Game.Tasks {
    public class ClearStablingSensorCommandsTask : Task {
        public static ClearStablingSensorCommandsTask Create(StablingSensor stablingSensor) {
            ClearStablingSensorCommandsTask task = new ClearStablingSensorCommandsTask();

            task.AddSubTask(new ShowConfigurationPanelSubtask<StablingSensorConfigurationFocusView>(stablingSensor));
            task.AddSubTask(new ClickStablingSensorEditQueueSubtask());
            // First() throws when the sensor has no stabling rules, so Create needs at least one
            // rule; only the first rule's queue is targeted.
            task.AddSubTask(new ClearCommandsQueueSubTask(stablingSensor.StablingRules.First().ShuntingQueue));

            return task;
        }

        private ClearStablingSensorCommandsTask(string uuid = null) : base(uuid) {
            CachedLocalizedString sentence =
                new CachedLocalizedString(Ctx.Deps.LocalizationController.TutorialTableReference,
                    "task_clear_commands_queue");
            SetDescription(sentence);
        }


        public override SavedTaskState GetSavedState() { return null; }
    }
}
