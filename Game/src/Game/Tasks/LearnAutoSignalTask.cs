/*
 * Teaches routing with an auto signal: the player clicks the signal, then routes from it. The goal
 * is fulfilled by any path created from that signal, or at once on activation when a route already
 * existed. It fails when a manual signal is built at the auto signal's grid point or when any
 * signal there is bulldozed. The constructor subscribes to path creation through the event manager
 * and to signal build and bulldoze through C# events, and OnDestroy removes all three.
 */
using System;
using Game.Context;
using Game.Railroad;
using Game.Tasks.SubTasks;
using Utils;

namespace Game.Tasks
{
    public class LearnAutoSignalTask : Task
    {
        private readonly Semaphore autoSignal;
        private readonly bool pathAlreadyCreated;

        public static LearnAutoSignalTask Create(Semaphore autoSignal, bool routeAlreadyCreated)
        {
            var task = new LearnAutoSignalTask(autoSignal, routeAlreadyCreated);
            task.AddSubTask(new LeftClickAutoSignalSubTask(autoSignal, "click_auto_signal", true, true, false));
            task.AddSubTask(new RouteUsingAutoSignalSubTask(autoSignal, null, "route_using_auto_signal", true, true, true, "subtask_route_using_auto_signal", false));
            task.SubTaskIconPosition(0, SubTask.TaskIconPlacement.Above);
            return task;
        }

        /// <summary>
        /// Subscriptions are made here in the constructor, so they are live from creation or load,
        /// not only after activation.
        /// </summary>
        private LearnAutoSignalTask(Semaphore autoSignal, bool pathAlreadyCreated, string uuid = null) : base(uuid)
        {
            var description = new CachedLocalizedString(Context.Ctx.Deps.LocalizationController.TutorialTableReference, "task_learn_auto_signal");
            this.autoSignal = autoSignal;
            this.pathAlreadyCreated = pathAlreadyCreated;
            SetDescription(description);

            Context.Ctx.Deps.EventManager.StartListening(Context.Ctx.Deps.EventManager.PathCreated, OnPathCreated);
            Context.Ctx.Deps.EventManager.SemaphoreBuilt += OnSemaphoreBuilt;
            Context.Ctx.Deps.EventManager.SemaphoreBulldozed += OnSemaphoreBulldozed;
        }

        protected override void AfterActivationOrLoadAsActive()
        {
            base.AfterActivationOrLoadAsActive();
            // Set from the routeAlreadyCreated argument of Create, this flag lets the task
            // complete right away when it is activated or loaded as active.
            if (pathAlreadyCreated)
            {
                OnPrincipalGoalFulfilled();
            }
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            Ctx.Deps.EventManager.StopListening(Ctx.Deps.EventManager.PathCreated, OnPathCreated);
            Ctx.Deps.EventManager.SemaphoreBuilt -= OnSemaphoreBuilt;
            Ctx.Deps.EventManager.SemaphoreBulldozed -= OnSemaphoreBulldozed;
        }

        private void OnSemaphoreBuilt(Semaphore semaphore)
        {
            // Building an auto signal at the same point does not fail the goal; only the manual
            // type does.
            if (semaphore.GridPoint.Equals(autoSignal.GridPoint) && semaphore.Type == Semaphore.SemaphoreType.Manual)
            {
                OnPrincipalGoalFailed();
            }
        }
        
        private void OnSemaphoreBulldozed(Semaphore semaphore)
        {
            if (semaphore.GridPoint.Equals(autoSignal.GridPoint))
            {
                OnPrincipalGoalFailed();
            }
        }

        private void OnPathCreated(object[] args)
        {
            // The as casts turn an unexpected argument or a non-semaphore origin into null instead
            // of throwing.
            var path = args[0] as Path;
            var origin = path?.Origin as Semaphore;
            if (origin == autoSignal)
            {
                OnPrincipalGoalFulfilled();
            }
        }
        
        public override SavedTaskState GetSavedState()
        {
            return new LearnAutoSignalTaskState(this);
        }

        /////////////////////////////////////
        /// Saving
        /////////////////////////////////////
        
        [Serializable]
        public class LearnAutoSignalTaskState : SavedTaskState
        {
            private SavedNodeReference autoSignal;
            private bool pathAlreadyCreated;

            private LearnAutoSignalTaskState() { }
            
            public LearnAutoSignalTaskState(LearnAutoSignalTask item) : base(item)
            {
                // The signal is saved by name, and only when one exists; Load uses ?. so a missing
                // reference restores a null signal.
                if (item.autoSignal != null)
                {
                    autoSignal = new SavedNodeNameReference(item.autoSignal);
                }
                pathAlreadyCreated = item.pathAlreadyCreated;

            }

            public override Task Load()
            {
                var item = new LearnAutoSignalTask(autoSignal?.GetNode() as Semaphore, pathAlreadyCreated, uuid);
                LoadBase(item);
                return item;
            }
        }
    }
}
