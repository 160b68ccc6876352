/*
 * Defines a step that tags the composition-front toggle on the shunting-rule view of one
 * semaphore. Reading UiElementToTag finds and caches that semaphore's placeable. EvaluateState
 * checks only this cache, so the step stays to do until the tag has been read at least once.
 */
using System.Linq;
using Game.Building.ShuntingSensor.FocusView;
using Game.Context;
using Game.Railroad;
using UnityEngine;

namespace Game.Tasks.SubTasks
{
    /// <summary>
    /// Step asking the player to switch the shunting rule of one semaphore to composition front.
    /// </summary>
    public class ChangeShuntingRuleCompositionSubtask : SubTask
    {
        /// <summary>
        /// Matched against each ShuntingRulePlaceable's Signal to pick the placeable whose toggle
        /// is tagged.
        /// </summary>
        private readonly Semaphore semaphore;
        private GameObject compositionFrontToggle;
        private ShuntingRulePlaceable shuntingRulePlaceable;

        protected override string LsKey => "subtask_change_shunting_rule_composition";

        public override bool SuspendedByPreceding => true;

        protected override bool DoneWhenPrincipalGoalFulfilled => true;

        public override Board.IFocusable GameBoardAreaToTag => null;

        public override UnityEngine.GameObject UiElementToTag
        {
            get
            {
                // The placeable is cached only when UiElementToTag is read; EvaluateState relies
                // on that cache.
                shuntingRulePlaceable = Ctx.Deps.PlaceableController.GetPlaceablesOfType<ShuntingRulePlaceable>().FirstOrDefault(placeable => placeable.Signal == semaphore);
                // If no placeable matches the semaphore, the toggle becomes null and no UI element
                // is tagged.
                compositionFrontToggle = shuntingRulePlaceable?.GameObject
                    .GetComponent<ShuntingRuleView>()
                    .CompositionFront
                    .gameObject;

                if (compositionFrontToggle != null)
                {
                    return compositionFrontToggle;
                }

                return null;
            }
        }

        public ChangeShuntingRuleCompositionSubtask(Semaphore semaphore)
        {
            this.semaphore = semaphore;
            SetDescription();
        }

        protected override SubTaskStatus EvaluateState(bool anyPreviousToDo)
        {
            if (!(shuntingRulePlaceable?.CompositionFront ?? false))
            {
                return SubTaskStatus.ToDo;
            }
            return SubTaskStatus.Fulfilled;
        }


        public override SavedSubTaskState GetSavedState() => null;
    }
}
