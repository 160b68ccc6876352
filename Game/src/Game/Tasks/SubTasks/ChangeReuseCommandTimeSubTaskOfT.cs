/*
 * Asks the player to set the time on a reuse shunting command, and tags the UI element of a
 * matching command placeable. Completion is judged from the train's shunting queue: the subtask is
 * fulfilled while the queue holds a command equal to the one given at construction. No saved state
 * is produced.
 */
using System.Linq;
using Game.Context;
using Game.Shunting;
using Game.Shunting.Reuse;
using Game.Train;

namespace Game.Tasks.SubTasks
{
    public class ChangeReuseCommandTimeSubTask<TShuntingCommand> : SubTask
        where TShuntingCommand : IShuntingCommand
    {
        private readonly Train.Train train;
        private readonly IShuntingCommand shuntingCommand;
        private ShuntingCommandPlaceable<TShuntingCommand> shuntingCommandPlaceable;

        protected override string LsKey => "subtask_change_reuse_command_time";

        public override Board.IFocusable GameBoardAreaToTag => null;
        /// <summary>
        /// The getter also stores the placeable it finds in shuntingCommandPlaceable, choosing the
        /// first one not shown in the linear queue view; it returns null when none exists.
        /// </summary>
        public override UnityEngine.GameObject UiElementToTag
        {
            get
            {
                shuntingCommandPlaceable = Ctx.Deps.PlaceableController.GetPlaceablesOfType<ShuntingCommandPlaceable<TShuntingCommand>>().FirstOrDefault(placeable => !placeable.InLinearQueueView);
                return shuntingCommandPlaceable?.GameObject;
            }
        }

        public override bool SuspendedByPreceding => true;

        protected override bool DoneWhenPrincipalGoalFulfilled => true;

        public override bool DisplayTagWhenSuspended => false;
        public override UnityEngine.InputSystem.InputAction FirstInputAction => Ctx.Deps.InputActions.GameControls.CyclePaths;

        public ChangeReuseCommandTimeSubTask(Train.Train train, ReuseShuntingCommand shuntingCommand)
        {
            this.train = train;
            this.shuntingCommand = shuntingCommand;
            // The description is formatted with the command's Advance.Minutes value.
            SetDescription(shuntingCommand.Advance.Minutes);
            SetActionToDo();
        }

        protected override SubTaskStatus EvaluateState(bool anyPreviousToDo)
        {
            // Copies the queue to a list and compares with Equals, so the result depends on how
            // the command type defines equality.
            if (!train.ShuntingQueue.Queue.ToList().Any(command => command.Equals(shuntingCommand)))
            {
                return SubTaskStatus.ToDo;
            }
            return SubTaskStatus.Fulfilled;
        }

        public override SavedSubTaskState GetSavedState() => null;
    }
}
