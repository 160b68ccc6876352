/*
 * Non-skippable tutorial task that opens a routing sensor's configuration panel and has the player
 * choose the sensor's signal with the selector. The selector widget lives in a view that exists
 * only while the panel is open, so both selector subtasks are created without one. On each focus
 * view change where the routing sensor view is active, a coroutine waits for that view and then
 * binds its signal selector to both subtasks. Switching to another view stops the pending
 * coroutine, and OnDestroy removes the event subscription.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Game.Automation;
using Game.Building.RoutingSensor;
using Game.Building.RoutingSensor.FocusView;
using Game.Context;
using Game.FocusViews;
using Game.FocusViews.ArrivalSensor;
using Game.Railroad;
using Game.Tasks.SubTasks;
using UnityEngine;
using Utils;
using SubTask = Game.Tasks.SubTasks.SubTask;

namespace Game.Tasks {
    public class ConfigureRoutingSensorTask : Task {
        /// <summary>
        /// Most recent binding coroutine; each activation of the view overwrites it.
        /// </summary>
        private Coroutine coroutine;
        public override bool SkipAble => false;
        public static ConfigureRoutingSensorTask Create(RoutingSensor routingSensor, Semaphore sensorSignal) {
            ConfigureRoutingSensorTask task = new ConfigureRoutingSensorTask();

            task.AddSubTask(new ShowConfigurationPanelSubtask<RoutingSensorConfigurationFocusView>(routingSensor));
            task.AddSubTask(new ClickObjectSelectorSubtask(null, sensorSignal, null, "subtask_click_signal_selector"));
            task.AddSubTask(new SelectObjectSubtask(null, sensorSignal, null, "subtask_select_signal"));

            task.SubTaskIconPosition(0, SubTask.TaskIconPlacement.Above);
            
            return task;
        }

        private ConfigureRoutingSensorTask(string uuid = null) : base(uuid) {
            CachedLocalizedString sentence =
                new CachedLocalizedString(Ctx.Deps.LocalizationController.TutorialTableReference,
                    $"task_configure_routing_sensor");
            SetDescription(sentence);
            
            Ctx.Deps.EventManager.FocusViewStateChanged += OnFocusViewStateChanged;
        }
        
        private void OnFocusViewStateChanged(bool focusViewActive) {
            if (!Ctx.Deps.FocusViewController.IsFocusViewActive<RoutingSensorConfigurationFocusView>()) {
                if(coroutine != null) Ctx.Deps.GameController.StopCoroutine(coroutine);
                return;
            }
            
            coroutine = Ctx.Deps.GameController.StartCoroutine(SetSelectorDelayed());
        }

        private IEnumerator SetSelectorDelayed() {
            // Waits for the signal selector using the timeout argument 3, then continues whether
            // or not it appeared.
            yield return new WaitUntilWithTimeout(
                () => UnityEngine.Object.FindObjectOfType<RoutingSensorConfigurationView>()?.SignalSelector != null,3,false);
            
            SelectObject signalSelector = UnityEngine.Object.FindObjectOfType<RoutingSensorConfigurationView>().SignalSelector;

            // Single() needs exactly one subtask of each kind, as Create builds them; both receive
            // the same signal selector.
            GetSubtasks<ClickObjectSelectorSubtask>().Single().SetSelector(signalSelector);
            GetSubtasks<SelectObjectSubtask>().Single().SetSelector(signalSelector);
        }
        
        public override void OnDestroy() {
            base.OnDestroy();
            
            Ctx.Deps.EventManager.FocusViewStateChanged -= OnFocusViewStateChanged;
        }

        public override SavedTaskState GetSavedState() => null;
    }
}
