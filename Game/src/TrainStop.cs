/*
 * Renders one stop row in a stop list: a station sign or a taken-train label, a time text, delay
 * and highlight markers, and optional remove/insert buttons. SetTrainStop stores an IStopModel,
 * toggles sections by the model's type, then lays out the buttons, fills the destination and fills
 * the time, in that order. The time and highlight updates both finish in UpdateTimeColor, which
 * also runs when station colours change. The nested model classes adapt planned visits, contract
 * legs, contract editor entries and train transfers to IStopModel. The editable ones forward
 * button clicks to callbacks supplied by whoever builds them.
 */
using System;
using UIElements;
using UIElements.Layout;
using DG.Tweening;
using Game;
using Game.Building;
using Game.Context;
using Game.Contract;
using Game.Hud;
using Game.Railroad;
using Game.Schedule;
using Game.Time;
using Pool;
using TMPro;
using UnityEngine;
using Utils;

public class TrainStop : PooledObject
{
    [SerializeField]
    private GameObject highlightElements;

    [SerializeField]
    private StationSignUi stationSign;

    [SerializeField]
    private RectTransform timeSection;

    [SerializeField]
    private TextMeshProUGUI time;

    [SerializeField]
    private GameObject trainAtStopIcon;

    [SerializeField]
    private GameObject trainDelayedIcon;

    [SerializeField]
    private Tooltip delayedTooltip;

    [SerializeField]
    private GameObject takenTrainSection;

    [SerializeField]
    private TextMeshProUGUI takenTrainText;

    /// <summary>
    /// Its right padding is widened in UpdateButtons to make room for the remove and insert
    /// buttons.
    /// </summary>
    [SerializeField]
    private HugContentLayout hugContentLayout;

    [Space]
    [SerializeField]
    private NormalButton insertButton;

    [SerializeField]
    private NormalButton removeButton;

    [SerializeField]
    private NormalButton addFirstStopButton;

    [Space]
    [SerializeField]
    private Tooltip removeWaypointTooltip;

    [Space]
    [SerializeField]
    private Tooltip removeVisitTooltip;

    /// <summary>
    /// When set, the time text of a row that is neither highlighted nor delayed copies the sign's
    /// destination text colour instead of the default content colour.
    /// </summary>
    [Space]
    [SerializeField]
    private bool timeUsesSignContrast;

    [Header("Localizations")]
    [SerializeField]
    private CachedLocalizedString lsAnyPlatform;

    [SerializeField]
    private CachedLocalizedString lsPassing;

    [SerializeField]
    private CachedLocalizedString lsStopsFor;

    [SerializeField]
    private CachedLocalizedString lsPerUniqueStation;

    [SerializeField]
    private CachedLocalizedString lsDelayMinutes;

    /// <summary>
    /// Null until SetTrainStop runs. UpdateDisplayedDestination throws NotSupportedException for
    /// null, because no type pattern matches.
    /// </summary>
    private IStopModel stopModel;
    /// <summary>
    /// The prefab's right padding, captured in Awake before UpdateButtons first changes it. Every
    /// layout adds its button offset to this base, so offsets never accumulate across calls.
    /// </summary>
    private int originalPadding;

    private void Awake() {
        originalPadding = hugContentLayout.padding.right;
    }

    /// <summary>
    /// Subscribed only while enabled, so inactive rows are not recoloured or unhighlighted.
    /// </summary>
    private void OnEnable() {
        Ctx.Deps.EventManager.StationColorChanged += UpdateTimeColor;
        Ctx.Deps.EventManager.SelectionFinished += OnSelectionFinished;
    }

    private void OnDisable() {
        Ctx.Deps.EventManager.StationColorChanged -= UpdateTimeColor;
        Ctx.Deps.EventManager.SelectionFinished -= OnSelectionFinished;
    }

    /// <summary>
    /// Any finished selection clears the button highlights that OnInsertClicked turned on.
    /// </summary>
    private void OnSelectionFinished(IModelObject modelObject) {
        insertButton.ClearHighlight();
        addFirstStopButton.ClearHighlight();
    }

