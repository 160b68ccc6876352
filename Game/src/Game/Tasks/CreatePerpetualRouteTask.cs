/*
 * Teaches setting up a perpetual route from an auto signal: first activate the perpetual circuit
 * on that signal, then route from it to the given track. The constructor subscribes to path
 * creation and OnDestroy drops the subscription. The goal is fulfilled when a path starting at the
 * signal is created while the signal has a perpetual route target. GetSavedState returns null
 * instead of a state object, and SkipAble is false.
 */
using Game.Railroad;
using Game.Tasks.SubTasks;
using Utils;

namespace Game.Tasks
{
    public class CreatePerpetualRouteTask : Task
    {
        private readonly Semaphore autoSignal;
    
        public override bool SkipAble => false;

        public static CreatePerpetualRouteTask Create(Semaphore autoSignal, Track trackToRouteTo)
        {
            var task = new CreatePerpetualRouteTask(autoSignal);
            
            task.AddSubTask(new ActivatePerpetualCircuitSubTask(autoSignal));
            task.AddSubTask(new RouteUsingAutoSignalSubTask(autoSignal, trackToRouteTo, null, false, false, false, "subtask_route_using_auto_signal", true));
            
            task.SubTaskIconPosition(0, SubTask.TaskIconPlacement.Above);
            // Subtask 0 is the circuit activation and subtask 1 is the routing step, so their
            // icons sit on opposite sides.
            task.SubTaskIconPosition(1, SubTask.TaskIconPlacement.Below);

            return task;
        }
        
        private CreatePerpetualRouteTask(Semaphore autoSignal, string uuid = null) : base(uuid)
        {
            this.autoSignal = autoSignal;

            var description = new CachedLocalizedString(Context.Ctx.Deps.LocalizationController.TutorialTableReference, "task_create_perpetual_route");
            SetDescription(description);
            
            Context.Ctx.Deps.EventManager.StartListening(Context.Ctx.Deps.EventManager.PathCreated, OnPathCreated);
        }

        private void OnPathCreated(object[] args)
        {
            var path = (Path) args[0];
            // Both conditions must hold: paths from other origins are ignored, and so is a path
            // from this signal made before its perpetual target is set.
            if (path.Origin != autoSignal || autoSignal.PerpetualAutoRouteTo == null)
                return;

            OnPrincipalGoalFulfilled();
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            
            Context.Ctx.Deps.EventManager.StopListening(Context.Ctx.Deps.EventManager.PathCreated, OnPathCreated);
        }

        public override SavedTaskState GetSavedState()
        {
            return null;
        }
    }
}
