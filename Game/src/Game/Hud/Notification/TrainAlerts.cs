/*
 * Shows one train's alert marker: over the train while it is visible, or pinned to the screen
 * border and pointing toward it while it is not. Handlers for Deps.EventManager stop-reason and
 * signal-stop events pick an AlertType and call ShowAlert. ShowAlert checks the matching interface
 * toggle and either remembers the alert as disabled or starts ShowAlertLate, which picks the icon,
 * color and canvas, then plays the animation and sound. OnUiUpdate re-checks visibility every UI
 * tick, switches canvases, repositions the marker and repeats the pulse at doubling intervals.
 * HideAlert stops pending coroutines and plays a hide animation; the four DOTween sequences behind
 * these animations are built in Awake and killed in OnDestroy.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using FMODUnity;
using Game.Board;
using Game.Controller;
using Game.Railroad;
using Game.Railroad.Sensor;
using Game.Schedule;
using Game.Shunting;
using Game.Shunting.Reuse;
using Game.Train;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Utils;
using Screen = UnityEngine.Screen;

namespace Game.Hud.Notification{
    using Time = UnityEngine.Time;
    using Train = Game.Train.Train;

    /// <summary>
    /// One instance follows the single train given to Init; the OnUiUpdate override inherited from
    /// AbstractUiView drives the per-tick repositioning and the repeated pulses.
    /// </summary>
    public class TrainAlerts : AbstractUiView{

        /// <summary>
        /// Two canvases for the two marker variants: ShowAlertLate ends with exactly one of them
        /// enabled, and the hide sequences or HideAlert disable both.
        /// </summary>
        [Header("Objects changing visibility or position")]
        [SerializeField] private Canvas alertOnScreen = default;
        [SerializeField] private Canvas alertOffScreen = default;
        /// <summary>
        /// Its scaleFactor is set by OnSettingsChanged to twice the current UI scale.
        /// </summary>
        [SerializeField] private CanvasScaler alertOffScreenScaler = default;
        [SerializeField] private RectTransform alertOnScreenRect = default;
        [SerializeField] private RectTransform alertOffScreenRect = default;
        [SerializeField] private RectTransform alertOffScreenPointerRect = default;

        /// <summary>
        /// The sequences built in Awake scale the rings and shadows and fade the shadows, and
        /// ResetAlertVisuals puts them back. The colored rings take the color of the current alert
        /// type.
        /// </summary>
        [Header("Animated elements")]
        [SerializeField] private Image alertOnScreenRing = default; 
        [SerializeField] private Image alertOnScreenRingShadow = default; 
        [SerializeField] private Image alertOnScreenColoredRing = default;
        [SerializeField] private Image alertOnScreenArrow = default;
        [SerializeField] private Image alertOnScreenBackground = default;
        
        [SerializeField] private Image alertOffScreenRing = default;
        [SerializeField] private Image alertOffScreenRingShadow = default;
        [SerializeField] private Image alertOffScreenColoredRing = default;
        [SerializeField] private Image alertOffScreenArrow = default;
        [SerializeField] private Image alertOffScreenBackground = default;
        
        /// <summary>
        /// Each text receives one of the icon code constants below, chosen by alert type in
        /// ShowAlertLate.
        /// </summary>
        [Header("Alert type indicators")]
        [SerializeField] private TextMeshProUGUI offScreenAlertIcon = default;
        [SerializeField] private TextMeshProUGUI onScreenAlertIcon = default;
        
        /// <summary>
        /// FMOD events that PlayAlertSound plays once at this transform's position, but only when
        /// the alert type actually changes.
        /// </summary>
        [Header("Audio")]
        [SerializeField] private EventReference brakingAlertClip = default;
        [SerializeField] private EventReference stoppedAlertClip = default;
        [SerializeField] private EventReference arrivedAlertClip = default;
        [SerializeField] private EventReference stoppedByUserAlertClip = default;
        [SerializeField] private EventReference incomingAlertClip = default;

        /// <summary>
        /// Per-type colors written to the colored ring of whichever variant is shown.
        /// </summary>
        [Header("Alert colors")]
        [SerializeField] private Color brakingAlertColor = default;
        [SerializeField] private Color stoppedAlertColor = default;
        [SerializeField] private Color stoppedByUserColor = default;
        [SerializeField] private Color arrivedAlertColor = default;
        [SerializeField] private Color incomingAlertColor = default;
        
        /// <summary>
        /// ResetAlertVisuals restores alertShadowColor on both shadows; alphaColor is the fully
        /// transparent target the shadows fade to in every sequence.
        /// </summary>
        [SerializeField] private Color alertShadowColor = default;
        private Color alphaColor = new Color(0,0,0, 0);
        
        [Header("Tooltip")]
        [SerializeField] private Tooltip tooltip = default;
        
        /// <summary>
        /// Each string is written into the tooltip through a FillLocalizedStringOnce callback in
        /// ShowAlertLate, matching the alert type.
        /// </summary>
        [Header("Localizations")]
        [SerializeField]
        private CachedLocalizedString lsTrainBraking = default;
        [SerializeField]
        private CachedLocalizedString lsWaitingOnSignal = default;
        [SerializeField]
        private CachedLocalizedString lsNewArrival = default;
        [SerializeField]
        private CachedLocalizedString lsStoppedByUser = default;
        [SerializeField]
        private CachedLocalizedString lsIncoming = default;
        
        #region Private

        /// <summary>
        /// Built once in Awake with auto-kill off so they can be restarted many times. Each OnKill
        /// sets its field back to null, which is why HideAlert and OnDestroy use null-conditional
        /// calls.
        /// </summary>
        private Sequence showAlertOnScreenSequence = null;
        private Sequence hideAlertOnScreenSequence = null;
        private Sequence showAlertOffScreenSequence = null;
        private Sequence hideAlertOffScreenSequence = null;

        /// <summary>
        /// Screen-pixel margins used by UpdateOffScreenAlertTransform: x is left, y is top, z is
        /// right and w is bottom (w is added on top of bottomBarClearance).
        /// </summary>
        private Vector4 borderMargins = new Vector4(60, 120, 60, 120);
        /// <summary>
        /// Local offset of the on-screen marker, used by OnUiUpdate when there is no position
        /// override and the alert is not Incoming.
        /// </summary>
        private Vector3 defaultOnScreenAlertPosition = new Vector3(50, 50, 0);

        private const string brakingAlertIconCode = "\ue0c7";
        private const string stoppedAlertIconCode = "\uf63a";
        private const string arrivedAlertIconCode = "\uf238";
        private const string stoppedByUserAlertIconCode = "\uF256";
        private const string incomingAlertIconCode = "\ue013";

        /// <summary>
        /// Base of the pulse backoff: OnUiUpdate waits defaultAlertInterval * 2^alertShownTimes
        /// seconds after timeOfLastAlert.
        /// </summary>
        private const float defaultAlertInterval = 1f; //Seconds
        /// <summary>
        /// Screen-space height in pixels that counts as covered by the bottom bar. It stays 130
        /// until OnSettingsChanged recomputes it.
        /// </summary>
        private float bottomBarClearance = 130;

        /// <summary>
        /// Reset by ShowAlertLate whenever the alert type changes. Because timeOfLastAlert is not
        /// moved on later pulses, the delays are measured from the first alert: set at t=10 with
        /// alertShownTimes 1, pulses follow after 12, 14, 18 and 26 seconds.
        /// </summary>
        private double timeOfLastAlert;
        private int alertShownTimes = 0;

        private Vector3? alertPositionOverride;
        
        #endregion

        /// <summary>
        /// None means no alert. Each other value has its own interface toggle, icon, color, sound
        /// and localized tooltip.
        /// </summary>
        public enum AlertType {
            None,
            TrainBraking,
            WaitingOnSignal,
            NewArrival,
            StoppedByUser,
            Incoming
        }

        /// <summary>
        /// Builds the sequences, then calls HideAlert while activeAlert is still None, so that call
        /// only disables both canvases. OnSettingsChanged then sets the initial scale and
        /// bottom-bar clearance.
        /// </summary>
        protected override void Awake() {
            base.Awake();
            
            // Pulse: forces the hide sequence to its end, then grows the ring to 1.6 in 0.4s.
            // After that it expands the shadow eightfold and fades it out over 1.5s, while the
            // ring eases back to size one in 0.5s.
            showAlertOnScreenSequence = DOTween.Sequence()
                .PrependCallback(() => { hideAlertOnScreenSequence.Complete(true); })
                .Join(alertOnScreenRing.transform.DOScale(new Vector3(1.6f, 1.6f, 1.6f), 0.4f).SetEase(Ease.InExpo))
                .Append(alertOnScreenRingShadow.transform.DOScale(new Vector3(8f, 8f, 8f), 1.5f).SetEase(Ease.OutQuint))
                .Join(alertOnScreenRingShadow.DOColor(alphaColor, 1.5f).SetEase(Ease.OutQuint))
                .Join(alertOnScreenRing.transform.DOScale(Vector3.one, 0.5f).SetEase(Ease.OutBack))
                .SetAutoKill(false)
                .OnKill(() => { showAlertOnScreenSequence = null; });
            
            // Completes the show sequence without callbacks, shrinks ring and shadow to zero in
            // 0.3s, then expands and fades the shadow over 0.5s. Only at the end does it disable
            // both canvases, so the animation stays visible until then.
            hideAlertOnScreenSequence = DOTween.Sequence()
                .PrependCallback(() => { showAlertOnScreenSequence.Complete(false); })
                .Join(alertOnScreenRing.transform.DOScale(Vector3.zero, 0.3f))
                .Join(alertOnScreenRingShadow.transform.DOScale(Vector3.zero, 0.3f))
                .Append(alertOnScreenRingShadow.transform.DOScale(new Vector3(5f, 5f, 5f), 0.5f))
                .Join(alertOnScreenRingShadow.DOColor(alphaColor, 0.5f).SetEase(Ease.OutQuint))
                .AppendCallback(() => {
                    alertOnScreen.enabled = false;
                    alertOffScreen.enabled = false;
                })
                .SetAutoKill(false)
                .OnKill(() => { hideAlertOnScreenSequence = null; });
            
            // Off-screen copy of the show pulse, with the same scales and timings applied to the
            // off-screen ring and shadow.
            showAlertOffScreenSequence = DOTween.Sequence()
                .PrependCallback(() => { hideAlertOffScreenSequence.Complete(true); })
                .Join(alertOffScreenRing.transform.DOScale(new Vector3(1.6f, 1.6f, 1.6f), 0.4f).SetEase(Ease.InExpo))
                .Append(alertOffScreenRingShadow.transform.DOScale(new Vector3(8f, 8f, 8f), 1.5f).SetEase(Ease.OutQuint))
                .Join(alertOffScreenRingShadow.DOColor(alphaColor, 1.5f).SetEase(Ease.OutQuint))
                .Join(alertOffScreenRing.transform.DOScale(Vector3.one, 0.5f).SetEase(Ease.OutBack))
                .SetAutoKill(false)
                .OnKill(() => { showAlertOffScreenSequence = null; });
            
            // Off-screen copy of the hide sequence; its final callback also disables both
            // canvases.
            hideAlertOffScreenSequence = DOTween.Sequence()
                .PrependCallback(() => { showAlertOffScreenSequence.Complete(false); })
                .Join(alertOffScreenRing.transform.DOScale(Vector3.zero, 0.3f))
                .Join(alertOffScreenRingShadow.transform.DOScale(Vector3.zero, 0.3f))
                .Append(alertOffScreenRingShadow.transform.DOScale(new Vector3(5f, 5f, 5f), 0.5f))
                .Join(alertOffScreenRingShadow.DOColor(alphaColor, 0.5f).SetEase(Ease.OutQuint))
                .AppendCallback(() => {
                    alertOnScreen.enabled = false;
                    alertOffScreen.enabled = false;
                })
                .SetAutoKill(false)
                .OnKill(() => { hideAlertOffScreenSequence = null; });

            HideAlert();
            
            OnSettingsChanged();
        }

        /// <summary>
        /// The followed train; null until Init. Most handlers return early while it is null.
        /// </summary>
        private Train train;
        
        /// <summary>
        /// When the train is on the board, the current stop reasons are evaluated at once against
        /// an empty old set and sameSignalAsBefore false, so a train that is already stopped gets
        /// its alert immediately.
        /// </summary>
        public void Init(Train train) {
            this.train = train;
            if (!train.OnBoard) return;
            TrainStopReasonsChanged(train, new HashSet<StopReason>(), false);
        }

        /// <summary>
        /// Interface and settings events are always subscribed. Train events are skipped only when
        /// a train is already set and has no BoardTrain. OnDisable uses the same condition so
        /// subscriptions and unsubscriptions pair up.
        /// </summary>
        protected override void OnEnable() {
            base.OnEnable();

            Deps.EventManager.InterfaceConfigurationChanged += InterfaceConfigurationChanged;
            Deps.EventManager.SettingsChanged += OnSettingsChanged;
            // The bottom-bar height feeds bottomBarClearance, so a height change reuses the
            // settings handler.
            Deps.EventManager.BottomBarHeightChanged += OnSettingsChanged;

            if (train != null && train.BoardTrain == null) return;
            Deps.EventManager.TrainStopReasonsChanged += TrainStopReasonsChanged;
            Deps.EventManager.TrainStoppedAtSignal += TrainStoppedAtSignal;
        }

        protected override void OnDisable() {
            base.OnDisable();

            Deps.EventManager.InterfaceConfigurationChanged -= InterfaceConfigurationChanged;
            Deps.EventManager.SettingsChanged -= OnSettingsChanged;
            Deps.EventManager.BottomBarHeightChanged -= OnSettingsChanged;

            if (train != null && train.BoardTrain == null) return;
            Deps.EventManager.TrainStopReasonsChanged -= TrainStopReasonsChanged;
            Deps.EventManager.TrainStoppedAtSignal -= TrainStoppedAtSignal;
        }

        /// <summary>
        /// Ignores other trains and trains without a BoardTrain. Empty stop reasons clear the
        /// remembered disabled alert and hide. Otherwise the else-if chain gives priority to User,
        /// then Station, then Semaphore, so a user stop hides any station or signal reason behind
        /// it.
        /// </summary>
        private void TrainStopReasonsChanged(Train train, ISet<StopReason> oldStopReason, bool sameSignalAsBefore) {
            if (this.train == null) return;
            if (this.train != train) return;
            if (this.train.BoardTrain == null) return;
            if (train.StopReasons.Count == 0) {
                activeDisabledAlert = AlertType.None;
                if (activeAlert != AlertType.None || alertOnScreen.enabled) {
                    HideAlert();
                }
            } else {

                // Reaching a station while the signal alert is shown removes it first; the Station
                // branch below may then show NewArrival or leave nothing shown.
                if (train.StopReasons.Contains(StopReason.Station) && activeAlert == AlertType.WaitingOnSignal) {
                    HideAlert();
                }
                
                
                if (train.StopReasons.Contains(StopReason.User)) {
                    ShowAlert(AlertType.StoppedByUser);
                }
                else if (train.StopReasons.Contains(StopReason.Station)) {
                    // NewArrival needs the head on a platform track whose station is the first
                    // scheduled visit's station, and the next visit must be the first scheduled
                    // one.
                    if (train.Head is Track arrivedTrack) {
                        if (arrivedTrack.IsAssignedAsPlatform &&
                            arrivedTrack.Platform.Station == train.ScheduledVisits.First().Station &&
                            train.NextStationVisit() == train.FirstScheduled
                        ) {
                            //Do not show if departure signal is used and operational
                            if (arrivedTrack.Platform.BelongsTo != null &&
                                arrivedTrack.Platform.BelongsTo.GetTrackAccessoryOfType<DepartureSensor>() != null &&
                                arrivedTrack.Platform.BelongsTo.GetTrackAccessoryOfType<DepartureSensor>()
                                    .IsConfigurationValid()
                            ) return;

                            // Also no alert when the node ahead is already allocated or is a
                            // semaphore with queued auto routes, since the train can already
                            // proceed on its own.
                            if (train.HeadsTowards.AllocationState == Node.State.Allocated) return;
                            if (train.HeadsTowards is Semaphore {AutoRouteQueue: { Count: > 0 }}) return;
                            
                            ShowAlert(AlertType.NewArrival);
                        }
                    }
                }
                else if (train.StopReasons.Contains(StopReason.Semaphore)) {
                    // Both checks stop the same red signal from raising the alert again when the
                    // stop reasons change for another cause.
                    if (oldStopReason.Contains(StopReason.Semaphore)) //Already stopped from this signal
                        return;
                    
                    if (sameSignalAsBefore) //Already stopped from this signal
                        return;
                    
                    // Speeds under 0.01 count as standing still and give WaitingOnSignal, except
                    // while a ReuseShuntingCommand runs. A moving train gives TrainBraking
                    // instead.
                    if (train.CurrentSpeed < 0.01) {
                        if (train.ShuntingQueue.CurrentlyExecuted is ReuseShuntingCommand) return;

                        ShowAlert(AlertType.WaitingOnSignal);
                    }
                    else {
                        // A non-stop pass that already occupies a platform track, and any train in
                        // shunting mode, get no braking alert.
                        if (train.NextStationVisit()?.NonStop is true) {
                            if (train.OccupiedNodes.OfType<Track>().Any(t => t.IsAssignedAsPlatform)) return;
                        }

                        if (this.train.OperationMode == OperationMode.Shunting) return;
                        
                        ShowAlert(AlertType.TrainBraking);
                    }
                }
            }
        }

        /// <summary>
        /// A second path to WaitingOnSignal that ignores old stop reasons; a repeat for the same
        /// type only refreshes placement, because ShowAlertLate animates only on a type change.
        /// Reuse shunting commands suppress it whether running, or queued first while in shunting
        /// mode.
        /// </summary>
        private void TrainStoppedAtSignal(Train stoppedTrain, Semaphore a, bool __) {
            if (train != stoppedTrain)
                return;
            
            if (train.StopReasons.Count == 0)
                return;
            
            if (train.ShuntingQueue.CurrentlyExecuted is ReuseShuntingCommand)
                return;

            if (train.OperationMode == OperationMode.Shunting) {
                if (train.ShuntingQueue.Queue.FirstOrDefault() is ReuseShuntingCommand)
                    return;
            }
            
            ShowAlert(AlertType.WaitingOnSignal);
        }
        
        /// <summary>
        /// Switch cases use break to go on and return to do nothing. A remembered disabled alert is
        /// shown again once its toggle is on. An active alert whose toggle turned off is remembered
        /// and hidden. Example: WaitingOnSignal shown, StoppedTrainAlerts turned off, so it is
        /// stored and hidden; turning the toggle on later shows it again.
        /// </summary>
        private void InterfaceConfigurationChanged() {
            if (activeDisabledAlert != AlertType.None) {
                switch (activeDisabledAlert) {
                    case AlertType.TrainBraking: if (Deps.InterfaceController.BrakingTrainAlerts) break; return;
                    case AlertType.WaitingOnSignal: if (Deps.InterfaceController.StoppedTrainAlerts) break; return;
                    case AlertType.NewArrival: if (Deps.InterfaceController.ArrivingTrainAlerts) break; return;
                    case AlertType.StoppedByUser: if (Deps.InterfaceController.StoppedByUserTrainAlerts) break; return;
                    case AlertType.Incoming: if (Deps.InterfaceController.IncomingTrainAlerts) break; return;
                    default: return;
                }
                ShowAlert(activeDisabledAlert);
            } else if (activeAlert != AlertType.None) {
                switch (activeAlert) {
                    case AlertType.TrainBraking: if (!Deps.InterfaceController.BrakingTrainAlerts) break; return;
                    case AlertType.WaitingOnSignal: if (!Deps.InterfaceController.StoppedTrainAlerts) break; return;
                    case AlertType.NewArrival: if (!Deps.InterfaceController.ArrivingTrainAlerts) break; return;
                    case AlertType.StoppedByUser: if (!Deps.InterfaceController.StoppedByUserTrainAlerts) break; return;
                    case AlertType.Incoming: if (!Deps.InterfaceController.IncomingTrainAlerts) break; return;
                    default: return;
                }
                activeDisabledAlert = activeAlert;
                HideAlert();
            }
        }

        /// <summary>
        /// Example: UI scale 1.5 gives scaleFactor 3, and clearance is the bar height times 1.5
        /// times OurUiScaler.UICorrectionFactor.
        /// </summary>
        private void OnSettingsChanged() {
            alertOffScreenScaler.scaleFactor = 2 * UiScalingUtils.GetUiScale();
            bottomBarClearance = Deps.UI.BottomBarController.BottomBarHeight * (UiScalingUtils.GetUiScale() * OurUiScaler.UICorrectionFactor);
        }

        /// <summary>
        /// A NewArrival alert hides itself once the station reason is gone or the node ahead
        /// becomes allocated, the same condition that suppressed it in TrainStopReasonsChanged.
        /// </summary>
        protected override void OnUiUpdate() {
            base.OnUiUpdate();

            if (activeAlert == AlertType.None) return;
            if (train == null) return;

            if (activeAlert == AlertType.NewArrival) {
                if (!train.StopReasons.Contains(StopReason.Station) || train.HeadsTowards.AllocationState == Node.State.Allocated) {
                    HideAlert();
                    return;
                }
            }
            
            // On a visibility change, onScreen is flipped and ShowAlert is called with the same
            // type. ShowAlertLate then sees equal old and new types and only switches canvas and
            // placement, with no sound or pulse.
            if (IsObjectVisibleByCamera(alertOnScreen.gameObject) != onScreen) {
                onScreen = !onScreen;
                ShowAlert(activeAlert);
                return;
            }
            else {
                if (onScreen) {
                    if (activeAlert == AlertType.Incoming) {
                        alertOnScreenRect.localPosition = Vector3.zero;
                    }
                    else if (alertPositionOverride == null) {
                        alertOnScreenRect.localPosition = defaultOnScreenAlertPosition;
                    }
                    else {
                        alertOnScreenRect.position = (Vector3) alertPositionOverride;
                    }
                }
                else {
                    UpdateOffScreenAlertTransform();
                }
            }

            // alertShownTimes goes up even when shouldAlert is false, so after StopAlertAnimation
            // the schedule keeps running without visible pulses.
            if (Time.time > timeOfLastAlert + defaultAlertInterval * Mathf.Pow(2, alertShownTimes)) {
                alertShownTimes++;
                if (shouldAlert) {
                    if (onScreen)
                        showAlertOnScreenSequence.Restart();
                    else
                        showAlertOffScreenSequence.Restart();
                }
            }
        }

        /// <summary>
        /// Turns off the repeated pulses until ResetAlertVisuals sets shouldAlert again, which any
        /// later ShowAlert, or HideAlert on an active alert, does.
        /// </summary>
        public void StopAlertAnimation() {
            shouldAlert = false;
        }

        /// <summary>
        /// Kill(false) stops the sequences without jumping to their end; each OnKill then clears
        /// its field.
        /// </summary>
        private void OnDestroy() {
            showAlertOnScreenSequence?.Kill(false);
            hideAlertOnScreenSequence?.Kill(false);
            showAlertOffScreenSequence?.Kill(false);
            hideAlertOffScreenSequence?.Kill(false);
        }

        /// <summary>
        /// Trains with no Locomotive never show an alert. A disabled toggle hides any active alert
        /// and stores the requested type in activeDisabledAlert for InterfaceConfigurationChanged.
        /// Otherwise the current activeAlert is passed as the old type, and ShowAlertLate compares
        /// it to decide whether to animate.
        /// </summary>
        public void ShowAlert(AlertType newAlertType) {
            if (!train.Vehicles.OfType<Locomotive>().Any()) {
                HideAlert();
                return;
            }
            
            bool alertEnabled = true;
            switch (newAlertType) {
                case AlertType.None: HideAlert(); return;
                case AlertType.TrainBraking: alertEnabled = Deps.InterfaceController.BrakingTrainAlerts; break;
                case AlertType.WaitingOnSignal: alertEnabled = Deps.InterfaceController.StoppedTrainAlerts; break;
                case AlertType.NewArrival: alertEnabled = Deps.InterfaceController.ArrivingTrainAlerts; break;
                case AlertType.StoppedByUser: alertEnabled = Deps.InterfaceController.StoppedByUserTrainAlerts; break;
                case AlertType.Incoming: alertEnabled = Deps.InterfaceController.IncomingTrainAlerts; break;
            }

            if (!alertEnabled) {
                if (activeAlert != AlertType.None) {
                    HideAlert();
                }
                activeDisabledAlert = newAlertType;
                return;
            }

            ResetAlertVisuals();
            StartCoroutine(ShowAlertLate(newAlertType, activeAlert));
        }

        /// <summary>
        /// activeAlert is the type being shown, or None. activeDisabledAlert is a type that applies
        /// but whose toggle is off; ShowAlertLate and an empty stop-reason set clear it, while
        /// HideAlert leaves it.
        /// </summary>
        private AlertType activeAlert = AlertType.None;
        private AlertType activeDisabledAlert = AlertType.None;

        /// <summary>
        /// Which variant is current; read by OnUiUpdate and HideAlert and exposed through OnScreen.
        /// </summary>
        private bool onScreen = false;

        public bool OnScreen => onScreen;

        /// <summary>
        /// Sets the alert state and tooltip right away, so OnUiUpdate and HideAlert see the new
        /// type even during the yields. None cannot reach the throw, since ShowAlert handles it
        /// before starting this.
        /// </summary>
        private IEnumerator ShowAlertLate(AlertType newAlertType, AlertType oldAlertType) {

            activeDisabledAlert = AlertType.None;
            activeAlert = newAlertType;
            switch (activeAlert) {
                case AlertType.TrainBraking: lsTrainBraking.FillLocalizedStringOnce(s => tooltip.Text = s); break;
                case AlertType.WaitingOnSignal: lsWaitingOnSignal.FillLocalizedStringOnce(s => tooltip.Text = s); break;
                case AlertType.NewArrival: lsNewArrival.FillLocalizedStringOnce(s => tooltip.Text = s); break;
                case AlertType.StoppedByUser: lsStoppedByUser.FillLocalizedStringOnce(s => tooltip.Text = s); break;
                case AlertType.Incoming: lsIncoming.FillLocalizedStringOnce(s => tooltip.Text = s); break;
                default: throw new ArgumentOutOfRangeException(nameof(newAlertType));
            }
            
            // Yields a WaitUntilWithTimeout built from an empty-stop-reasons condition and 0.1f
            // before anything becomes visible.
            yield return new WaitUntilWithTimeout(() => train.StopReasons.Count == 0, 0.1f, false);
            
            // The on-screen canvas is enabled and one frame is waited before visibility is
            // measured.
            alertOnScreen.enabled = true;
            yield return null;
            
            onScreen = IsObjectVisibleByCamera(alertOnScreen.gameObject);
            
            if (onScreen) {
                switch (newAlertType) {
                    case AlertType.TrainBraking: 
                        onScreenAlertIcon.text = brakingAlertIconCode; 
                        alertOnScreenColoredRing.color = brakingAlertColor;
                        break;
                    case AlertType.WaitingOnSignal: 
                        onScreenAlertIcon.text = stoppedAlertIconCode; 
                        alertOnScreenColoredRing.color = stoppedAlertColor;
                        break;
                    case AlertType.NewArrival: 
                        onScreenAlertIcon.text = arrivedAlertIconCode; 
                        alertOnScreenColoredRing.color = arrivedAlertColor;
                        break;
                    case AlertType.StoppedByUser: 
                        onScreenAlertIcon.text = stoppedByUserAlertIconCode; 
                        alertOnScreenColoredRing.color = stoppedByUserColor;
                        break;
                    case AlertType.Incoming: 
                        onScreenAlertIcon.text = incomingAlertIconCode; 
                        alertOnScreenColoredRing.color = incomingAlertColor;
                        break;
                    default: throw new ArgumentOutOfRangeException(nameof(newAlertType));
                }
                alertOffScreen.enabled = false;

                //Animate only when there is actual change in alert
                if (oldAlertType != newAlertType) {
                    hideAlertOnScreenSequence.Complete();
                    showAlertOnScreenSequence.Restart();
                    PlayAlertSound(newAlertType);
                    timeOfLastAlert = Time.time;
                    alertShownTimes = 1;
                }
            }
            else {
                switch (newAlertType) {
                    case AlertType.TrainBraking: 
                        offScreenAlertIcon.text = brakingAlertIconCode; 
                        alertOffScreenColoredRing.color = brakingAlertColor;
                        break;
                    case AlertType.WaitingOnSignal: 
                        offScreenAlertIcon.text = stoppedAlertIconCode; 
                        alertOffScreenColoredRing.color = stoppedAlertColor;
                        break;
                    case AlertType.NewArrival: 
                        offScreenAlertIcon.text = arrivedAlertIconCode; 
                        alertOffScreenColoredRing.color = arrivedAlertColor;
                        break;
                    case AlertType.StoppedByUser: 
                        offScreenAlertIcon.text = stoppedByUserAlertIconCode; 
                        alertOffScreenColoredRing.color = stoppedByUserColor;
                        break;
                    case AlertType.Incoming: 
                        offScreenAlertIcon.text = incomingAlertIconCode; 
                        alertOffScreenColoredRing.color = incomingAlertColor;
                        break;
                    default: throw new ArgumentOutOfRangeException(nameof(newAlertType));
                }

                // Placed before the canvas is enabled, so the first visible frame is already
                // clamped at the border.
                UpdateOffScreenAlertTransform();
                alertOnScreen.enabled = false;
                alertOffScreen.enabled = true;
                
                //Animate only when there is actual change in alert
                if (oldAlertType != newAlertType) {
                    hideAlertOffScreenSequence.Complete();
                    showAlertOffScreenSequence.Restart();
                    PlayAlertSound(newAlertType);
                    timeOfLastAlert = Time.time;
                    alertShownTimes = 1;
                }
            }
        }

        /// <summary>
        /// A specificType that is neither the active nor the remembered disabled alert is ignored.
        /// StopAllCoroutines cancels any pending ShowAlertLate. An active alert plays the hide
        /// sequence of the current variant, which disables the canvases when it ends; otherwise
        /// they are disabled at once.
        /// </summary>
        public void HideAlert(AlertType specificType = AlertType.None) {
            if (specificType != AlertType.None && specificType != activeAlert && specificType != activeDisabledAlert) {
                return;
            }
            
            StopAllCoroutines();
            
            showAlertOnScreenSequence?.Complete();
            showAlertOffScreenSequence?.Complete();

            if (activeAlert != AlertType.None) {
                ResetAlertVisuals();
            
                if (onScreen)
                    hideAlertOnScreenSequence.Restart();
                else
                    hideAlertOffScreenSequence.Restart();

                activeAlert = AlertType.None;
            }
            else {
                alertOnScreen.enabled = false;
                alertOffScreen.enabled = false;
            }
        }

        /// <summary>
        /// Incoming focuses the camera on the first upcoming visit's platform, or on its station
        /// when it has no platform; every other type focuses on the train.
        /// </summary>
        public void AlertClicked() {
            if (activeAlert == AlertType.Incoming) {
                Bounds arrivalBounds = train.NextStationVisits[0].Platform != null
                    ? train.NextStationVisits[0].Platform.Platform.BoardObject.GetBounds()
                    : train.NextStationVisits[0].Station.BoardObject.GetBounds();
                Deps.CameraController.FocusToBounds(arrivalBounds, false, false, true);
            }
            else {
                Deps.CameraController.FocusCameraToTrain(train, false, false, true);
            }
        }

        /// <summary>
        /// None, and any type not listed, plays nothing.
        /// </summary>
        private void PlayAlertSound(AlertType alert) {
            switch (alert) {
                case AlertType.TrainBraking: RuntimeManager.PlayOneShot(brakingAlertClip, transform.position); break;
                case AlertType.WaitingOnSignal: RuntimeManager.PlayOneShot(stoppedAlertClip, transform.position); break;
                case AlertType.NewArrival: RuntimeManager.PlayOneShot(arrivedAlertClip, transform.position); break;
                case AlertType.StoppedByUser: RuntimeManager.PlayOneShot(stoppedByUserAlertClip, transform.position); break;
                case AlertType.Incoming: RuntimeManager.PlayOneShot(incomingAlertClip, transform.position); break;
            }
        }

        /// <summary>
        /// Undoes the scale and color left by interrupted sequences and turns pulsing back on.
        /// </summary>
        private void ResetAlertVisuals() {
            alertOnScreenRingShadow.color = alertShadowColor;
            alertOnScreenRing.transform.localScale = Vector3.one;
            alertOnScreenRingShadow.transform.localScale = Vector3.one;
            
            alertOffScreenRingShadow.color = alertShadowColor;
            alertOffScreenRing.transform.localScale = Vector3.one;
            alertOffScreenRingShadow.transform.localScale = Vector3.one;
            shouldAlert = true;
        }

        private bool shouldAlert;

        private bool IsObjectVisibleByCamera(GameObject checkedObject) {
            if (!train.HeadIsVisible && train.Head is AutoBlock autoBlock) {
                int trainID = autoBlock.TrainInBlock.First(pair => train.Equals(pair.Value)).Key;
                checkedObject = autoBlock.BoardAutoBlock.GetBlock(trainID).gameObject;
                alertPositionOverride = new Vector3(checkedObject.transform.position.x + 60, checkedObject.transform.position.y + 50, 0);
            }
            else if (!train.HeadIsVisible && train.Head is Tunnel tunnel) {
                if (train.HeadPosition > tunnel.Length / 2)
                    checkedObject = ((TunnelPortal) train.HeadsTowards).BoardTunnelPortal.gameObject;
                else {
                    checkedObject = tunnel.TunnelPortals.First(portal => !portal.Equals(train.HeadsTowards)).BoardTunnelPortal.gameObject;
                }
                alertPositionOverride = new Vector3(checkedObject.transform.position.x + 60, checkedObject.transform.position.y + 50, 0);
            }
            else alertPositionOverride = null;

            Vector3 onScreenPosition = Deps.MainCamera.WorldToScreenPoint(checkedObject.transform.position);

            // Visible means x in 0..width, y between bottomBarClearance and height, and z above
            // zero (in front of the camera); with clearance 130, a point at y=100 counts as
            // off-screen.
            return onScreenPosition.x >= 0 && onScreenPosition.x <= Screen.width 
                                           && onScreenPosition.y >= bottomBarClearance && onScreenPosition.y <= Screen.height 
                                           && onScreenPosition.z > 0;
        }

        /// <summary>
        /// Incoming first cancels the parent's scale with reciprocals (parent scale 2 gives local
        /// 0.5). The pointer is rotated toward the target, and the target's screen point is clamped
        /// inside the margins.
        /// </summary>
        private void UpdateOffScreenAlertTransform() {
            if (activeAlert == AlertType.Incoming) {
                transform.localScale = new Vector3(1 / transform.parent.localScale.x, 1 / transform.parent.localScale.y, 1 / transform.parent.localScale.z);
            }
            
            Vector3 checkedPosition = alertPositionOverride != null ? (Vector3) alertPositionOverride : transform.position;
            float angle = MathUtils.GetAngleFromVectorFloat((checkedPosition - Deps.MainCamera.transform.position).normalized);
            alertOffScreenPointerRect.localEulerAngles = new Vector3(0, 0, angle);

            Vector3 onScreenTransform = Deps.MainCamera.WorldToScreenPoint(checkedPosition);
            
            // Example for 1920x1080 with clearance 130: a point at (-200, 50) is moved to (60,
            // 250), and y is capped at 1080-120=960.
            if (onScreenTransform.x <= borderMargins.x)
                onScreenTransform.x = borderMargins.x;            
            if (onScreenTransform.x >= Screen.width - borderMargins.z)
                onScreenTransform.x = Screen.width - borderMargins.z;
            if (onScreenTransform.y <= borderMargins.w + bottomBarClearance)
                onScreenTransform.y = borderMargins.w + bottomBarClearance;
            if (onScreenTransform.y >= Screen.height - borderMargins.y)
                onScreenTransform.y = Screen.height - borderMargins.y;

            alertOffScreenRect.position = onScreenTransform;
        }
    }
}
