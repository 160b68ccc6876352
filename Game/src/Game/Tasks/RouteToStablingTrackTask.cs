/*
 * A tutorial task in which the player routes from an automatic signal to a given track. Create
 * adds a left-click subtask for the signal and a routing subtask, with their icons above and
 * below. The constructor subscribes to PathCreated and OnDestroy unsubscribes. The goal is
 * fulfilled when a created path starts at the stored signal and ends at the stored destination,
 * and no saved state object is produced.
 */
using Game.Context;
using Game.Narrations;
using Game.Railroad;
using Game.Tasks.SubTasks;
using TaskIconPlacement = Game.Tasks.SubTasks.SubTask.TaskIconPlacement;


namespace Game.Tasks
{
    public class RouteToStablingTrackTask : Task
    {
        private readonly Semaphore autoSignal;
        private readonly Track destination;

        public static RouteToStablingTrackTask Create(Track destination, Semaphore autoSignal)
        {
            RouteToStablingTrackTask task = new RouteToStablingTrackTask(autoSignal, destination);
            task.AddSubTask(new LeftClickAutoSignalSubTask(autoSignal));
            task.AddSubTask(new RouteUsingAutoSignalSubTask(autoSignal, destination, null, false, false, false, "route_using_auto_signal_automatic_routing", false));
            task.SubTaskIconPosition(0, TaskIconPlacement.Above);
            task.SubTaskIconPosition(1, TaskIconPlacement.Below);
            return task;
        }
        
        private RouteToStablingTrackTask(Semaphore autoSignal, Track destination, string uuid=null) : base(uuid)
        {
            Utils.CachedLocalizedString description =  new Utils.CachedLocalizedString(Ctx.Deps.LocalizationController.TutorialTableReference, "task_route_to_stable_track");
            this.autoSignal = autoSignal;
            this.destination = destination;
            SetDescription(description);
            Ctx.Deps.EventManager.StartListening(Ctx.Deps.EventManager.PathCreated, OnPathCreated);
        }

        public override void OnActivate()
        {
            base.OnActivate();
            // Activation resets the game speed to normal through the time controller.
            Ctx.Deps.GameControllers.TimeController.TimeNormal();
        }
        
        private void OnPathCreated(object[] args)
        {
            // The first event argument is cast to Path; paths from another origin or to another
            // track are ignored.
            Path path = (Path)args[0];
            if (path.Origin == autoSignal && path.Destination == destination)
            {
                OnPrincipalGoalFulfilled();
            }
        }
        
        public override void OnDestroy()
        {
            base.OnDestroy();
            Ctx.Deps.EventManager.StopListening(Ctx.Deps.EventManager.PathCreated, OnPathCreated);
        }

        public override SavedTaskState GetSavedState()
        {
            return null;
        }
    }
}
