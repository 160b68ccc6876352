/*
 * Checks whether the command at a chosen position in the first stabling rule's shunting queue
 * matches an expected command, either by Equals or only by runtime type, and reports Fulfilled
 * when it does. UiElementToTag finds the placeable to highlight by the same two kinds of match,
 * except that placeables already in the queue view are always compared by Equals. The two members
 * match independently, so the highlighted placeable need not be the queued one.
 */
using System;
using System.Linq;
using Game.Board;
using Game.Building.ShuntingSensor;
using Game.Building.StablingSensor;
using Game.Context;
using Game.FocusViews.Placeables;
using Game.Shunting;
using Game.Train;

namespace Game.Tasks.SubTasks
{
    /// <summary>
    /// Same check as the shunting sensor step, applied to the first stabling rule of a stabling
    /// sensor.
    /// </summary>
    public class AddStablingSensorCommandSubTask<TShuntingCommand> : SubTask where TShuntingCommand : IShuntingCommand
    {
        private readonly StablingSensor stablingSensor;
        private readonly IShuntingCommand shuntingCommand;
        /// <summary>
        /// Zero-based position in the rule's queue; 0 means the first queued command.
        /// </summary>
        private readonly int commandIndex;

        /// <summary>
        /// Reassigned on each UiElementToTag read; null when no placeable matches.
        /// </summary>
        private ShuntingCommandPlaceable<TShuntingCommand> shuntingCommandPlaceable;

        private readonly bool checkByTypeOnly;

        public AddStablingSensorCommandSubTask(
            StablingSensor stablingSensor,
            IShuntingCommand shuntingCommand,
            int commandIndex,
            bool checkByTypeOnly,
            string lsKey
        )
        {
            this.stablingSensor = stablingSensor;
            this.shuntingCommand = shuntingCommand;
            this.commandIndex = commandIndex;
            this.checkByTypeOnly = checkByTypeOnly;
            LsKey = lsKey;

            SetDescription();
        }

        protected override string LsKey { get; }

        public override IFocusable GameBoardAreaToTag => null;

        public override UnityEngine.GameObject UiElementToTag
        {
            get
            {
                // The search runs on every access and takes the first match in the controller's
                // order.
                shuntingCommandPlaceable = Ctx
                    .Deps.PlaceableController.GetPlaceablesOfType<ShuntingCommandPlaceable<TShuntingCommand>>()
                    .FirstOrDefault(placeable =>
                    {
                        // Commands already in the queue view are always matched exactly; type-only
                        // matching applies only to palette placeables.
                        if (placeable.InLinearQueueView || !checkByTypeOnly)
                        {
                            return shuntingCommand.Equals(placeable.ShuntingCommand);
                        }

                        return placeable.ShuntingCommand.GetType() == shuntingCommand.GetType();
                    });

                return shuntingCommandPlaceable?.GameObject;
            }
        }

        public override bool SuspendedByPreceding => true;

        /// <summary>
        /// The step reports Fulfilled rather than Done, and this flag lets that count as done.
        /// </summary>
        protected override bool DoneWhenPrincipalGoalFulfilled => true;

        public override bool DisplayTagWhenDone => false;

        protected override SubTaskStatus EvaluateState(bool anyPreviousToDo)
        {
            // Only the first stabling rule is checked; without one the step stays to do.
            var stablingRule = stablingSensor.StablingRules.FirstOrDefault();
            if (stablingRule == null)
            {
                return SubTaskStatus.ToDo;
            }

            // An index past the end of that rule's queue, including an empty queue, keeps the step
            // to do.
            if (commandIndex > stablingRule.ShuntingQueue.Queue.Count - 1)
            {
                return SubTaskStatus.ToDo;
            }

            if (checkByTypeOnly)
            {
                // Example: a queue of three commands with commandIndex 1 compares the second
                // entry, copied out through ToArray because the queue is read by index.
                if (stablingRule.ShuntingQueue.Queue.ToArray()[commandIndex].GetType() != shuntingCommand.GetType())
                {
                    return SubTaskStatus.ToDo;
                }

                return SubTaskStatus.Fulfilled;
            }

            if (!stablingRule.ShuntingQueue.Queue.ToArray()[commandIndex].Equals(shuntingCommand))
            {
                return SubTaskStatus.ToDo;
            }

            return SubTaskStatus.Fulfilled;
        }

        public override SavedSubTaskState GetSavedState()
        {
            // Returns no saved state for this step.
            return null;
        }
    }
}
