/*
 * Waits for an expected train to appear, and reports Fulfilled once the train is waiting to be
 * spawned or is on the board. The board tag points at a station track.
 */
using System.Linq;
using UnityEngine;

namespace Game.Tasks.SubTasks
{
    public class WaitForUpcomingTrainSubtask : SubTask
    {
        private readonly Railroad.Station station;
        private readonly Train.Train upcomingTrain;

        public override bool RequiresAction => false;
        public override bool DisplayTagWhenSuspended => false;
        protected override string LsKey => "subtask_wait_for_upcoming_train";
        public override Vector3 ExternalIconOffset => Vector3.up * 30;
        /// <summary>
        /// Picks the first station track whose platform has StationNumber 2 and tags its board
        /// node. If no such track exists, it gives null.
        /// </summary>
        public override Board.IFocusable GameBoardAreaToTag => 
            station.Tracks.Values
                      .FirstOrDefault(track => track.Platform.StationNumber == 2)?
                      .BoardNode;

        public override GameObject UiElementToTag => null;
        
        public WaitForUpcomingTrainSubtask(Railroad.Station station, Train.Train upcomingTrain)
        {
            this.station = station;
            this.upcomingTrain = upcomingTrain;

            SetDescription();
        }

        protected override SubTaskStatus EvaluateState(bool anyPreviousToDo)
        {
            if (!upcomingTrain.IsWaitingToBeSpawned && !upcomingTrain.OnBoard)
                return SubTaskStatus.ToDo;
            return SubTaskStatus.Fulfilled;
        }
        
        public override SavedSubTaskState GetSavedState()
        {
            return new WaitForUpcomingTrainSubtaskState(this);
        }
        [System.Serializable]
        public class WaitForUpcomingTrainSubtaskState : SavedSubTaskState
        {
            /// <summary>
            /// Both the station and the train are saved as references and loaded back through the
            /// constructor.
            /// </summary>
            public Railroad.SavedStationReference station;
            private Train.Train.SavedTrainReference train;

            private WaitForUpcomingTrainSubtaskState() { }
            public WaitForUpcomingTrainSubtaskState(WaitForUpcomingTrainSubtask item) : base(item)
            {
                this.station = new Railroad.SavedStationReference(item.station);
                this.train = new Train.Train.SavedTrainReference(item.upcomingTrain);
            }
            public override SubTask Load()
            {
                var item = new WaitForUpcomingTrainSubtask(
                    this.station.Load(), this.train.Load()
                );

                base.LoadBase(item);
                return item;
            }
        }
    }
}
