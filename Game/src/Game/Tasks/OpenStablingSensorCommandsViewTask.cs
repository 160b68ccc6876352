/*
 * Walks the player through opening a stabling sensor's command queue: show its configuration
 * panel, click the shunting rule point toward the given signal, then click edit queue. The goal is
 * checked by polling in OnFixedUpdate rather than through events, and GetSavedState returns null.
 */
using System.Linq;
using Game.Building.StablingSensor;
using Game.Building.StablingSensor.FocusView;
using Game.Context;
using Game.Hud.InGame.InfoPanel.Variants;
using Game.Railroad;
using Game.Tasks.SubTasks;
using Utils;

namespace Game.Tasks
{
    public class OpenStablingSensorCommandsViewTask : Task
    {
        
        public static OpenStablingSensorCommandsViewTask Create(StablingSensor stablingSensor, Semaphore towardsPoint)
        {
            var task = new OpenStablingSensorCommandsViewTask();
            
            task.AddSubTask(new ShowConfigurationPanelSubtask<StablingSensorConfigurationFocusView>(stablingSensor));
            task.AddSubTask(new ClickShuntingRulePointView(towardsPoint));
            task.AddSubTask(new ClickStablingSensorEditQueueSubtask());
            
            return task;
        }

        private OpenStablingSensorCommandsViewTask (string uuid = null) : base(uuid)
        {
            var description = new CachedLocalizedString(Ctx.Deps.LocalizationController.TutorialTableReference, "task_open_stabling_sensor_commands_View");
            SetDescription(description);
        }

        public override void OnFixedUpdate()
        {
            base.OnFixedUpdate();

            // The goal is fulfilled once any shunting command queue info panel model exists; the
            // check repeats on every fixed update while that holds.
            if (Ctx.Deps.InfoPanelsController.GetInfoPanelModels<ShuntingCommandQueueModel>().Any())
            {
                OnPrincipalGoalFulfilled();
            }
        }

        public override SavedTaskState GetSavedState()
        {
            return null;
        }
        
    }
}
