/*
 * Tracks whether the detail info panel for one station is open and visible. The constructor looks
 * for an existing panel right away and subscribes to station clicks, so a click on the matching
 * station retries the lookup; EvaluateState also retries the lookup on each evaluation. The view
 * is cached once found. The subtask is Fulfilled only while that view's GameObject exists and is
 * active in the hierarchy. OnDestroy removes the click handler, and the nested saved state stores
 * only a station reference and rebuilds the subtask from it on load.
 */
using System.Linq;
using Game.Context;
using Game.Hud.InGame.InfoPanel.Variants;
using Game.Railroad;
using JetBrains.Annotations;
using UnityEngine;

namespace Game.Tasks.SubTasks
{
    public class OpenStationDetailSubTask : SubTask
    {
        private readonly Station station;

        /// <summary>
        /// Set by FindStationInfoPanel. Once it is non-null the lookup returns early, so the first
        /// view found is kept.
        /// </summary>
        private StationInfoPanelView stationInfoPanelView;


        public OpenStationDetailSubTask(Station station)
        {
            this.station = station;
            SetDescription();
            SetActionToDo();

            // The panel may already be open when the subtask is created, so it is looked up before
            // any click arrives.
            FindStationInfoPanel();
            Ctx.Deps.EventManager.StationClicked += OnStationClicked;
        }

        protected override string LsKey => "subtask_open_station_detail";

        public override string NarrationKey => "open_station_detail";

        public override bool HasNarrationRepeat => true;

        public override Board.IFocusable GameBoardAreaToTag => station.StationSign;

        public override GameObject UiElementToTag => null;

        protected override bool DoneWhenPrincipalGoalFulfilled => true;

        private void OnStationClicked(Station station)
        {
            // Clicks on other stations are ignored. A click on the tracked station may have just
            // opened its panel, so the lookup is retried.
            if (station != this.station)
            {
                return;
            }

            FindStationInfoPanel();
        }

        private void FindStationInfoPanel()
        {
            if (stationInfoPanelView != null)
            {
                return;
            }

            // FirstOrDefault gives null when no panel model exists yet for this station. The view
            // then stays null, and the next click or evaluation tries again.
            StationInfoPanelModel model = Ctx.Deps.UI.InfoPanelsController.GetInfoPanelModels<StationInfoPanelModel>().FirstOrDefault(model => model.Station == station);
            if (model == null)
            {
                return;
            }

            stationInfoPanelView = Ctx.Deps.UI.InfoPanelsController.GetInfoPanel<StationInfoPanelView>(model);
        }

        protected override SubTaskStatus EvaluateState(bool anyPreviousToDo)
        {
            FindStationInfoPanel();

            if (stationInfoPanelView == null || stationInfoPanelView.gameObject == null)
            {
                return SubTaskStatus.ToDo;
            }

            if (!stationInfoPanelView.gameObject.activeInHierarchy)
            {
                return SubTaskStatus.ToDo;
            }

            return SubTaskStatus.Fulfilled;
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            // Unsubscribes so the event manager stops calling back into this subtask after it is
            // destroyed.
            Ctx.Deps.EventManager.StationClicked -= OnStationClicked;
        }

        public override SavedSubTaskState GetSavedState()
        {
            return new OpenStationDetailSubTaskState(this);
        }

        [System.Serializable]
        public class OpenStationDetailSubTaskState : SavedSubTaskState
        {
            private readonly SavedStationReference station;

            private OpenStationDetailSubTaskState()
            { }

            public OpenStationDetailSubTaskState(OpenStationDetailSubTask item) : base(item)
            {
                station = new SavedStationReference(item.station);
            }

            public override SubTask Load()
            {
                // Loading runs the normal constructor, which subscribes to StationClicked again
                // and repeats the initial panel lookup.
                OpenStationDetailSubTask subTask = new OpenStationDetailSubTask(station.Load());

                LoadBase(subTask);
                return subTask;
            }
        }
    }
}