    public void SetTrainStop(IStopModel stopModel, bool force = false) {
        // Passing the same model reference does nothing unless force is set. Use force when the
        // model object is reused but its data changed.
        if (!force && this.stopModel == stopModel)
            return;
        
        this.stopModel = stopModel;

        bool isFirstContractStop = stopModel is ContractEditorFirstStopModel;
        bool isContractStop = stopModel is ContractEditorStopModel;
        bool isTrainTransferStop = stopModel is TrainTransferStopModel;

        // The first contract-editor stop and transfer stops hide both the sign and the time. Only
        // transfer stops show the taken-train section.
        stationSign.gameObject.SetActiveWithCheck(!isFirstContractStop && !isTrainTransferStop);
        timeSection.gameObject.SetActiveWithCheck(!isFirstContractStop && !isTrainTransferStop);
        takenTrainSection.SetActiveWithCheck(isTrainTransferStop);
        // Contract editor stops use the remove-visit tooltip and everything else uses the waypoint
        // one; exactly one of the two is enabled.
        removeVisitTooltip.enabled = (isFirstContractStop || isContractStop) && !isTrainTransferStop;
        removeWaypointTooltip.enabled = !removeVisitTooltip.enabled;
        
        UpdateButtons();
        UpdateDisplayedDestination();
        // Depends on timeSection's active state having been set above. For rows with a hidden time
        // section it returns without touching the text or colour.
        UpdateDisplayedTime();
    }

    public void UpdateDisplayedDestination() {
        // Each IStopModel class nested below has a case and any other type throws. The first
        // contract-editor stop shows nothing here because its sign is hidden.
        switch (stopModel) {
            case StationVisitStopModel stationVisitStopModel:
                stationSign.SetStationVisit(stationVisitStopModel.StationVisit);
                break;
            case ContractedStationVisitStopModel contractedStationVisitStopModel:
                stationSign.SetContractedStationVisit(contractedStationVisitStopModel.StationVisit);
                break;
            case ContractWaypointStopModel contractWaypointStopModel:
                stationSign.SetStationVisit(contractWaypointStopModel.StationVisit);
                break;
            case ContractedMultipleStationVisitStopModel contractedMultipleStationVisitStopModel:
                stationSign.SetMultipleStationVisit(contractedMultipleStationVisitStopModel.Reward);
                break;
            case ContractEditorStopModel contractEditorStopModel:
                stationSign.SetStationVisit(contractEditorStopModel.StationVisit);
                break;
            case ContractEditorFirstStopModel contractEditorFirstStopModel:
                break;
            case TrainTransferStopModel trainTransferStopModel:
                takenTrainText.text = trainTransferStopModel.TrainReportingNumber;
                break;
            default: throw new NotSupportedException();
        }
    }

    public void UpdateDisplayedTime(bool force = true) {
        // Every model type nested here returns false for RefreshTimeOnUpdate, so a call with force
        // false returns early for all of them.
        if (!force && !stopModel.RefreshTimeOnUpdate)
            return;
        
        // activeSelf checks only this object's own flag, not its parents.
        if (!timeSection.gameObject.activeSelf)
            return;

        // With exact times, the text shows "passing" plus the start time, or the start and end
        // times separated by a dash. Without exact times, it shows the duration. Under two hours
        // this is total minutes, e.g. 45 minutes gives "45 min". From two hours up, 150 minutes
        // gives "2 h 30 min".
        if (stopModel.ExactTimesKnown)
            time.text = stopModel.NonStop
                ? $"<i>{lsPassing.GetLocalizedString()}</i> {StringUtils.TimeHHFullMM(stopModel.From)}"
                : $"{StringUtils.TimeHHFullMM(stopModel.From)} - {StringUtils.TimeHHFullMM(stopModel.To)}";
        else if (stopModel.NonStop)
            time.text = $"<i>{lsPassing.GetLocalizedString()}</i>";
        else if (stopModel is ContractedMultipleStationVisitStopModel)
            time.text = lsPerUniqueStation.GetLocalizedString();
        else
            time.text = stopModel.Duration < TimeSpan.FromHours(2)
                ? $"{lsStopsFor.GetLocalizedString()} {stopModel.Duration.TotalMinutes} min"
                : $"{lsStopsFor.GetLocalizedString()} {(int)stopModel.Duration.TotalHours} h {stopModel.Duration.Minutes} min";
        
        // Recolours after every text change so the colour matches the current highlight and delay
        // state.
        UpdateTimeColor();
    }

