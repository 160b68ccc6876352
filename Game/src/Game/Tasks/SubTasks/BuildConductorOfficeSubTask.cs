/*
 * Asks the player to build a conductor office for a given station at a given grid point, and tags
 * that cell on the board. The subtask is fulfilled as soon as any placed conductor office belongs
 * to the station, wherever it was built; the stored point only selects the cell to tag. Narration
 * uses a fixed key with repeat and end lines. A nested serializable state keeps a station
 * reference and the point, so Load can rebuild the subtask and restore its base fields.
 */
using System;
using System.Linq;
using Game.Board.Build;
using Game.Building.ConductorOffice;
using Game.Context;
using Game.Railroad;

namespace Game.Tasks.SubTasks
{
    public class BuildConductorOfficeSubTask : SubTask
    {
        private readonly Station stationLinkedTo;
        private readonly UnityEngine.Vector2 gridPointWhereToBuild;
        private readonly GridCell cellWhereToBuild;

        public override Board.IFocusable GameBoardAreaToTag => cellWhereToBuild;
        public override UnityEngine.GameObject UiElementToTag => null;
        protected override string LsKey => "subtask_build_conductor_office";
        public override bool SuspendedByPreceding => true;
        public override bool DisplayTagWhenSuspended => false;
        protected override bool DoneWhenPrincipalGoalFulfilled => true;
        public override string NarrationKey => "build_conductor_office";
        public override bool HasNarrationRepeat => true;

        public override bool HasNarrationEnd => true;

        public BuildConductorOfficeSubTask(Station stationLinkedTo, UnityEngine.Vector2 gridPointWhereToBuild)
        {
            this.stationLinkedTo = stationLinkedTo;
            this.gridPointWhereToBuild = gridPointWhereToBuild;
            // Resolved once, at construction; this cell is what GameBoardAreaToTag returns.
            cellWhereToBuild = Ctx.Deps.GameGrid.GetGridCell(gridPointWhereToBuild);
            SetDescription();
        }

        protected override SubTaskStatus EvaluateState(bool anyPreviousToDo)
        {
            if (!Ctx.Deps.PlaceableController.GetPlaceablesOfType<ConductorOfficePlaceable>().Any(placeable => placeable.Office.Station == stationLinkedTo))
            {
                return SubTaskStatus.ToDo;
            }

            return SubTaskStatus.Fulfilled;
        }

        public override SavedSubTaskState GetSavedState() => new BuildConductorOfficeSubTaskState(this);

        [Serializable]
        public class BuildConductorOfficeSubTaskState : SavedSubTaskState
        {
            private SavedStationReference station;
            private readonly UnityEngine.Vector2 gridPointWhereToBuild;

            private BuildConductorOfficeSubTaskState() { }

            public BuildConductorOfficeSubTaskState(BuildConductorOfficeSubTask item) : base(item)
            {
                station = new SavedStationReference(item.stationLinkedTo);
                gridPointWhereToBuild = item.gridPointWhereToBuild;
            }

            public override SubTask Load()
            {
                // The null-conditional passes null as the station when no station reference was
                // saved.
                BuildConductorOfficeSubTask subTask = new(station?.Load(), gridPointWhereToBuild);
                LoadBase(subTask);
                return subTask;
            }
        }
    }
}
