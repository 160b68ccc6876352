/*
 * Builds a tutorial task, which cannot be skipped, that guides the player through adding a station
 * to a routing sensor's routing table. Create adds three subtasks in order: open the sensor's
 * configuration panel, click the route destination view for the track, then add the station for
 * that track. The description always comes from one fixed tutorial key.
 */
using Game.Building.RoutingSensor;
using Game.Building.RoutingSensor.FocusView;
using Game.Context;
using Game.FocusViews;
using Game.Railroad;
using Game.Tasks.SubTasks;
using JetBrains.Annotations;

namespace Game.Tasks
{
    public class AddRoutingSensorRouteItemTask : Task
    {
        public override bool SkipAble => false;

        public static AddRoutingSensorRouteItemTask Create(
            RoutingSensor routingSensor, Station routingItemStation, Track routingItemTrack)
        {
            var task = new AddRoutingSensorRouteItemTask();

            task.AddSubTask(new ShowConfigurationPanelSubtask<RoutingSensorConfigurationFocusView>(
                routingSensor,
                lsKey: "subtask_open_sensor_focus_view"
            ));

            task.AddSubTask(new ClickRouteDestinationViewSubtask(routingItemTrack,
                lsKey: "subtask_click_route_destination_view"));

            task.AddSubTask(new AddStationToRoutingTableSubtask(routingItemTrack, routingItemStation,
                lsKey: "subtask_select_station"));

            // Only the first subtask, the panel opening, gets an explicit icon placement.
            task.SubTaskIconPosition(0, SubTask.TaskIconPlacement.Above);

            return task;
        }

        private AddRoutingSensorRouteItemTask([CanBeNull] string uuid = null) : base(uuid)
        {
            var description = new Utils.CachedLocalizedString(
                Ctx.Deps.LocalizationController.TutorialTableReference,
                "task_add_routing_sensor_route_item");
            SetDescription(description);
        }

        public override SavedTaskState GetSavedState()
        {
            return null;
        }
    }
}
