/*
 * A subtask that points the player at the shunting rule point view for one semaphore. It is
 * complete once a shunting rule or stabling rule placeable exists for that signal. The
 * localization key is passed in rather than fixed. It is saved together with the semaphore's name
 * reference, so Load can call the same constructor.
 */
using System;
using System.Linq;
using Game.Board;
using Game.Building.ShuntingSensor.FocusView;
using Game.Context;
using Game.Railroad;
using UnityEngine;
using UnityEngine.InputSystem;

namespace Game.Tasks.SubTasks
{
    public class ClickShuntingRulePointViewSubTask : SubTask
    {
        private readonly Semaphore semaphore;
        
        private ShuntingRulePointView shuntingRulePointView;
        private ShuntingRulePointPlaceable shuntingRulePointPlaceable;

        /// <summary>
        /// Set once by the constructor, so each instance can use its own description key.
        /// </summary>
        protected override string LsKey { get; }
        public override bool SuspendedByPreceding => true;
        public override IFocusable GameBoardAreaToTag => null;

        protected override bool DoneWhenPrincipalGoalFulfilled => true;

        public override GameObject UiElementToTag
        {
            // Looked up on every read. It finds the rule point placeable whose point is this
            // semaphore, then that placeable's view component; the result is null if either is
            // missing.
            get
            {
                shuntingRulePointPlaceable = Ctx.Deps.PlaceableController.GetPlaceablesOfType<ShuntingRulePointPlaceable>()
                    .FirstOrDefault(placeable => placeable.Point == semaphore);
                shuntingRulePointView = shuntingRulePointPlaceable?.GameObject.GetComponent<ShuntingRulePointView>();
                return shuntingRulePointView != null ? shuntingRulePointView.gameObject : null;
            }
        }
            

        public ClickShuntingRulePointViewSubTask(Game.Railroad.Semaphore semaphore, string lsKey)
        {
            this.semaphore = semaphore;
            LsKey = lsKey;
            SetDescription();
            SetActionToDo();
        }

        protected override SubTaskStatus EvaluateState(bool anyPreviousToDo)
        {
            // Checks both rule placeable types, so creating either kind for this signal fulfils
            // the subtask. The previous-step flag is not used.
            if (Ctx.Deps.PlaceableController.GetPlaceablesOfType<ShuntingRulePlaceable>().Any(placeable => placeable.Signal == semaphore) ||
                Ctx.Deps.PlaceableController.GetPlaceablesOfType<Game.Building.StablingSensor.FocusView.StablingRulePlaceable>().Any(placeable => placeable.Signal == semaphore))
                return SubTaskStatus.Fulfilled;

            return SubTaskStatus.ToDo;
        }

        public override SavedSubTaskState GetSavedState()
        {
            return new ClickShuntingRulePointViewSubTaskState(this);
        }

        [Serializable]
        public class ClickShuntingRulePointViewSubTaskState : SavedSubTaskState
        {
            private readonly string lsKey;
            private readonly SavedNodeReference semaphore;

            protected ClickShuntingRulePointViewSubTaskState() { }
            public ClickShuntingRulePointViewSubTaskState(ClickShuntingRulePointViewSubTask subtask):base(subtask)
            {
                lsKey = subtask.LsKey;
                semaphore = new SavedNodeNameReference(subtask.semaphore);
            }

            public override SubTask Load()
            {
                // The node found by name is cast to Semaphore, so a node of any other type makes
                // the cast throw.
                var subTask = new ClickShuntingRulePointViewSubTask((Semaphore)semaphore.GetNode(), lsKey);
                LoadBase(subTask);
                return subTask;
            }
        }
    }
}
