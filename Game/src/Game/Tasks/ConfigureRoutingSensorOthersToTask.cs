/*
 * Non-skippable tutorial task for a routing sensor. The player opens its configuration panel,
 * clicks the route destination view for the given track, and then does the ToggleRouteOthers step
 * on that track. Only the panel step gets an explicit icon position, and no saved state is
 * returned.
 */
using Game.Building.RoutingSensor;
using Game.Building.RoutingSensor.FocusView;
using Game.Context;
using Game.FocusViews;
using Game.Railroad;
using Game.Tasks.SubTasks;
using UnityEngine;
using Utils;

namespace Game.Tasks {
    public class ConfigureRoutingSensorOthersToTask : Task {
        public override bool SkipAble => false;
        public static ConfigureRoutingSensorOthersToTask Create(RoutingSensor routingSensor, Track track) {
            ConfigureRoutingSensorOthersToTask task = new ConfigureRoutingSensorOthersToTask();

            task.AddSubTask(new ShowConfigurationPanelSubtask<RoutingSensorConfigurationFocusView>(routingSensor));
            task.AddSubTask(new ClickRouteDestinationViewSubtask(track, "subtask_click_route_destination_view"));
            task.AddSubTask(new ToggleRouteOthers(track));

            task.SubTaskIconPosition(0, SubTask.TaskIconPlacement.Above);
            
            return task;
        }

        private ConfigureRoutingSensorOthersToTask(string uuid = null) : base(uuid) {
            CachedLocalizedString sentence =
                new CachedLocalizedString(Ctx.Deps.LocalizationController.TutorialTableReference,
                    $"task_configure_sensor_othersTo");
            SetDescription(sentence);
        }

        public override SavedTaskState GetSavedState() => null;
    }
}
