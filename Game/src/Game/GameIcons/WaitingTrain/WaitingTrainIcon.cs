/*
 * Drives the on-board icon for a waiting train from its WaitingTrainIconPlaceable, which must be
 * attached through SetPlaceable; Update does nothing until a placeable is set. Each frame Update
 * reads the placeable's state to destroy or hide the icon, glide it toward its group slot or back
 * to its placing position, turn the title red on alert, fire a pulse when the timer crosses the
 * next threshold, and drive the timeout arc shader. Hover and primary-action handlers ignore input
 * while incoming-train alerts are enabled and the alert is off screen. The primary action shows at
 * most one localized warning before passing to the base class.
 */
using DG.Tweening;
using FMODUnity;
using Game.Board;
using Game.Context;
using Game.Hud;
using Game.Hud.Notification;
using Game.Placeables;
using UnityEngine;
using UnityEngine.UI;

namespace Game.GameIcons.WaitingTrain
{
    using Time = UnityEngine.Time;

    public class WaitingTrainIcon : GameIcon
    {
        /// <summary>
        /// Played once in Awake, when the icon is created.
        /// </summary>
        [SerializeField] private StudioEventEmitter newWaitingTrainAudio;
        /// <summary>
        /// Played on every pulse, with its pitch parameter set to the current timer percentage.
        /// </summary>
        [SerializeField] private StudioEventEmitter pulseAudio;

        [Space]
        [SerializeField] private SpriteRenderer timeoutCircle;
        [SerializeField] private SpriteRenderer alertCircle;
        [SerializeField] private TrainAlerts trainAlert;
        [SerializeField] private ButtonJuice buttonJuice;
        [Header("Localizations")]
        [SerializeField] private Utils.CachedLocalizedString lsFinishLastTrainSchedule;
        [SerializeField] private Utils.CachedLocalizedString lsTrainNotFound;
        [SerializeField] private Utils.CachedLocalizedString lsCoachYardNeeded;

        /// <summary>
        /// Lerp factor per second; at 60 fps, 15 × 1/60 = 0.25, so the icon covers a quarter of the
        /// remaining distance each frame.
        /// </summary>
        private const float IconMoveSpeed = 15f;
        /// <summary>
        /// Base sorting order, shifted up or down by the placeable's SortingOrderByIndexInGroup.
        /// </summary>
        private const int DefaultSortingOrder = 230;
        private readonly int arc2PropertyID = Shader.PropertyToID("_Arc2");
        /// <summary>
        /// Ascending timer fractions; the gaps shrink from 0.1 to 0.02 near the end, so pulses come
        /// faster as time runs out.
        /// </summary>
        private readonly float[] pulseThresholds = new float[] { 0.01f, 0.1f, 0.2f, 0.3f, 0.4f, 0.5f, 0.6f, 0.7f, 0.8f, 0.85f, 0.9f, 0.92f, 0.94f, 0.96f, 0.98f, 1f };

        private Vector3 initialTimeoutImageSize;
        private Color titleColor;
        private Sequence pulseAnimation;
        private Sequence hoverAnimation;
        /// <summary>
        /// -1 means the starting threshold has not been located yet.
        /// </summary>
        private int currentPulse = -1;
        /// <summary>
        /// The getter has a side effect: it writes currentPulse. With TimerPercentage 0.15, the
        /// first call picks index 2 (0.2, the first threshold ≥ 0.15). A later call at 0.25 exceeds
        /// 0.2 and moves to index 3. It advances at most one step per call.
        /// </summary>
        private int NextPulse
        {
            get
            {
                if (currentPulse == -1)
                {
                    for (int i = 0; i < pulseThresholds.Length; i++)
                    {
                        if (pulseThresholds[i] >= waitingTrainIconPlaceable.TimerPercentage)
                        {
                            currentPulse = i;
                            return currentPulse;
                        }
                    }
                }else if (waitingTrainIconPlaceable.TimerPercentage > pulseThresholds[currentPulse])
                {
                    currentPulse++;
                    return currentPulse;
                }
                return currentPulse;
            }
        }

        private WaitingTrainIconPlaceable waitingTrainIconPlaceable;
        private Vector3 lastPlacingPosition;
        private bool isExpanded;
        private bool lastVisibleState;



