/*
 * Waits until the game clock reaches a given time of day at a station. It tags that station's info
 * panel in the UI when one is open. The constructor shows the target time as the action to do and
 * looks for an open panel. A station-click handler looks again when the cached panel is gone.
 * EvaluateState compares the clock with the target and, once it is reached, tells the owning
 * displayed task that its principal goal is fulfilled.
 */
using System.Linq;
using Game.Context;
using Game.Hud.InGame.InfoPanel.Variants;
using Game.Railroad;
using Game.Schedule;
using UnityEngine;
using Utils;

namespace Game.Tasks.SubTasks
{
    public class WaitForTimeSubTask : SubTask
    {
        /// <summary>
        /// An absolute clock time compared with CurrentTime, not a duration counted from
        /// construction.
        /// </summary>
        private readonly System.TimeSpan timeToWaitFor;
        private readonly Station station;
        private StationInfoPanelView stationInfoPanelView;

        protected override string LsKey => "subtask_wait_for_time";
        public override string NarrationKey => "wait_for_time";
        public override bool HasNarrationStart => true;
        protected override bool DoneWhenPrincipalGoalFulfilled => true;
        public override bool RequiresAction => false;
        public override bool SuspendedByPreceding => true;
        public override bool DisplayTagWhenSuspended => false;
        public override Board.IFocusable GameBoardAreaToTag => null;
        /// <summary>
        /// Unity's == treats a destroyed view as null, so a closed panel yields no tag.
        /// </summary>
        public override GameObject UiElementToTag => stationInfoPanelView == null ? null : stationInfoPanelView.gameObject;
        
        public WaitForTimeSubTask(System.TimeSpan timeToWaitFor, Station station)
        {
            this.timeToWaitFor = timeToWaitFor;
            this.station = station;

            SetDescription();
            SetActionToDo(Utils.StringUtils.TimeHHMM(timeToWaitFor));
            
            // Finds a panel only if one is already open for this station. Otherwise the field
            // stays null until a click on the station.
            this.stationInfoPanelView = GameObject.FindObjectsOfType<StationInfoPanelView>().FirstOrDefault(view => view.StationInfoPanelModel.Station == station);    
            
            Ctx.Deps.EventManager.StationClicked += OnStationClicked;
        }
        
        private void OnStationClicked(Station station)
        {
            if (station != this.station)
                return;
            
            // The cached view is kept while it still exists in the scene. Otherwise, including
            // when it is null, the search below runs again.
            if (GameObject.FindObjectsOfType<StationInfoPanelView>().FirstOrDefault(view => view == this.stationInfoPanelView))    
                return;
            
            this.stationInfoPanelView = GameObject.FindObjectsOfType<StationInfoPanelView>().FirstOrDefault(view => view.StationInfoPanelModel.Station == station);    
        }
        
        protected override SubTaskStatus EvaluateState(bool anyPreviousToDo)
        {
            if (Ctx.Deps.GameControllers.TimeController.CurrentTime < timeToWaitFor)
                return SubTaskStatus.ToDo;
            // The displayed task that owns this subtask is notified.
            Ctx.Deps.GameControllers.TasksController.DisplayedTasks.First(task => task.SubTasks.Contains(this)).OnPrincipalGoalFulfilled();
            return SubTaskStatus.Done;
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            Ctx.Deps.EventManager.StationClicked -= OnStationClicked;
        }

        public override SavedSubTaskState GetSavedState()
        {
            return new WaitForTimeSubTaskState(this);
        }
        
        [System.Serializable]
        public class WaitForTimeSubTaskState : SavedSubTaskState
        {
            private System.TimeSpan timeToWaitFor;
            private SavedStationReference station;
            private WaitForTimeSubTaskState() { }
            
            public WaitForTimeSubTaskState(WaitForTimeSubTask item) : base(item)
            {
                this.timeToWaitFor = item.timeToWaitFor;
                this.station = new SavedStationReference(item.station);
            }
            public override SubTask Load()
            {
                // Only the time and station are saved. The constructor finds the panel again and
                // subscribes to station clicks.
                var item = new WaitForTimeSubTask(
                    this.timeToWaitFor,
                    this.station.Load()
                );
                LoadBase(item);
                return item;
            }
        }
    }
}
