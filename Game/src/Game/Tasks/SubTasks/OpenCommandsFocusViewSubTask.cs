using Game.Board;
using Game.Context;
using Game.FocusViews;
using Game.Hud.InGame.BottomBar.Variants;
using Game.Train;
using UnityEngine;

#nullable enable
namespace Game.Tasks.SubTasks
{
    public class OpenCommandsFocusViewSubTask : SubTask
    {
        #region Private Fields

        private readonly Train.Train train;

        #endregion

        #region Overrides

        public override GameObject? UiElementToTag
        {
            get
            {
                // ReferenceEquals requires the very same Train object, not merely an equal one.
                if (Ctx.Deps.UI.BottomBarController.ActiveBottomBar is TrainBottomBarPlaceable trainPlaceable
                    && trainPlaceable.GameObject != null
                    && object.ReferenceEquals(trainPlaceable.Train, train))

                {
                    var trainView = trainPlaceable.GameObject.GetComponent<TrainBottomBarView>();
                    return trainView.ShuntingToggle.gameObject;
                }

                return null;
            }
        }

        protected override string LsKey => "subtask_open_commands_focus_view";

        public override IFocusable? GameBoardAreaToTag => null;

        protected override bool DoneWhenPrincipalGoalFulfilled => true;

        #endregion

        public OpenCommandsFocusViewSubTask(Train.Train train)
        {
            this.train = train;
            SetDescription();
            SetActionToDo();
        }

        protected override SubTaskStatus EvaluateState(bool anyPreviousToDo)
        {
            if (Ctx.Deps.FocusViewController.IsFocusViewActive<TrainShuntingQueueFocusView>())
            {
                return SubTaskStatus.Fulfilled;
            }

            return SubTaskStatus.ToDo;
        }

        /// <summary>
        /// Returns null, so nothing about this subtask is kept in a save.
        /// </summary>
        public override SavedSubTaskState? GetSavedState() => null;
    }
}
