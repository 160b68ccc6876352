/*
 * Waits until a train has left a given stop on its schedule. The stop is tracked as an index into
 * the train's actual visits. The constructor seeds that index from the stop's position in the
 * scheduled visits. It then subscribes to station arrivals, and OnTrainArrivedToStation shifts the
 * index by one for each extra visit. EvaluateState reads the visit at that index and checks
 * whether it has departed. OnDestroy removes the event subscription, and the saved state carries
 * the index so shifts survive a reload.
 */
using System.Linq;
using Game.Context;
using Game.Narrations;
using Game.Railroad;
using Game.Schedule;
using Game.Train;
using UnityEngine;
using Utils;

namespace Game.Tasks.SubTasks
{
    public class WaitForDepartureSubTask : AbstractNarrationSubTask
    {
        private readonly Train.Train train;
        private readonly StationVisit departFrom;
        /// <summary>
        /// Index into ActualVisits, not ScheduledVisits. It drifts from the scheduled index
        /// whenever the train makes a visit the schedule does not hold.
        /// </summary>
        private int departFromVisitIndex;
        protected override string LsKey => "subtask_wait_for_departure";

        public override bool RequiresAction => false;
        public override bool SuspendedByPreceding => true;
        public override bool DisplayTagWhenSuspended => false;

        public override Board.IFocusable GameBoardAreaToTag
        {
            // Tags the stop's platform board connection when it has one. Otherwise it tags the
            // board connection of the station's first active track, and null if no track is
            // active.
            get => ((departFrom.Platform?.PlatformConnection?.BoardConnection) == null) 
                ? departFrom.Station.Tracks.Values.FirstOrDefault(track => track.Active)?.BoardConnection
                : (Board.IFocusable)departFrom.Platform.PlatformConnection.BoardConnection;

        }

        public override GameObject UiElementToTag => null;

        public WaitForDepartureSubTask(Train.Train train, StationVisit departFrom, string narrationKey = "waiting_departure_task") : base(narrationKey, true, false, true)
        {
            SetDescription();

            this.train = train;
            this.departFrom = departFrom;
            departFromVisitIndex = this.train.ScheduledVisits.IndexOf(departFrom);

            Ctx.Deps.EventManager.TrainArrivedToStation += OnTrainArrivedToStation;
        }
        /// <summary>
        /// An arrival counts as extra if its station is not in the schedule, or if the train has
        /// now visited it more often than scheduled. Example: the schedule is A, B, C and the index
        /// for C is 2; an unscheduled stop at D makes the index 3, which is where C will land in
        /// ActualVisits.
        /// </summary>
        private void OnTrainArrivedToStation(Train.Train arrivedTrain, StationVisit scheduledVisit)
        {
            if (arrivedTrain != train)
                return;
            
            // Once done, the index is no longer needed, so later arrivals are ignored.
            if (Status == SubTask.SubTaskStatus.Done)
                return;
            
            // When a new action is added, indexes shift by one
            if (train.ScheduledVisits.All(visit => visit.Station != arrivedTrain.LastVisited.Station) 
                || train.ActualVisits.Count(visit => visit.Station == arrivedTrain.LastVisited.Station) >
                train.ScheduledVisits.Count(visit => visit.Station == arrivedTrain.LastVisited.Station)    
            )
                departFromVisitIndex += 1;
        }

        protected override SubTaskStatus EvaluateState(bool anyPreviousToDo)
        {
            // A finished schedule whose last visit has departed counts as done, whatever the index
            // says.
            if (train.FinishedSchedule && (train.LastVisited?.Departed ?? false))
                return SubTaskStatus.Done;
            // Example: with index 2 the train needs at least three actual visits before the target
            // visit exists.
            if (train.ActualVisits.Count < departFromVisitIndex + 1)
                return SubTaskStatus.ToDo;
            if (!train.ActualVisits[departFromVisitIndex].Departed)
                return SubTaskStatus.ToDo;
            return SubTaskStatus.Done;
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            // Unsubscribing stops the event from calling into a destroyed subtask.
            Ctx.Deps.EventManager.TrainArrivedToStation -= OnTrainArrivedToStation;
        }
        public override SavedSubTaskState GetSavedState()
        {
            return new WaitForDepartureSubTaskState(this);
        }
        [System.Serializable]
        public class WaitForDepartureSubTaskState : SavedAbstractNarrationSubTaskState
        {
            private Train.Train.SavedTrainReference train;
            private StationVisit.SavedStationVisit departFrom;
            private int departFromVisitIndex;
            private WaitForDepartureSubTaskState() { }

            public WaitForDepartureSubTaskState(WaitForDepartureSubTask item) : base(item)
            {
                this.train = new Train.Train.SavedTrainReference(item.train);
                this.departFrom = new StationVisit.SavedStationVisit(item.departFrom);
                this.departFromVisitIndex = item.departFromVisitIndex;
            }
            public override SubTask Load()
            {
                // The constructor recomputes the index from the schedule and subscribes again. The
                // initializer then overwrites the index with the saved, possibly shifted, value.
                var item = new WaitForDepartureSubTask(
                    this.train.Load(),
                    this.departFrom.Load(),
                    "waiting_departure_task"
                )
                {
                    departFromVisitIndex = this.departFromVisitIndex,
                };

                base.LoadBase(item);
                return item;
            }
        }
    }
}
