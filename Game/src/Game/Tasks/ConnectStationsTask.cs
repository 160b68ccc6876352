/*
 * Guides the player through joining two stations by track, then judges the result. Create queues
 * four subtasks in order: open the build menu, pick the one track item whose speed index is 1,
 * connect the two stations, and close the menu. Once the task is active, each track build rebuilds
 * the interlocking and fulfils the goal when the stations are connected, while a spawned train
 * fails the goal if its platform lacks a signal with exactly two connections. Listeners are added
 * on activation or load as active and removed in OnDestroy.
 */
using System;
using System.Linq;
using Game.Building.Track;
using Game.Context;
using Game.Railroad;
using Game.Tasks.SubTasks;
using Game.Train;
using Utils;

namespace Game.Tasks
{
    public class ConnectStationsTask : Task
    {

        private readonly Station fromStation;
        private readonly Station toStation;
        
        
        public static ConnectStationsTask Create(
            Station fromStation, Station toStation)
        {
            var task = new ConnectStationsTask(
                fromStation, toStation);
            task.AddSubTask(new OpenBuildMenuSubTask("connect_stations_woc", true, true, false, false,false, true));
            // Single throws unless exactly one track item has speed index 1, so the repository
            // must hold one such item.
            task.AddSubTask(new SelectBuildingItemSubTask(
                Ctx.Deps.BuildingItemRepository.GetItems<TrackItem>()
                    .Single((trackItem) => trackItem.TrackSpeedIdx == 1)));
            task.AddSubTask(new ConnectStationsSubTask(fromStation, toStation));
            task.AddSubTask(new CloseBuildMenuSubTask());
            // Only the first subtask's icon placement is set; the others keep whatever the base
            // class gives them.
            task.SubTaskIconPosition(0, SubTask.TaskIconPlacement.Above);
            return task;
        }

        private ConnectStationsTask(Station fromStation, Station toStation, string uuid = null) : base(uuid)
        {
            this.fromStation = fromStation;
            this.toStation = toStation;

            var description = new CachedLocalizedString(Ctx.Deps.LocalizationController.TutorialTableReference, "task_connect_stations");
            SetDescription(description);
        }

        protected override void AfterActivationOrLoadAsActive()
        {
            base.AfterActivationOrLoadAsActive();
            // Listeners are added only once the task is active or loaded as active, so an inactive
            // task does not react to track or trains.
            Ctx.Deps.EventManager.StartListening(Ctx.Deps.EventManager.TrainSpawned, OnTrainSpawned);
            Ctx.Deps.EventManager.StartListening(Ctx.Deps.EventManager.TrackBuilt, OnTrackBuilt);
        }

        public override void OnActivate()
        {
            base.OnActivate();
            
            // Runs the connection check once at activation, so stations that are already joined
            // fulfil the goal without waiting for the next track build; the handler ignores its
            // argument, so null is fine.
            OnTrackBuilt(null);
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            Ctx.Deps.EventManager.StopListening(Ctx.Deps.EventManager.TrainSpawned, OnTrainSpawned);
            Ctx.Deps.EventManager.StopListening(Ctx.Deps.EventManager.TrackBuilt, OnTrackBuilt);
        }

        private async void OnTrackBuilt(object[] args)
        {
            // The interlocking is rebuilt first so AreStationsConnected sees the track just built;
            // since the method is async void, the check runs after Build completes and the event
            // caller does not wait for it.
            await new InterlockingBuilder().Build();
            
            if (Ctx.Deps.Interlocking.AreStationsConnected(fromStation, toStation))
                OnPrincipalGoalFulfilled();
        }

        private void OnTrainSpawned(object[] args)
        {
            var train = ((Train.Train) args[0]);

            // Takes the first occupied track at the train's first scheduled station, then the
            // semaphores among its platform connection's endpoints; First throws if no track there
            // is occupied. All is true on an empty sequence, so a platform with no semaphore
            // endpoints also fails. Example: semaphores with 1 and 3 connections give true and
            // fail the goal, while one with 2 gives false.
            bool notEnoughConnectionsWithSignal = train.FirstScheduled.Station.Tracks.Values.First(track => track.AllocationState == Node.State.Occupied).PlatformConnection.EndPoints
                .Where(endPoint => endPoint is Semaphore).All(endPoint => endPoint.Connections.Count != 2);
            if (notEnoughConnectionsWithSignal)
                OnPrincipalGoalFailed();
        }

        public override SavedTaskState GetSavedState()
        {
            return new ConnectStationsTaskState(this);
        }
        
        /////////////////////////////////////
        /// Saving
        /////////////////////////////////////
        
        [Serializable]
        public class ConnectStationsTaskState : SavedTaskState
        { 
            private SavedStationReference fromStation;
            private SavedStationReference toStation;

            private ConnectStationsTaskState() { }
            
            /// <summary>
            /// Stations are stored as SavedStationReference values and resolved back through Load
            /// when the task is restored.
            /// </summary>
            public ConnectStationsTaskState(ConnectStationsTask item) : base(item)
            {
                fromStation = new SavedStationReference(item.fromStation);
                toStation = new SavedStationReference(item.toStation);
            }

            public override Task Load()
            {
                var item = new ConnectStationsTask(fromStation.Load(), toStation.Load(), uuid);
                LoadBase(item);
                return item;
            }
        }
    }
}
