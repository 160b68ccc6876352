/*
 * Generic narration subtask that asks the player to build an item of type T at one grid point. The
 * constructor resolves the target cell and fetches the T item from the building item repository.
 * Each evaluation checks the board objects at that point, and the subtask is fulfilled once the
 * item reports that it can build on any of them. No saved state is produced.
 */
using System.Linq;
using Game.Board.Build;
using Game.Building;
using Game.Context;

namespace Game.Tasks.SubTasks
{
    public class BuildItemSubTask<T> : AbstractNarrationSubTask
        where T : IBuildingItem
    {
        private readonly UnityEngine.Vector2 gridPointWhereToBuild;
        private readonly GridCell cellWhereToBuild;
        private readonly T itemToBuild;

        public override Board.IFocusable GameBoardAreaToTag => cellWhereToBuild;

        public override UnityEngine.GameObject UiElementToTag => null;

        public override bool SuspendedByPreceding => true;

        public override bool DisplayTagWhenSuspended => false;

        protected override bool DoneWhenPrincipalGoalFulfilled => true;

        public BuildItemSubTask(
            UnityEngine.Vector2 gridPointWhereToBuild,
            string narrationKey = null,
            string lsKey = null,
            bool hasNarrationStart = true,
            bool hasNarrationRepeat = true,
            bool hasNarrationEnd = true)
            : base(narrationKey, hasNarrationStart, hasNarrationRepeat, hasNarrationEnd, lsKey)
        {
            this.gridPointWhereToBuild = gridPointWhereToBuild;
            cellWhereToBuild = Ctx.Deps.GameGrid.GetGridCell(gridPointWhereToBuild);
            // Fetched once for this T and reused by every EvaluateState call.
            itemToBuild = Ctx.Deps.BuildingItemRepository.GetItem<T>();
            SetDescription();
        }

        protected override SubTaskStatus EvaluateState(bool anyPreviousToDo)
        {
            if (!Ctx.Deps.GameBoard.GetObjects<IBoardObject>(gridPointWhereToBuild).Any(boardObject => itemToBuild.CanBuild(boardObject.ModelObject)))
            {
                return SubTaskStatus.ToDo;
            }
            return SubTaskStatus.Fulfilled;
        }

        public override SavedSubTaskState GetSavedState() => null;
    }
}
