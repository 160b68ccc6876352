/*
 * Checks that the bottom bar shows one particular train, tagging that train on the board. The
 * subtask is Fulfilled right away whenever the TrainShuntingQueueFocusView is active. Otherwise
 * the active bottom bar must be a TrainBottomBarPlaceable for this same train. GetSavedState
 * returns null, so this subtask has no saved state of its own.
 */
using Game.Context;
using Game.FocusViews;
using Game.Hud.InGame.BottomBar.Variants;
using Game.Hud.InGame.InfoPanel.Variants;
using Game.Tasks;
using Game.Train;
using JetBrains.Annotations;
using UnityEngine;

namespace Game.Tasks.SubTasks
{
    public class OpenTrainDetailSubTask : SubTask
    {
        private readonly Train.Train train;


        public OpenTrainDetailSubTask(Train.Train train)
        {
            this.train = train;
            SetDescription();
            SetActionToDo();
        }

        public override GameObject UiElementToTag => null;

        protected override string LsKey => "subtask_open_onboard_train_detail";

        public override Board.IFocusable GameBoardAreaToTag => train.BoardTrain;

        protected override SubTaskStatus EvaluateState(bool anyPreviousToDo)
        {
            if (Ctx.Deps.FocusViewController.IsFocusViewActive<TrainShuntingQueueFocusView>())
            {
                return SubTaskStatus.Fulfilled; // If we are moving a train straight from the depot we can bypasss this step
            }
            
            TrainBottomBarPlaceable trainBottomBarPlaceable = Ctx.Deps.UI.BottomBarController.ActiveBottomBar as TrainBottomBarPlaceable;
            if (trainBottomBarPlaceable == null || trainBottomBarPlaceable.Train != train)
            {
                return SubTaskStatus.ToDo;
            }
            
            return SubTaskStatus.Fulfilled;
        }
        
        public override SavedSubTaskState GetSavedState()
        {
            return null;
        }
    }
}
