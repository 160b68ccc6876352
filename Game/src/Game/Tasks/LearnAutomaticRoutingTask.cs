/*
 * Teaches automatic routing in three steps: click the auto signal, route from it to the
 * destination track, then wait for the train to arrive there. The goal is fulfilled either by a
 * path from that signal to that destination or by any train schedule finishing. Listeners are
 * added in the constructor and removed in OnDestroy, and GetSavedState returns null.
 */
using Game.Context;
using Game.Railroad;
using Game.Tasks.SubTasks;
using Game.Train;
using UnityEngine;
using Utils;

namespace Game.Tasks
{
    public class LearnAutomaticRoutingTask : Task
    {
        private readonly Semaphore autoSignal;
        private readonly Track destination;
        
        public static LearnAutomaticRoutingTask Create(Train.Train train, Track destination, Semaphore autoSignal)
        {
            var task = new LearnAutomaticRoutingTask(autoSignal, destination);
            task.AddSubTask(new LeftClickAutoSignalSubTask(autoSignal));
            task.AddSubTask(new RouteUsingAutoSignalSubTask(autoSignal, destination, null, false, false, false, "route_using_auto_signal_automatic_routing", false));
            task.AddSubTask(new WaitForArrivalSubTask(train, destination));
            task.SubTaskIconPosition(0, SubTask.TaskIconPlacement.Above);
            return task;
        }

        private LearnAutomaticRoutingTask(Semaphore autoSignal, Track destination, string uuid = null) : base(uuid)
        {
            var description = new CachedLocalizedString(Context.Ctx.Deps.LocalizationController.TutorialTableReference, "task_learn_automatic_routing");
            this.autoSignal = autoSignal;
            this.destination = destination;
            SetDescription(description);
            
            Context.Ctx.Deps.EventManager.StartListening(Context.Ctx.Deps.EventManager.PathCreated, OnPathCreated);
            Context.Ctx.Deps.EventManager.StartListening(Context.Ctx.Deps.EventManager.TrainScheduleFinished, OnTrainScheduleFinished);
        }

        /// <summary>
        /// Ignores its arguments, so the end of any train's schedule counts, not only the guided
        /// train's.
        /// </summary>
        private void OnTrainScheduleFinished(object[] args)
        {
            OnPrincipalGoalFulfilled();
        }

        private void OnPathCreated(object[] args)
        {
            // The direct cast throws if the event carries something other than a Path; a path from
            // the signal to a different track is ignored.
            var path = (Path) args[0];
            if (path.Origin == autoSignal && path.Destination == destination)
            {
                OnPrincipalGoalFulfilled();
            }
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            
            Context.Ctx.Deps.EventManager.StopListening(Context.Ctx.Deps.EventManager.PathCreated, OnPathCreated);
            Context.Ctx.Deps.EventManager.StopListening(Context.Ctx.Deps.EventManager.TrainScheduleFinished, OnTrainScheduleFinished);
        }

        public override SavedTaskState GetSavedState()
        {
            return null;
        }
    }
}
