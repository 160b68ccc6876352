/*
 * Teaches camera panning and completes the first time the camera moves. Either of two sources can
 * complete it. One is a CameraMovedAction event, which sets the flag and unsubscribes the handler.
 * The other is the camera controller reporting a pan during the current frame at evaluation time.
 * Once set, the flag stays true, so the subtask reports Done on every later evaluation. The key
 * prompts swap order depending on whether the active control scheme is the gamepad.
 */
using System;
using Game.Board;
using Game.Context;
using UnityEngine;
using UnityEngine.InputSystem;

namespace Game.Tasks.SubTasks
{
    public class CameraMoveSubTask : SubTask
    {
        /// <summary>
        /// Once true it stays true; nothing in this class resets it.
        /// </summary>
        private bool cameraMoved;

        protected override string LsKey => "subtask_camera_move";

        public override string NarrationKey => "move";

        public override bool HasNarrationStart => true;

        public override bool HasNarrationRepeat => true;

        public override Board.IFocusable GameBoardAreaToTag => Ctx.Deps.GameBoard.GetObject<BoardSinkEntry>(new UnityEngine.Vector2(38f, 37f));

        public override GameObject UiElementToTag => null;

        /// <summary>
        /// On a gamepad the camera-move binding is shown first; on other schemes the primary action
        /// comes first and the move binding second.
        /// </summary>
        public override InputAction FirstInputAction => Ctx.Deps.InputController.PlayerInput.currentControlScheme == "Gamepad"
            ? Ctx.Deps.InputActions.CameraControls.CameraMove
            : Ctx.Deps.InputActions.GameControls.PrimaryAction;

        public override InputAction SecondInputAction => Ctx.Deps.InputController.PlayerInput.currentControlScheme == "Gamepad"
            ? Ctx.Deps.InputActions.GameControls.PrimaryAction
            : Ctx.Deps.InputActions.CameraControls.CameraMove;

        public override bool ShowSecondKeyBindOnKeyboard => true;

        public override bool WithHighlighter => false;

        public CameraMoveSubTask()
        {
            SetDescription();
            Ctx.Deps.EventManager.CameraMovedAction += CameraMoved;
        }

        private void CameraMoved(float distance)
        {
            cameraMoved = true;
            // Because the handler unsubscribes itself, only the first move event is observed.
            Ctx.Deps.EventManager.CameraMovedAction -= CameraMoved;
        }

        protected override SubTaskStatus EvaluateState(bool anyPreviousToDo)
        {
            // Polling also catches a pan in the frame being evaluated when no move event has set
            // the flag.
            if (Ctx.Deps.CameraController.CameraPannedThisFrame)
            {
                cameraMoved = true;
            }

            if (cameraMoved)
            {
                return SubTaskStatus.Done;
            }
            return SubTaskStatus.ToDo;
        }

        public override SavedSubTaskState GetSavedState() => new CameraMoveSubTaskState(this);

        [Serializable]
        public class CameraMoveSubTaskState : SavedSubTaskState
        {
            private CameraMoveSubTaskState() { }

            public CameraMoveSubTaskState(CameraMoveSubTask item) : base(item) { }

            public override SubTask Load()
            {
                // Only base fields are restored; cameraMoved is not saved, so a loaded subtask
                // starts with the flag false.
                CameraMoveSubTask subTask = new();
                LoadBase(subTask);
                return subTask;
            }
        }
    }
}
