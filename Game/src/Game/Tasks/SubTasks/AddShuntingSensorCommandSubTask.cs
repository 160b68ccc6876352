/*
 * Applies the same check as the train shunting command step, but to the command queue of a
 * shunting sensor's first shunting rule. The step is fulfilled when the command at commandIndex in
 * that queue equals the expected one, or matches its runtime type when checkByTypeOnly is set. The
 * UI tag picks the last matching shunting command placeable rather than the first. The step saves
 * no state.
 */
using System;
using System.Linq;
using Game.Board;
using Game.Building.ShuntingSensor;
using Game.Context;
using Game.FocusViews.Placeables;
using Game.Railroad;
using Game.Shunting;
using Game.Train;

namespace Game.Tasks.SubTasks
{
    public class AddShuntingSensorCommandSubTask<TShuntingCommand> : SubTask where TShuntingCommand : IShuntingCommand
    {
        private readonly ShuntingSensor shuntingSensor;
        private readonly IShuntingCommand shuntingCommand;
        private readonly int commandIndex;
        
        private ShuntingCommandPlaceable<TShuntingCommand> shuntingCommandPlaceable;

        private readonly bool checkByTypeOnly;
        
        public AddShuntingSensorCommandSubTask(
            ShuntingSensor shuntingSensor,
            IShuntingCommand shuntingCommand,
            int commandIndex,
            bool checkByTypeOnly,
            string lsKey
        )
        {
            this.shuntingSensor = shuntingSensor;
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
                // LastOrDefault takes the last match in the order the controller returns
                // placeables. Placeables in the linear queue view must equal the command, while
                // others match by type only when checkByTypeOnly is set.
                shuntingCommandPlaceable = Ctx
                    .Deps.PlaceableController.GetPlaceablesOfType<ShuntingCommandPlaceable<TShuntingCommand>>()
                    .LastOrDefault(placeable =>
                    {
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
        
        protected override bool DoneWhenPrincipalGoalFulfilled => true;
        
        public override bool DisplayTagWhenDone => false;

        protected override SubTaskStatus EvaluateState(bool anyPreviousToDo)
        {
            var shuntingRule = shuntingSensor.ShuntingRules.FirstOrDefault();
            if (shuntingRule == null)
            {
                return SubTaskStatus.ToDo;
            }
            if (commandIndex > shuntingRule.ShuntingQueue.Queue.Count - 1)
            {
                return SubTaskStatus.ToDo;
            }

            if (checkByTypeOnly)
            {
                if (shuntingRule.ShuntingQueue.Queue.ToArray()[commandIndex].GetType() != shuntingCommand.GetType())
                {
                    return SubTaskStatus.ToDo;
                }
                return SubTaskStatus.Fulfilled;
            }
            
            if (!shuntingRule.ShuntingQueue.Queue.ToArray()[commandIndex].Equals(shuntingCommand))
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
