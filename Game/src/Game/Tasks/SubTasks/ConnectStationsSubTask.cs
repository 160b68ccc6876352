/*
 * Tutorial step completed once the interlocking reports two given stations as connected. The
 * result is cached in areStationsConnected: it is computed once in the constructor and recomputed
 * after every TrackBuilt event, once the interlocking has been rebuilt, so EvaluateState only
 * reads the flag. The constructor subscribes to TrackBuilt and OnDestroy unsubscribes, so
 * OnDestroy has to be called when the subtask is discarded. The saved state stores both station
 * references and rebuilds through the constructor, which computes the flag again.
 */
using System;
using Game.Context;
using Game.Railroad;
using UnityEngine;

namespace Game.Tasks.SubTasks
{
    public class ConnectStationsSubTask : SubTask
    {
        private readonly Station fromStation;
        private readonly Station toStation;

        /// <summary>
        /// Changed only by EvaluateConnected; it keeps its old value between a track being built
        /// and the rebuild finishing.
        /// </summary>
        private bool areStationsConnected;
        
        public override string NarrationKey => "";
        
        protected override string LsKey => "subtask_connect_stations";

        public override bool SuspendedByPreceding => true;
        
        public override Board.IFocusable GameBoardAreaToTag => null;

        public override GameObject UiElementToTag => null;

        public ConnectStationsSubTask(Station fromStation, Station toStation)
        {
            this.fromStation = fromStation;
            this.toStation = toStation;
            this.SetDescription(fromStation.LocalizedName, toStation.LocalizedName);
            this.SetActionToDo();
            
            // Computed up front so a subtask created or loaded with the stations already connected
            // is Fulfilled on its first evaluation.
            this.EvaluateConnected();

            Ctx.Deps.EventManager.StartListening(Ctx.Deps.EventManager.TrackBuilt, this.OnTrackBuilt);
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            Ctx.Deps.EventManager.StopListening(Ctx.Deps.EventManager.TrackBuilt, this.OnTrackBuilt);
        }

        private async void OnTrackBuilt(object[] args)
        {
            // The rebuild is awaited so the connectivity check sees an interlocking that includes
            // the new track.
            await new InterlockingBuilder().Build();
            this.EvaluateConnected();
        }

        private void EvaluateConnected()
        {
            this.areStationsConnected = Ctx.Deps.Interlocking.AreStationsConnected(this.fromStation, this.toStation);
        }

        protected override SubTaskStatus EvaluateState(bool anyPreviousToDo)
        {
            if (!this.areStationsConnected)
            {
                return SubTaskStatus.ToDo;
            }

            return SubTaskStatus.Fulfilled;
        }

        public override SavedSubTaskState GetSavedState()
        {
            return new ConnectStationsSubTaskState(this);
        }

        [Serializable]
        public class ConnectStationsSubTaskState : SavedSubTaskState
        {
            private readonly SavedStationReference fromStation;
            private readonly SavedStationReference toStation;

            private ConnectStationsSubTaskState()
            {
                
            }

            public ConnectStationsSubTaskState(ConnectStationsSubTask item)
                : base(item)
            {
                this.fromStation = new SavedStationReference(item.fromStation);
                this.toStation = new SavedStationReference(item.toStation);
            }

            public override SubTask Load()
            {
                var item = new ConnectStationsSubTask(this.fromStation.Load(), this.toStation.Load());
                LoadBase(item);
                return item;
            }
        }
    }
}
