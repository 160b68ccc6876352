/*
 * A subtask tied to one train and one reuse shunting command. The UI element it tags is the first
 * reuse command placeable not shown in the linear queue view, and its description carries the
 * command's advance minutes. It counts as fulfilled while the train's shunting queue holds a
 * command equal to the stored one. Its saved state keeps the train and command references and
 * rebuilds the subtask through the same constructor on load.
 */
using System.Linq;
using Game.Context;
using UnityEngine;
using UnityEngine.InputSystem;

namespace Game.Tasks.SubTasks
{
    public class ChangeReuseCommandTimeSubTask : SubTask
    {
        private readonly Train.Train train;
        private readonly Shunting.IShuntingCommand shuntingCommand;

        private Shunting.ShuntingCommandPlaceable<Shunting.Reuse.ReuseShuntingCommand> shuntingCommandPlaceable;

        protected override string LsKey => "subtask_change_reuse_command_time";
        public override Board.IFocusable GameBoardAreaToTag => null;
        public override GameObject UiElementToTag
        {
            // Re-queried on every read and cached in the field. Returns null when no matching
            // placeable exists.
            get
            {
                shuntingCommandPlaceable = Ctx.Deps.PlaceableController.GetPlaceablesOfType<Shunting.ShuntingCommandPlaceable<Shunting.Reuse.ReuseShuntingCommand>>()
                    .FirstOrDefault(placeable => !placeable.InLinearQueueView);
                return shuntingCommandPlaceable?.GameObject;
            }
        }

        public override bool SuspendedByPreceding => true;

        protected override bool DoneWhenPrincipalGoalFulfilled => true;

        public override bool DisplayTagWhenSuspended => false;
        public override InputAction FirstInputAction => Ctx.Deps.InputActions.GameControls.CyclePaths;

        public ChangeReuseCommandTimeSubTask(Train.Train train, Shunting.Reuse.ReuseShuntingCommand shuntingCommand)
        {
            this.train = train;
            this.shuntingCommand = shuntingCommand;
            SetDescription(shuntingCommand.TimeInAdvance.Minutes);
            SetActionToDo();
            
            PlayerSettings.SetLastUsedShuntingAdvanceTime(System.TimeSpan.FromMinutes(6));
        }

        protected override SubTaskStatus EvaluateState(bool anyPreviousToDo)
        {
            if (!train.ShuntingQueue.Queue.ToList().Any(command => command.Equals(shuntingCommand)))
                return SubTaskStatus.ToDo;

            return SubTaskStatus.Fulfilled;
        }

        public override SavedSubTaskState GetSavedState()
        {
            return new ChangeReuseCommandTimeSubTaskState(this);
        }

        [System.Serializable]
        public class ChangeReuseCommandTimeSubTaskState : SavedSubTaskState
        {
            private readonly Train.Train.SavedTrainReference train;
            private readonly Shunting.IShuntingCommand.SavedShuntingCommand command;

            protected ChangeReuseCommandTimeSubTaskState() { }

            public ChangeReuseCommandTimeSubTaskState(ChangeReuseCommandTimeSubTask item) : base(item)
            {
                train = new(item.train);
                command = item.shuntingCommand.GetSavedShuntingCommand();
            }

            public override SubTask Load()
            {
                // The loaded command is cast to ReuseShuntingCommand, so the saved command must
                // have been one. The constructor also reruns the description setup and the
                // advance-time setting.
                var subTask = new ChangeReuseCommandTimeSubTask(train.Load(), (Shunting.Reuse.ReuseShuntingCommand)command.Load());
                LoadBase(subTask);
                return subTask;
            }
        }
    }
}
