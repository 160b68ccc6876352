using System;
using FMODUnity;
using Game.Board;
using Game.Context;
using Game.FocusViews;
using Game.FocusViews.Placeables.Stations;
using Game.Railroad;
using UnityEngine;

namespace Game.Tasks.SubTasks
{
    public class EnableAutoAcceptTrainsOnStationSubtask : SubTask
    {
        private readonly Station station;

        private StationConfigurationPlaceable stationConfigurationPlaceable;
        private StationConfigurationView stationConfigurationView;

        public override bool HasNarrationStart => true;

        public override bool HasNarrationRepeat => true;

        public override bool HasNarrationEnd => true;

        public override string NarrationKey => "click_auto_accept_train_button";

        protected override string LsKey => "subtask_enable_auto_accept_train_on_station";

        public override bool DisplayTagWhenSuspended => false;

        public override bool SuspendedByPreceding => true;

        public override IFocusable GameBoardAreaToTag => null;

        public override GameObject UiElementToTag
        {
            get
            {
                // The lookup repeats on every read, so the highlight follows the focus view as it
                // opens, closes or switches to another station; null is returned unless the view
                // shows this station.
                this.stationConfigurationPlaceable = Ctx.Deps.FocusViewController
                    .GetView<StationsConfigurationFocusView>()?.StationConfigurationPlaceable;
                if (this.stationConfigurationPlaceable == null
                    || this.stationConfigurationPlaceable.GameObject == null
                    || this.stationConfigurationPlaceable.Station != this.station)
                {
                    return null;
                }

                this.stationConfigurationView = this.stationConfigurationPlaceable.GameObject
                    .GetComponent<StationConfigurationView>();
                return this.stationConfigurationView.AutoAccept.gameObject;
            }
        }

        public EnableAutoAcceptTrainsOnStationSubtask(Station station)
        {
            this.station = station;
            this.SetDescription();
            this.SetActionToDo();
        }

        protected override SubTaskStatus EvaluateState(bool anyPreviousToDo)
        {
            if (!this.station.AutoAccept)
            {
                return SubTaskStatus.ToDo;
            }

            return SubTaskStatus.Fulfilled;
        }

        public override SavedSubTaskState GetSavedState()
        {
            return new EnableAutoAcceptTrainsOnStationSubtaskState(this);
        }

        [Serializable]
        public class EnableAutoAcceptTrainsOnStationSubtaskState : SavedSubTaskState
        {
            private readonly SavedStationReference station;

            private EnableAutoAcceptTrainsOnStationSubtaskState()
            {
                
            }
            
            public EnableAutoAcceptTrainsOnStationSubtaskState(EnableAutoAcceptTrainsOnStationSubtask item)
                : base(item)
            {
                this.station = new SavedStationReference(item.station);
            }

            public override SubTask Load()
            {
                // The null-conditional covers a missing station reference, and the check below
                // also covers a reference whose Load returns null.
                var listedStation = this.station?.Load();
                if (listedStation == null)
                {
                    listedStation = Ctx.Deps.StationRepository.GetStationByName("Dejvice");
                }

                var item = new EnableAutoAcceptTrainsOnStationSubtask(listedStation);
                LoadBase(item);
                return item;
            }
        }
    }
}
