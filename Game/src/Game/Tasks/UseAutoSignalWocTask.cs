/*
 * Builds a tutorial task in which the player left-clicks a given auto signal and then routes a
 * path from it. Listening for PathCreated starts in the constructor and stops in OnDestroy, and
 * the principal goal is fulfilled once a created path's Origin is that same signal. Saved state
 * stores the signal by node name only when one is set; Load resolves it back and casts it to
 * Semaphore, so a missing or non-semaphore node yields null.
 */
using System;
using Game.Context;
using Game.Placeables;
using Game.Railroad;
using Game.Tasks.SubTasks;
using UIElements;
using UnityEngine;
using Newtonsoft.Json;
using UnityEngine.InputSystem;
using Utils;

namespace Game.Tasks {
    public class UseAutoSignalWocTask : Task {
        private readonly Semaphore autoSignal;
        
        public static UseAutoSignalWocTask Create(Semaphore autoSignal) {
            var task = new UseAutoSignalWocTask(autoSignal);
            task.AddSubTask(new LeftClickAutoSignalSubTask(autoSignal, "click_auto_signal_woc"));
            task.AddSubTask(new RouteUsingAutoSignalSubTask(autoSignal, null, "", false, false, false, "subtask_route_using_auto_signal", false ));
            task.SubTaskIconPosition(0, SubTask.TaskIconPlacement.Above);
            return task;
        }
        
        private UseAutoSignalWocTask(Semaphore autoSignal,string uuid = null) : base(uuid) {
            SetDescription(new CachedLocalizedString(Ctx.Deps.LocalizationController.TutorialTableReference, "task_use_auto_signal_woc"));
            this.autoSignal = autoSignal;
            Ctx.Deps.EventManager.StartListening(Ctx.Deps.EventManager.PathCreated, OnPathCreated);
        }
        
        public override void OnDestroy() {
            base.OnDestroy();
            Ctx.Deps.EventManager.StopListening(Ctx.Deps.EventManager.PathCreated, OnPathCreated);
        }
        
        private void OnPathCreated(object[] args)
        {
            // The as cast gives null for anything that is not a Path, so such events are ignored;
            // Origin is compared by reference.
            if ((args[0] as Path)?.Origin == autoSignal) {
                OnPrincipalGoalFulfilled();
            }
        }
        
        public override SavedTaskState GetSavedState() {
            return new UseAutoSignalWocTaskState(this);
        }

        [Serializable]
        public class UseAutoSignalWocTaskState : SavedTaskState {
            
            private SavedNodeReference autoSignal;
            
            private UseAutoSignalWocTaskState() { }

            public UseAutoSignalWocTaskState(UseAutoSignalWocTask item) : base(item) {
                if (item.autoSignal != null) {
                    // A name reference lets the signal be found again after loading; with no
                    // signal the field stays null.
                    autoSignal = new SavedNodeNameReference(item.autoSignal);
                }
            }

            public override Task Load() {
                var task = new UseAutoSignalWocTask(autoSignal?.GetNode() as Semaphore, uuid);
                LoadBase(task);
                return task;
            }
        }
    }
}
