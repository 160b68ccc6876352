/*
 * Tutorial step that checks whether a train's shunting queue holds the expected command at a given
 * position. The match is by equality or, when checkByTypeOnly is set, by runtime type alone. For
 * the UI tag it searches the shunting command placeables of the generic command type and picks the
 * first one that matches under a similar rule. No state is saved for this step.
 */
using System;
using System.Linq;
using Game.Board;
using Game.Context;
using Game.FocusViews.Placeables;
using Game.Railroad;
using Game.Shunting;
using Game.Train;

namespace Game.Tasks.SubTasks
{
    public class AddShuntingCommandSubTask<TShuntingCommand> : SubTask where TShuntingCommand : IShuntingCommand
    {
        private readonly Train.Train train;
        private readonly IShuntingCommand shuntingCommand;
        private readonly int commandIndex;
        
        private ShuntingCommandPlaceable<TShuntingCommand> shuntingCommandPlaceable;

        private readonly bool checkByTypeOnly;
        
        public AddShuntingCommandSubTask(
            Train.Train train,
            IShuntingCommand shuntingCommand,
            int commandIndex,
            bool checkByTypeOnly,
            string lsKey
        )
        {
            this.train = train;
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
                // Re-queried on every access. Placeables shown in the linear queue view are
                // matched by equality even when checkByTypeOnly is set; other placeables use the
                // type rule only when checkByTypeOnly is set.
                shuntingCommandPlaceable = Ctx
                    .Deps.PlaceableController.GetPlaceablesOfType<ShuntingCommandPlaceable<TShuntingCommand>>()
                    .FirstOrDefault(placeable =>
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
            if (commandIndex > train.ShuntingQueue.Queue.Count -1)
            {
                return SubTaskStatus.ToDo;
            }

            if (checkByTypeOnly)
            {
                // Type-only mode accepts any command of the same runtime type at that position,
                // whatever its other values.
                if (train.ShuntingQueue.Queue.ToArray()[commandIndex].GetType() != shuntingCommand.GetType())
                {
                    return SubTaskStatus.ToDo;
                }
                return SubTaskStatus.Fulfilled;
            }
            
            if (!train.ShuntingQueue.Queue.ToArray()[commandIndex].Equals(shuntingCommand))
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
