/*
 * Asks the player to notice the train visits at a station through this subtask's own narration. It
 * completes when that narration's start voiceover ends. The constructor subscribes to
 * NarrationStopped and the handler sets a flag. EvaluateState returns Fulfilled once the flag is
 * set, and OnDestroy unsubscribes the handler.
 */
using Game.Board;
using Game.Context;
using Game.Narrations;

#nullable enable
namespace Game.Tasks.SubTasks
{
    /// <summary>
    /// Notices the train visits on the station.
    /// </summary>
    public class NoticeTrainVisitsSubTask : SubTask
    {
        private bool narrationFinished;
        
        protected override bool DoneWhenPrincipalGoalFulfilled => true;

        public override IFocusable? GameBoardAreaToTag => null;
        protected override string? LsKey => "subtask_notice_train_visits";
        
        public override string NarrationKey => "notice_train_visits";

        public override bool HasNarrationStart => true;

        public override bool HasNarrationEnd => true;

        public override bool SuspendedByPreceding => true;

        public override UnityEngine.GameObject? UiElementToTag => null;

        public NoticeTrainVisitsSubTask()
        {
            SetDescription();
            Ctx.Deps.EventManager.NarrationStopped += OnNarrationStopped;
        }

        private void OnNarrationStopped(Narration narration)
        {
            // Compares against the start voiceover of the notice_train_visits narration key; any
            // other narration leaves the flag unchanged.
            if (narration.Voiceover == "notice_train_visits_start")
            {
                narrationFinished = true;
            }
        }

        protected override SubTaskStatus EvaluateState(bool anyPreviousToDo)
        {
            if (anyPreviousToDo)
            {
                narrationFinished = false;
            }

            if (!narrationFinished)
            {
                return SubTaskStatus.ToDo;
            }

            return SubTaskStatus.Fulfilled;
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            Ctx.Deps.EventManager.NarrationStopped -= OnNarrationStopped;
        }

        public override SavedSubTaskState GetSavedState() => new NoticeTrainVisitsSubTaskState(this);

        #region Save state

        [System.Serializable]
        public class NoticeTrainVisitsSubTaskState : SavedSubTaskState
        {
            private NoticeTrainVisitsSubTaskState()
            {
            }

            /// <summary>
            /// Nothing beyond the base state is saved, so the narration flag starts as false again
            /// after loading.
            /// </summary>
            public NoticeTrainVisitsSubTaskState(NoticeTrainVisitsSubTask item) : base(item)
            {
            }

            public override SubTask Load()
            {
                var subtask = new NoticeTrainVisitsSubTask();
                LoadBase(subtask);
                return subtask;
            }
        }
        #endregion
    }
}
