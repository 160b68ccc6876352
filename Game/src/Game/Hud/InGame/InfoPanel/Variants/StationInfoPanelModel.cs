/*
 * Holds the state behind a station info panel: the station, the time window of visits to show, a
 * time offset that shifts that window, and the panel's scale. UpdateTrainVisitsData and
 * UpdateLabelData rebuild From, To and MinTime from the current game time plus OffsetTime, and
 * GetXPositionForTime maps a time to a horizontal position measured from MinTime. The nested saved
 * class captures the model for serialization and rebuilds it through the constructor in Load.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Board;
using Game.Context;
using Game.Level;
using Game.Placeables.Items;
using Game.Railroad;
using Game.Schedule;
using Game.Time;
using UnityEngine;

namespace Game.Hud.InGame.InfoPanel.Variants
{
    public class StationInfoPanelModel : InfoPanelModel
    {
        public override Type ViewType => typeof(StationInfoPanelView);
            
        public override bool HasHint => true;
            
        public override bool HasSettings => true;
            
        public override bool CanExpand => true;
        public override string PanelIcon => null;

        public override PanelLocation PreferredInstantiateLocation => PanelLocation.Left;
        public Station Station { get; private set; }
        public bool ShowTrains { get; }
        public bool ShowContracts { get; }
            
        public List<StationVisit> ExtraStationVisits { get; private set; }
        public StationVisit PotentialVisitWindow { get; private set; }

        /// <summary>
        /// Board, Left and Right are the only locations mapped; any other CurrentPanelLocation
        /// makes this getter throw.
        /// </summary>
        public TimelinePlaceable.PanelPosition TimelinePanelPosition => CurrentPanelLocation switch
        {
            PanelLocation.Board => TimelinePlaceable.PanelPosition.Middle,
            PanelLocation.Left => TimelinePlaceable.PanelPosition.Left,
            PanelLocation.Right => TimelinePlaceable.PanelPosition.Right,
            _ => throw new NotImplementedException()
        };

        private ITimeController timeController => Ctx.Deps.GameControllers.TimeController;
        private TimeSpan maxMinutesForward;
        private TimeSpan? fixedOffset;
        private TimeSpan defaultSavedTimeOffset;
        private Vector3? positionOnBoard;

        public TimeSpan From { get; private set; }
        public TimeSpan To { get; private set; }
        public TimeSpan MinTime { get; private set; }

        /// <summary>
        /// Read into maxMinutesForward only in the constructor and in ExpandedStateChanged, so
        /// reads elsewhere use that cached value.
        /// </summary>
        private int showTrainsForwardMinutes => Expanded ? 60 : 30;
        public int OffsetForPlatformNumber => 35;
        public int TimeLabelMaxPosition => Expanded ? 720 : 400;
        private float timeModifier => Expanded ? 0.857f : 1.5f;
        public static TimeSpan OneMinute = TimeSpan.FromMinutes(1);
        public static TimeSpan TenMinutes = TimeSpan.FromMinutes(10);

        public double CyclePeriodInMinutes => Ctx.Deps.GameControllers.TimeController.CyclePeriod.TotalMinutes;

        /// <summary>
        /// True when colored signs are off, or when they are on and GetStationColorRequireContrast
        /// returns false for this station.
        /// </summary>
        public bool SignNeedsContrast => !Ctx.Deps.InterfaceController.ColoredStationSigns ||
                                         (Ctx.Deps.InterfaceController.ColoredStationSigns &&
                                          !Colors.GetStationColorRequireContrast(Station, false));

        public bool CanOffsetTime { get; private set; }

        /// <summary>
        /// Precedence is the fixed offset, then the start of the potential visit window relative to
        /// now, then the saved default. For example, a window starting at 08:20 with the time now
        /// 08:05 gives 15 minutes, and the value shrinks as time advances.
        /// </summary>
        private TimeSpan OffsetTime => fixedOffset ?? PotentialVisitWindow?.From.Subtract(Ctx.Deps.GameControllers.TimeController.CurrentTime) ?? defaultSavedTimeOffset;
        /// <summary>
        /// Rounded to the nearest minute, so 14.6 minutes reads as 15.
        /// </summary>
        public int OffsetTimeMinutes => Mathf.RoundToInt((float)OffsetTime.TotalMinutes);

        public override Vector3? PositionOnBoard {
            get => positionOnBoard;
            // Any assignment, including null, marks the panel as moved.
            set
            {
                Moved = true;
                positionOnBoard = value;
            }
        }

        public HashSet<int> HiddenPlatforms { get; set; } = new();
        
        public int MaxOffsetMinutes
        {
            get
            {
                // In levels using the Score scoring model, the limit is the timetable duration
                // rounded up to whole minutes, so 125.5 minutes gives 126. It is computed on first
                // read and not refreshed afterwards.
                if (Ctx.Deps.LevelController.CurrentLevel is
                    {
                        LevelDefinition: { ScoringModel: Game.Level.ScoringModel.Score }
                    })
                {
                    if (cachedMaxOffsetTimetableMode < 0)
                        cachedMaxOffsetTimetableMode =
                            Mathf.CeilToInt((float)Ctx.Deps.Timetable.Duration().TotalMinutes);
                    return cachedMaxOffsetTimetableMode;

                }
                // Outside Score levels the limit depends on the expanded state: 90 collapsed, 40
                // expanded.
                return Expanded ? 40 : 90;
            }
        }

        public float PanelScale { get; private set; } = 1f;
        public bool UseScaleToZoom { get; private set; }
        /// <summary>
        /// -1 marks the timetable-mode limit as not yet computed.
        /// </summary>
        private int cachedMaxOffsetTimetableMode = -1;

        public bool Moved { get; set; }
        public bool AlignFromBottomInsteadOfTop;

        public StationInfoPanelModel(Station station,
            PanelLocation panelLocation = PanelLocation.Preferred,
            PanelOwnership panelOwnership = PanelOwnership.User,
            bool canOffsetTime = true,
            TimeSpan? offset = null,
            List<StationVisit> extraVisits = null,
            StationVisit potentialVisitWindow = null,
            bool alignFromBottomInsteadOfTop = false) : base(panelLocation, panelOwnership)
        {
            this.Station = station;
            // Both flags depend on the game mode when the model is built and do not change
            // afterwards.
            ShowTrains = Ctx.Deps.CurrentMode == GameMode.Play; 
            ShowContracts = Ctx.Deps.CurrentMode == GameMode.Editor;
            this.CanOffsetTime = canOffsetTime;
            fixedOffset = offset;
            maxMinutesForward = TimeSpan.FromMinutes(showTrainsForwardMinutes);
            ExtraStationVisits = extraVisits;
            PotentialVisitWindow = potentialVisitWindow;
            AlignFromBottomInsteadOfTop = alignFromBottomInsteadOfTop;

            // Used only when there is neither a fixed offset nor a potential visit window.
            defaultSavedTimeOffset = PlayerSettings.GetStationInfoPanelTimeOffset();
        }

        protected override void ExpandedStateChanged()
        {
            base.ExpandedStateChanged();
            // Without this, To would keep the span of the previous expanded state.
            maxMinutesForward = TimeSpan.FromMinutes(showTrainsForwardMinutes);
        }

        public void UpdateLabelData()
        {
            // TimeSpan.Milliseconds is only the 0–999 part, so only sub-second precision is
            // dropped. With the time at 08:00:05.250 and no offset, MinTime becomes 07:50:05.000.
            MinTime = timeController.CurrentTime - TenMinutes + OffsetTime;
            MinTime = MinTime - TimeSpan.FromMilliseconds(timeController.CurrentTime.Milliseconds);
        }

        public void UpdateTrainVisitsData()
        {
            // The window runs from ten minutes before now to 30 minutes after it (60 when
            // expanded). The offset shifts both ends by the same amount.
            From = timeController.CurrentTime - TenMinutes + OffsetTime;
            To = timeController.CurrentTime + maxMinutesForward + OffsetTime;
        }

        public float GetXPositionForTime(TimeSpan time)
        {
            // The visible span fills TimeLabelMaxPosition. Collapsed, 40 minutes gives 0.667 h ×
            // 1.5 × 400 = 400. Expanded, 70 minutes gives 1.167 h × 0.857 × 720 ≈ 720.
            return (float)(time - MinTime).TotalHours * timeModifier * TimeLabelMaxPosition;
        }

        public void ResetTimeOffset()
        {
            // With no fixed offset, OffsetTime falls back to the potential window or the saved
            // default.
            fixedOffset = null;
        }

        public void SetTimeOffset(int minutesOffset)
        {
            fixedOffset = TimeSpan.FromMinutes(minutesOffset);
        }

        public void RemoveTimeOffsetRestriction()
        {
            CanOffsetTime = true;
        }

        public void SetUseScaleToZoom(bool enabled)
        {
            UseScaleToZoom = enabled;
        }

        public void PanelScaleSliderChanged(float sliderValue)
        {
            // The slider only changes the scale for panels placed on the board and not using
            // scale-to-zoom.
            if (UseScaleToZoom || CurrentPanelLocation != PanelLocation.Board)
                return;

            PanelScale = sliderValue;
        }

        public void SaveDefaultTimeOffset()
        {
            // Stores whichever offset is currently in effect, whatever its source, and makes it
            // this panel's fallback.
            PlayerSettings.SetStationInfoPanelTimeOffset(OffsetTime);
            defaultSavedTimeOffset = OffsetTime;
        }

        public void ApplyScaleToAll()
        {
            // Copies this panel's scale to every station panel that does not use scale-to-zoom,
            // this one included.
            Ctx.Deps.InfoPanelsController.GetInfoPanelModels<StationInfoPanelModel>().Where(model => !model.UseScaleToZoom).ForEach(stationInfoPanelModel => stationInfoPanelModel.PanelScale = this.PanelScale);
        }

        public override SavedInfoPanelModel GetSavedState()
        {
            return new SavedStationInfoPanelModel(this);
        }

        [Serializable]
        public class SavedStationInfoPanelModel : SavedInfoPanelModel
        {
            private Game.Railroad.SavedStationReference station;
            private bool canOffsetTime;
            private TimeSpan offset;
            /// <summary>
            /// Assigned in the constructor from the model's own set, so both hold the same
            /// reference. Load substitutes an empty set when it is null.
            /// </summary>
            private readonly HashSet<int> hiddenPlatforms = null;
            private List<StationVisit.SavedStationVisit> extraVisits;
            private StationVisit.SavedStationVisit potentialVisitWindow;
            private bool moved;
            private float panelScale;
            private bool useScaleToZoom;

            private SavedStationInfoPanelModel()
            {
            }

            public SavedStationInfoPanelModel(StationInfoPanelModel model) : base(model)
            {
                this.station = new SavedStationReference(model.Station);
                this.hiddenPlatforms = model.HiddenPlatforms;
                this.canOffsetTime = model.CanOffsetTime;
                // The effective offset is saved, and Load passes it back as a fixed offset. An
                // offset that came from the potential window is therefore frozen at its value when
                // saved.
                this.offset = model.OffsetTime;
                this.moved = model.Moved;
                this.panelScale = model.PanelScale;
                this.useScaleToZoom = model.UseScaleToZoom;
                this.extraVisits = model.ExtraStationVisits?.Select(stationVisit => new StationVisit.SavedStationVisit(stationVisit)).ToList();
                if (model.PotentialVisitWindow != null)
                {
                    this.potentialVisitWindow =
                        new StationVisit.SavedStationVisit(model.PotentialVisitWindow);
                }
            }

            public override InfoPanelModel Load()
            {
                var loadExtraVisits = this.extraVisits?.Select(savedStationVisit => savedStationVisit.Load()).ToList();
                // Moved is applied through the initializer after the constructor runs. LoadBase
                // runs last, once scale and hidden platforms are set.
                var model = new StationInfoPanelModel(this.station.Load(), this.CurrentPanelLocation, this.Ownership,
                    this.canOffsetTime, this.offset, loadExtraVisits, this.potentialVisitWindow?.Load()){ Moved = this.moved };
                if (this.panelScale == 0) // prevent unwanted old save files to not show panel 
                    this.panelScale = 1f;   
                model.HiddenPlatforms = hiddenPlatforms ?? new HashSet<int>();
                model.PanelScale = panelScale;
                model.UseScaleToZoom = useScaleToZoom;
                LoadBase(model);
                return model;
            }
        }
    }
}
