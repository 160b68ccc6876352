/*
 * Drives a three-star score bar: a slider that fills toward the third threshold, with a marker,
 * star icons, particles and sounds for each threshold. Initialize places the markers and sets the
 * bar and stars to a starting score without animation. It can then call UpdateBar, which builds
 * one DOTween sequence that fills the slider, animates each newly crossed star in order and ends
 * with a pulse of all three stars. The star flags, the thresholds and shownValue are shared
 * between these calls, so later updates animate only new crossings. When settings change, the bar
 * is rebuilt from these stored values and the colors are read again.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using FMODUnity;
using Game.Hud.LeftPanel;
using TMPro;
using UnityEngine;
using UnityEngine.Localization.Components;
using UnityEngine.UI;
using Utils;
using static EventManager;
using Ease = DG.Tweening.Ease;

namespace Game.Score {
    public class StarRewardBar : MonoBehaviour {
        /// <summary>
        /// Holds the visuals of one threshold. starThresholds must hold at least three of these, in
        /// star order, because the code indexes 0, 1 and 2 directly.
        /// </summary>
        [System.Serializable] private struct StarThreshold {
            public TextMeshProUGUI thresholdValue;
            public TextMeshProUGUI thresholdValueShadow;
            public RectTransform starThresholdRect;
            public Image thresholdBackground;
            public Image thresholdLine;
            public GameObject nonAchievedStar;
            public GameObject achievedStar;
            public RectTransform achievedStarRect;
            public CanvasGroup achievedStarGroup;
            public ParticleSystem starParticles;
            public ParticleSystem thresholdParticles;
            public ParticleSystem completedParticles;
            public EventReference starAchievedSound;
        }

        [Header("Current value")]
        [SerializeField] private LocalizeStringEvent thresholdTypeString;
        [SerializeField] private LocalizeStringEvent thresholdTypeShadowString;
        [SerializeField] private Slider progressionSlider;
        [SerializeField] private Canvas progressionSliderHandleCanvas;
        [SerializeField] private CanvasGroup progressionSliderHandleGroup;
        [SerializeField] private RectTransform progressionSliderRect;
        [SerializeField] private TextMeshProUGUI currentValueText;
        [SerializeField] private TextMeshProUGUI currentValueTextShadow;
        
        [Header("Stars")]
        [SerializeField] private List<StarThreshold> starThresholds;
        [Header("Sounds")]
        [SerializeField] private StudioEventEmitter BarSound;

        /// <summary>
        /// The running fill sequence. It is set to null when killed, and it is completed before a
        /// new one is built or the bar is rebuilt.
        /// </summary>
        private Sequence barAnimation;
        /// <summary>
        /// Length in seconds of each star's color, fade and scale step, and of each final pulse.
        /// </summary>
        public float SingleStarAnimationDuration { get; private set; } = 0.5f;

        private int star1Threshold = 0;
        private int star2Threshold = 0;
        private int star3Threshold = 0;
        /// <summary>
        /// Set when Initialize gets a zero third threshold. The bar then runs with a maximum of 1,
        /// places the first two markers at the bar's right end, and counts the third star as
        /// achieved on any UpdateBar.
        /// </summary>
        private bool maxZero = false;

        /// <summary>
        /// The achievement state last applied to each star. UpdateBar compares against these flags
        /// to find stars that were just crossed.
        /// </summary>
        private bool star1Achieved = false;
        private bool star2Achieved = false;
        private bool star3Achieved = false;

        /// <summary>
        /// Score shown in the value text, which can exceed the slider maximum.
        /// </summary>
        private int shownValue = 0;

        /// <summary>
        /// Read from the shared color set in SetColors, which runs in Awake and at each Initialize,
        /// so a settings change can bring in new colors.
        /// </summary>
        private Color notAchievedTextColor;
        private Color achievedTextColor;
        private Color notAchievedBackgroundColor;
        private Color achievedBackgroundColor;

        /// <summary>
        /// Time for a fill across the whole bar. Shorter fills get a proportional share of it in
        /// BarAnimationDuration.
        /// </summary>
        private const float sliderAnimationMaxDuration = 4; //In seconds
        
        private void Awake() {
            SetColors();
            // The handler is removed in OnDestroy, which also kills any running sequence.
            Context.Ctx.Deps.EventManager.SettingsChanged += OnSettingsChanged;
        }

        private void SetColors()
        {
            notAchievedTextColor = Context.Ctx.Deps.Colors.SurfaceContentColor;
            achievedTextColor = Context.Ctx.Deps.Colors.SurfaceMetalColor;

            notAchievedBackgroundColor = Context.Ctx.Deps.Colors.ContentDisabledColor;
            achievedBackgroundColor = Context.Ctx.Deps.Colors.ContentHighlightColor;
        }

        private void OnDestroy() {
            Context.Ctx.Deps.EventManager.SettingsChanged -= OnSettingsChanged;
            barAnimation?.Kill();
        }

        /// <summary>
        /// Configures all the components of the star reward bar
        /// </summary>
        /// <param name="previousValue"> Value where the progressino bar will be initialized to (using formatted values) </param>
        /// <param name="currentValue"> Value where the progressino bar will be driven to (using formatted values)</param>
        /// <param name="star1Value"> Actual value of the threshold to obtain the first star</param>
        /// <param name="star2Value"> Actual value of the threshold to obtain the second star</param>
        /// <param name="star3Value"> Actual value of the threshold to obtain the third star</param>
        /// <param name="animateToCurrentState"> Should the initialization be animated or newly set? </param>
        /// <param name="thresholdTypeText"> Optional value to configure 'skill' text on top of the score box</param>
        public void Initialize(int previousValue, int currentValue, int star1Value, int star2Value, int star3Value, bool animateToCurrentState, CachedLocalizedString thresholdTypeText = null)
        {
            // Colors are read again here because OnSettingsChanged calls Initialize to apply
            // changed settings.
            SetColors();
            maxZero = false;

            // A zero third threshold would make the slider maximum zero and divide by zero in the
            // marker positions below. So 1 is used instead, and the case is remembered in maxZero.
            if (star3Value == 0)
            {
                star3Value = 1;
                maxZero = true;
            }

            star1Threshold = star1Value;
            star2Threshold = star2Value;
            star3Threshold = star3Value;

            // Each label and its shadow get the same text.
            starThresholds[0].thresholdValue.text = starThresholds[0].thresholdValueShadow.text = star1Threshold.ToString();
            starThresholds[1].thresholdValue.text = starThresholds[1].thresholdValueShadow.text = star2Threshold.ToString();
            starThresholds[2].thresholdValue.text = starThresholds[2].thresholdValueShadow.text = star3Threshold.ToString();

            // The slider spans 0 to the third threshold. Higher values are held at this maximum by
            // the slider, while the text still shows them in full.
            progressionSlider.maxValue = star3Value;
            progressionSliderHandleCanvas.overrideSorting = true;

            if (thresholdTypeText != null)
            {
                thresholdTypeString.StringReference = thresholdTypeShadowString.StringReference = thresholdTypeText;
                thresholdTypeString.RefreshString();
                thresholdTypeShadowString.RefreshString();
            }

            // Markers for stars 1 and 2 are placed at threshold divided by the third threshold,
            // times the slider width, plus the slider's own anchored x. For example, width 400,
            // third threshold 100 and first threshold 25 give 100 plus that offset. The third
            // marker is not moved here.
            var sliderWidth = ((RectTransform)progressionSlider.transform).rect.width;
            float threshold1Pos = (maxZero ? sliderWidth : star1Threshold * (sliderWidth / star3Value)) + progressionSliderRect.anchoredPosition.x;
            starThresholds[0].starThresholdRect.anchoredPosition = new Vector2(threshold1Pos, starThresholds[0].starThresholdRect.anchoredPosition.y);
            float threshold2Pos = (maxZero ? sliderWidth : star2Threshold * (sliderWidth / star3Value)) + progressionSliderRect.anchoredPosition.x;
            starThresholds[1].starThresholdRect.anchoredPosition = new Vector2(threshold2Pos, starThresholds[1].starThresholdRect.anchoredPosition.y);

            //Set bar to previous value
            progressionSlider.value = previousValue;
            // shownValue keeps the score as given, even above the slider maximum, so
            // OnSettingsChanged can rebuild with it.
            currentValueText.text = currentValueTextShadow.text = previousValue.ToString();
            shownValue = previousValue;
            // Stars that the starting score already reaches are shown as achieved at once, without
            // the UpdateBar animation.
            SetStarState(0, previousValue >= star1Threshold);
            SetStarState(1, previousValue >= star2Threshold);
            SetStarState(2, previousValue >= star3Threshold);

            // Without animation the bar stays at previousValue and currentValue is not used.
            if (animateToCurrentState)
                UpdateBar(currentValue);
        }

        /// <summary>
        /// Puts one star straight into its final look with no tween and resets its scale from any
        /// pending zero or pulse. It records the flag and enables the handle canvas only while the
        /// third star is unachieved. It also sets the handle's alpha back to 1, undoing a fade from
        /// an earlier UpdateBar.
        /// </summary>
        private void SetStarState(int starIndex, bool achieved)
        {
            progressionSliderHandleGroup.alpha = 1;
            starThresholds[starIndex].thresholdBackground.color = starThresholds[starIndex].thresholdLine.color = achieved ? achievedBackgroundColor : notAchievedBackgroundColor;
            starThresholds[starIndex].thresholdValue.color = achieved ? achievedTextColor : notAchievedTextColor;
            starThresholds[starIndex].nonAchievedStar.SetActiveWithCheck(!achieved);
            starThresholds[starIndex].achievedStar.SetActiveWithCheck(achieved);

            starThresholds[starIndex].achievedStarGroup.alpha = achieved ? 1 : 0;
            starThresholds[starIndex].achievedStarRect.localScale = Vector3.one;
            switch (starIndex)
            {
                case 0:
                    star1Achieved = achieved;
                    if (star1Achieved)
                        starThresholds[0].completedParticles.Play();
                    break;
                case 1:
                    star2Achieved = achieved;
                    if (star2Achieved)
                        starThresholds[1].completedParticles.Play();
                    break;
                case 2:
                    star3Achieved = achieved;
                    if (star3Achieved)
                        starThresholds[2].completedParticles.Play();
                    break;
            }
            progressionSliderHandleCanvas.enabled = !star3Achieved;
        }

        /// <summary>
        /// Returns the share of the maximum duration equal to the distance the slider travels
        /// divided by maxValue, with the target capped at maxValue as the slider does. For example,
        /// original 20, current 150 and max 100 give 4 × 80 / 100 = 3.2 seconds. A zero maxValue
        /// gives the full 4 seconds.
        /// </summary>
        public float BarAnimationDuration(float originalValue, int currentValue, int maxValue)
        {
            if (maxValue != 0)
                return sliderAnimationMaxDuration * Math.Abs(Math.Min(currentValue, maxValue) - originalValue) / maxValue;
            return sliderAnimationMaxDuration;
        }

        /// <summary>
        /// Updates the value of the value bar and configures the threshold animations
        /// </summary>
        /// <param name="currentValue">new value for the progression bar</param>
        public void UpdateBar(int currentValue)
        {
            // Finishing the old sequence with its callbacks puts the stars, sound and handle in
            // their end state first. The new sequence then starts from the state it compares
            // against.
            barAnimation?.Complete(true);

            // The bar sound starts with the slider tween and stops when the tween ends. The star
            // animations appended below run only after the fill.
            barAnimation = DOTween.Sequence()
                .PrependCallback(() =>
                {
                    BarSound.Play();
                })
                .Join(progressionSlider.DOValue(Math.Min((float)currentValue, progressionSlider.maxValue), BarAnimationDuration(progressionSlider.value, currentValue, star3Threshold)))
                .AppendCallback(() =>
                {
                    BarSound.Stop();
                })
                .OnKill(() =>
                {
                    // Clearing the field on kill lets the later null checks skip a finished
                    // sequence.
                    barAnimation = null;
                });

            // The number jumps to the new score at once; only the slider and the stars animate.
            currentValueText.text = currentValueTextShadow.text = currentValue.ToString();
            shownValue = currentValue;

            // Each new flag is compared with the old one, and only a change from not achieved to
            // achieved gets an animation. A lower score clears a flag without changing the star's
            // look.
            bool oldStar1Achieved = star1Achieved;
            star1Achieved = currentValue >= star1Threshold;

            bool oldStar2Achieved = star2Achieved;
            star2Achieved = currentValue >= star2Threshold;

            bool oldStar3Achieved = star3Achieved;
            // With maxZero the third star counts as reached whatever the score.
            star3Achieved = maxZero || currentValue >= star3Threshold;

            //If a threshold has been achieved, configure the animations to show the star being achieved; if it is the last one, hide slider handle
            if (star1Achieved && !oldStar1Achieved)
            {
                // The star is hidden and shrunk right away, so it can grow in when its turn in the
                // sequence comes.
                starThresholds[0].achievedStarRect.localScale = Vector3.zero;
                starThresholds[0].achievedStarGroup.alpha = 0;
                // The sound, particles and achieved icon start together with the marker recolor
                // and the star's fade and bouncing scale. Once these end, the empty star is hidden
                // and the completion particles play.
                barAnimation
                    .AppendCallback(() =>
                    {
                        RuntimeManager.PlayOneShot(starThresholds[0].starAchievedSound);
                        starThresholds[0].thresholdParticles.Play();
                        starThresholds[0].achievedStar.SetActive(true);
                    })
                    .Join(starThresholds[0].thresholdBackground.DOColor(achievedBackgroundColor, SingleStarAnimationDuration))
                    .Join(starThresholds[0].thresholdLine.DOColor(achievedBackgroundColor, SingleStarAnimationDuration))
                    .Join(starThresholds[0].thresholdValue.DOColor(achievedTextColor, SingleStarAnimationDuration))
                    .Join(starThresholds[0].achievedStarGroup.DOFade(1, 0.3f).SetEase(Ease.InSine))
                    .Join(starThresholds[0].achievedStarRect.DOScale(Vector3.one, SingleStarAnimationDuration).SetEase(Ease.OutBounce, 2))
                    .AppendCallback(() =>
                    {
                        starThresholds[0].nonAchievedStar.SetActive(false);
                        starThresholds[0].starParticles.Play();
                        starThresholds[0].completedParticles.Play();
                    });
            }
            // Runs the same steps as the first star, appended after it, so stars crossed in one
            // update animate one after another. It also replays the first star's completion
            // particles.
            if (star2Achieved && !oldStar2Achieved)
            {
                starThresholds[1].achievedStarRect.localScale = Vector3.zero;
                starThresholds[1].achievedStarGroup.alpha = 0;
                barAnimation
                    .AppendCallback(() =>
                    {
                        RuntimeManager.PlayOneShot(starThresholds[1].starAchievedSound);
                        starThresholds[1].thresholdParticles.Play();
                        starThresholds[1].achievedStar.SetActive(true);
                    })
                    .Join(starThresholds[1].thresholdBackground.DOColor(achievedBackgroundColor, SingleStarAnimationDuration))
                    .Join(starThresholds[1].thresholdLine.DOColor(achievedBackgroundColor, SingleStarAnimationDuration))
                    .Join(starThresholds[1].thresholdValue.DOColor(achievedTextColor, SingleStarAnimationDuration))
                    .Join(starThresholds[1].achievedStarGroup.DOFade(1, 0.3f).SetEase(Ease.InSine))
                    .Join(starThresholds[1].achievedStarRect.DOScale(Vector3.one, SingleStarAnimationDuration).SetEase(Ease.OutBounce, 2))
                    .AppendCallback(() =>
                    {
                        starThresholds[1].nonAchievedStar.SetActive(false);
                        starThresholds[1].starParticles.Play();
                        starThresholds[0].completedParticles.Play();
                        starThresholds[1].completedParticles.Play();
                    });
            }
            // Runs the third star's steps, which also replay the completion particles of all three
            // stars and turn off the handle canvas.
            if(star3Achieved && !oldStar3Achieved)
            {
                starThresholds[2].achievedStarRect.localScale = Vector3.zero;
                starThresholds[2].achievedStarGroup.alpha = 0;
                barAnimation
                    .AppendCallback(() =>
                    {
                        RuntimeManager.PlayOneShot(starThresholds[2].starAchievedSound);
                        starThresholds[2].thresholdParticles.Play();
                        starThresholds[2].achievedStar.SetActive(true);
                    })
                    .Join(starThresholds[2].thresholdBackground.DOColor(achievedBackgroundColor, SingleStarAnimationDuration))
                    .Join(starThresholds[2].thresholdLine.DOColor(achievedBackgroundColor, SingleStarAnimationDuration))
                    .Join(starThresholds[2].thresholdValue.DOColor(achievedTextColor, SingleStarAnimationDuration))
                    .Join(starThresholds[2].achievedStarGroup.DOFade(1, 0.3f).SetEase(Ease.InSine))
                    .Join(starThresholds[2].achievedStarRect.DOScale(Vector3.one, SingleStarAnimationDuration).SetEase(Ease.OutBounce, 2))
                    .AppendCallback(() =>
                    {
                        starThresholds[2].nonAchievedStar.SetActive(false);
                        starThresholds[2].starParticles.Play();
                        starThresholds[0].completedParticles.Play();
                        starThresholds[1].completedParticles.Play();
                        starThresholds[2].completedParticles.Play();
                        progressionSliderHandleCanvas.enabled = false;
                    });
            }

            // If all stars have been achieved, fade out Slider Handle, and animate to a bigger state
            barAnimation
                .AppendCallback(() => {
                    // The handle fade is started as its own tween, outside the sequence, so
                    // completing the sequence does not finish it.
                    if (star3Achieved)
                        progressionSliderHandleGroup.DOFade(0, 1).Play();
                })
                .Join(starThresholds[0].achievedStarRect.DOScale(1.3f, SingleStarAnimationDuration).SetEase(Ease.Flash, 2, 0).SetDelay(0.4f))
                .Append(starThresholds[1].achievedStarRect.DOScale(1.3f, SingleStarAnimationDuration).SetEase(Ease.Flash, 2, 0))
                .Append(starThresholds[2].achievedStarRect.DOScale(1.3f, SingleStarAnimationDuration).SetEase(Ease.Flash, 2, 0));

            // Before play, the sequence ends with each star icon scaling to 1.3 and back: star 1
            // after a 0.4 second delay, then stars 2 and 3 in turn. Flash with an overshoot of 2
            // returns each scale to where it started.
            barAnimation.Play();
        }

        private void OnSettingsChanged()
        {
            // Finishing the animation first lets Initialize rebuild from final values.
            barAnimation?.Complete(true);

            // shownValue is used as both start and target, so the bar does not fill. A maxZero bar
            // passes 0 again so that Initialize repeats the replacement. The skill label keeps its
            // text, since none is passed.
            Initialize(shownValue, shownValue, star1Threshold, star2Threshold, maxZero ? 0 : star3Threshold, true);
        }
    }
}
