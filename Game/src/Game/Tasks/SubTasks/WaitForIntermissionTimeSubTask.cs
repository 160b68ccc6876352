/*
 * Waits for the intermission before a train's next leg. It counts as done once a
 * WaitingTrainIconPlaceable exists for that next-leg train. The next-leg train is read from the
 * given train at construction. EvaluateState searches the placeable controller until it finds the
 * icon, then caches it.
 */
using System.Linq;
using Game.Context;
using Game.GameIcons.WaitingTrain;
using Game.Train;
using Utils;
using UnityEngine;

namespace Game.Tasks.SubTasks
{
    public class WaitForIntermissionTimeSubTask : SubTask
    {
        private readonly Train.Train train;
        /// <summary>
        /// Captured once, so a later change to train.NextLegTrain does not affect this subtask.
        /// </summary>
        private readonly Train.Train nextLegTrain;
        private WaitingTrainIconPlaceable waitingTrainIconPlaceable;

        protected override string LsKey => "subtask_wait_for_intermission_time";
        public override Board.IFocusable GameBoardAreaToTag => null;
        public override GameObject UiElementToTag => null;
        public override bool SuspendedByPreceding => true;
        public override bool RequiresAction => false;
        
        /// <summary>
        /// Lets the owning task's principal goal mark this subtask done without its own check
        /// passing.
        /// </summary>
        protected override bool DoneWhenPrincipalGoalFulfilled => true;
        
        public WaitForIntermissionTimeSubTask(Train.Train train)
        {
            this.train = train;
            this.nextLegTrain = train.NextLegTrain;

            SetDescription();
        }
        
        protected override SubTaskStatus EvaluateState(bool anyPreviousToDo)
        {
            // The lookup runs only while nothing is cached. SingleOrDefault throws if more than
            // one icon belongs to the next-leg train. Once found, the subtask stays Done even if
            // the icon goes away.
            waitingTrainIconPlaceable ??= Ctx.Deps.PlaceableController.GetPlaceablesOfType<WaitingTrainIconPlaceable>().SingleOrDefault((placeable) => placeable.Train == this.nextLegTrain);
            if(waitingTrainIconPlaceable != null)
                return SubTaskStatus.Done;
            return SubTaskStatus.ToDo;
        }
        
        public override SavedSubTaskState GetSavedState()
        {
            return new WaitForIntermissionTimeSubTaskState(this);
        }

        [System.Serializable]
        public class WaitForIntermissionTimeSubTaskState : SavedSubTaskState
        {
            /// <summary>
            /// Only the train is saved. On load, the next-leg train is read again from it, and the
            /// icon cache starts empty.
            /// </summary>
            private Train.Train.SavedTrainReference train;

            private WaitForIntermissionTimeSubTaskState()
            {
            }

            public WaitForIntermissionTimeSubTaskState(WaitForIntermissionTimeSubTask item) : base(item)
            {
                this.train = new Train.Train.SavedTrainReference(item.train);
            }

            public override SubTask Load()
            {
                var item = new WaitForIntermissionTimeSubTask(
                    this.train.Load()
                );
                LoadBase(item);
                return item;
            }
        }
    }
}
