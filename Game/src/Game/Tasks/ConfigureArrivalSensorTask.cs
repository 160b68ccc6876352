/*
 * Non-skippable tutorial task that opens an arrival sensor's configuration panel and has the
 * player pick the sensor's signal and then its station through two selectors. The selector
 * subtasks are created without selector widgets, because those exist only once the panel's view is
 * built. Whenever the focus view state changes and the arrival sensor view is the active one, a
 * coroutine waits for that view and hands its signal and station selectors to the matching
 * subtasks. Switching away stops the pending coroutine, and OnDestroy removes the event
 * subscription.
 */
using System.Collections;
using System.Collections.Generic;
using Game.Automation;
using Game.Context;
using Game.FocusViews.ArrivalSensor;
using Game.Railroad;
using Game.Railroad.Sensor;
using Game.Tasks.SubTasks;
using UnityEngine;
using Utils;
using SubTask = Game.Tasks.SubTasks.SubTask;

namespace Game.Tasks {
    public class ConfigureArrivalSensorTask : Task {
        /// <summary>
        /// Handle of the latest selector-binding coroutine, kept so it can be stopped when another
        /// view takes over.
        /// </summary>
        private Coroutine coroutine;
        public override bool SkipAble => false;


        public static ConfigureArrivalSensorTask Create(ArrivalSensor arrivalSensor, Semaphore sensorSignal, Station sensorStation) {
            ConfigureArrivalSensorTask task = new ConfigureArrivalSensorTask();

            task.AddSubTask(new ShowConfigurationPanelSubtask<ArrivalSensorConfigurationFocusView>(arrivalSensor));
            // The selector argument is null here; SetSelectorDelayed supplies it once the view
            // exists.
            task.AddSubTask(new ClickObjectSelectorSubtask(null, sensorSignal, null, "subtask_click_signal_selector"));
            task.AddSubTask(new SelectObjectSubtask(null, sensorSignal, null, "subtask_select_signal"));
            task.AddSubTask(new ClickObjectSelectorSubtask(null, sensorStation, null, "subtask_click_station_selector"));
            task.AddSubTask(new SelectObjectSubtask(null, sensorStation, null, "subtask_select_station"));
            
            task.SubTaskIconPosition(0, SubTask.TaskIconPlacement.Above);
            
            return task;
        }
        private ConfigureArrivalSensorTask(string uuid = null) : base(uuid) {
            CachedLocalizedString sentence =
                new CachedLocalizedString(Ctx.Deps.LocalizationController.TutorialTableReference,
                    $"task_configure_arrival_sensor");
            SetDescription(sentence);
            
            // Because the subscription is made in the constructor, the handler runs on every focus
            // view change for the task's lifetime, not only while the task is active.
            Ctx.Deps.EventManager.FocusViewStateChanged += OnFocusViewStateChanged;
        }
        
        private void OnFocusViewStateChanged(bool focusViewActive) {
            // The event's bool is not used; the controller is asked directly whether this
            // particular view type is active.
            if (!Ctx.Deps.FocusViewController.IsFocusViewActive<ArrivalSensorConfigurationFocusView>()) {
                if(coroutine != null) Ctx.Deps.GameController.StopCoroutine(coroutine);
                return;
            }
            
            coroutine = Ctx.Deps.GameController.StartCoroutine(SetSelectorDelayed());
        }

        private IEnumerator SetSelectorDelayed() {
            // Polls until the view and its signal selector exist, using the timeout argument 3,
            // and then continues either way.
            yield return new WaitUntilWithTimeout(
                () => UnityEngine.Object.FindObjectOfType<ArrivalSensorConfigurationView>()?.SignalSelector != null,3,false);
            
            SelectObject signalSelector = UnityEngine.Object.FindObjectOfType<ArrivalSensorConfigurationView>().SignalSelector;
            SelectObject stationSelector = UnityEngine.Object.FindObjectOfType<ArrivalSensorConfigurationView>().StationSelector;

            foreach (ClickObjectSelectorSubtask subtask in
                     GetSubtasks<ClickObjectSelectorSubtask>()) {
                
                // Subtasks are matched by the type of object they target: the station subtask gets
                // the station selector and the signal subtask gets the signal selector.
                if(subtask.ObjectToSelect is Station) subtask.SetSelector(stationSelector);
                else if(subtask.ObjectToSelect is Semaphore) subtask.SetSelector(signalSelector);
            }
            
            foreach (SelectObjectSubtask subtask in
                     GetSubtasks<SelectObjectSubtask>()) {
                
                // The same matching for the selection steps, so each click and select pair shares
                // one selector widget.
                if(subtask.ObjectToSelect is Station) subtask.SetSelector(stationSelector);
                else if(subtask.ObjectToSelect is Semaphore) subtask.SetSelector(signalSelector);
            }
        }

        public override void OnDestroy() {
            base.OnDestroy();
            
            Ctx.Deps.EventManager.FocusViewStateChanged -= OnFocusViewStateChanged;
        }

        public override SavedTaskState GetSavedState() => null;
    }
}
