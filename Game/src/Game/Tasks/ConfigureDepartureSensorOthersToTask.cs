/*
 * Non-skippable tutorial task for a departure sensor. The player opens its routing configuration
 * panel, clicks the route destination view for a given track, and then does the ToggleRouteOthers
 * step for that track. It builds the same subtasks and uses the same description key as the
 * routing-sensor others-to task. It differs only in the sensor passed to the panel subtask, and it
 * returns no saved state.
 */
using Game.Building.RoutingSensor;
using Game.Building.RoutingSensor.FocusView;
using Game.Context;
using Game.FocusViews;
using Game.Railroad;
using Game.Railroad.Sensor;
using Game.Tasks.SubTasks;
using UnityEngine;
using Utils;

namespace Game.Tasks {
    public class ConfigureDepartureSensorOthersToTask : Task {
        public override bool SkipAble => false;
        public static ConfigureDepartureSensorOthersToTask Create(DepartureSensor departureSensor, Track track) {
            ConfigureDepartureSensorOthersToTask task = new ConfigureDepartureSensorOthersToTask();

            // The departure sensor is shown through the routing sensor's focus view type.
            task.AddSubTask(new ShowConfigurationPanelSubtask<RoutingSensorConfigurationFocusView>(departureSensor));
            task.AddSubTask(new ClickRouteDestinationViewSubtask(track, "subtask_click_route_destination_view"));
            task.AddSubTask(new ToggleRouteOthers(track));

            task.SubTaskIconPosition(0, SubTask.TaskIconPlacement.Above);
            
            return task;
        }

        private ConfigureDepartureSensorOthersToTask(string uuid = null) : base(uuid) {
            CachedLocalizedString sentence =
                new CachedLocalizedString(Ctx.Deps.LocalizationController.TutorialTableReference,
                    $"task_configure_sensor_othersTo");
            SetDescription(sentence);
        }

        public override SavedTaskState GetSavedState() => null;
    }
}
