/*
 * Tutorial task that leads the player from a train's detail panel into its commands focus view and
 * then to emptying that train's shunting queue. GetSavedState returns null, so the task offers
 * nothing to save.
 */
using Game.Context;
using Game.Railroad;
using Game.Tasks.SubTasks;
using UnityEngine;
using Utils;
using SubTask = Game.Tasks.SubTasks.SubTask;

namespace Game.Tasks {
    public class ClearCommandsQueueTask : Task {
        public static ClearCommandsQueueTask Create(Train.Train train) {
            ClearCommandsQueueTask task = new ClearCommandsQueueTask();

            task.AddSubTask(new OpenTrainDetailSubTask(train));
            task.AddSubTask(new OpenCommandsFocusViewSubTask(train));
            // The queue object is taken from the train when the task is created and handed to the
            // subtask.
            task.AddSubTask(new ClearCommandsQueueSubTask(train.ShuntingQueue));

            return task;
        }

        private ClearCommandsQueueTask(string uuid = null) : base(uuid) {
            CachedLocalizedString sentence =
                new CachedLocalizedString(Ctx.Deps.LocalizationController.TutorialTableReference,
                    "task_clear_commands_queue");
            SetDescription(sentence);
        }


        public override SavedTaskState GetSavedState() { return null; }
    }
}
