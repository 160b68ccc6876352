/*
 * Teaches manual routing: set two switches, then put a signal into the Allocated state, with
 * narration keys passed to each step. The localization string given to Create serves as both the
 * task's uuid and its description key. Load passes the saved uuid back into the constructor, so a
 * restored task shows the same description.
 */
using System;
using Game.Railroad;
using Game.Tasks.SubTasks;
using Utils;

namespace Game.Tasks
{
    public class LearnRoutingTask : Task
    {
        public static LearnRoutingTask Create(Switch dejviceSwitch, Switch bubnySwitch, Semaphore signal, string switchNarration, string signalNarration, string localizationString = "task_learn_routing1", SubTask.TaskIconPlacement taskIconPlacement = SubTask.TaskIconPlacement.Above)
        {
            var task = new LearnRoutingTask(localizationString);
            
            // Each switch is set from connection 0 to connection 2, so both switches need at least
            // three connections. The first subtask's last flag is true only for the default key
            // "task_learn_routing1", and the second's is always false.
            task.AddSubTask(new SetSwitchSubTask(dejviceSwitch, dejviceSwitch.Connections[0], dejviceSwitch.Connections[2], switchNarration, localizationString.Equals("task_learn_routing1")));
            task.AddSubTask(new SetSwitchSubTask(bubnySwitch, bubnySwitch.Connections[0], bubnySwitch.Connections[2], switchNarration, false));
            task.AddSubTask(new SignalChangeStateSubTask(signal, Node.State.Allocated, signalNarration));
            
            task.SubTaskIconPosition(0, taskIconPlacement);
            
            return task;
        }
        
        private LearnRoutingTask(string uuid = null) : base(uuid)
        {
            var description = new CachedLocalizedString(Context.Ctx.Deps.LocalizationController.TutorialTableReference, uuid);
            SetDescription(description);
        }
        
        public override SavedTaskState GetSavedState()
        {
            return new LearnRoutingTaskState(this);
        }
        
        /////////////////////////////////////
        /// Saving
        /////////////////////////////////////
        
        [Serializable]
        public class LearnRoutingTaskState : SavedTaskState
        {
            private LearnRoutingTaskState() { }
            
            public LearnRoutingTaskState(Task item) : base(item)
            {
            }

            public override Task Load()
            {
                var item = new LearnRoutingTask(uuid);
                LoadBase(item);
                return item;
            }
        }
    }
}
