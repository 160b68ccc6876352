/*
 * Tutorial task for configuring a shunting sensor, in two variants chosen by overload. The short
 * variant opens the panel, clicks the rule point for a signal and opens the queue editor. The
 * longer variant uses a different description and also adds a station to the rule and changes its
 * composition before the queue editor. In both cases the task completes once any shunting command
 * queue info panel model exists, and this is checked on every fixed update. No saved state is
 * produced.
 */
using System.Linq;
using Game.Building.ShuntingSensor;
using Game.Building.ShuntingSensor.FocusView;
using Game.Context;
using Game.Hud.InGame.InfoPanel.Variants;
using Game.Railroad;
using Game.Tasks.SubTasks;
using UnityEngine;
using Utils;
using SubTask = Game.Tasks.SubTasks.SubTask;

namespace Game.Tasks {
    public class ConfigureShuntingSensorTask : Task {
        public static ConfigureShuntingSensorTask Create(ShuntingSensor shuntingSensor, Semaphore sensorSemaphore) {
            ConfigureShuntingSensorTask task = new ConfigureShuntingSensorTask("task_configure_shunting_sensor");
            
            task.AddSubTask(new ShowConfigurationPanelSubtask<ShuntingSensorFocusView>(shuntingSensor));
            task.AddSubTask(new ClickShuntingRulePointView(sensorSemaphore, "subtask_click_shunting_rule_point"));
            task.AddSubTask(new ClickShuntingSensorEditQueueSubtask());

            return task;
        }
        
        /// <summary>
        /// This overload puts the station and composition steps between the rule point click and
        /// the queue editor, and uses the _loco description key.
        /// </summary>
        public static ConfigureShuntingSensorTask Create(ShuntingSensor shuntingSensor, Semaphore sensorSemaphore, Station station) {
            ConfigureShuntingSensorTask task = new ConfigureShuntingSensorTask("task_configure_shunting_sensor_loco");
            
            task.AddSubTask(new ShowConfigurationPanelSubtask<ShuntingSensorFocusView>(shuntingSensor));
            task.AddSubTask(new ClickShuntingRulePointView(sensorSemaphore, "subtask_click_shunting_rule_point"));
            task.AddSubTask(new ClickShuntingRuleAddStationSubtask(sensorSemaphore, station));
            task.AddSubTask(new ChangeShuntingRuleCompositionSubtask(sensorSemaphore));
            task.AddSubTask(new ClickShuntingSensorEditQueueSubtask());

            return task;
        }
        
        public override void OnFixedUpdate() {
            base.OnFixedUpdate();
            
            // Any ShuntingCommandQueueModel panel fulfils the goal, whichever sensor opened it.
            if(Ctx.Deps.InfoPanelsController.GetInfoPanelModels<ShuntingCommandQueueModel>().Any()) OnPrincipalGoalFulfilled();
        }

        private ConfigureShuntingSensorTask(string key, string uuid = null) : base(uuid) {
            CachedLocalizedString sentence =
                new CachedLocalizedString(Ctx.Deps.LocalizationController.TutorialTableReference, key);
            SetDescription(sentence);
        }

        public override SavedTaskState GetSavedState() => null;
    }
}
