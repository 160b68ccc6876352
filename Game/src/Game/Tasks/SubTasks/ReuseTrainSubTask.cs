/*
 * Completes once the original train object is disposed. The board tag points at the reuse
 * confirmation icon of the train's next leg. The next-leg train is captured when the subtask is
 * constructed, and the placeable holding the icon is cached on first find. Only the original train
 * is saved; the next-leg train is read from it again on load.
 */
using Game.GameIcons.TrainReuseConfirmationIcon;
using JetBrains.Annotations;
using System;
using System.Linq;
using Game.Context;

namespace Game.Tasks.SubTasks
{
    /// <summary>
    /// Validate that a train was reused for its next leg
    /// </summary>
    public class ReuseTrainSubTask : SubTask
    {
        private readonly Train.Train train;
        private readonly Train.Train nextLegTrain;
        private TrainReuseConfirmationPlaceable trainReuseConfirmationPlaceable;

        public ReuseTrainSubTask(Train.Train train)
        {
            this.train = train;
            // Read once here. Later changes to train.NextLegTrain do not change which confirmation
            // icon is tagged.
            this.nextLegTrain = train.NextLegTrain;

            SetDescription();
        }

        protected override string LsKey => "subtask_reuse_train";

        public override bool SuspendedByPreceding => true;

        public override Board.IFocusable GameBoardAreaToTag
        {
            get
            {
                // The ??= caches the first matching placeable. While none exists, the search
                // repeats on each read, and null is returned when there is no placeable or no icon
                // component.
                trainReuseConfirmationPlaceable ??= Ctx.Deps.PlaceableController.GetPlaceablesOfType<TrainReuseConfirmationPlaceable>().FirstOrDefault(placeable => placeable.Train == nextLegTrain);
                return trainReuseConfirmationPlaceable?.GameObject?.GetComponent<TrainReuseConfirmationIcon>();
            }
        }

        public override UnityEngine.GameObject UiElementToTag => null;
        protected override bool DoneWhenPrincipalGoalFulfilled => true;

        protected override SubTaskStatus EvaluateState(bool anyPreviousToDo)
        {
            // The train still existing, that is not yet disposed, means it has not been reused.
            if (!train.Disposed)
            {
                return SubTaskStatus.ToDo;
            }
            
            return SubTaskStatus.Fulfilled;
        }

        public override SavedSubTaskState GetSavedState()
        {
            return new ReuseTrainSubTaskState(this);
        }

        [Serializable]
        public class ReuseTrainSubTaskState : SavedSubTaskState
        {
            private Train.Train.SavedTrainReference train;

            private ReuseTrainSubTaskState()
            { }

            public ReuseTrainSubTaskState(ReuseTrainSubTask item) : base(item)
            {
                train = new Train.Train.SavedTrainReference(item.train);
            }

            public override SubTask Load()
            {
                // The constructor reads NextLegTrain again from the loaded train.
                ReuseTrainSubTask subTask = new ReuseTrainSubTask(train.Load());
                LoadBase(subTask);
                return subTask;
            }
        }
    }
}
