/*
 * Generic tutorial task with a single step: closing the focus view of type T. It cannot be skipped
 * and returns no saved state. T only selects which focus view type the close subtask is built for.
 */
using Game.Automation;
using Game.Building.RelaySensor.FocusView;
using Game.Context;
using Game.FocusViews;
using Game.FocusViews.ArrivalSensor;
using Game.Railroad;
using Game.Tasks.SubTasks;
using UnityEngine;
using Utils;

namespace Game.Tasks {
    public class CloseSensorFocusViewTask<T> : Task where T : IFocusView  {
        private Coroutine coroutine;
        public override bool SkipAble => false;

        public static CloseSensorFocusViewTask<T> Create() {
            CloseSensorFocusViewTask<T> task = new CloseSensorFocusViewTask<T>();

            // The subtask takes its own localisation key, separate from the task's description
            // key.
            task.AddSubTask(new CloseFocusViewSubtask<T>("subtask_close_sensor_focus_view"));

            return task;
        }

        private CloseSensorFocusViewTask(string uuid = null) : base(uuid) {
            CachedLocalizedString sentence =
                new CachedLocalizedString(Ctx.Deps.LocalizationController.TutorialTableReference,
                    $"task_close_sensor_focus_view");
            SetDescription(sentence);
        }

        public override SavedTaskState GetSavedState() => null;
    }
}
