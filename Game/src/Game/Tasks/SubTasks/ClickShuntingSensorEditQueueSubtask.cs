/*
 * Tags the Edit Queue button of a shunting rule view, and is fulfilled once any shunting command
 * queue info panel is open. It holds no target of its own: the first shunting rule placeable found
 * supplies the button, and any open queue panel satisfies the check. It finishes when the
 * principal goal is met, hides its tag while suspended, and saves no state.
 */
using System.Linq;
using Game.Board;
using Game.Building.ShuntingSensor.FocusView;
using Game.Context;
using Game.Hud.InGame.InfoPanel.Variants;
using UnityEngine;

namespace Game.Tasks.SubTasks
{
    public class ClickShuntingSensorEditQueueSubtask : SubTask
    {
        public override IFocusable GameBoardAreaToTag => null;

        public override GameObject UiElementToTag
        {
            get
            {
                // Only the first shunting rule placeable is used. If there is none, or it has no
                // rule view, nothing is tagged.
                var shuntingRuleView = Ctx.Deps.PlaceableController.GetPlaceablesOfType<ShuntingRulePlaceable>()
                    .FirstOrDefault()?.GameObject.GetComponent<ShuntingRuleView>();
                return (shuntingRuleView == null) ? null : shuntingRuleView.EditQueueButton;
            }
        }

        protected override string LsKey => "subtask_click_stabling_sensor_edit_queue";

        public override bool SuspendedByPreceding => true;
        public override bool DisplayTagWhenSuspended => false;

        protected override bool DoneWhenPrincipalGoalFulfilled => true;

        public ClickShuntingSensorEditQueueSubtask()
        {
            SetDescription();
        }


        protected override SubTaskStatus EvaluateState(bool anyPreviousToDo)
        {
            // Any open panel with this model counts, whichever rule opened it.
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
