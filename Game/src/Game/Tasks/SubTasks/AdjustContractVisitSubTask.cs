/*
 * Narration step in which the player switches on a platform toggle for one visit of a contract at
 * a station. UiElementToTag finds the station visit timeline panel for this station and visit
 * number, caches its StationVisitView and stores the toggle at platformToggleIndex. EvaluateState
 * reads that stored toggle, so the step can be fulfilled only after the tag has been resolved at
 * least once. Evaluation also needs the contract detail panel for this contract to be open, and
 * caches its view once found. The saved state keeps the station, the contract, the visit number
 * and the toggle index.
 */
using System;
using System.Linq;
using Game.Board;
using Game.Contract;
using Game.Context;
using Game.Hud.InGame.InfoPanel.Variants;
using Game.FocusViews.Placeables;
using Game.Placeables.Items;
using Game.Railroad;
using UIElements;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Game.Tasks.SubTasks
{
    public class AdjustContractVisitSubTask : AbstractNarrationSubTask
    {
        private GameIcons.OfferedContract.OfferedContractIconView offeredContractIconView;
        private readonly Station station;
        private readonly Contract.Contract contract;
        private readonly int visitNumber;

        private ToggleButton platformToggle;
        private readonly int platformToggleIndex;

        private StationVisitView stationVisitView;
        private ContractDetailView contractDetailView;

        /// <summary>
        /// Sets the narration start and repeat flags on and the end flag off, and passes lsKey to
        /// the base.
        /// </summary>
        public AdjustContractVisitSubTask(
            Station station,
            Contract.Contract contract,
            int visitNumber,
            int platformToggleIndex,
            string narrationKey,
            string lsKey
        ) : base(narrationKey, true, true, false, lsKey)
        {
            this.station = station;
            this.contract = contract;
            this.visitNumber = visitNumber;
            this.platformToggleIndex = platformToggleIndex;
            
            
            SetDescription();
            SetActionToDo();
        }

        protected override bool DoneWhenPrincipalGoalFulfilled => true;

        public override IFocusable GameBoardAreaToTag => null;

        public override bool SuspendedByPreceding => true;

        public override bool DisplayTagWhenSuspended => false;

        public override GameObject UiElementToTag
        {
            get
            {
                // The visit view is cached after the first successful lookup, but the toggle below
                // is fetched again on every access.
                if (stationVisitView == null)
                {
                    var model = Ctx.Deps.InfoPanelsController
                        .GetInfoPanelModels<StationVisitWithTimelinePanelModel>()
                        .SingleOrDefault(model =>
                            model.VisitModel.Station == station && model.VisitModel.VisitNumber == visitNumber);

                    if (model != null)
                    {
                        stationVisitView = Ctx.Deps.InfoPanelsController
                            .GetInfoPanel<Game.FocusViews.Placeables.StationVisitWithTimelineView>(model)
                            .GetComponent<StationVisitView>();
                    }
                }

                if (stationVisitView == null)
                {
                    return null;
                }
                
                // Overwrites the field that EvaluateState checks, keeping it in step with the
                // cached view.
                platformToggle = stationVisitView.GetPlatformToggle(platformToggleIndex);
                return platformToggle.gameObject;
            }
        }
        
        protected override SubTaskStatus EvaluateState(bool anyPreviousToDo)
        {
            if (contractDetailView == null)
            {
                var contractDetailModel = Ctx.Deps.UI.InfoPanelsController
                    .GetInfoPanelModels<ContractDetailModel>()
                    .SingleOrDefault(model => Equals(model.Contract, contract));

                if (contractDetailModel != null)
                {
                    contractDetailView =
                        Ctx.Deps.UI.InfoPanelsController.GetInfoPanel<ContractDetailView>(contractDetailModel);
                }
            }
            
            if (contractDetailView == null)
            {
                return SubTaskStatus.ToDo;
            }

            // Null until UiElementToTag has run while the visit panel was open, so an unresolved
            // toggle counts as off.
            if (platformToggle?.IsOn != true)
            {
                return SubTaskStatus.ToDo;
            }

            return SubTaskStatus.Fulfilled;
        }
        
        [Serializable]
        public class AdjustContractVisitSubTaskState : SavedAbstractNarrationSubTaskState
        {
            private readonly Game.Railroad.SavedStationReference station;
            private readonly Contract.Contract.SavedContractReference contract;
            private readonly int visitNumber;
            private readonly int platformToggleIndex;

            private AdjustContractVisitSubTaskState()
            {
            }

            public AdjustContractVisitSubTaskState(AdjustContractVisitSubTask item) : base(item)
            {
                station = new Game.Railroad.SavedStationReference(item.station);
                contract = new Contract.Contract.SavedContractReference(item.contract);
                visitNumber = item.visitNumber;
                platformToggleIndex = item.platformToggleIndex;
            }

            /// <summary>
            /// Rebuilds the subtask from the saved references and from the narrationKey and dnt
            /// values held by the base state, then restores the base fields.
            /// </summary>
            public override SubTask Load()
            {
                var subTask = new AdjustContractVisitSubTask(station.Load(), contract.Load(), visitNumber,
                    platformToggleIndex, narrationKey, dnt);
                LoadBase(subTask);
                return subTask;
            }
        }
        
        public override SavedSubTaskState GetSavedState()
        {
            return new AdjustContractVisitSubTaskState(this);
        }
    }
}
