/*
 * Tutorial step that waits until the number of trains given by ordinal have finished their
 * schedules. With waitForDeparture set, a train counts only if it also departed from its last
 * visit and its last scheduled From time is after startTime, and the description shows ordinal and
 * totalCount. Without it, any finished train counts. The step needs no player action and never
 * plays start or repeat narration, and the saved state keeps all four values.
 */
using System;
using System.Linq;
using Game.Context;
using UnityEngine;

namespace Game.Tasks.SubTasks
{
    public class DispatchTrainOnTimeSubTask : AbstractNarrationSubTask
    {
        private readonly int ordinal;
        private readonly int totalCount;
        private readonly TimeSpan startTime;
        private readonly bool waitForDeparture;

        public override bool RequiresAction => false;

        public DispatchTrainOnTimeSubTask(
            int ordinal,
            int totalCount,
            TimeSpan startTime,
            string narrationKey = null,
            bool hasNarrationEnd = false,
            bool waitForDeparture = true,
            string lsKey = "subtask_dispatch_train_ontime")
            : base(narrationKey, false, false, hasNarrationEnd, lsKey)
        {
            this.ordinal = ordinal;
            this.totalCount = totalCount;
            this.startTime = startTime;
            this.waitForDeparture = waitForDeparture;
            if (waitForDeparture)
            {
                this.SetDescription(ordinal, totalCount);
            }
            else
            {
                this.SetDescription();
            }
        }

        public override Board.IFocusable GameBoardAreaToTag => null;

        public override GameObject UiElementToTag => null;

        protected override SubTaskStatus EvaluateState(bool anyPreviousToDo)
        {
            int completedTrainCount;
            if (this.waitForDeparture)
            {
                completedTrainCount = Ctx.Deps.TrainRepository.Trains
                    .Count(
                        (train) => train.FinishedSchedule &&
                                   train.ActualVisits.Last().Departed &&
                                   train.LastScheduled.From > this.startTime
                    );
            }
            else
            {
                // startTime is ignored here, so trains that finished before it also count.
                completedTrainCount = Ctx.Deps.TrainRepository.Trains
                    .Count((train) => train.FinishedSchedule);
            }

            if (completedTrainCount < this.ordinal)
            {
                return SubTaskStatus.ToDo;
            }

            return SubTaskStatus.Done;
        }
        
        public override SavedSubTaskState GetSavedState()
        {
            return new DispatchTrainOnTimeSubTaskState(this);
        }

        [Serializable]
        public class DispatchTrainOnTimeSubTaskState : SavedAbstractNarrationSubTaskState
        {
            private readonly int ordinal;
            private readonly int totalCount;
            private readonly TimeSpan startTime;
            /// <summary>
            /// Nullable so saves without this field can be told apart.
            /// </summary>
            private bool? waitForDeparture;

            private DispatchTrainOnTimeSubTaskState()
            {
            }

            public DispatchTrainOnTimeSubTaskState(DispatchTrainOnTimeSubTask item)
                : base(item)
            {
                this.ordinal = item.ordinal;
                this.totalCount = item.totalCount;
                this.startTime = item.startTime;
                this.waitForDeparture = item.waitForDeparture;
            }

            public override SubTask Load()
            {
                // Saves without this field load with waitForDeparture true; the assignment also
                // writes true back into the field.
                var recievedWaitForDeparture = this.waitForDeparture ?? (this.waitForDeparture = true).Value;
                
                // Only the stored values are passed: hasNarrationEnd is forced to false and no
                // narration key is given to the constructor.
                var item = new DispatchTrainOnTimeSubTask(this.ordinal, this.totalCount, this.startTime, hasNarrationEnd: false,
                    waitForDeparture: recievedWaitForDeparture);
                LoadBase(item);
                return item;
            }
        }
    }
}