    public void HighlightDestination() {
        // The highlight elements and the train-at-stop icon are always switched together from the
        // model's Highlighted flag.
        if (stopModel.Highlighted) {
            highlightElements.SetActiveWithCheck(true);
            trainAtStopIcon.SetActiveWithCheck(true);
        }
        else {
            highlightElements.SetActiveWithCheck(false);
            trainAtStopIcon.SetActiveWithCheck(false);
        }

        UpdateTimeColor();
    }

    private void UpdateTimeColor() {
        // Only StationVisitStopModel can report a delay. The property pattern also requires
        // Delayed to be true.
        bool isDelayed = stopModel is StationVisitStopModel { Delayed: true };
        if (isDelayed) {
            trainDelayedIcon.SetActiveWithCheck(true);
            delayedTooltip.enabled = true;
            // Rounds the delay up to whole minutes for the tooltip, e.g. 2.2 minutes shows as 3.
            lsDelayMinutes.FillLocalizedString(s => delayedTooltip.Text = s, Math.Ceiling(((StationVisitStopModel)stopModel).Delay.TotalMinutes)); 
        }
        else {
            trainDelayedIcon.SetActiveWithCheck(false);
            delayedTooltip.enabled = false;
        }

        // Highlight colour wins over delay colour, which wins over the default or sign-contrast
        // colour.
        if (stopModel.Highlighted)
            time.color = Ctx.Deps.Colors.ContentHighlightColor;
        else if (isDelayed)
            time.color = Ctx.Deps.Colors.ContentErrorColor;
        else {
            time.color = timeUsesSignContrast
                ? stationSign.DestinationText.color
                : Ctx.Deps.Colors.ContentDefaultColor;
        }
    }
    
    /// <summary>
    /// Editable models widen the right padding by 60 for a remove button and 70 for an insert
    /// button.
    /// </summary>
    private void UpdateButtons() {
        if (stopModel is IEditableStopModel editableStopModel) {
            int buttonOffset = 0;
            buttonOffset += editableStopModel.CanBeRemoved ? 60 : 0;
            buttonOffset += editableStopModel.CanInsertAfter ? 70 : 0;
            hugContentLayout.padding.right = originalPadding + buttonOffset;

            // Shifts the sign and time left by half the padding imbalance. Example: original 20,
            // left 20, both buttons gives right padding 150 and a shift of -(150-20)/2 = -65.
            // Integer division truncates toward zero.
            int centerShift = -(originalPadding + buttonOffset - hugContentLayout.padding.left) / 2;
            stationSign.RectTransform.anchoredPosition = new Vector2(centerShift, stationSign.RectTransform.anchoredPosition.y);
            timeSection.anchoredPosition = new Vector2(centerShift, timeSection.anchoredPosition.y);

            removeButton.gameObject.SetActiveWithCheck(editableStopModel.CanBeRemoved);
            // The remove button sits at x -115 beside an insert button, or at -30 when it is
            // alone.
            if (editableStopModel.CanBeRemoved) {
                ((RectTransform)removeButton.transform).anchoredPosition = new Vector2(
                    editableStopModel.CanInsertAfter ? -115f : -30f,
                    ((RectTransform)removeButton.transform).anchoredPosition.y
                );
            }

            // The first contract stop reports CanInsertAfter but shows addFirstStopButton instead
            // of the normal insert button.
            bool isFirstContractStop = stopModel is ContractEditorFirstStopModel;
            insertButton.gameObject.SetActiveWithCheck(!isFirstContractStop && editableStopModel.CanInsertAfter);
            insertButton.ClearHighlight();
            addFirstStopButton.gameObject.SetActiveWithCheck(isFirstContractStop);
            
            return;
        }

        // Non-editable models restore the base padding, recentre the content and hide all three
        // buttons.
        hugContentLayout.padding.right = originalPadding;
        stationSign.RectTransform.anchoredPosition = new Vector2(0, stationSign.RectTransform.anchoredPosition.y);
        timeSection.anchoredPosition = new Vector2(0, timeSection.anchoredPosition.y);

        removeButton.gameObject.SetActiveWithCheck(false);
        insertButton.gameObject.SetActiveWithCheck(false);
        addFirstStopButton.gameObject.SetActiveWithCheck(false);
    }

    /// <summary>
    /// For non-editable models the cast yields null and the model call is skipped, but both buttons
    /// are still highlighted. OnSelectionFinished clears them later.
    /// </summary>
    public void OnInsertClicked() {
        (stopModel as IEditableStopModel)?.OnInsertClicked();
        insertButton.Highlight();
        addFirstStopButton.Highlight();
    }

