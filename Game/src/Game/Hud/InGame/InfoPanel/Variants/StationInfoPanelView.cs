/*
 * Shows one station's schedule as a timeline with one row per platform, filled with bars for
 * train, contract and extra visits, and lets the player shift the shown time window, hide
 * platforms and scale the panel. Init builds the platform rows and their visibility checkboxes
 * through RecreatePlatforms and prepares the slider fade tweens; after that, the throttled
 * OnSparseUiUpdate redraws the time labels and then diffs the visit bars against freshly gathered
 * visits. StationInfoPanelModel holds every setting and converts times to x positions; this view
 * reads it and writes user changes back. Event handlers subscribed in Awake are removed in
 * OnDestroy, and those from OnShow in OnHide.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using DG.Tweening;
using Game.Board;
using Game.Context;
using Game.Contract;
using Game.Hud.Schedule;
using Game.Railroad;
using Game.Schedule;
using Game.Train;

using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;
using UIElements;
using Utils;

namespace Game.Hud.InGame.InfoPanel.Variants
{
    using Time = UnityEngine.Time;

    /// <summary>
    /// The overrides below are entered from InfoPanelView; the public parameterless methods are
    /// targets for UI events such as slider, checkbox, button and pointer callbacks.
    /// </summary>
    public class StationInfoPanelView : InfoPanelView
    {
        [Header("Station Info panel - Prefab references")]
        [SerializeField]
        private TimelinePlatformListing timelinePlatformListingPrefab;

        [SerializeField]
        private TimelineTrainVisit timelineTrainVisitPrefab;

        [SerializeField]
        private CustomCheckbox panelSettingsCheckboxPrefab;

        [Header("Station Info panel - Timeline")]
        [SerializeField]
        private VerticalLayoutGroup timelineContentLayoutGroup;

        [SerializeField]
        private RectTransform timelinePlatformsHolder;

        [SerializeField]
        private List<TextMeshProUGUI> timelineTimeLabels;

        [SerializeField]
        private List<Image> timelineTimeLabelLines;

        [SerializeField]
        private RectTransform potentialVisitWindowRect;

        [SerializeField]
        private RectTransform currentTimeIndicator;

        [SerializeField]
        private TextMeshProUGUI currentTimeText;

        [Header("Station Info panel - Offset timeline")]
        [SerializeField]
        private GameObject offsetTimelineSection;

        [SerializeField]
        private Slider timeOffsetSlider;

        [SerializeField]
        private NormalButton resetTimeOffsetButton;

        [SerializeField]
        private GameObject sliderInteractionArea;

        [SerializeField]
        private CanvasGroup offsetSliderContentGroup;

        [SerializeField]
        private LayoutElement offsetTimeLayoutElement;

        [SerializeField]
        private UIElements.Layout.InvisibleRaycastTarget offsetSliderRaycastTarget;

        [Header("Station Info panel - Panel Settings")]
        [SerializeField]
        private RectTransform panelSettingsRect;

        [SerializeField]
        private RectTransform platformSettingsCheckboxesParent;

        [SerializeField]
        private TMP_InputField timeOffsetInputField;

        [SerializeField]
        private Slider panelScaleSlider;

        [SerializeField]
        private GameObject scaleParent;

        [SerializeField]
        private CustomCheckbox scaleWithZoomCheckbox;

        [SerializeField]
        private ScaleWithZoom scaleWithZoom;
        
        [SerializeField]
        private Color defaultTimeLabelLineColor;
        
        [SerializeField]
        private Color cycleStartTimeLabelLineColor;

        /// <summary>
        /// Minimum gap, in seconds of Time.fixedTime, between two timeline redraws; nextUpdate
        /// holds the earliest fixedTime at which the next redraw may run.
        /// </summary>
        private const float UpdateInterval = 0.1f;
        private float nextUpdate;

        /// <summary>
        /// Created in Init only when the model shows trains or contracts. While null,
        /// UpdateTrainVisits treats it as an empty source. OnDestroy releases both filters.
        /// </summary>
        private ITrainRepository.ITrainsFilter trainsFilter;

        private IContractController.IContractsFilter contractsFilter;

        /// <summary>
        /// Listings currently on screen. After each UpdateTrainVisits pass there is at most one per
        /// StationVisit. RecreatePlatforms clears the list when it rebuilds the rows.
        /// </summary>
        private readonly List<TimelineTrainVisit> displayedVisits = new();
        /// <summary>
        /// Keyed by platform number (the key of Station.Tracks); UpdateTrainVisits looks rows up by
        /// Platform.StationNumber and PlatformNumber, so those must use the same numbering.
        /// </summary>
        private Dictionary<int, TimelinePlatformListing> platforms = new();

        /// <summary>
        /// One checkbox per entry in platforms, with the same keys; the unchecked ones define the
        /// model's HiddenPlatforms.
        /// </summary>
        private readonly Dictionary<int, CustomCheckbox> panelConfiguration = new();

        public StationInfoPanelModel StationInfoPanelModel { get; private set; }
        public InfoPanelWithTitlebarView TitleBarView { get; private set; }

        /// <summary>
        /// Fade margins for clipping visit bars: the start is clipped 0.5 min after the window's
        /// From, and the end 0.5 min (expanded) or 1.5 min (collapsed) before its To.
        /// </summary>
        private TimeSpan fromFadeOffset = TimeSpan.FromMinutes(0.5);
        private TimeSpan toFadeOffsetExpanded = TimeSpan.FromMinutes(0.5);
        private TimeSpan toFadeOffset = TimeSpan.FromMinutes(1.5);

        /// <summary>
        /// Last offset typed into the input field that passed IsValidOffset; rejected input reverts
        /// the text to this value.
        /// </summary>
        private int lastValidOffsetSetting;

        private Sequence offsetInputErrorSequence;

        private Sequence showTimeOffsetSliderSequence;
        private Sequence hideTimeOffsetSliderSequence;

        /// <summary>
        /// Popup sorting order for visit listings: 251 while the panel sits on the board, 5 while
        /// it is docked left or right.
        /// </summary>
        private const int boardTrainPopupSortingOrder = 251;
        private const int sideTrainPopupSortingOrder = 5;

        /// <summary>
        /// Scrollbar visibility at the time the padding was last set; OnSparseUiUpdate compares it
        /// with the current state to decide whether to redo the padding.
        /// </summary>
        private bool parentScrollBarWasVisible;

        /// <summary>
        /// True while the title bar's expansion tween is still playing after an expand; label and
        /// visit redraws are skipped until the tween stops.
        /// </summary>
        private bool temporaralyHaltVisitsUpdate;

        /// <summary>
        /// Set at the end of Init; until then OnPanelExpanded only resets the slider range.
        /// </summary>
        private bool initialized;

        protected override void Awake()
        {
            base.Awake();

            TitleBarView = GetComponent<InfoPanelWithTitlebarView>();

            // Built once with auto-kill off, so Restart can replay the 0.2 s flash towards the
            // error color on every rejected input; OnKill clears the field so later code sees null
            // instead of a dead tween.
            offsetInputErrorSequence = DOTween.Sequence().Join(timeOffsetInputField.image.DOColor(Deps.Colors.ContentErrorColor, .2f)
                .SetEase(Ease.Flash, 2, 0)).SetAutoKill(false).OnKill(() =>
            {
                offsetInputErrorSequence = null;
            });

            // Every typed character passes through OnValidateOffsetInputField before it reaches
            // the text.
            timeOffsetInputField.onValidateInput = OnValidateOffsetInputField;

            // These three subscriptions live for the whole component lifetime and are removed in
            // OnDestroy.
            Deps.EventManager.StationsLocalizationChanged += SetShownStationName;
            Deps.EventManager.PlatformBought += OnPlatformBought;
            Deps.EventManager.SettingsChanged += OnSettingsChanged;
        }

        public override void Init(InfoPanelModel model)
        {
            // The `as` cast gives null for any other model type, and the ShowTrains access on the
            // next line would then throw.
            StationInfoPanelModel = model as StationInfoPanelModel;
            if (StationInfoPanelModel.ShowTrains)
            {
                // Filters are obtained before base.Init, so they already exist for any redraw that
                // base initialization might trigger.
                trainsFilter = Ctx.Deps.TrainRepository.ProvideTrainsFilter();
            }

            if (StationInfoPanelModel.ShowContracts)
            {
                contractsFilter = Ctx.Deps.ContractController.ProvideContractsFilter();
            }

            base.Init(model);

            // Clears any rows left in the holder by the prefab or an earlier Init before
            // RecreatePlatforms builds new ones.
            timelinePlatformsHolder.DestroyChildren();
            SetShownStationName();

            UpdateShownStationColor();

            RecreatePlatforms();

            // EnsureSequences has to come before the hide tween is used a few lines below, or that
            // tween would still be null on the first Init.
            EnsureSequences();
            if (StationInfoPanelModel.CanOffsetTime)
            {
                resetTimeOffsetButton.gameObject.SetActive(true);
                offsetTimelineSection.SetActive(true);
                offsetTimelineSection.SetActiveWithCheck(true);
                // Restart followed by Complete jumps the hide tween straight to its end state. The
                // slider content starts fully transparent and not interactable, and stays that way
                // until the pointer enters the slider area.
                hideTimeOffsetSliderSequence.Restart();
                hideTimeOffsetSliderSequence.Complete();
                
                offsetSliderContentGroup.gameObject.SetActive(true);
                
            }
            else
            {
                resetTimeOffsetButton.gameObject.SetActive(false);
                offsetTimelineSection.SetActive(false);
                offsetTimelineSection.SetActiveWithCheck(false);
                offsetSliderContentGroup.gameObject.SetActive(false);
            }

            // Set without notify so the slider does not call TimeOffsetChanged and push the same
            // value back into the model.
            timeOffsetSlider.SetValueWithoutNotify(StationInfoPanelModel.OffsetTimeMinutes);
            resetTimeOffsetButton.Interactable = StationInfoPanelModel.OffsetTimeMinutes != 0;
            SetupTimeOffsetSlider();

            panelScaleSlider.SetValueWithoutNotify(StationInfoPanelModel.PanelScale);
            scaleWithZoomCheckbox.SetIsOnWithoutNotify(StationInfoPanelModel.UseScaleToZoom);
            // Reapplies the stored zoom-scaling flag. Through PanelScaleSliderChanged it also
            // reapplies the stored panel scale.
            ScaleWithZoomToggled();

            initialized = true;
        }

        private void OnPlatformBought(Track platform)
        {
            // PlatformBought is raised for platforms at every station; only this panel's station
            // causes a rebuild.
            if (platform.Platform.Station != StationInfoPanelModel.Station)
            {
                return;
            }

            RecreatePlatforms();
        }

        /// <summary>
        /// A settings change can switch the platform ordering, so the rows are rebuilt in the new
        /// order.
        /// </summary>
        private void OnSettingsChanged() => RecreatePlatforms();

        private void EnsureSequences()
        {
            // The tweens are created once per view; repeated Init calls reuse them.
            if (showTimeOffsetSliderSequence != null && hideTimeOffsetSliderSequence != null)
            {
                return;
            }

            // The show tween turns interaction on at its start and then fades in over 0.2 s; the
            // hide tween turns interaction off first and then fades out over the same time.
            showTimeOffsetSliderSequence = DOTween.Sequence()
                .PrependCallback(() => offsetSliderContentGroup.interactable = true)
                .Append(offsetSliderContentGroup.DOFade(1, .2f)).SetAutoKill(false).OnKill(() =>
            {
                showTimeOffsetSliderSequence = null;
            });

            hideTimeOffsetSliderSequence = DOTween.Sequence()
                .PrependCallback(() => offsetSliderContentGroup.interactable = false)
                .Join(offsetSliderContentGroup.DOFade(0, .2f)).SetAutoKill(false).OnKill(() =>
            {
                hideTimeOffsetSliderSequence = null;
            });
        }

        protected override void OnSparseUiUpdate()
        {
            base.OnSparseUiUpdate();

            // Before Init, or without a station or timetable, there is nothing to draw.
            if (StationInfoPanelModel == null || StationInfoPanelModel.Station == null || Deps.Timetable == null)
            {
                return;
            }

            // Nothing is redrawn while one of these full-screen menus is open.
            if (Ctx.Deps.MenuController.MainMenuShown || Ctx.Deps.MenuController.SystemUpgradesShown || Ctx.Deps.MenuController.ContractsShown)
            {
                return;
            }

            // While zoom drives the scale, the real transform scale is copied into the open
            // settings slider so it shows the live value.
            if (Model.PanelSettingsShown && scaleWithZoom.enabled)
            {
                panelScaleSlider.SetValueWithoutNotify(transform.localScale.x);
            }

            // Reapplies the model scale whenever the transform has drifted from it. UpdateScale
            // itself does nothing on side docks or in zoom mode.
            if (transform.localScale != Vector3.one * StationInfoPanelModel.PanelScale)
            {
                UpdateScale();
            }

            // While the expansion tween plays, everything below is skipped; the first call after
            // the tween stops clears the flag and continues.
            if (temporaralyHaltVisitsUpdate)
            {
                if (!TitleBarView.PanelExpansionTween.IsPlaying())
                {
                    temporaralyHaltVisitsUpdate = false;
                }
                else
                {
                    return;
                }
            }

            // Throttle example: a redraw at fixedTime 12.00 sets nextUpdate to 12.10, so a call at
            // 12.05 returns here and one at 12.10 redraws.
            if (Time.fixedTime < nextUpdate)
            {
                return;
            }

            nextUpdate = Time.fixedTime + UpdateInterval;
            UpdateLabels();
            UpdateTrainVisits();
            
            // A locked panel stops the offset slider area from receiving pointer events, so the
            // slider cannot be shown or dragged.
            if(TitleBarView != null && offsetSliderRaycastTarget != null && offsetSliderContentGroup != null){
                offsetSliderRaycastTarget.enabled = !StationInfoPanelModel.Locked;
                offsetSliderContentGroup.blocksRaycasts = !StationInfoPanelModel.Locked;
            }

            // The padding is recomputed only when scrollbar visibility has changed since
            // SetContentLayoutGroupForPosition last recorded it.
            if (parentScrollBarVisible != parentScrollBarWasVisible)
            {
                SetContentLayoutGroupForPosition();
            }
        }

        /// <summary>
        /// The color handlers are attached only while the panel is visible; calling
        /// UpdateShownStationColor immediately covers any color change missed while hidden.
        /// </summary>
        protected override void OnShow()
        {
            Deps.EventManager.StationColorChanged += UpdateShownStationColor;
            Deps.EventManager.InterfaceConfigurationChanged += UpdateShownStationColor;
            UpdateShownStationColor();
        }

        protected override void OnHide()
        {
            base.OnHide();
            Deps.EventManager.StationColorChanged -= UpdateShownStationColor;
            Deps.EventManager.InterfaceConfigurationChanged -= UpdateShownStationColor;
        }

        private void OnDestroy()
        {
            // Kills the reusable tweens and releases the filters; fields are nulled so no later
            // code uses released filters.
            offsetInputErrorSequence?.Kill();
            showTimeOffsetSliderSequence?.Kill();
            hideTimeOffsetSliderSequence?.Kill();
            trainsFilter?.OnDestroy();
            trainsFilter = null;
            contractsFilter?.OnDestroy();
            contractsFilter = null;

            Deps.EventManager.StationsLocalizationChanged -= SetShownStationName;
            Deps.EventManager.PlatformBought -= OnPlatformBought;
            Deps.EventManager.SettingsChanged -= OnSettingsChanged;
        }

        private void SetShownStationName() => TitleBarView.SetTitle(StationInfoPanelModel.Station.LocalizedName);

        public override void OnPanelMoved(InfoPanelModel.PanelLocation panelLocation)
        {
            base.OnPanelMoved(panelLocation);
            // Padding is recomputed before the null check, so it follows the new dock even before
            // Init has set the model.
            SetContentLayoutGroupForPosition();
            if (StationInfoPanelModel == null)
            {
                return;
            }

            if (Model.CurrentPanelLocation == InfoPanelModel.PanelLocation.Board)
            {
                // On the board, zoom-scaling keeps the transform at 1 and lets the ScaleWithZoom
                // component scale it; otherwise the slider value is applied directly.
                transform.localScale = StationInfoPanelModel.UseScaleToZoom ? Vector3.one : Vector3.one * panelScaleSlider.value;
                scaleWithZoom.enabled = StationInfoPanelModel.UseScaleToZoom;
            }
            else
            {
                // Docking to a side writes zoom-scaling off into the model, so it stays off if the
                // panel later returns to the board.
                StationInfoPanelModel.SetUseScaleToZoom(false);
                scaleWithZoom.enabled = StationInfoPanelModel.UseScaleToZoom;
                transform.localScale = Vector3.one;
            }

            // Existing listings pick up the new popup order and hover position here; listings
            // created later get the same values in UpdateTrainVisits.
            displayedVisits.ForEach(visit =>
            {
                visit.SetPopupSortingOrder(Model.CurrentPanelLocation == InfoPanelModel.PanelLocation.Board
                    ? boardTrainPopupSortingOrder
                    : sideTrainPopupSortingOrder);
                visit.SetTimelineHoverPosition(StationInfoPanelModel.TimelinePanelPosition);
            });

            // One-shot request; CorrectPlacementLate clears the flag so the shift happens only
            // once.
            if (StationInfoPanelModel.AlignFromBottomInsteadOfTop)
            {
                StartCoroutine(CorrectPlacementLate());
            }

            StartCoroutine(ChangeScaleSettingsVisibilityDelayed());
        }

        private void SetContentLayoutGroupForPosition()
        {
            // The visibility is recorded here so OnSparseUiUpdate can detect the next change.
            parentScrollBarWasVisible = parentScrollBarVisible;
            switch (Model.CurrentPanelLocation)
            {
                case InfoPanelModel.PanelLocation.Left:
                    // Docked left, the left padding grows from 15 to 30 while the parent scrollbar
                    // is visible; docked right, the right padding does the same; on the board the
                    // right padding is always 30.
                    timelineContentLayoutGroup.padding.left = parentScrollBarWasVisible ? 30 : 15;
                    timelineContentLayoutGroup.padding.right = 2;

                    break;

                case InfoPanelModel.PanelLocation.Right:
                    timelineContentLayoutGroup.padding.left = 2;
                    timelineContentLayoutGroup.padding.right = parentScrollBarWasVisible ? 30 : 15;

                    break;

                case InfoPanelModel.PanelLocation.Board:
                    timelineContentLayoutGroup.padding.left = 2;
                    timelineContentLayoutGroup.padding.right = 30;

                    break;
            }

            // Only marks the layout for rebuild; Unity applies the new padding in its next layout
            // pass.
            LayoutRebuilder.MarkLayoutForRebuild(timelineContentLayoutGroup.transform as RectTransform);
        }

        private IEnumerator<float?> CorrectPlacementLate()
        {
            // Cleared first so this correction is not repeated on later moves.
            StationInfoPanelModel.AlignFromBottomInsteadOfTop = false;
            // The stored board position is preferred; if none exists, the current anchored
            // position is used.
            var pos = StationInfoPanelModel.PositionOnBoard ?? (Vector3)RectTransform.anchoredPosition;

            // The panel is parked far off-screen for one frame, so layout can size it without
            // showing it in the wrong place.
            RectTransform.anchoredPosition = new Vector2(-100000, -100000);

            yield return null;

            // Shifts y up by the panel's height plus a 50 unit margin, in world scale. Example:
            // height 300 at lossy scale 1 gives pos.y + 350. The result is stored in the model and
            // applied to the transform.
            StationInfoPanelModel.PositionOnBoard = RectTransform.anchoredPosition = new Vector2(pos.x,
                pos.y + (RectTransform.sizeDelta.y + 50) * RectTransform.lossyScale.y);
        }

        public override void OnPanelExpanded()
        {
            base.OnPanelExpanded();
            // The slider range is reset on every expand, even before Init has finished.
            SetupTimeOffsetSlider();

            if (!initialized)
            {
                return;
            }
            if (Ctx.Deps.MenuController.MainMenuShown || Ctx.Deps.MenuController.SystemUpgradesShown || Ctx.Deps.MenuController.ContractsShown)
            {
                return;
            }

            // On collapse there is no tween to wait for, so the halt is cleared and the timeline
            // is redrawn at once for the smaller window.
            if (!StationInfoPanelModel.Expanded)
            {
                temporaralyHaltVisitsUpdate = false;
                UpdateLabels();
                UpdateTrainVisits();
                return;
            }

            // When expanding, redraws stop while the expansion tween plays; OnSparseUiUpdate lifts
            // the halt once the tween has stopped.
            temporaralyHaltVisitsUpdate = TitleBarView.PanelExpansionTween.IsPlaying();
        }

        public void SettingClicked()
        {
            // Opening the settings copies the model state into the controls without firing their
            // change handlers.
            if (Model.PanelSettingsShown)
            {
                timeOffsetInputField.SetTextWithoutNotify(StationInfoPanelModel.OffsetTimeMinutes.ToString());
                scaleWithZoomCheckbox.SetIsOnWithoutNotify(StationInfoPanelModel.UseScaleToZoom);
                panelScaleSlider.interactable = !StationInfoPanelModel.UseScaleToZoom;
                // Uses the real transform scale, which may come from zoom-scaling instead of the
                // model's PanelScale.
                panelScaleSlider.SetValueWithoutNotify(transform.localScale.x);
            }
        }

        private IEnumerator<WaitForEndOfFrame> ChangeScaleSettingsVisibilityDelayed()
        {
            // Scale settings appear only on the board. The settings layout is rebuilt at the end
            // of the frame, once the activation change has taken effect.
            scaleParent.SetActiveWithCheck(Model.CurrentPanelLocation == InfoPanelModel.PanelLocation.Board);
            yield return new WaitForEndOfFrame();
            LayoutRebuilder.ForceRebuildLayoutImmediate(panelSettingsRect);
        }

        private void SetupTimeOffsetSlider()
        {
            if (StationInfoPanelModel == null)
            {
                return;
            }

            // The range is symmetric around zero; for example MaxOffsetMinutes 60 gives -60 to 60.
            timeOffsetSlider.minValue = -StationInfoPanelModel.MaxOffsetMinutes;
            timeOffsetSlider.maxValue = StationInfoPanelModel.MaxOffsetMinutes;
        }

        private void RecreatePlatforms()
        {
            // Destroys the old rows; the null check skips rows Unity has already destroyed.
            platforms.Values.ForEach(platform =>
            {
                if (platform != null)
                {
                    Destroy(platform.gameObject);
                }
            });

            // With the list empty, the UpdateTrainVisits call at the end creates every listing
            // anew instead of diffing against old ones.
            displayedVisits.Clear();

            var pairs = StationInfoPanelModel.Station.Tracks
                .Where(track => track.Value != null);
            // Board ordering lists rows from the highest grid y down, and left to right within one
            // y; Numeric sorts by platform number. Any other setting throws.
            switch (PlayerSettings.GetPlatformOrdering())
            {
                case PlatformOrdering.Board:
                    pairs = pairs.OrderByDescending(pair => pair.Value.Platform.GridPoint.y).ThenBy(pair => pair.Value.Platform.GridPoint.x);
                    break;
                case PlatformOrdering.Numeric:
                    pairs = pairs.OrderBy(pair => pair.Key);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            // The dictionary is filled in the sorted order, and checkbox creation and row striping
            // below iterate it in that order.
            platforms = pairs.Select(pair =>
                {
                    var platformNumber = pair.Key;
                    var platform = pair.Value;
                    
                    var newPlatform = Instantiate(timelinePlatformListingPrefab, timelinePlatformsHolder);
                    // Each row gets the platform number and its Active flag.
                    newPlatform.Init(platformNumber, platform.Active);

                    return new KeyValuePair<int, TimelinePlatformListing>(platformNumber, newPlatform);
                })
                .ToDictionary(pair => pair.Key, pair => pair.Value);

            // The platform checkboxes are rebuilt together with the rows, so their keys always
            // match those in platforms.
            platformSettingsCheckboxesParent.DestroyChildren();
            panelConfiguration.Clear();
            platforms.ForEach(platform =>
            {
                var newCheckbox = Instantiate(panelSettingsCheckboxPrefab, platformSettingsCheckboxesParent);
                // Navigation is disabled on each checkbox before it is added to the settings list.
                newCheckbox.gameObject.GetComponent<NavigationUI>().enabled = false;
                newCheckbox.SetManualLabelText(platform.Key.ToString());
                newCheckbox.LabelVisibility = LabelVisibilityState.Right;
                // A checkbox starts checked unless its platform number is in HiddenPlatforms.
                newCheckbox.SetIsOnWithoutNotify(!StationInfoPanelModel.HiddenPlatforms.Contains(platform.Key));
                // Every checkbox shares one handler, which rebuilds the whole hidden set from all
                // checkbox states.
                newCheckbox.OnClick.AddListener(ApplyVisiblePlatformsSettings);

                panelConfiguration.Add(platform.Key, newCheckbox);
            });

            // Visibility and striping are applied first, then labels and visits are redrawn into
            // the new rows.
            RefreshVisiblePlatforms();
            UpdateLabels();
            UpdateTrainVisits();
        }

        private void ApplyVisiblePlatformsSettings()
        {
            // HiddenPlatforms is replaced by the numbers of all unchecked checkboxes. Example:
            // platforms 1, 2 and 3 with only 2 unchecked give the set {2}.
            StationInfoPanelModel.HiddenPlatforms = platforms.Where(platform => !panelConfiguration[platform.Key].IsOn)
                .Select(platform => platform.Key).ToHashSet();
            RefreshVisiblePlatforms();
        }

        private void RefreshVisiblePlatforms()
        {
            // Striping alternates only across visible rows, so hiding one row does not break the
            // pattern. Example: rows 1, 2, 3 with 2 hidden give 1 even and 3 odd.
            var even = true;
            platforms.ForEach(platform =>
            {
                if (!StationInfoPanelModel.HiddenPlatforms.Contains(platform.Key))
                {
                    platform.Value.gameObject.SetActiveWithCheck(true);
                    if (even)
                    {
                        platform.Value.ColorEven();
                    }
                    else
                    {
                        platform.Value.ColorOdd();
                    }

                    even = !even;
                }
                else
                {
                    platform.Value.gameObject.SetActiveWithCheck(false);
                }
            });
        }

        private void UpdateShownStationColor()
        {
            if (StationInfoPanelModel == null)
            {
                return;
            }
            
            // An inactive station uses the shared non-active color instead of its own.
            var mainColor = StationInfoPanelModel.Station.Active ? Colors.GetStationColor(StationInfoPanelModel.Station) : Deps.Colors.NonActiveColor;
            // Unity's Color multiply scales all four channels; for example (0.5, 0.4, 0.2, 1)
            // becomes (0.6, 0.48, 0.24, 1.2) for the stroke.
            var strokeColor = mainColor * 1.2f;
            TitleBarView.SetTitleBarColor(mainColor, strokeColor);
            TitleBarView.SetContrastedActionButtons(StationInfoPanelModel.SignNeedsContrast);
        }

        private void UpdateLabels()
        {
            // The model refreshes its time window and position data before any x position is asked
            // for below.
            StationInfoPanelModel.UpdateLabelData();

            if (StationInfoPanelModel.PotentialVisitWindow == null)
            {
                potentialVisitWindowRect.gameObject.SetActiveWithCheck(false);
            }
            else
            {
                potentialVisitWindowRect.gameObject.SetActiveWithCheck(true);
                var potentialVisitWindow = StationInfoPanelModel.PotentialVisitWindow;
                // The window bar starts one minute before From unless the visit is non-stop. It
                // ends two minutes after From when there is no stop, or one minute after To
                // otherwise.
                var potentialVisitWindowStopStart = potentialVisitWindow.NonStop
                    ? potentialVisitWindow.From
                    : potentialVisitWindow.From - StationInfoPanelModel.OneMinute;
                var potentialVisitWindowEnd = potentialVisitWindow.StopDuration == TimeSpan.Zero
                    ? potentialVisitWindow.From + 2 * StationInfoPanelModel.OneMinute
                    : potentialVisitWindow.To + StationInfoPanelModel.OneMinute;

                var potentialWindowFromX = StationInfoPanelModel.GetXPositionForTime(potentialVisitWindow.From);
                var potentialWindowStopStartX = StationInfoPanelModel.GetXPositionForTime(potentialVisitWindowStopStart);
                var potentialWindowEndX = StationInfoPanelModel.GetXPositionForTime(potentialVisitWindowEnd);

                // The bar's anchor sits half the distance between From and the stop start away
                // from the stop start; for a non-stop window that distance is zero, and the bar
                // starts at From's x.
                var halfWindowVisitWidth = (potentialWindowStopStartX - potentialWindowFromX) / 2f;
                var windowWidth = potentialWindowEndX - potentialWindowStopStartX;
                var leftDistanceFromCenter = potentialWindowStopStartX - halfWindowVisitWidth + StationInfoPanelModel.OffsetForPlatformNumber;

                potentialVisitWindowRect.anchoredPosition = new Vector2(leftDistanceFromCenter, potentialVisitWindowRect.anchoredPosition.y);
                potentialVisitWindowRect.sizeDelta = new Vector2(windowWidth, potentialVisitWindowRect.sizeDelta.y);
            }

            // OffsetForPlatformNumber shifts the marker by the same amount as the window bar,
            // keeping both aligned with the platform timelines.
            var currentTimeX = StationInfoPanelModel.GetXPositionForTime(Deps.GameControllers.TimeController.CurrentTime) +
                               StationInfoPanelModel.OffsetForPlatformNumber;
            currentTimeIndicator.anchoredPosition = new Vector2(currentTimeX, currentTimeIndicator.anchoredPosition.y);
            currentTimeText.text = Utils.StringUtils.TimeHHMM(Deps.GameControllers.TimeController.CurrentTime);

            // First label is the next whole ten minutes after MinTime, with seconds dropped.
            // Example: 08:23:40 gives 7 minutes added, 08:30:40, then 08:30:00; 08:20:15 gives
            // 08:30:00, never 08:20.
            var currentLabelTime = StationInfoPanelModel.MinTime + TimeSpan.FromMinutes(10 - (StationInfoPanelModel.MinTime.Minutes % 10));
            currentLabelTime -= TimeSpan.FromSeconds(currentLabelTime.Seconds);

            for (var i = 0; i < timelineTimeLabels.Count; i++)
            {
                var labelTimeXPosition = StationInfoPanelModel.GetXPositionForTime(currentLabelTime);
                var label = timelineTimeLabels[i];
                label.text = Utils.StringUtils.TimeHHMM(currentLabelTime);
                label.rectTransform.anchoredPosition = new Vector2(labelTimeXPosition, 0f);
                // Labels at or beyond TimeLabelMaxPosition are hidden, but they are still
                // positioned and keep stepping forward.
                label.gameObject.SetActiveWithCheck(labelTimeXPosition < StationInfoPanelModel.TimeLabelMaxPosition);
                // A label starts a cycle when its total minutes divide by the cycle period; with a
                // 60 minute period, 09:00 (540 minutes) gets the cycle line color and 09:10 does
                // not.
                var isCycleTime = currentLabelTime.TotalMinutes % StationInfoPanelModel.CyclePeriodInMinutes == 0;
                timelineTimeLabelLines[i].color =
                    isCycleTime ? cycleStartTimeLabelLineColor : defaultTimeLabelLineColor;
                currentLabelTime += StationInfoPanelModel.TenMinutes;
            }
        }

        private void UpdateTrainVisits()
        {
            if (Deps.Timetable == null)
            {
                return;
            }

            // Updating data for how many visits to look for
            StationInfoPanelModel.UpdateTrainVisitsData();

            // Gather all visits that are expected to show in the timeline
            var visitsToDraw = new Dictionary<StationVisit, Game.Train.Train>();
            // A missing filter yields an empty sequence, so panels without trains skip this loop.
            foreach (var (train, visit) in trainsFilter?.Get(StationInfoPanelModel.Station, StationInfoPanelModel.From, StationInfoPanelModel.To) ?? Enumerable.Empty<Tuple<Game.Train.Train, StationVisit>>())
            {
                if (train.ContractLeg?.Contract.Status == ContractStatus.REJECTED)
                {
                    continue; // when contract rejected, skip its visits
                }

                if (visit.Platform == null)
                {
                    continue; // skip when no platform (might happen)
                }

                // The indexer stores each visit once; a visit returned twice keeps the last train
                // seen.
                visitsToDraw[visit] = train;
            }

            // same for contracts: loop their schedule for visits at this station, excluding rejected contracts
            foreach (var contract in contractsFilter?.Get(StationInfoPanelModel.Station, StationInfoPanelModel.From, StationInfoPanelModel.To) ?? Enumerable.Empty<Contract.Contract>())
            {
                if (contract.Status == ContractStatus.REJECTED)
                {
                    continue;
                }

                foreach (var stationVisit in contract.Schedule)
                {
                    if (stationVisit.Station == null)
                    {
                        continue;
                    }

                    if (!stationVisit.Station.Equals(StationInfoPanelModel.Station))
                    {
                        continue;
                    }

                    if (stationVisit.From >= StationInfoPanelModel.To)
                    {
                        continue;
                    }

                    if (stationVisit.Platform == null)
                    {
                        continue;
                    }

                    // Contract visits carry no train; if the same StationVisit key was already
                    // added by a train, its train entry is replaced by null.
                    visitsToDraw[stationVisit] = null;
                }
            }

            // get additional visits from ExtraStationsVisits
            if (StationInfoPanelModel.ExtraStationVisits?.Count > 0)
            {
                foreach (var stationVisit in StationInfoPanelModel.ExtraStationVisits)
                {
                    if (stationVisit.Platform == null)
                    {
                        continue;
                    }

                    if (!visitsToDraw.ContainsKey(stationVisit))
                    {
                        // Extra visits are added only when absent, so they never replace a train
                        // or contract entry.
                        visitsToDraw.Add(stationVisit, null);
                    }
                }
            }

            // Store oversaturated visits for culling and collect all to check which not to duplicate
            var toDestroy = new List<TimelineTrainVisit>();
            // Diff pass: the first listing for each visit still wanted is kept and recorded, while
            // stale listings and second copies are queued for removal.
            var duplicatesToRemove = new HashSet<StationVisit>();
            foreach (var visitListing in displayedVisits)
            {
                if (visitsToDraw.ContainsKey(visitListing.DisplayedVisit) &&
                    !duplicatesToRemove.Contains(visitListing.DisplayedVisit))
                {
                    duplicatesToRemove.Add(visitListing.DisplayedVisit);
                    continue;
                }

                toDestroy.Add(visitListing);
            }

            foreach (var visitListing in toDestroy)
            {
                // Every queued listing leaves the list; listings without a displayed visit are not
                // destroyed here.
                displayedVisits.Remove(visitListing);
                if (visitListing.DisplayedVisit == null)
                {
                    continue;
                }

                // Unity's overloaded null check also catches objects that were already destroyed.
                if (visitListing.gameObject != null)
                {
                    Destroy(visitListing.gameObject);
                }
            }

            foreach (var visitPair in visitsToDraw)
            {
                // Visits that already have a kept listing are not drawn again.
                if (duplicatesToRemove.Contains(visitPair.Key))
                {
                    continue;
                }

                // Every new visit's Platform.Platform.StationNumber must be a key in platforms, or
                // this lookup throws.
                var platformHolder = platforms[visitPair.Key.Platform.Platform.StationNumber].trainVisitsHolder;

                var newVisitListing = Instantiate(timelineTrainVisitPrefab, platformHolder);
                // The last argument tells the listing whether its visit came from
                // ExtraStationVisits.
                newVisitListing.Init(visitPair.Value, visitPair.Key, StationInfoPanelModel.ExtraStationVisits != null && StationInfoPanelModel.ExtraStationVisits.Contains(visitPair.Key));
                newVisitListing.SetPopupSortingOrder(Model.CurrentPanelLocation == InfoPanelModel.PanelLocation.Board
                    ? boardTrainPopupSortingOrder
                    : sideTrainPopupSortingOrder);
                newVisitListing.SetTimelineHoverPosition(StationInfoPanelModel.TimelinePanelPosition);

                displayedVisits.Add(newVisitListing);
            }

            // A kept listing whose visit now sits on another platform is moved to that row's
            // holder, keeping local layout values.
            foreach (var visitListing in displayedVisits)
            {
                if (visitListing.DisplayedVisit.Platform != null &&
                    visitListing.transform.parent !=
                    platforms[visitListing.DisplayedVisit.Platform.Platform.StationNumber].trainVisitsHolder)
                {
                    visitListing.transform.SetParent(
                        platforms[visitListing.DisplayedVisit.Platform.Platform.StationNumber].trainVisitsHolder,
                        false);
                }
            }

            // For each platform, its visits are collected and their overlap flags reset, then they
            // are ordered by start time.
            foreach (var platformNumber in platforms.Keys)
            {
                var platformVisits = new List<TimelineTrainVisit>();
                foreach (var visit in displayedVisits)
                {
                    if (visit.DisplayedVisit.PlatformNumber == platformNumber)
                    {
                        platformVisits.Add(visit);
                        visit.OverlappingOther = false;
                    }
                }

                platformVisits.Sort((a, b) => a.DisplayedVisit.From.CompareTo(b.DisplayedVisit.From));

                var count = platformVisits.Count;
                // Sibling index follows start time, so earlier visits come first in the row's
                // hierarchy.
                for (var i = count - 1; i >= 0; --i)
                {
                    platformVisits[i].transform.SetSiblingIndex(i);
                }

                if (count <= 1)
                {
                    continue;
                }

                // Only neighbours in start order are compared. Example: A ends at 10:05 + 1 min =
                // 10:06, B stops at 10:05:30 - 1 min = 10:04:30, so both are flagged as
                // overlapping.
                for (var i = 1; i < platformVisits.Count; i++)
                {
                    var previousVisit = platformVisits[i - 1];
                    var visit = platformVisits[i];

                    var visitFromTime = GetVisitFromTime(visit);

                    if (GetVisitToTime(previousVisit) > visitFromTime)
                    {
                        visit.OverlappingOther = previousVisit.OverlappingOther = true;
                    }
                }
            }

            foreach (var visit in displayedVisits)
            {
                var displayedVisitFrom = GetVisitFromTime(visit);
                var displayedVisitEndTime = GetVisitToTime(visit);

                // Fadeout when visit starts before or ends after [fromTime, toTime]
                var pastFade = false;
                // Clipping example: window From 10:00 with a visit starting 09:59:45 puts its
                // start at 10:00:30 and marks it pastFade; its end is capped at To minus 0.5 or
                // 1.5 min.
                if (StationInfoPanelModel.From + fromFadeOffset > displayedVisitFrom)
                {
                    displayedVisitFrom = StationInfoPanelModel.From + fromFadeOffset;
                    pastFade = true;
                }

                if (StationInfoPanelModel.To - (StationInfoPanelModel.Expanded ? toFadeOffsetExpanded : toFadeOffset) <
                    displayedVisitEndTime)
                {
                    displayedVisitEndTime = StationInfoPanelModel.To -
                                           (StationInfoPanelModel.Expanded ? toFadeOffsetExpanded : toFadeOffset);
                }

                // A visit clipped at both ends can end up with its start after its end; the end is
                // then raised to the start, giving zero width.
                if (displayedVisitFrom > displayedVisitEndTime)
                {
                    displayedVisitEndTime = displayedVisitFrom;
                }

                // fromX is either the clipped start plus another fade offset, or the real From.
                // The gap between fromX and realFromX sets the anchor shift, just as for the
                // potential window bar.
                var fromX = StationInfoPanelModel.GetXPositionForTime(pastFade ? displayedVisitFrom + fromFadeOffset : visit.DisplayedVisit.From);
                var realFromX = StationInfoPanelModel.GetXPositionForTime(displayedVisitFrom);
                var endX = StationInfoPanelModel.GetXPositionForTime(displayedVisitEndTime);

                var halfVisitSize = (realFromX - fromX) / 2f;
                var visitWidth = endX - realFromX;

                visit.RectTransform.sizeDelta = new Vector2(visitWidth, visit.RectTransform.sizeDelta.y);

                var leftDistanceFromCenter = realFromX - halfVisitSize;
                visit.RectTransform.anchoredPosition =
                    new Vector2(leftDistanceFromCenter, visit.RectTransform.anchoredPosition.y);

                // The listing refreshes its own contents after size and position are set.
                visit.UpdateVisit();
            }
        }
        
        private TimeSpan GetVisitFromTime(TimelineTrainVisit visit)
        {
            // Non-stop visits start at their From; stopping visits start one minute earlier.
            if (visit.DisplayedVisit.NonStop)
            {
                return visit.DisplayedVisit.From;
            }

            // A train's first scheduled visit starts at the train's PrepareTime instead.
            if (visit.Train != null && visit.DisplayedVisit == visit.Train.FirstScheduled)
            {
                return visit.Train.PrepareTime;
            }

            return visit.DisplayedVisit.From - StationInfoPanelModel.OneMinute;
        }

        /// <summary>
        /// Every visit bar ends one minute after the visit's To.
        /// </summary>
        private TimeSpan GetVisitToTime(TimelineTrainVisit visit) => visit.DisplayedVisit.To + StationInfoPanelModel.OneMinute;

        public void PointerEnteredTimeSliderArea()
        {
            // Locked panels and panels that cannot offset time ignore hover.
            if(StationInfoPanelModel.Locked){
                return;
            }

            if (!StationInfoPanelModel.CanOffsetTime)
            {
                return;
            }
            
            // A running hide fade is paused, and the show fade starts from its beginning unless it
            // is already playing.
            if (hideTimeOffsetSliderSequence.IsPlaying())
            {
                hideTimeOffsetSliderSequence.Pause();
            }

            if (showTimeOffsetSliderSequence.IsPlaying())
            {
                return;
            }
            
            showTimeOffsetSliderSequence.Restart();

        }

        public void PointerExitedTimeSliderArea()
        {
            // Mirrors the enter handler: pauses the show fade and restarts the hide fade unless it
            // is already playing.
            if(StationInfoPanelModel.Locked){
                return;
            }

            if (showTimeOffsetSliderSequence.IsPlaying())
            {
                showTimeOffsetSliderSequence.Pause();
            }

            if (hideTimeOffsetSliderSequence.IsPlaying())
            {
                return;
            }
            
            hideTimeOffsetSliderSequence.Restart();
        }

        public void TimeOffsetChanged()
        {
            // The reset button is usable only while the offset is non-zero.
            if(timeOffsetSlider.value == 0){
                resetTimeOffsetButton.Interactable = false;
            }else{
                resetTimeOffsetButton.Interactable = true;
            }
            // Slider values are rounded to whole minutes; for example 12.6 becomes 13.
            StationInfoPanelModel.SetTimeOffset(Mathf.RoundToInt(timeOffsetSlider.value));
        }

        public void TimeOffsetInputFieldChanged()
        {
            // An empty field or a lone minus counts as typing in progress; the current model
            // offset becomes the fallback.
            if(string.IsNullOrEmpty(timeOffsetInputField.text) || timeOffsetInputField.text == "-"){
                lastValidOffsetSetting = StationInfoPanelModel.OffsetTimeMinutes;
                return;
            }

            var value = int.Parse(timeOffsetInputField.text);
            if (!IsValidOffset(value))
            {
                // Out-of-range input reverts to the last valid value and flashes the field unless
                // the flash is already playing.
                timeOffsetInputField.SetTextWithoutNotify(lastValidOffsetSetting.ToString());
                if (!offsetInputErrorSequence.IsPlaying())
                {
                    offsetInputErrorSequence.Restart();
                }

                return;
            }

            // A valid value updates the model, then the slider and reset button copy the model's
            // value.
            lastValidOffsetSetting = value;
            StationInfoPanelModel.SetTimeOffset(value);
            timeOffsetSlider.SetValueWithoutNotify(StationInfoPanelModel.OffsetTimeMinutes);
            resetTimeOffsetButton.Interactable = StationInfoPanelModel.OffsetTimeMinutes != 0;
        }

        private char OnValidateOffsetInputField(string text, int charIndex, char addedChar)
        {
            // A minus is accepted only as the first character; digits are accepted anywhere.
            // Example: "-12" is accepted, while "1-2" rejects the second minus.
            if ((charIndex == 0 && addedChar != '-' && !char.IsDigit(addedChar)) ||
                (charIndex != 0 && !char.IsDigit(addedChar)))
            {
                if (!offsetInputErrorSequence.IsPlaying())
                {
                    offsetInputErrorSequence.Restart();
                }

                // Returning '\0' discards the typed character.
                return '\0';
            }

            return addedChar;
        }

        /// <summary>
        /// Both limits are inclusive: with MaxOffsetMinutes 60, both -60 and 60 pass, and -61
        /// fails.
        /// </summary>
        private bool IsValidOffset(int offsetValue) => offsetValue <= StationInfoPanelModel.MaxOffsetMinutes &&
                                                       !(offsetValue < -StationInfoPanelModel.MaxOffsetMinutes);

        public void ResetTimeOffset()
        {
            // The model resets the offset, and the slider follows without triggering
            // TimeOffsetChanged.
            StationInfoPanelModel.ResetTimeOffset();
            timeOffsetSlider.SetValueWithoutNotify(StationInfoPanelModel.OffsetTimeMinutes);
        }

        public void PanelScaleSliderChanged()
        {
            // The model stores the slider value; UpdateScale then copies the stored value back to
            // the slider and applies it.
            StationInfoPanelModel.PanelScaleSliderChanged(panelScaleSlider.value);
            UpdateScale();
        }

        private void UpdateScale()
        {
            // Nothing is applied in zoom mode or while docked, where the transform scale is
            // handled elsewhere.
            panelScaleSlider.SetValueWithoutNotify(StationInfoPanelModel.PanelScale);
            if (StationInfoPanelModel.UseScaleToZoom || Model.CurrentPanelLocation != InfoPanelModel.PanelLocation.Board)
            {
                return;
            }

            transform.localScale = Vector3.one * StationInfoPanelModel.PanelScale;
        }

        public void ScaleWithZoomToggled()
        {
            StationInfoPanelModel.SetUseScaleToZoom(scaleWithZoomCheckbox.IsOn);
            // The zoom component runs only on the board, and manual scaling is locked while zoom
            // mode is on.
            scaleWithZoom.enabled = StationInfoPanelModel.UseScaleToZoom &&
                                    Model.CurrentPanelLocation == InfoPanelModel.PanelLocation.Board;
            panelScaleSlider.interactable = !StationInfoPanelModel.UseScaleToZoom;
            // Reapplies the slider scale, which UpdateScale skips when zoom mode is on.
            PanelScaleSliderChanged();
        }

        public void SaveDefaultTimeOffsetClicked()
        {
            StationInfoPanelModel.SaveDefaultTimeOffset();
        }

        public void ApplyScaleToAllClicked()
        {
            StationInfoPanelModel.ApplyScaleToAll();
        }

        public void Scroll(object data)
        {
            // The event payload must be a PointerEventData; any other type throws
            // InvalidCastException here.
            var ped = (PointerEventData)data;
            Deps.UI.InfoPanelsController.Scroll(StationInfoPanelModel.CurrentPanelLocation, ped);
        }
    }
}
