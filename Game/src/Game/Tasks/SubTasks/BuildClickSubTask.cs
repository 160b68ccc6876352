using System;
using Game.Board.Build;
using Game.Building;
using Game.Building.Track;
using Game.Context;
using UnityEngine;

namespace Game.Tasks.SubTasks
{
    public class BuildClickSubTask : AbstractNarrationSubTask
    {
        private readonly string lsKey;
        private readonly GridCell cellToBuildIn;

        /// <summary>
        /// Takes a grid point, a worker and an action, and returns true only for a Build action by
        /// a TrackBuilder at cellToBuildIn's point; any other worker or action type gives false.
        /// </summary>
        private readonly System.Func<UnityEngine.Vector2, IConstructionWorker, ConstructionAction, bool> buildingConstraint;

        private bool fulfilledByClicking;

        public override bool SuspendedByPreceding => true;

        public override bool DisplayTagWhenSuspended => false;

        protected override bool DoneWhenPrincipalGoalFulfilled => true;

        protected override string LsKey => lsKey;

        public BuildClickSubTask(GridCell cellToBuildIn, string lsKey, string narrationKey = null) : base(narrationKey)
        {
            this.lsKey = lsKey;
            this.cellToBuildIn = cellToBuildIn;
            buildingConstraint = (gridPoint, constructionWorker, constructionAction) =>
                constructionWorker is TrackBuilder && constructionAction.ActionType == ConstructionAction.Type.Build
                    ? Equals(gridPoint, cellToBuildIn.GetPoint())
                    : false;

            SetDescription();
            SetActionToDo();
            // The handler stays subscribed until OnDestroy removes it, so the flag follows clicks
            // and cancels for the whole lifetime of the subtask.
            Ctx.Deps.EventManager.ConstructionActionInitiated += OnConstructionActionExecuted;
        }

        private void OnConstructionActionExecuted(Vector2 gridPoint, IConstructionWorker constructionWorker, ConstructionAction constructionAction, ConstructionAction.ExecutionResult executionResult)
        {
            switch (Status)
            {
                case SubTaskStatus.ToDo:
                    // Uses the same test as buildingConstraint: the same cell point, a
                    // TrackBuilder worker and a Build action.
                    if (gridPoint == cellToBuildIn.GetPoint() && constructionWorker is TrackBuilder && constructionAction.ActionType == ConstructionAction.Type.Build)
                    {
                        fulfilledByClicking = true;
                    }
                    break;
                case SubTaskStatus.Fulfilled:
                    if (constructionAction.ActionType == ConstructionAction.Type.Cancel)
                    {
                        fulfilledByClicking = false;
                    }
                    break;
            }
        }

        public override Board.IFocusable GameBoardAreaToTag => cellToBuildIn;

        public override GameObject UiElementToTag => null;

        protected override SubTaskStatus EvaluateState(bool anyPreviousToDo)
        {
            SubTaskStatus status = EvaluateStateInternal();
            // Checks the Status held from before this evaluation, not the value just computed, and
            // installs the constraint only once no preceding subtask is still to do.
            if (Status == SubTaskStatus.ToDo && !anyPreviousToDo)
            {
                Ctx.Deps.ConstructionController.BuildingConstraint = buildingConstraint;
            }
            return status;
        }

        private SubTaskStatus EvaluateStateInternal()
        {
            // Leaving construction mode discards a recorded click, so the player must click the
            // cell again after re-entering.
            if (!Ctx.Deps.ConstructionController.InConstructionMode)
            {
                fulfilledByClicking = false;
            }

            if (Ctx.Deps.ConstructionController.ActingConstructionWorker is not TrackBuilder trackBuilder)
            {
                return SubTaskStatus.ToDo;
            }

            // False when the builder has no Connector or when the connector does not contain the
            // target point.
            bool startLinkedToTrackBuilder = trackBuilder.Connector?.Contains(cellToBuildIn.GetPoint()) ?? false;

            if (!(fulfilledByClicking && !startLinkedToTrackBuilder) && !(fulfilledByClicking && startLinkedToTrackBuilder))
            {
                return SubTaskStatus.ToDo;
            }

            return SubTaskStatus.Fulfilled;
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            Ctx.Deps.EventManager.ConstructionActionInitiated -= OnConstructionActionExecuted;
        }

        public override SavedSubTaskState GetSavedState() => new BuildEndClickSubTaskState(this);

        [Serializable]
        public class BuildEndClickSubTaskState : SavedAbstractNarrationSubTaskState
        {
            private string lsKey;
            private int buildPointColumn;
            private int buildPointRow;

            private BuildEndClickSubTaskState() { }

            public BuildEndClickSubTaskState(BuildClickSubTask item) : base(item)
            {
                lsKey = item.lsKey;
                Vector2 buildPoint = item.cellToBuildIn.GetPoint();
                // The coordinates are cast to int, which drops any fraction; Load resolves the
                // cell again through GetGridCell with these values.
                buildPointColumn = (int)buildPoint.x;
                buildPointRow = (int)buildPoint.y;
            }

            public override SubTask Load()
            {
                // Rebuilt from only the cell and the key, so the narration key takes the
                // constructor default.
                BuildClickSubTask subTask = new(Ctx.Deps.GameGrid.GetGridCell(buildPointColumn, buildPointRow), lsKey);
                LoadBase(subTask);
                return subTask;
            }
        }
    }
}
