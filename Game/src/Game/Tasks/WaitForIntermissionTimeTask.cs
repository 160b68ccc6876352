/*
 * Tutorial task with a single subtask that waits for the given train's intermission time, with its
 * description from a fixed localization key. GetSavedState returns null, so this task saves no
 * state of its own.
 */
using Game.Context;
using Game.Tasks.SubTasks;
using Game.Train;
using UIElements;
using UnityEngine;
using Newtonsoft.Json;
using UnityEngine.InputSystem;
using Utils;

namespace Game.Tasks {
    public class WaitForIntermissionTimeTask : Task {
        
        public static WaitForIntermissionTimeTask Create(global::Game.Train.Train train) {
            var task = new WaitForIntermissionTimeTask();
            task.AddSubTask(new WaitForIntermissionTimeSubTask(train));
            return task;
        }

        private WaitForIntermissionTimeTask(string uuid = null) : base(uuid) {
            SetDescription(new CachedLocalizedString(Ctx.Deps.LocalizationController.TutorialTableReference, "task_wait_for_intermission_time"));
        }

        public override SavedTaskState GetSavedState() {
            return null;
        }
    }
}
