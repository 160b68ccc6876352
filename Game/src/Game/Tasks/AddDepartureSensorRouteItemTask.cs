/*
 * Builds a tutorial task that walks the player through adding a station to a departure sensor's
 * routing table. Create queues three subtasks in order: open the sensor's configuration panel,
 * click the route destination view for the given track, then add the station for that track. The
 * task sets only its localized description and keeps no fields of its own.
 */
using Game.Building.RoutingSensor.FocusView;
using Game.Context;
using Game.FocusViews;
using Game.Railroad;
using Game.Railroad.Sensor;
using Game.Tasks.SubTasks;
using JetBrains.Annotations;

namespace Game.Tasks
{
    public class AddDepartureSensorRouteItemTask : Task
    {
        /// <summary>
        /// lsKey chooses only the task's description in the tutorial table; the three subtask keys
        /// are fixed.
        /// </summary>
        public static AddDepartureSensorRouteItemTask Create(
            DepartureSensor departureSensor, Station routingItemStation, Track routingItemTrack, string lsKey = "task_add_departure_sensor_route_item")
        {
            var task = new AddDepartureSensorRouteItemTask(lsKey);

            task.AddSubTask(new ShowConfigurationPanelSubtask<RoutingSensorConfigurationFocusView>(
                departureSensor,
                lsKey: "subtask_open_sensor_focus_view"
            ));

            task.AddSubTask(new ClickRouteDestinationViewSubtask(routingItemTrack,
                lsKey: "subtask_click_route_destination_view"));

            task.AddSubTask(new AddStationToRoutingTableSubtask(routingItemTrack, routingItemStation,
                lsKey: "subtask_select_station"));

            task.SubTaskIconPosition(0, SubTask.TaskIconPlacement.Above);

            return task;
        }

        private AddDepartureSensorRouteItemTask(string lsKey, [CanBeNull] string uuid = null) : base(uuid)
        {
            var description = new Utils.CachedLocalizedString(
                Ctx.Deps.LocalizationController.TutorialTableReference,
                lsKey);
            SetDescription(description);
        }

        public override SavedTaskState GetSavedState()
        {
            return null;
        }
    }
}
