/*
 * Guides the player to buy one more platform at a given station, tagging the title panel of the
 * station's last inactive track on the board. The constructor counts the station's active tracks
 * once, and EvaluateState compares the live count with that snapshot. The step is done once the
 * count rises or the whole station becomes active. Saving keeps only a station reference. Loading
 * rebuilds the subtask through the constructor, which takes a fresh count, and LoadBase then
 * restores the base state.
 */
using System;
using System.Linq;
using Game.Board;
using Game.Railroad;
using UnityEngine;
using UnityEngine.UI;

namespace Game.Tasks.SubTasks
{
    public class ClickBuyPlatformButtonSubTask : SubTask
    {
        private readonly Station station;
        private readonly int numOfOldPlatforms;
        public override bool HasNarrationRepeat => true;
        public override bool HasNarrationEnd => true;
        public override string NarrationKey => "buy_platform";

        protected override string LsKey => "subtask_buy_platform";

        public override bool SuspendedByPreceding => true;
        protected override bool DoneWhenPrincipalGoalFulfilled => true;

        /// <summary>
        /// Tracks is searched from the end, so when several tracks are inactive the last one is
        /// tagged. When all are active, LastOrDefault gives a default pair whose Value is null, and
        /// the ?. chain yields no panel.
        /// </summary>
        public override IFocusable GameBoardAreaToTag =>
            station.Tracks
                .LastOrDefault(track => !track.Value.Active).Value
                ?.BoardTrack.TagTitlePanel;

        public override GameObject UiElementToTag => null;

        public ClickBuyPlatformButtonSubTask(Station station)
        {
            this.station = station;
            numOfOldPlatforms = station.Tracks.Count(track => track.Value.Active);
            SetDescription();
            SetActionToDo();
        }

        protected override SubTaskStatus EvaluateState(bool anyPreviousToDo)
        {
            if (station.Active) return SubTaskStatus.Done;
            if (station.Tracks.Count(track => track.Value.Active) <= numOfOldPlatforms) return SubTaskStatus.ToDo;
            return SubTaskStatus.Done;
        }

        public override SavedSubTaskState GetSavedState()
        {
            return new ClickBuyPlatformButtonSubTaskState(this);
        }

        [Serializable]
        public class ClickBuyPlatformButtonSubTaskState : SavedSubTaskState
        {
            private SavedStationReference station;

            private ClickBuyPlatformButtonSubTaskState()
            {
            }

            public ClickBuyPlatformButtonSubTaskState(ClickBuyPlatformButtonSubTask item) : base(item)
            {
                station = new SavedStationReference(item.station);
            }

            public override SubTask Load()
            {
                var subTask = new ClickBuyPlatformButtonSubTask(station.Load());
                LoadBase(subTask);
                return subTask;
            }
        }
    }
}