        protected override void Awake()
        {
            base.Awake();

            // Saved so the pulse sequence can scale the circle back to its original size.
            initialTimeoutImageSize = timeoutCircle.transform.localScale;
            newWaitingTrainAudio.Play();

            Color color = new Color(0, 0, 0, 0);
            // Pulse: the timeout circle grows to 1.4, then the alert circle expands to 5 while
            // fading to transparent as the timeout circle springs back. Auto-kill is off so
            // Restart can replay it, and OnKill clears the field.
            pulseAnimation = DOTween.Sequence()
                .Append(timeoutCircle.transform.DOScale(new Vector3(1.4f, 1.4f, 1.4f), 0.4f).SetEase(Ease.InExpo))
                .Append(alertCircle.transform.DOScale(new Vector3(5, 5, 5), 1.5f).SetEase(Ease.OutQuint))
                .Join(alertCircle.DOColor(color, 1.5f).SetEase(Ease.OutQuint))
                .Join(timeoutCircle.transform.DOScale(initialTimeoutImageSize, 0.5f).SetEase(Ease.OutBack))
                .SetAutoKill(false)
                .OnKill(() => pulseAnimation = null);

            // Hover effect, replayed on pointer enter and rewound on pointer exit.
            hoverAnimation = DOTween.Sequence()
                .Append(timeoutCircle.DOColor(Ctx.Deps.Colors.DefaultColor, 0.5f).SetEase(Ease.InExpo))
                .Join(timeoutCircle.transform.DOPunchScale(new Vector3(0.1f, 0.1f, 0.1f), 0.15f, 10))
                .SetAutoKill(false)
                .OnKill(() => hoverAnimation = null);
        }

        public override void SetPlaceable(IPlaceable placeable)
        {
            base.SetPlaceable(placeable);

            // A placeable of any other type makes this cast throw.
            waitingTrainIconPlaceable = (WaitingTrainIconPlaceable)placeable;
            trainAlert.Init(waitingTrainIconPlaceable.Train);
            trainAlert.enabled = true;

            // An icon whose placeable starts out not visible is hidden right away.
            if (!waitingTrainIconPlaceable.Visible)
            {
                HideVisually();
            }
        }


        protected override void ShowVisually()
        {
            base.ShowVisually();

            alertCircle.enabled = true;
            timeoutCircle.enabled = true;

            // East-facing icons sort above the base by group index and others below it, so
            // overlapping icons in a group stack in opposite orders.
            if (waitingTrainIconPlaceable.GetSinkOppositeDirection() == Game.Railroad.RailroadDirection.East)
            {
                SortingGroup.sortingOrder = DefaultSortingOrder + waitingTrainIconPlaceable.SortingOrderByIndexInGroup;
            }
            else
            {
                SortingGroup.sortingOrder = DefaultSortingOrder - waitingTrainIconPlaceable.SortingOrderByIndexInGroup;
            }

            background.color = waitingTrainIconPlaceable.Background;

            // ShowVisually runs every visible frame, so the incoming alert is shown only on the
            // change from hidden to shown.
            if (!lastVisibleState)
            {
                trainAlert.ShowAlert(TrainAlerts.AlertType.Incoming);
            }

            lastVisibleState = true;
        }

        protected override void HideVisually(bool everything = false)
        {
            base.HideVisually(everything);

            alertCircle.enabled = false;

            if (everything)
            {
                timeoutCircle.enabled = false;
            }

            // Hidden icons always take the lower ordering, whatever their direction.
            SortingGroup.sortingOrder = DefaultSortingOrder - waitingTrainIconPlaceable.SortingOrderByIndexInGroup;

            // The alert is hidden only on the change from shown to hidden.
            if (lastVisibleState)
            {
                trainAlert.HideAlert(TrainAlerts.AlertType.None);
            }

            lastVisibleState = false;
        }

