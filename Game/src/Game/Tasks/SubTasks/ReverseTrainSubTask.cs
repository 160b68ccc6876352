/*
 * Checks that a train is heading towards a given point, tagging the train on the board. The
 * secondary action is offered as its first input. Narration settings go to the base class with
 * defaults: key "reverse", start and repeat on, end off. The subtask is Fulfilled as soon as
 * HeadsTowards equals the target point. Saving stores the train reference, the point as a node
 * name reference, and the base narration state.
 */
using Game.Context;
using Game.FocusViews;
using Game.Hud.InGame.InfoPanel.Variants;
using Game.Railroad;
using Game.Train;
using JetBrains.Annotations;
using System;
using UnityEngine;

namespace Game.Tasks.SubTasks
{
    public class ReverseTrainSubTask : AbstractNarrationSubTask
    {
        private readonly Train.Train train;
        private readonly Point headTo;

        public override bool RequiresAction => true;

        public ReverseTrainSubTask(Train.Train train, Point headTo,            
            string narrationKey = "reverse",
            bool hasNarrationStart = true,
            bool hasNarrationRepeat = true,
            bool hasNarrationEnd = false
            ) : base(narrationKey, hasNarrationStart, hasNarrationRepeat, hasNarrationEnd)
        {
            
            SetDescription();
            SetActionToDo();

            this.train = train;
            this.headTo = headTo;
        }

        protected override string LsKey => "subtask_reverse_train";

        protected override bool DoneWhenPrincipalGoalFulfilled => true;

        public override bool SuspendedByPreceding => true;

        public override Board.IFocusable GameBoardAreaToTag => train.BoardTrain;

        public override UnityEngine.GameObject UiElementToTag => null;
        public override bool DisplayTagWhenSuspended => false;

        public override UnityEngine.InputSystem.InputAction FirstInputAction => Ctx.Deps.InputActions.GameControls.SecondaryAction;

        protected override SubTaskStatus EvaluateState(bool anyPreviousToDo)
        {
            if (train.HeadsTowards != headTo)
            {
                return SubTaskStatus.ToDo;
            }
            return SubTaskStatus.Fulfilled;
        }

        public override SavedSubTaskState GetSavedState()
        {
            return new ReverseTrainSubTaskState(this);
        }

        [System.Serializable]
        public class ReverseTrainSubTaskState : SavedAbstractNarrationSubTaskState
        {
            private Train.Train.SavedTrainReference train;
            private SavedNodeReference headTo;

            private ReverseTrainSubTaskState() { }

            public ReverseTrainSubTaskState(ReverseTrainSubTask item) : base(item)
            {
                train = new Train.Train.SavedTrainReference(item.train);
                // The point is saved by name and looked up again by that name on load.
                headTo = new SavedNodeNameReference(item.headTo);
            }


            public override SubTask Load()
            {
                // The narration arguments take the constructor defaults here; LoadBase then
                // applies the saved base state. The cast throws if the named node is not a Point.
                ReverseTrainSubTask subTask = new ReverseTrainSubTask(train.Load(), (Point)headTo.GetNode());
                LoadBase(subTask);
                return subTask;
            }
        }
    }
}
