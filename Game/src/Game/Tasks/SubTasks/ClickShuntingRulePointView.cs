/*
 * Prompts the player to click the rule point view tied to one semaphore. The tag getter finds the
 * point placeable by semaphore and caches it, but EvaluateState does not use that cache. Instead
 * it queries the placeable controller directly, and the step is fulfilled as soon as a shunting
 * rule or stabling rule placeable exists for the semaphore. The localization key has a default
 * that the caller can override. No state is saved.
 */
using System.Linq;
using Game.Board;
using Game.Building.ShuntingSensor.FocusView;
using Game.Building.StablingSensor.FocusView;
using Game.Context;
using Game.Railroad;
using UnityEngine;
using UnityEngine.UI;

namespace Game.Tasks.SubTasks
{
    public class ClickShuntingRulePointView : SubTask
    {
        private readonly Semaphore semaphore;
        private ShuntingRulePointView shuntingRulePointView;
        private ShuntingRulePointPlaceable shuntingRulePointPlaceable;

        protected override string LsKey { get; }

        public override bool SuspendedByPreceding => true;

        public override IFocusable GameBoardAreaToTag => null;
        protected override bool DoneWhenPrincipalGoalFulfilled => true;

        public override GameObject UiElementToTag
        {
            get
            {
                // The placeable is looked up again on every read, and no match resets the cache to
                // null.
                shuntingRulePointPlaceable =
                    Ctx.Deps.PlaceableController.GetPlaceablesOfType<ShuntingRulePointPlaceable>()
                        .FirstOrDefault(placeable => placeable.Point == semaphore);
                shuntingRulePointView = shuntingRulePointPlaceable
                    ?.GameObject.GetComponent<ShuntingRulePointView>();
                return (shuntingRulePointView == null) ? null : shuntingRulePointView.gameObject;
            }
        }

        public ClickShuntingRulePointView(Semaphore semaphore, string lsKey = "subtask_click_shunting_rule_point")
        {
            this.semaphore = semaphore;
            LsKey = lsKey;
            SetDescription();
            SetActionToDo();
        }

        protected override SubTaskStatus EvaluateState(bool anyPreviousToDo)
        {
            if (!Ctx.Deps.PlaceableController.GetPlaceablesOfType<ShuntingRulePlaceable>().Any(placeable => placeable.Signal == semaphore) &&
                !Ctx.Deps.PlaceableController.GetPlaceablesOfType<StablingRulePlaceable>().Any(placeable => placeable.Signal == semaphore))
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
