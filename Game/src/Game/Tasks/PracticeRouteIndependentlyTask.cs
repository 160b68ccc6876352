/*
 * Lets the player practise routing without step-by-step guidance, wrapped as a single subtask
 * whose icon is placed above. Saving keeps only the base state, and Load rebuilds the task from
 * its uuid.
 */
using System;
using Game.Railroad;
using Game.Tasks.SubTasks;
using Utils;

namespace Game.Tasks
{
    public class PracticeRouteIndependentlyTask : Task
    {

        public static PracticeRouteIndependentlyTask Create(Switch bubnySwitch, Semaphore bubnySignal, Semaphore docksSignal)
        {
            var task = new PracticeRouteIndependentlyTask();
            // The subtask takes the two signals first and the switch last, which differs from the
            // order of Create's parameters.
            task.AddSubTask(new PracticeRoutingIndependentlySubtask(bubnySignal, docksSignal, bubnySwitch));
            task.SubTaskIconPosition(0, SubTask.TaskIconPlacement.Above);
            
            return task;
        }

        private PracticeRouteIndependentlyTask(string uuid = null) : base(uuid)
        {
            // The description key is fixed, so every instance shows the same text.
            var description = new CachedLocalizedString(Context.Ctx.Deps.LocalizationController.TutorialTableReference, "task_practice_routing_independently");
            SetDescription(description);
        }
        
        public override SavedTaskState GetSavedState()
        {
            return new PracticeRouteIndependentlyTaskState(this);
        }
        
        /////////////////////////////////////
        /// Saving
        /////////////////////////////////////
        
        [Serializable]
        public class PracticeRouteIndependentlyTaskState : SavedTaskState
        {
            private PracticeRouteIndependentlyTaskState() { }
            
            public PracticeRouteIndependentlyTaskState(Task item) : base(item)
            {
            }

            public override Task Load()
            {
                var item = new PracticeRouteIndependentlyTask(uuid);
                LoadBase(item);
                return item;
            }
        }
    }
}
