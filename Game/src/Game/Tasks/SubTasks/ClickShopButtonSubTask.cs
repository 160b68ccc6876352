/*
 * Leads the player into Buying mode, and the button it tags depends on the current game mode. From
 * Routing it tags the build-mode toggle; in Building it tags the buy tool in the bottom bar. The
 * step is fulfilled only while the game is in Buying mode, and is done when the principal goal is
 * met. Within this class the station is used only by the saved state. Loading rebuilds the subtask
 * with the default narration arguments and then restores the base state.
 */
using System;
using Game.Board;
using Game.Context;
using Game.Hud.InGame.BottomBar.Variants;
using Game.Railroad;
using UnityEngine.UI;
using UnityEngine;

namespace Game.Tasks.SubTasks
{
    public class ClickShopButtonSubTask : AbstractNarrationSubTask
    {
        private readonly Station station;
        private BuildingBottomBarView buildingBottomBarView;

        protected override string LsKey => "subtask_open_shop";
        public override bool SuspendedByPreceding => true;

        protected override bool DoneWhenPrincipalGoalFulfilled => true;
        public override IFocusable GameBoardAreaToTag => null;

        public override GameObject UiElementToTag
        {
            get
            {
                // Routing tags the toggle that leads into Building, and Building tags the buy
                // tool. Any other mode, Buying included, tags nothing.
                switch (Ctx.Deps.GameController.CurrentGameMode)
                {
                    case GameController.GameMode.Routing:
                        return Ctx.Deps.UI.MenuButtonsController.BuildModeToggle.gameObject;
                    case GameController.GameMode.Building:
                        // `is null` tests the plain reference, so FindObjectOfType runs only while
                        // nothing is stored. Unity's == null test below also catches a destroyed
                        // view, and in that case null is returned.
                        if (buildingBottomBarView is null)
                            buildingBottomBarView = UnityEngine.Object.FindObjectOfType<BuildingBottomBarView>();
                        return (buildingBottomBarView == null) ? null : buildingBottomBarView.BuyToolButton.gameObject;
                    default:
                        return null;
                }
            }
        }

        public ClickShopButtonSubTask(
            Station station,
            string narrationKey = null,
            bool hasNarrationStart = true,
            bool hasNarrationRepeat = true,
            bool hasNarrationEnd = true
        ) : base(
            narrationKey,
            hasNarrationStart,
            hasNarrationRepeat,
            hasNarrationEnd
        )
        {
            this.station = station;
            SetDescription();
            SetActionToDo();
        }

        protected override SubTaskStatus EvaluateState(bool anyPreviousToDo)
        {
            if (Ctx.Deps.GameController.CurrentGameMode != GameController.GameMode.Buying)
                return SubTaskStatus.ToDo;
            return SubTaskStatus.Fulfilled;
        }

        public override SavedSubTaskState GetSavedState()
        {
            return new ClickShopButtonSubTaskState(this);
        }

        [Serializable]
        public class ClickShopButtonSubTaskState : SavedAbstractNarrationSubTaskState
        {
            private SavedStationReference station;

            private ClickShopButtonSubTaskState()
            {
            }

            public ClickShopButtonSubTaskState(ClickShopButtonSubTask item) : base(item)
            {
                // A null station is allowed and leaves the reference unset, which Load turns back
                // into a null station through ?..
                if (item.station != null)
                {
                    station = new SavedStationReference(item.station);
                }
            }

            public override SubTask Load()
            {
                var subTask = new ClickShopButtonSubTask(station?.Load());
                LoadBase(subTask);
                return subTask;
            }
        }
    }
}
