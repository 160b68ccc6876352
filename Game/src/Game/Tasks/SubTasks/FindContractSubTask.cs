using System.Linq;
using Game.Board;
using Game.Context;
using Game.Contract;
using Game.FocusViews;
using Game.GameIcons.OfferedContract;
using Game.Railroad;
using UnityEngine;

#nullable enable
namespace Game.Tasks.SubTasks
{
    /// <summary>
    /// Subtask tagging the offered contract icon of a station until its contract is shown in the offered contract focus view.
    /// </summary>
    public class FindContractSubTask : SubTask
    {
        #region Properties

        public override bool HasNarrationStart => true;

        public override bool HasNarrationEnd => true;

        public override string? NarrationKey => "find_contract";

        protected override string LsKey => "subtask_find_contract";

        public override bool SuspendedByPreceding => true;

        #endregion

        #region Private Fields

        private readonly Station station;

        /// <summary>
        /// Cached on the first successful lookup so later reads skip the placeable search. It stays
        /// null while the station has no offered contract icon, so the search is repeated on each
        /// read until one appears.
        /// </summary>
        private OfferedContractIconView? offeredContractIconView;

        #endregion

        #region SubTask Overrides

        public override IFocusable? GameBoardAreaToTag
        {
            get
            {
                if (offeredContractIconView != null)
                {
                    return offeredContractIconView;
                }

                // SingleOrDefault returns null when no icon's contract is owned by the station,
                // and throws if more than one is, so at most one offered icon per station is
                // expected.
                var offeredContractIconPlaceable = Ctx.Deps.PlaceableController.GetPlaceablesOfType<OfferedContractIconPlaceable>()
                    .SingleOrDefault(placeable => object.Equals(placeable.Contract.OwningStation, station));
                if (offeredContractIconPlaceable == null)
                {
                    return null;
                }

                offeredContractIconView = offeredContractIconPlaceable.GameObject.GetComponent<OfferedContractIconView>();
                return offeredContractIconView;
            }
        }

        public override GameObject? UiElementToTag => null;

        public FindContractSubTask(Station station)
        {
            this.station = station;
            SetDescription();
            SetActionToDo();
        }

        protected override SubTaskStatus EvaluateState(bool anyPreviousToDo)
        {
            // Checked first, so an accepted contract that visits the station ends the subtask as
            // Done whichever focus view is open.
            if (Ctx.Deps.ContractController.ActiveContracts.Any(contract => contract.Schedule.Any(visit => visit.Station == station)))
            {
                return SubTaskStatus.Done;
            }

            if (!Ctx.Deps.FocusViewController.IsFocusViewActive<OfferedContractFocusView>())
            {
                return SubTaskStatus.ToDo;
            }

            var focusView = Ctx.Deps.FocusViewController.GetView<OfferedContractFocusView>();
            // Matches any station of the displayed leg's contract, not only the owning station
            // used for the icon lookup.
            if (focusView.DisplayedLeg.Contract.Stations.Any(s => object.Equals(s, station)))
            {
                return SubTaskStatus.Fulfilled;
            }

            return SubTaskStatus.ToDo;
        }

        public override SavedSubTaskState GetSavedState() => new FindContractSubTaskState(this);

        #endregion

        [System.Serializable]
        public class FindContractSubTaskState : SavedSubTaskState
        {
            private SavedStationReference station = null!;

            private FindContractSubTaskState()
            {
            }

            public FindContractSubTaskState(FindContractSubTask item) : base(item)
            {
                station = new SavedStationReference(item.station);
            }

            public override SubTask Load()
            {
                // If the saved reference is null, the constructor receives null despite the !
                // operator.
                var subtask = new FindContractSubTask(station?.Load()!);

                LoadBase(subtask);
                return subtask;
            }
        }
    }
}
