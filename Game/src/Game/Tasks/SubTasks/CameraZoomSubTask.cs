using System;
using Game.Board;
using Game.Context;
using UnityEngine;
using UnityEngine.InputSystem;

namespace Game.Tasks.SubTasks
{
    public class CameraZoomSubTask : SubTask
    {
        private bool cameraZoomed;

        public override bool RequiresAction => true;

        protected override string LsKey => "subtask_camera_zoom";

        public override string NarrationKey => "zoom";

        public override bool HasNarrationStart => true;

        public override bool HasNarrationRepeat => true;

        public override bool HasNarrationEnd => true;

        public override Board.IFocusable GameBoardAreaToTag => Ctx.Deps.GameBoard.GetObject<BoardSinkEntry>(new UnityEngine.Vector2(38f, 37f));

        public override GameObject UiElementToTag => null;

        public override InputAction FirstInputAction => Ctx.Deps.InputActions.CameraControls.CameraZoom;

        /// <summary>
        /// Both prompts use the zoom action; the second prompt shows binding index 1 of that action
        /// instead of the default.
        /// </summary>
        public override InputAction SecondInputAction => Ctx.Deps.InputActions.CameraControls.CameraZoom;

        public override int SecondActionBindingIndex => 1;

        public override bool SuspendedByPreceding => true;

        public override bool DisplayTagWhenSuspended => false;
        public override bool WithHighlighter => false;

        public CameraZoomSubTask()
        {
            SetDescription();
            Ctx.Deps.EventManager.CameraZoomedAction += CameraZoomed;
        }

        private void CameraZoomed(float distance)
        {
            // Zooms made before the earlier steps are complete do not count toward this subtask.
            if (FirstToDo)
            {
                cameraZoomed = true;
                Ctx.Deps.EventManager.CameraZoomedAction -= CameraZoomed;
            }
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            // Removing a handler that was already removed has no effect on a C# event, so this
            // call does nothing after a qualifying zoom.
            Ctx.Deps.EventManager.CameraZoomedAction -= CameraZoomed;
        }

        protected override SubTaskStatus EvaluateState(bool anyPreviousToDo)
        {
            if (cameraZoomed)
            {
                return SubTaskStatus.Done;
            }
            return SubTaskStatus.ToDo;
        }

        public override SavedSubTaskState GetSavedState() => new CameraZoomSubTaskState(this);

        [Serializable]
        public class CameraZoomSubTaskState : SavedSubTaskState
        {
            private CameraZoomSubTaskState() { }

            public CameraZoomSubTaskState(CameraZoomSubTask item) : base(item) { }

            public override SubTask Load()
            {
                // Zoom state is not saved, so a loaded subtask waits for a new zoom.
                CameraZoomSubTask subTask = new();
                LoadBase(subTask);
                return subTask;
            }
        }
    }
}
