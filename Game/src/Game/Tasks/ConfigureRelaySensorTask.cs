/*
 * Non-skippable tutorial task that opens a relay sensor's configuration panel. The player picks a
 * signal with the selector and then clicks the configurable route view for a track. The caller
 * supplies the description key. Both selector subtasks start without a widget; a coroutine started
 * on focus view changes binds them to the view's signal selector once the relay sensor view
 * exists. The event subscription lasts from construction until OnDestroy.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Game.Automation;
using Game.Building.RelaySensor;
using Game.Building.RelaySensor.FocusView;
using Game.Context;
using Game.FocusViews;
using Game.Railroad;
using Game.Tasks.SubTasks;
using UnityEngine;
using Utils;
using SubTask = Game.Tasks.SubTasks.SubTask;

namespace Game.Tasks {
    public class ConfigureRelaySensorTask : Task {
        private Coroutine coroutine;
        public override bool SkipAble => false;
        /// <summary>
        /// descriptionKey is passed unchanged to the localisation lookup as the task's sentence
        /// key.
        /// </summary>
        public static ConfigureRelaySensorTask Create(RelaySensor relaySensor, Semaphore sensorSignal, Track track, string descriptionKey) {
            ConfigureRelaySensorTask task = new ConfigureRelaySensorTask(descriptionKey);

            task.AddSubTask(new ShowConfigurationPanelSubtask<RelaySensorConfigurationFocusView>(relaySensor));
            task.AddSubTask(new ClickObjectSelectorSubtask(null, sensorSignal, null, "subtask_click_signal_selector"));
            task.AddSubTask(new SelectObjectSubtask(null, sensorSignal, null, "subtask_select_signal"));
            task.AddSubTask(new ClickConfigurableRouteViewSubtask(track));

            task.SubTaskIconPosition(0, SubTask.TaskIconPlacement.Above);
            
            return task;
        }

        private ConfigureRelaySensorTask(string description, string uuid = null) : base(uuid) {
            CachedLocalizedString sentence =
                new CachedLocalizedString(Ctx.Deps.LocalizationController.TutorialTableReference,
                    description);
            SetDescription(sentence);
            
            Ctx.Deps.EventManager.FocusViewStateChanged += OnFocusViewStateChanged;
        }
        
        private void OnFocusViewStateChanged(bool focusViewActive) {
            if (!Ctx.Deps.FocusViewController.IsFocusViewActive<RelaySensorConfigurationFocusView>()) {
                // Leaving the relay sensor view cancels the latest pending bind.
                if(coroutine != null) Ctx.Deps.GameController.StopCoroutine(coroutine);
                return;
            }
            
            coroutine = Ctx.Deps.GameController.StartCoroutine(SetSelectorDelayed());
        }

        private IEnumerator SetSelectorDelayed() {
            // Waits for the signal selector using the timeout argument 3, then proceeds whether or
            // not it appeared.
            yield return new WaitUntilWithTimeout(
                () => UnityEngine.Object.FindObjectOfType<RelaySensorConfigurationView>()?.SignalSelector != null,3,false);
            
            SelectObject signalSelector = UnityEngine.Object.FindObjectOfType<RelaySensorConfigurationView>().SignalSelector;

            // Single() needs exactly one subtask of each type, which Create provides; a second
            // click or select subtask would make it throw.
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