    public void OnRemoveClicked() {
        (stopModel as IEditableStopModel)?.OnRemoveClicked();
    }

    /// <summary>
    /// Shows a planned visit, with an optional actual visit that is used to measure lateness. From
    /// and To are shifted by timeOffset, while Duration is not.
    /// </summary>
    public class StationVisitStopModel : IStopModel {
        public readonly StationVisit StationVisit;
        public readonly StationVisit ActualVisit;

        /// <summary>
        /// Delay reads ActualVisit without a null check, so reads of it go through this guard
        /// first, as UpdateTimeColor does.
        /// </summary>
        public bool Delayed => ActualVisit != null && Delay > TimeSpan.Zero;

        public TimeSpan Delay =>
            TimeController.CeilToNextMinute(ActualVisit.From, TimeSpan.FromSeconds(-30)) - StationVisit.From;

        private readonly TimeSpan timeOffset;

        public bool NonStop => StationVisit.NonStop;

        /// <summary>
        /// Relative-time visits have no absolute times, so the row shows the stop duration instead.
        /// </summary>
        public bool ExactTimesKnown => !StationVisit.RelativeTimes;

        public bool RefreshTimeOnUpdate => false;

        public bool Highlighted { get; set; }

        public TimeSpan From => StationVisit.From + timeOffset;

        public TimeSpan To => StationVisit.To + timeOffset;

        public TimeSpan Duration => StationVisit.To - StationVisit.From;

        public StationVisitStopModel(StationVisit stationVisit, StationVisit actualVisit = null, TimeSpan timeOffset = default) {
            StationVisit = stationVisit;
            ActualVisit = actualVisit;
            this.timeOffset = timeOffset;
        }
    }

    /// <summary>
    /// A contracted visit has no absolute times. From and To are zero, and the row shows its
    /// duration or the passing label.
    /// </summary>
    public class ContractedStationVisitStopModel : IStopModel
    {
        public readonly ContractedStationVisit StationVisit;
        public bool NonStop => StationVisit.NonStop;
        public bool ExactTimesKnown => false;
        public bool RefreshTimeOnUpdate => false;
        public bool Highlighted { get; set; }
        public TimeSpan From => TimeSpan.Zero;
        public TimeSpan To => TimeSpan.Zero;
        public TimeSpan Duration => StationVisit.Duration;

        public ContractedStationVisitStopModel(ContractedStationVisit visit) {
            StationVisit = visit;
        }
    }

    /// <summary>
    /// Remove is offered only for stops whose routing role is Waypoint and only when a remove
    /// callback was given. Insert starts enabled only when an add callback was given, but can be
    /// changed later through the setter.
    /// </summary>
    public class ContractWaypointStopModel : IEditableStopModel {
        public readonly StationVisit StationVisit;
        public bool NonStop => StationVisit.NonStop;
        public bool ExactTimesKnown => false;
        public bool RefreshTimeOnUpdate => false;
        public bool Highlighted { get; set; }
        public TimeSpan From => TimeSpan.Zero;
        public TimeSpan To => TimeSpan.Zero;
        public TimeSpan Duration => StationVisit.StopDuration;
        public bool CanBeRemoved => StationVisit.RoutingRole is StationVisit.ERoutingRole.Waypoint && removeWaypointCallback != null;
        public bool CanInsertAfter { get; set; }

        private readonly Action addWaypointCallback;
        private readonly Action removeWaypointCallback;

        public ContractWaypointStopModel(StationVisit visit, Action addWaypointCallback,
            Action removeWaypointCallback) {
            StationVisit = visit;
            this.addWaypointCallback = addWaypointCallback;
            this.removeWaypointCallback = removeWaypointCallback;
            CanInsertAfter = addWaypointCallback != null;
        }

        public void OnInsertClicked() {
            addWaypointCallback.Invoke();
        }

        public void OnRemoveClicked() {
            removeWaypointCallback.Invoke();
        }
    }

    /// <summary>
    /// The sign shows the maximum payment per station, formatted as money. UpdateDisplayedTime
    /// checks for this type and shows the per-unique-station label instead of a duration.
    /// </summary>
    public class ContractedMultipleStationVisitStopModel : IStopModel {
        public string Reward { get; }
        public bool NonStop => false;
        public bool ExactTimesKnown => false;
        public bool RefreshTimeOnUpdate => false;
        public bool Highlighted { get; set; }
        public TimeSpan From => TimeSpan.Zero;
        public TimeSpan To => TimeSpan.Zero;
        public TimeSpan Duration => TrainController.DefaultStopDuration;

