/*
 * Completes once the timetable has no trains left to dispatch. It needs no player action and tags
 * nothing on the board or in the UI. Start and end narration play under the "timetable" key. The
 * saved state holds only the base data and rebuilds the subtask with the parameterless
 * constructor.
 */
using System;
using Game.Context;
using Game.FocusViews;
using Game.Hud.InGame.InfoPanel.Variants;
using UnityEngine;

namespace Game.Tasks.SubTasks
{
    public class PlayWakefieldMapSubTask : SubTask
    {
        public override bool HasNarrationStart => true;
        public override bool HasNarrationEnd => true;

        public override bool RequiresAction => false;

        public override string NarrationKey => "timetable";

        protected override string LsKey => "subtask_play_wakefield_map";

        public PlayWakefieldMapSubTask()
        {
            SetDescription();
            SetActionToDo();
        }

        public override Board.IFocusable GameBoardAreaToTag => null;

        public override GameObject UiElementToTag => null;

        protected override SubTaskStatus EvaluateState(bool anyPreviousToDo)
        {
            if (Ctx.Deps.Timetable.TrainsToDispatchCount() != 0)
            {
                return SubTaskStatus.ToDo;
            }
            return SubTaskStatus.Done;
        }

        public override SavedSubTaskState GetSavedState()
        {
            return new PlayWakefieldMapSubTaskState(this);
        }

        [Serializable]
        public class PlayWakefieldMapSubTaskState : SavedSubTaskState
        {
            private PlayWakefieldMapSubTaskState()
            { }

            /// <summary>
            /// There are no fields of its own to copy; the base constructor captures the shared
            /// subtask state.
            /// </summary>
            public PlayWakefieldMapSubTaskState(PlayWakefieldMapSubTask item) : base(item)
            {

            }

            public override SubTask Load()
            {
                PlayWakefieldMapSubTask subTask = new PlayWakefieldMapSubTask();

                LoadBase(subTask);
                return subTask;
            }
        }
    }
}
