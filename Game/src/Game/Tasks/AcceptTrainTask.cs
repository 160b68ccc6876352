/*
 * Tutorial task asking the player to accept a given train at its first scheduled platform, through
 * a click-the-train-circle subtask followed by a select-platform subtask. The description is
 * filled with that platform's station name and platform number. When active it listens for train
 * spawns and is also fulfilled at once if the tracked train is already on board. Saving stores a
 * reference to the train, which Load resolves back before passing the task to LoadBase.
 */
using Game.Context;
using Game.Train;
using Game.Railroad;
using Game.Tasks.SubTasks;
using UnityEngine.Events;
using Utils;

namespace Game.Tasks
{
    public class AcceptTrainTask : Task
    {
        [System.Serializable]
        public class AcceptTrainTaskState : SavedTaskState
        {
            private readonly Train.Train.SavedTrainReference train;

            private AcceptTrainTaskState()
            {
            }

            public AcceptTrainTaskState(AcceptTrainTask item) : base(item)
            {
                this.train = new Train.Train.SavedTrainReference(item.train);
            }

            public override Task Load()
            {
                // The train is set through the initializer right after the private constructor,
                // which sets neither description nor subtasks; it has to be set before activation
                // reads train.OnBoard.
                var task = new AcceptTrainTask(uuid) { train = this.train.Load(), };
                LoadBase(task);
                return task;
            }
        }
        private Train.Train train;
        
        public AcceptTrainTask(Train.Train train) : base()
        {
            CachedLocalizedString cachedLocalizedString = new(Ctx.Deps.LocalizationController.TutorialTableReference, "task_accept_train_text");

            this.train = train;
            // Both the description and the two subtasks are tied to the station of the train's
            // first scheduled platform.
            IPlatformConnection platformConnection = train.FirstScheduled.Platform;
            SetDescription(cachedLocalizedString, platformConnection.Platform.Station.LocalizedName, platformConnection.Platform.StationNumber);

            AddSubTask(new ClickTrainCircleSubTask(platformConnection.Platform.Station, "click_train_circle", true, true, true));
            AddSubTask(new SelectPlatformSubTask(platformConnection.Platform.Station, "select_platform", true, true, true, true));
            
            SubTaskIconPosition(0, SubTask.TaskIconPlacement.Below);
        }

        private AcceptTrainTask(string uuid = null) : base(uuid)
        {

        }
        
        protected override void AfterActivationOrLoadAsActive()
        {
            base.AfterActivationOrLoadAsActive();
            
            Ctx.Deps.EventManager.StartListening(Ctx.Deps.EventManager.TrainSpawned, OnTrainSpawned);
            
            if (train.OnBoard)
            {
                OnPrincipalGoalFulfilled();
            }
        }
        
        private void OnTrainSpawned(object[] args)
        {
            // The first event argument must be a Train for the cast to succeed; a null one is
            // ignored. The spawned train is not compared with the tracked one, so any spawn
            // fulfils the task.
            Train.Train train = (Train.Train)args[0];

            if (train == null)
            {
                return;
            }

            OnPrincipalGoalFulfilled();
        }
        
        public override SavedTaskState GetSavedState()
        {
            return new AcceptTrainTaskState(this);
        }
    }
}