        public ContractedMultipleStationVisitStopModel(ContractLeg contractLeg) {
            Reward = StringUtils.Money((contractLeg.PaymentPerStationMaximum));
        }
    }

    /// <summary>
    /// Removable only while RequiredFirstStation is null. Because that field is public and
    /// writable, changing it takes effect on the next UpdateButtons, reached through SetTrainStop
    /// with force.
    /// </summary>
    public class ContractEditorStopModel : IEditableStopModel {
        public readonly StationVisit StationVisit;
        public bool NonStop => StationVisit.NonStop;
        public bool ExactTimesKnown => false;
        public bool RefreshTimeOnUpdate => false;
        public bool Highlighted { get; set; }
        public TimeSpan From => TimeSpan.Zero;
        public TimeSpan To => TimeSpan.Zero;
        public TimeSpan Duration => StationVisit.StopDuration;
        public bool CanBeRemoved => RequiredFirstStation == null;
        public bool CanInsertAfter => true;
        public Station RequiredFirstStation;

        private readonly Action addStopCallback;
        private readonly Action removeStopCallback;

        public ContractEditorStopModel(StationVisit visit, Action addStopCallback, Action removeStopCallback, Station requiredFirstStation = null) {
            StationVisit = visit;
            this.addStopCallback = addStopCallback;
            this.removeStopCallback = removeStopCallback;
            RequiredFirstStation = requiredFirstStation;
        }

        public void OnInsertClicked() {
            addStopCallback.Invoke();
        }

        public void OnRemoveClicked() {
            removeStopCallback.Invoke();
        }
    }

    /// <summary>
    /// Placeholder row that is never removable. Its insert action goes through addFirstStopButton,
    /// and OnRemoveClicked does nothing.
    /// </summary>
    public class ContractEditorFirstStopModel : IEditableStopModel {
        public bool NonStop => false;
        public bool ExactTimesKnown => false;
        public bool RefreshTimeOnUpdate => false;
        public bool Highlighted { get; set; }
        public TimeSpan From => TimeSpan.Zero;
        public TimeSpan To => TimeSpan.Zero;
        public TimeSpan Duration => TimeSpan.Zero;
        public bool CanBeRemoved => false;
        public bool CanInsertAfter => true;

        private readonly Action addStopCallback;

        public ContractEditorFirstStopModel(Action addStopCallback) {
            this.addStopCallback = addStopCallback;
        }
        
        public void OnInsertClicked() {
            addStopCallback.Invoke();
        }
        
        public void OnRemoveClicked() {
        }
    }
    
    /// <summary>
    /// Shows only the train's reporting number in the taken-train section. Its zero times are never
    /// displayed because SetTrainStop hides the time section for this type.
    /// </summary>
    public class TrainTransferStopModel : IStopModel {
        private Game.Train.Train train;
        
        public bool NonStop => false;
        public bool ExactTimesKnown => false;
        public bool RefreshTimeOnUpdate => false;
        public bool Highlighted { get; set; }
        public string TrainReportingNumber => train.ReportingNumber;
        public TimeSpan From => TimeSpan.Zero;
        public TimeSpan To => TimeSpan.Zero;
        public TimeSpan Duration => TimeSpan.Zero;

        public TrainTransferStopModel(Game.Train.Train train) {
            this.train = train;
        }
    }
    
    /// <summary>
    /// UpdateButtons uses these flags to choose which buttons to show and how much padding to add.
    /// The row's click handlers forward to the two methods.
    /// </summary>
    public interface IEditableStopModel : IStopModel {
        bool CanBeRemoved { get; }
        bool CanInsertAfter { get; }
        void OnInsertClicked();
        void OnRemoveClicked();
    }

    /// <summary>
    /// Everything TrainStop reads to render a row. Highlighted is the only member callers can
    /// write, and HighlightDestination should be called afterwards to apply it.
    /// </summary>
    public interface IStopModel {
        bool NonStop { get; }
        bool ExactTimesKnown { get; }
        bool RefreshTimeOnUpdate { get; }
        bool Highlighted { get; set; }
        TimeSpan From { get; }
        TimeSpan To { get; }
        TimeSpan Duration { get; }
    }
}
