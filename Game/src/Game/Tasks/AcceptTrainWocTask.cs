/*
 * Tutorial task whose outcome depends on how a spawned train ends up routed: after the click and
 * select-platform subtasks added by Create, each train spawn inspects the occupied track at the
 * train's first scheduled station. The task succeeds when one of that track's platform-connection
 * semaphores has exactly two connections and fails otherwise. The TrainSpawned listener is added
 * in the constructor, so both new and reloaded tasks listen, and it is removed in OnDestroy. Saved
 * state holds nothing beyond the base task state.
 */
using System.Linq;
using Game.Context;
using Game.Train;
using Game.Railroad;
using Game.Tasks.SubTasks;
using UnityEngine.Events;
using Utils;

namespace Game.Tasks
{
    public class AcceptTrainWocTask : Task
    {
        [System.Serializable]
        public class AcceptTrainWocTaskState : SavedTaskState
        {
            private AcceptTrainWocTaskState()
            {
            }

            public AcceptTrainWocTaskState(AcceptTrainWocTask item) : base(item)
            {
            }

            public override Task Load()
            {
                AcceptTrainWocTask task = new(uuid);
                LoadBase(task);
                return task;
            }
        }

        public static AcceptTrainWocTask Create(Station fromStation)
        {
            AcceptTrainWocTask task = new();
            task.AddSubTask(new ClickTrainCircleSubTask(fromStation, "accept_train_woc", true, false, false));
            task.AddSubTask(new SelectPlatformSubTask(fromStation, "whatever", false, false, false, true));

            task.SubTaskIconPosition(0, SubTask.TaskIconPlacement.Above);
            return task;
        }

        private AcceptTrainWocTask(string uuid = null) : base(uuid)
        {
            CachedLocalizedString cachedLocalizedString = new(Ctx.Deps.LocalizationController.TutorialTableReference, "task_accept_train_woc");
            SetDescription(cachedLocalizedString);

            Ctx.Deps.EventManager.StartListening(Ctx.Deps.EventManager.TrainSpawned, OnTrainSpawned);
        }

        public override void OnDestroy()
        {
            base.OnDestroy();

            Ctx.Deps.EventManager.StopListening(Ctx.Deps.EventManager.TrainSpawned, OnTrainSpawned);
        }

        private void OnTrainSpawned(object[] args)
        {
            Train.Train train = (Train.Train)args[0];
            // First() throws if no track at that station is Occupied; when several are, the first
            // in Values order is checked.
            Track track = train.FirstScheduled.Station.Tracks.Values.First(track => track.AllocationState == Node.State.Occupied);
            
            // All() is true for an empty set, so a platform connection with no semaphore also
            // fails. Example: semaphores with 1 and 3 connections fail; one with 2 fulfils.
            if (track.PlatformConnection.EndPoints.Where(endPoint => endPoint is Semaphore).All(endPoint => endPoint.Connections.Count != 2))
            {
                OnPrincipalGoalFailed();

                return;
            }

            OnPrincipalGoalFulfilled();
        }

        public override SavedTaskState GetSavedState()
        {
            return new AcceptTrainWocTaskState(this);
        }
    }
}
