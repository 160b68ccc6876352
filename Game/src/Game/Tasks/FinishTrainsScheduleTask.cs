/*
 * Wraps a single subtask that asks the player to finish the trains' schedules, shown under a
 * localized description. Create is the only way to build the task, and GetSavedState returns null
 * instead of a state object.
 */
using Game.Context;
using Game.Railroad;
using Game.Tasks.SubTasks;
using Utils;

namespace Game.Tasks
{
    public class FinishTrainsScheduleTask : Task
    {
        private readonly Station station;
        private readonly Semaphore semaphore;
        private readonly Track track;
        
        public static FinishTrainsScheduleTask Create()
        {
            var task = new FinishTrainsScheduleTask();
            task.AddSubTask(new FinishTrainsSchedulesSubtask());
            return task;
        }
        
        private FinishTrainsScheduleTask(string uuid = null) : base(uuid)
        {
            var description = new CachedLocalizedString(Ctx.Deps.LocalizationController.TutorialTableReference, "task_finish_trains_schedules");
            SetDescription(description);
        }

        public override SavedTaskState GetSavedState()
        {
            return null;
        }
    }
}
