/*
 * Base for focus views that show one leg of a contract at a time with game time stopped.
 * PrepareView records every station sign's enabled state, hides the signs of stations outside the
 * contract and subscribes to contract rejection; Destroy reverses each of these. ShowLeg and
 * RefreshView rebuild the view: the old placeable group and leg panels are dropped, the subclass
 * fills a fresh group through PrepareContractLegView using the helpers here, and the focus view
 * controller is refreshed. Time edits in a visit panel come back through OnTimeChangedCallback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Extensions;
using Game.Context;
using Game.Contract;
using Game.FocusViews.Placeables;
using Game.FocusViews.Placeables.OfferedContract;
using Game.Hud.InGame.InfoPanel;
using Game.Hud.InGame.InfoPanel.Variants;
using Game.Placeables;
using Game.Placeables.Items;
using Game.Railroad;
using Game.Schedule;
using UnityEngine;
using Utils;

namespace Game.FocusViews
{
    public abstract class AbstractContractFocusView: FocusView<Contract.Contract>
    {
        /// <summary>
        /// Passed unchanged to every StationVisitPlaceable created in
        /// PrepareStationVisitEditingViews.
        /// </summary>
        protected TimeSpan Offset;
        /// <summary>
        /// Incremented on each PrepareStationVisitEditingViews call, so panel batches from an
        /// earlier call can be told apart from the latest one.
        /// </summary>
        private int viewVersion = 0;
        public override bool TimeStoppedForFocusView => true;
        public ContractLeg DisplayedLeg { get; protected set; }
        protected virtual bool customContract => false;

        private readonly List<InfoPanelModel> contractLegInfoPanels = new();
        /// <summary>
        /// Each station's sign state as it was before PrepareView hid signs; ResetStationSigns
        /// writes these values back.
        /// </summary>
        private readonly Dictionary<Station, bool> stationsState = new Dictionary<Station, bool>();

        protected abstract void PrepareContractLegView();

        public override Bounds CameraBoundingBox {
            get {

                Bounds boundingBox = new Bounds();
                bool bboxInitialized = false;

                // The box starts from the first placed station's sign rather than from new
                // Bounds(), which would also pull the origin into the union.
                foreach (Station station in Model.Stations)
                    {
                        if (station.GridPoint != null)
                        {
                            if (!bboxInitialized)
                            {
                                boundingBox = station.StationSign.GetBounds();
                                bboxInitialized = true;
                            }
                            else
                            {
                                boundingBox.Encapsulate(station.StationSign.GetBounds());
                            }
                        }
                    }

                // Expand adds to the size, so this grows the box by 250 on each side in x and y,
                // with z unchanged. With no placed stations, the result is a 500 by 500 box at the
                // origin.
                boundingBox.Expand(new Vector2(500, 500));
                return boundingBox;
            }
        }

        public abstract void RedrawPaths();
        protected abstract StationVisit VisitToShow(int idx);

        public void ShowLeg(ContractLeg contractLeg)
        {
            DisplayedLeg = contractLeg;
            RefreshView();
        }

        protected void RefreshView()
        {
            // The old group is cleared before it is replaced, and the fresh group must exist
            // before PrepareContractLegView adds to it.
            PlaceableGroup.Clear(); 
            PlaceableGroup = new PlaceableGroup();

            // Panels from the previous leg are removed here because contractLegInfoPanels is the
            // only list of them that this class keeps.
            foreach (InfoPanelModel infoPanel in contractLegInfoPanels)
            {
                infoPanel.RemovePanel();
            }
            contractLegInfoPanels.Clear();


            PrepareContractLegView();
            Ctx.Deps.FocusViewController.RefreshCurrentView(PlaceableGroup, false);
            
            Ctx.Deps.UI.BottomBarController.ActiveBottomBar.Refresh();
        }

        public override void PrepareView(PlaceableGroup placeableGroup)
        {
            Ctx.Deps.EventManager.ContractRejected += OnContractRejected;
            PlaceableGroup = placeableGroup;

            // Keeps a leg chosen before the view was prepared; otherwise it uses the first leg,
            // and First throws if the contract has no legs.
            DisplayedLeg = DisplayedLeg ?? Model.Legs.First();

            Ctx.Deps.UI.MenuButtonsController.UpdateBuildToggleHotkeyState(false);

            foreach (var station in Ctx.Deps.StationRepository.GetStations())
            {
                if (station.StationSign == null)
                {
                    continue;
                }

                // The snapshot is taken before DisableNonContractStationSigns changes the signs,
                // so Destroy can restore them.
                stationsState[station] = station.StationSign.SignEnabled;
            }
            DisableNonContractStationSigns();
        }

        protected void PreparePlatformIndicators()
        {
            // Pairs each visit with the platform of every track at its station and groups the
            // pairs by platform, giving one indicator per platform that lists the visits there.
            // For example, two visits to a station with platforms P1 and P2 give two indicators,
            // each holding both visits.
            DisplayedLeg.Schedule
                .SelectMany(stationVisit => stationVisit.Station.Tracks.Values.Select(track => new { stationVisit, track.Platform }))
                .GroupBy(tuple => tuple.Platform, tuple => tuple.stationVisit)
                .Select(stationVisitsGroupedByPlatform => new PlatformIndicatorPlaceable(stationVisitsGroupedByPlatform.Key, stationVisitsGroupedByPlatform.ToList()))
                .ForEach(PlaceableGroup.Add);
        }

        protected void PrepareStationVisitEditingViews()
        {
            // Captured for this call; the callback passed below returns true once the view is
            // destroyed or a later call has incremented the version.
            viewVersion++;
            var currentViewVersion = viewVersion;
            var idx = 0;
            foreach (var stationVisit in DisplayedLeg.Schedule)
            {
                // Visits are numbered from 1 for display, so idxFinal for the first visit is 1.
                var idxFinal = idx + 1;
                var stationVisitIndicatorPlaceable = new StationVisitIndicatorPlaceable(stationVisit, idxFinal);
                PlaceableGroup.Add(stationVisitIndicatorPlaceable, stationVisitIndicatorPlaceable.PlacingPosition);

                var station = stationVisit.Station;

                // Visits that share a station are found through VisitToShow, so the subclass
                // decides which visit's station the panel describes.
                var stationVisitsForStation = DisplayedLeg.Schedule.Where(visit => visit.Station == VisitToShow(idx).Station).ToList();

                var stationInfoPanelModel = new StationInfoPanelModel(station, InfoPanelModel.PanelLocation.Left, InfoPanelModel.PanelOwnership.FocusView, true, null, stationVisitsForStation, VisitToShow(idx), false);

                var infoPanelModel = new StationVisitWithTimelinePanelModel(
                    new StationVisitPlaceable(
                        stationVisit,
                        idxFinal,
                        DisplayedLeg,
                        OnTimeChangedCallback,
                        RedrawPaths,
                        Offset
                    )
                    {
                        AlwaysExpanded = true
                    },
                    stationInfoPanelModel,
                    stationVisitIndicatorPlaceable,
                    InfoPanelModel.PanelLocation.Left,
                    InfoPanelModel.PanelOwnership.FocusView
                );
                // Kept so the next RefreshView can remove this panel.
                contractLegInfoPanels.Add(infoPanelModel);
                idx++;
            }
            Ctx.Deps.UI.InfoPanelsController.ShowInfoPanelsPerFrame(contractLegInfoPanels, () => destroyed || viewVersion != currentViewVersion);
        }

        protected void OnTimeChangedCallback() {
            // Runs after each time change in a visit panel: the reward is recomputed, every
            // AverageSpeedPlaceable is refreshed, and the contract-modified event fires only in
            // Editor mode.
            DisplayedLeg.RecalculateReward();
            Ctx.Deps.PlaceableController.GetPlaceablesOfType<AverageSpeedPlaceable>().ToList()
                .ForEach(placeable => placeable.Refresh());
            if (Ctx.Deps.CurrentMode == GameMode.Editor)
            {
                Ctx.Deps.EventManager.TriggerContractModified(DisplayedLeg.Contract);
            }            
        }

        private void OnContractRejected(Contract.Contract contract, ContractStatus a)
        {
            // Rejections of other contracts are ignored.
            if (contract != Model)
            {
                return;
            }
            Ctx.Deps.FocusViewController.HideView();
        }

        public override void Destroy()
        {
            base.Destroy();
            ResetStationSigns();
            stationsState.Clear();
            // Removes the handler added in PrepareView, and re-enables the build hotkey that
            // PrepareView disabled.
            Ctx.Deps.EventManager.ContractRejected -= OnContractRejected;
            Ctx.Deps.UI.MenuButtonsController.UpdateBuildToggleHotkeyState(true);
        }

        protected void DisableNonContractStationSigns()
        {
            var stationsFromContract = Model.Stations.ToHashSet();
            foreach (var station in Ctx.Deps.StationRepository.GetStations())
            {
                if (station.StationSign == null)
                {
                    continue;
                }

                // Signs of contract stations are turned on even if they were off before; the
                // original states are restored only in Destroy.
                station.StationSign.SignEnabled = stationsFromContract.Contains(station);
            }
        }

        private void ResetStationSigns()
        {
            foreach (var (station, state) in stationsState)
            {
                // Only stations that had a sign were recorded in PrepareView, so StationSign is
                // expected to be set here.
                station.StationSign.SignEnabled = state;
            }
        }
    }
}
