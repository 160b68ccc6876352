/*
 * Tags the Edit Queue button on the first stabling rule view, and is fulfilled once any
 * ShuntingCommandQueueModel info panel is open. It keeps no target of its own, and hides its tag
 * while suspended. It finishes when the principal goal is met and saves no state.
 */
using System.Linq;
using Game.Board;
using Game.Building.StablingSensor.FocusView;
using Game.Context;
using Game.Hud.InGame.InfoPanel.Variants;
using UnityEngine;

namespace Game.Tasks.SubTasks
{
    public class ClickStablingSensorEditQueueSubtask : SubTask
    {
        private ShuntingCommandQueueView shuntingCommandQueueView;

        public override IFocusable GameBoardAreaToTag => null;

        public override GameObject UiElementToTag
        {
            get
            {
                // Only the first stabling rule placeable is used. If there is none, or it has no
                // StablingRuleView, nothing is tagged.
                var stablingRuleView = Ctx.Deps.PlaceableController.GetPlaceablesOfType<StablingRulePlaceable>()
                    .FirstOrDefault()?.GameObject.GetComponent<StablingRuleView>();
                return (stablingRuleView == null) ? null : stablingRuleView.EditQueueButton;
            }
        }

        protected override string LsKey => "subtask_click_stabling_sensor_edit_queue";

        public override bool SuspendedByPreceding => true;
        public override bool DisplayTagWhenSuspended => false;

        protected override bool DoneWhenPrincipalGoalFulfilled => true;

        public ClickStablingSensorEditQueueSubtask()
        {
            SetDescription();
        }


        protected override SubTaskStatus EvaluateState(bool anyPreviousToDo)
        {
            // Any open queue panel of this model type counts, whichever rule view opened it.
            if (!Ctx.Deps.InfoPanelsController.GetInfoPanelModels<ShuntingCommandQueueModel>().Any())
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
