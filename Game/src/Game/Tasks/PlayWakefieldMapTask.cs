/*
 * Holds one subtask that asks the player to play the Wakefield map, under a localized description.
 * Its saved state adds no fields, so Load recreates the task from the saved uuid through the
 * private constructor and passes it to LoadBase.
 */
using System;
using Game.Context;
using Game.Railroad;
using Game.Tasks.SubTasks;
using Utils;

namespace Game.Tasks
{
    public class PlayWakefieldMapTask : Task
    {
        public static PlayWakefieldMapTask Create()
        {
            var task = new PlayWakefieldMapTask();
            
            // This is the only subtask, and the task defines no goal handlers of its own.
            task.AddSubTask(new PlayWakefieldMapSubTask());
        
            return task;
        }

        private PlayWakefieldMapTask(string uuid = null) : base(uuid)
        {
            var description = new CachedLocalizedString(Ctx.Deps.LocalizationController.TutorialTableReference, "task_play_wakefield_map");
            SetDescription(description);
        }

        public override SavedTaskState GetSavedState()
        {
            return new PlayWakefieldMapTaskState(this);
        }
        
        /////////////////////////////////////
        /// Saving
        /////////////////////////////////////
        
        [Serializable]
        public class PlayWakefieldMapTaskState : SavedTaskState
        { 
            private PlayWakefieldMapTaskState() { }
            
            public PlayWakefieldMapTaskState(Task item) : base(item)
            {
            }

            public override Task Load()
            {
                var item = new PlayWakefieldMapTask(uuid);
                LoadBase(item);
                return item;
            }
        }
    }
}
