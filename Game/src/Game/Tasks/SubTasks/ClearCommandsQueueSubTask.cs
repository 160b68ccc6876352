/*
 * Asks the player to empty a train's shunting command queue, and points at the clear button of the
 * open queue panel. The subtask is fulfilled whenever the given queue has no commands. No saved
 * state is produced.
 */
using System.Linq;
using Game.Context;
using Game.Hud.InGame.InfoPanel.Variants;
using Game.Train;

namespace Game.Tasks.SubTasks
{
    public class ClearCommandsQueueSubTask : SubTask
    {
        private readonly ShuntingQueue shuntingQueue;

        protected override string LsKey => "subtask_clear_commands_queue";

        public override Board.IFocusable GameBoardAreaToTag => null;

        public override UnityEngine.GameObject UiElementToTag
        {
            get
            {
                // Only the first ShuntingCommandQueueModel is used; with no queue panel open,
                // there is nothing to tag.
                ShuntingCommandQueueModel shuntingCommandQueueModel = Ctx.Deps.InfoPanelsController.GetInfoPanelModels<ShuntingCommandQueueModel>().FirstOrDefault();
                if (shuntingCommandQueueModel != null)
                {
                    return Ctx.Deps.InfoPanelsController.GetInfoPanel<ShuntingCommandQueueView>(shuntingCommandQueueModel)
                        .ClearButton;
                }
                return null;
            }
        }

        public override bool SuspendedByPreceding => true;

        protected override bool DoneWhenPrincipalGoalFulfilled => true;

        public override bool DisplayTagWhenDone => false;

        public ClearCommandsQueueSubTask(ShuntingQueue shuntingQueue)
        {
            this.shuntingQueue = shuntingQueue;
            SetDescription();
        }

        protected override SubTaskStatus EvaluateState(bool anyPreviousToDo)
        {
            // Fulfilled whenever the count is zero, including when the queue was already empty at
            // the time the subtask was created.
            if (shuntingQueue.Queue.Count != 0)
            {
                return SubTaskStatus.ToDo;
            }

            return SubTaskStatus.Fulfilled;
        }

        public override SavedSubTaskState GetSavedState() => null;
    }
}
