/*
 * Asks the player to notice the automatic train acceptance checkbox in one station's configuration
 * view. The checkbox is tagged only while the stations configuration focus view shows that
 * station. Progress comes from narration events: the constructor subscribes to NarrationStopped,
 * and the handler sets a flag when this narration's start voiceover ends. EvaluateState turns that
 * flag into Fulfilled. OnDestroy unsubscribes the handler, and the nested state class saves the
 * flag and the station so a reload keeps the progress.
 */
using Game.Board;
using Game.Context;
using Game.FocusViews;
using Game.FocusViews.Placeables.Stations;
using Game.Narrations;
using Game.Railroad;
using UnityEngine;

#nullable enable
namespace Game.Tasks.SubTasks
{
    /// <summary>
    /// Notices automatic trains acceptance checkbox.
    /// </summary>
    public class NoticeAutoAcceptTrainsCheckboxSubtask : SubTask
    {
        #region Private Fields

        private readonly Station station;
        /// <summary>
        /// Set only by OnNarrationStopped, and cleared by EvaluateState whenever a preceding
        /// subtask is still to do.
        /// </summary>
        private bool noticeNarrationEndWasPlayed;
        private StationConfigurationPlaceable? stationConfigurationPlaceable;
        private StationConfigurationView? stationConfigurationView;

        #endregion


        #region Properties

        public override bool HasNarrationStart => true;

        public override string? NarrationKey => "notice_auto_accept_box";

        protected override string? LsKey => "subtask_notice_auto_accept_box";

        public override bool DisplayTagWhenDone => false;

        public override bool SuspendedByPreceding => true;

        #endregion

        #region Subtask Overrides

        public override IFocusable? GameBoardAreaToTag => null;

        public override GameObject? UiElementToTag
        {
            get
            {
                // Read again on every access rather than cached, so the tag disappears as soon as
                // the focus view closes or shows another station.
                stationConfigurationPlaceable = Ctx.Deps.FocusViewController.GetView<StationsConfigurationFocusView>()?.StationConfigurationPlaceable;
                if (stationConfigurationPlaceable == null
                    || stationConfigurationPlaceable.GameObject == null
                    || stationConfigurationPlaceable.Station != station)
                {
                    return null;
                }

                stationConfigurationView = stationConfigurationPlaceable.GameObject.GetComponent<StationConfigurationView>();
                return stationConfigurationView.AutoAccept.gameObject;
            }
        }

        public NoticeAutoAcceptTrainsCheckboxSubtask(Station station)
        {
            this.station = station;
            Ctx.Deps.EventManager.NarrationStopped += OnNarrationStopped;
            SetDescription();
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            Ctx.Deps.EventManager.NarrationStopped -= OnNarrationStopped;
        }

        protected override SubTaskStatus EvaluateState(bool anyPreviousToDo)
        {
            // Clearing the flag while an earlier subtask is to do means the narration must end
            // again, after the player gets back to this step, before the subtask counts.
            if (anyPreviousToDo)
            {
                noticeNarrationEndWasPlayed = false;
            }
            
            if (!noticeNarrationEndWasPlayed)
            {
                return SubTaskStatus.ToDo;
            }
            
            return SubTaskStatus.Fulfilled;
        }

        private void OnNarrationStopped(Narration narration)
        {
            // Only the end of this subtask's start voiceover sets the flag; all other narrations
            // are ignored.
            if (narration.Voiceover.Equals("notice_auto_accept_box_start"))
            {
                noticeNarrationEndWasPlayed = true;
            }
        }

        public override SavedSubTaskState GetSavedState() => new NoticeAutoAcceptTrainsCheckboxSubtaskState(this);

        #endregion

        [System.Serializable]
        public class NoticeAutoAcceptTrainsCheckboxSubtaskState : SavedSubTaskState
        {
            private readonly bool noticeNarrationEndWasPlayed;
            private readonly SavedStationReference station = null!;

            private NoticeAutoAcceptTrainsCheckboxSubtaskState()
            {
            }

            public NoticeAutoAcceptTrainsCheckboxSubtaskState(NoticeAutoAcceptTrainsCheckboxSubtask item) : base(item)
            {
                noticeNarrationEndWasPlayed = item.noticeNarrationEndWasPlayed;
                station = new SavedStationReference(item.station);
            }

            public override SubTask Load()
            {
                var station = this.station?.Load();
                if (station == null)
                {
                    // When the saved station cannot be resolved, a station looked up by a fixed
                    // name is used instead.
                    station = Ctx.Deps.StationRepository.GetStationByName("Dejvice");
                }

                var subtask = new NoticeAutoAcceptTrainsCheckboxSubtask(station);
                // Restored after construction because the constructor always starts with the flag
                // false.
                subtask.noticeNarrationEndWasPlayed = noticeNarrationEndWasPlayed;

                LoadBase(subtask);
                return subtask;
            }
        }
    }
}