        protected override void Update()
        {
            base.Update();

            if (Placeable == null)
            {
                return;
            }

            if (waitingTrainIconPlaceable.HasToBeDestroyed)
            {
                Placeable.Destroy();
                return;
            }

            // Passing true also disables the timeout circle.
            if (waitingTrainIconPlaceable.IsHidden)
            {
                HideVisually(true);
                return;
            }

            //incoming train manual open/close behavior
            buttonJuice.enabled = trainAlert.OnScreen || !Ctx.Deps.InterfaceController.IncomingTrainAlerts;

            var transform = base.transform;

            // When the placing position changes, the icon jumps to it; the visible branch below
            // then eases it out to its offset in the group.
            if (lastPlacingPosition != waitingTrainIconPlaceable.PlacingPosition)
            {
                lastPlacingPosition = waitingTrainIconPlaceable.PlacingPosition;
                transform.position = lastPlacingPosition;
            }

            if (waitingTrainIconPlaceable.Visible)
            {
                ShowVisually();

                // Farther than 1 unit from the target it lerps; within 1 unit it snaps exactly.
                if ((transform.position - (waitingTrainIconPlaceable.PlacingPosition + waitingTrainIconPlaceable.OffsetInGroup)).magnitude > 1.0f)
                {
                    transform.position = Vector3.Lerp(transform.position, waitingTrainIconPlaceable.PlacingPosition + waitingTrainIconPlaceable.OffsetInGroup, IconMoveSpeed * Time.deltaTime);
                }
                else
                {
                    transform.position = waitingTrainIconPlaceable.PlacingPosition +
                                         waitingTrainIconPlaceable.OffsetInGroup;
                }
            }
            else
            {
                // While gliding back, the collider is off and the sorting order is negative. Once
                // within 1 unit it snaps and hides.
                if ((transform.position - (waitingTrainIconPlaceable.PlacingPosition)).magnitude > 1.0f)
                {
                    transform.position = Vector3.Lerp(transform.position, waitingTrainIconPlaceable.PlacingPosition,
                        IconMoveSpeed * Time.deltaTime);
                    collider.enabled = false;
                    SortingGroup.sortingOrder = -waitingTrainIconPlaceable.SortingOrderByIndexInGroup;
                }
                else
                {
                    transform.position = waitingTrainIconPlaceable.PlacingPosition;
                    HideVisually();
                }
            }

            // After the title is set to red, titleColor matches it and this block stops running.
            if (titleColor != title.color && waitingTrainIconPlaceable.Alert)
            {
                titleColor = Ctx.Deps.Colors.UiRed;
                title.color = titleColor;
            }


            // currentPulse is read before the getter advances it, so this is true only on the
            // frame the index changes, including the first lookup from -1.
            if (currentPulse != NextPulse)
            {
                PulseAnimation(waitingTrainIconPlaceable.TimerPercentage);
            }

            // The arc is the remaining fraction: with 25% of the timer elapsed, _Arc2 is 0.75.
            timeoutCircle.material.SetFloat(arc2PropertyID, 1 - waitingTrainIconPlaceable.TimerPercentage);

            // Collapses the icon each frame it is neither highlighted nor selected; the isExpanded
            // guard in OnPointerExit makes repeated calls do nothing.
            if (!waitingTrainIconPlaceable.IsHighlighted && !waitingTrainIconPlaceable.IsSelected)
            {
                OnPointerExit(null);
            }

        }

        private void PulseAnimation(float percentage)
        {
            pulseAudio.SetParameter("pitch", percentage);
            pulseAudio.Play();

            // Restart(true) replays the pulse from its start, including any delay.
            pulseAnimation.Restart(true);
        }

        public override void OnPointerEnter(UnityEngine.EventSystems.PointerEventData eventData)
        {
            if(!trainAlert.OnScreen && Ctx.Deps.InterfaceController.IncomingTrainAlerts)
                return;
            
            // The tooltip tween plays on every enter, but the colour change and hover animation
            // apply only once per expansion.
            PlayTooltipExpandTween();

            if (isExpanded) return;

            isExpanded = true;

            base.OnPointerEnter(eventData);
            background.color += Ctx.Deps.Colors.HoverColorAdjustment;

            hoverAnimation.Restart(true);
        }

        public override void OnPointerExit(UnityEngine.EventSystems.PointerEventData eventData)
        {
            // A selected icon stays expanded; only its tooltip collapses.
            if (waitingTrainIconPlaceable.IsSelected)
            {
                PlayTooltipCollapseTween();
                return;
            }

            if (!isExpanded) return;

            isExpanded = false;

            base.OnPointerExit(eventData);

            // Rewinding returns the timeout circle's colour and scale to their pre-hover state.
            hoverAnimation.Rewind(true);
        }

        public override bool OnPrimaryAction()
        {
            // Returns false and skips the base action.
            if(!trainAlert.OnScreen && Ctx.Deps.InterfaceController.IncomingTrainAlerts)
                return false;

            // Warnings are checked in priority order: a missing coach yard, then an unfinished
            // previous leg, then a train not found. At most one is shown, and the base action
            // still runs.
            if (waitingTrainIconPlaceable.IsCoachYardMissing)
            {
                lsCoachYardNeeded.FillLocalizedStringOnce((string s) =>
                {
                    ScrollText.ShowText(s, transform.position, ScrollText.Type.Warning);
                });
            }
            else
            {
                if (waitingTrainIconPlaceable.PreviousLegFinished == false)
                {
                    lsFinishLastTrainSchedule.FillLocalizedStringOnce((string s) =>
                    {
                        ScrollText.ShowText(s, transform.position, ScrollText.Type.Warning);
                    });
                }
                else if (waitingTrainIconPlaceable.TrainNotFound == true)
                {
                    lsTrainNotFound.FillLocalizedStringOnce((string s) =>
                    {
                        ScrollText.ShowText(s, transform.position, ScrollText.Type.Warning);
                    });
                }
            }

            return base.OnPrimaryAction();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            // Killing fires the OnKill callbacks, which also null these fields; the explicit nulls
            // cover a sequence that is already gone.
            pulseAnimation?.Kill();
            pulseAnimation = null;

            hoverAnimation?.Kill();
            hoverAnimation = null;
        }
    }
}
