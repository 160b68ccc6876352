/*
 * Checks whether the player opened the configuration focus view for one station, tagging that
 * station's sign on the board. Each evaluation reads which station the
 * StationsConfigurationFocusView is showing, if any, and sets openedAtLeastOnce when it is this
 * station. While that focus view is active the result is Fulfilled, whichever station it shows.
 * Once the view is closed, the result is Fulfilled only for an AutoAccept station that was seen
 * open earlier. The saved state stores just the station.
 */
using System;
using Game.Context;
using Game.FocusViews;
using Game.FocusViews.Placeables.Stations;
using Game.Hud.InGame.InfoPanel.Variants;
using Game.Railroad;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.InputSystem;

namespace Game.Tasks.SubTasks
{
    public class OpenStationPanelSubtask : SubTask
    {
        private StationConfigurationPlaceable stationConfigurationPlaceable;
        private readonly Station station;
        /// <summary>
        /// Set only in EvaluateState and never reset. The saved state does not store it, so after
        /// loading it starts false again.
        /// </summary>
        private bool openedAtLeastOnce = false;

        public OpenStationPanelSubtask(Station station)
        {
            this.station = station;
            SetDescription();
            SetActionToDo();
        }

        public override bool HasNarrationStart => true;

        public override bool HasNarrationRepeat => true;
        public override string NarrationKey => "click_station";

        protected override string LsKey => "subtask_click_station";

        public override InputAction FirstInputAction => Ctx.Deps.InputActions.GameControls.Configure;

        public override Board.IFocusable GameBoardAreaToTag => station.StationSign;

        public override GameObject UiElementToTag => null;

        public override bool SuspendedByPreceding => true;

        protected override SubTaskStatus EvaluateState(bool anyPreviousToDo)
        {
            // The null-conditional gives null when no such view is available, and the station
            // comparison below is then false.
            stationConfigurationPlaceable = Ctx.Deps.FocusViewController.GetView<StationsConfigurationFocusView>()?.StationConfigurationPlaceable;
            if (stationConfigurationPlaceable?.Station == station)
            {
                openedAtLeastOnce = true;
            }

            if (!Ctx.Deps.FocusViewController.IsFocusViewActive<StationsConfigurationFocusView>() && !station.AutoAccept)
            {
                return SubTaskStatus.ToDo;
            }

            if (!Ctx.Deps.FocusViewController.IsFocusViewActive<StationsConfigurationFocusView>())
            {
                if (!station.AutoAccept || !openedAtLeastOnce) return SubTaskStatus.ToDo;
            }

            return SubTaskStatus.Fulfilled;
        }

        public override SavedSubTaskState GetSavedState()
        {
            return new OpenStationPanelSubtaskState(this);
        }

        [Serializable]
        public class OpenStationPanelSubtaskState : SavedSubTaskState
        {
            private readonly SavedStationReference station;

            private OpenStationPanelSubtaskState()
            { }

            public OpenStationPanelSubtaskState(OpenStationPanelSubtask item) : base(item)
            {
                station = new SavedStationReference(item.station);
            }

            public override SubTask Load()
            {
                // The new instance starts with openedAtLeastOnce false; LoadBase then restores the
                // base subtask state.
                OpenStationPanelSubtask subTask = new OpenStationPanelSubtask(station.Load());
                LoadBase(subTask);
                return subTask;
            }
        }
    }
}
