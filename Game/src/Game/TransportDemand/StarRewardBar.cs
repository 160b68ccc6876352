/*
 * Drives a three-star progress bar in which a slider fills toward the third threshold while star
 * markers sit along it at positions proportional to their thresholds. Initialize sets thresholds,
 * labels, marker positions and each star's static state from a previous value, and can hand off to
 * UpdateBar. UpdateBar builds one DOTween sequence that fills the slider, reveals each newly
 * crossed star in turn with color, fade, scale, sound and particles, and then pulses all three
 * stars. The three star-achieved flags are shared by both methods and decide which reveals are
 * needed. When game settings change, colors are read again and the bar is rebuilt at the slider's
 * current value.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using FMODUnity;
using Game.Context;
using TMPro;
using UnityEngine;
using UnityEngine.Localization.Components;
using UnityEngine.UI;
using EventInstance = FMOD.Studio.EventInstance;

namespace Game.TransportDemand
{
    public class StarRewardBar : MonoBehaviour
    {
        /// <summary>
        /// Visual and audio pieces for one star. starThresholds is indexed at 0, 1 and 2 directly,
        /// so the list needs at least three entries in star order.
        /// </summary>
        [Serializable]
        private struct StarThreshold
        {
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

        [Header("Current value")] [SerializeField]
        private LocalizeStringEvent thresholdTypeString;

        [SerializeField] private LocalizeStringEvent thresholdTypeShadowString;
        [SerializeField] private Slider progressionSlider;

        /// <summary>
        /// Initialize turns on override sorting for this canvas. The canvas is disabled once the
        /// third star is achieved, which hides the handle.
        /// </summary>
        [SerializeField] private Canvas progressionSliderHandleCanvas;
        [SerializeField] private CanvasGroup progressionSliderHandleGroup;
        [SerializeField] private RectTransform progressionSliderRect;
        [SerializeField] private TextMeshProUGUI currentValueText;
        [SerializeField] private TextMeshProUGUI currentValueTextShadow;

        [Header("Stars")] [SerializeField] private List<StarThreshold> starThresholds;

        [Header("Sounds")] [SerializeField] private StudioEventEmitter BarSound;

        /// <summary>
        /// The sequence built by UpdateBar. Its OnKill callback clears this field, so null means no
        /// sequence is alive.
        /// </summary>
        private Sequence barAnimation;
        /// <summary>
        /// Thresholds as last passed to Initialize, except that star3Threshold holds 1 instead of 0
        /// when maxZero is set.
        /// </summary>
        private int star1Threshold, star2Threshold, star3Threshold;
        /// <summary>
        /// Set when Initialize received a third threshold of 0. The bar then divides by 1, places
        /// the first two markers at the full width, and UpdateBar treats the third star as
        /// achieved.
        /// </summary>
        private bool maxZero;
        /// <summary>
        /// What the stars currently show. UpdateBar compares these flags with the new value to
        /// decide which reveals to animate.
        /// </summary>
        private bool star1Achieved, star2Achieved, star3Achieved;
        /// <summary>
        /// Length in seconds of each reveal tween and of each closing pulse.
        /// </summary>
        public float SingleStarAnimationDuration { get; private set; } = 0.5f;

        private Color notAchievedTextColor;
        private Color achievedTextColor;
        private Color notAchievedBackgroundColor;
        private Color achievedBackgroundColor;
        
        /// <summary>
        /// Seconds for a sweep across the full range. Shorter moves take a proportional share, as
        /// computed in BarAnimationDuration.
        /// </summary>
        private const float sliderAnimationMaxDuration = 4;

        /// <summary>
        /// Colors are read before first use. The settings subscription here is paired with its
        /// removal in OnDestroy.
        /// </summary>
        private void Awake()
        {
            SetColors();
            Ctx.Deps.EventManager.SettingsChanged += OnSettingsChanged;
        }

        /// <summary>
        /// Copies the theme colors from the shared context. Initialize calls this again, so a
        /// settings change that alters the colors shows up when the bar is rebuilt.
        /// </summary>
        private void SetColors()
        {
            notAchievedTextColor = Ctx.Deps.Colors.SurfaceContentColor;
            achievedTextColor = Ctx.Deps.Colors.SurfaceMetalColor;
            notAchievedBackgroundColor = Ctx.Deps.Colors.ContentDisabledColor;
            achievedBackgroundColor = Ctx.Deps.Colors.ContentHighlightColor;
        }

        private void OnDestroy()
        {
            Ctx.Deps.EventManager.SettingsChanged -= OnSettingsChanged;
        }

        /// <summary>
        /// Shows previousValue immediately. When animateToCurrentState is set, UpdateBar then
        /// animates to currentValue; otherwise currentValue is unused. A non-null thresholdTypeText
        /// replaces the label and its shadow.
        /// </summary>
        public void Initialize(int previousValue, int currentValue, int star1Value,
            int star2Value, int star3Value, bool animateToCurrentState,
            Utils.CachedLocalizedString thresholdTypeText = null)
        {
            SetColors();

            maxZero = false;
            // A third threshold of 0 would divide by zero in the marker positions and give the
            // slider no range. The code uses 1 instead and records the case in maxZero.
            if (star3Value == 0)
            {
                star3Value = 1;
                maxZero = true;
            }

            star1Threshold = star1Value;
            star2Threshold = star2Value;
            star3Threshold = star3Value;

            starThresholds[0].thresholdValue.text = starThresholds[0].thresholdValueShadow.text = star1Threshold.ToString();
            starThresholds[1].thresholdValue.text = starThresholds[1].thresholdValueShadow.text = star2Threshold.ToString();
            starThresholds[2].thresholdValue.text = starThresholds[2].thresholdValueShadow.text = star3Threshold.ToString();

            progressionSlider.maxValue = star3Value;
            progressionSliderHandleCanvas.overrideSorting = true;

            if (thresholdTypeText != null)
            {
                thresholdTypeString.StringReference = thresholdTypeShadowString.StringReference = thresholdTypeText;
                thresholdTypeString.RefreshString();
                thresholdTypeShadowString.RefreshString();
            }

            // Marker x equals the threshold times pixels per unit, plus the slider's own anchored
            // x. For example, a width of 600, a third threshold of 30 and a first threshold of 10
            // give 10 * 20 = 200 plus the offset. Only the first two markers are moved here.
            float totalWidth = progressionSlider.transform.GetComponent<RectTransform>().rect.width;

            var star1X = (maxZero ? totalWidth : star1Threshold * (totalWidth / star3Value)) +
                         progressionSliderRect.anchoredPosition.x;
            starThresholds[0].starThresholdRect.anchoredPosition = new Vector2(star1X,
                starThresholds[0].starThresholdRect.anchoredPosition.y);
            var star2X = (maxZero ? totalWidth : star2Threshold * (totalWidth / star3Value)) +
                         progressionSliderRect.anchoredPosition.x;
            starThresholds[1].starThresholdRect.anchoredPosition = new Vector2(star2X,
                starThresholds[1].starThresholdRect.anchoredPosition.y);

            // Sets the static state for previousValue, so stars already reached appear achieved
            // without animation.
            progressionSlider.value = previousValue;
            currentValueText.text = currentValueTextShadow.text = previousValue.ToString();

            SetStarState(0, previousValue >= star1Threshold);
            SetStarState(1, previousValue >= star2Threshold);
            SetStarState(2, previousValue >= star3Threshold);


            if (animateToCurrentState)
            {
                UpdateBar(currentValue);
            }
        }

        /// <summary>
        /// Shows one star as achieved or not, without animation, and resets its star to full scale.
        /// It records the flag and plays the star's completed particles in either case. The handle
        /// canvas follows the third star's flag, so after Initialize's three calls the handle is
        /// hidden only if the third star was reached.
        /// </summary>
        private void SetStarState(int starIndex, bool achieved)
        {
            progressionSliderHandleGroup.alpha = 1;
            starThresholds[starIndex].thresholdBackground.color = starThresholds[starIndex].thresholdLine.color =
                achieved ? achievedBackgroundColor : notAchievedBackgroundColor;
            starThresholds[starIndex].thresholdValue.color = achieved ? achievedTextColor : notAchievedTextColor;
            starThresholds[starIndex].nonAchievedStar.SetActiveWithCheck(!achieved);
            starThresholds[starIndex].achievedStar.SetActiveWithCheck(achieved);
            starThresholds[starIndex].achievedStarGroup.alpha = achieved ? 1 : 0;
            starThresholds[starIndex].achievedStarRect.localScale = Vector3.one;
            switch (starIndex)
            {
                case 0:
                    star1Achieved = achieved;
                    starThresholds[0].completedParticles.Play();
                    break;
                case 1:
                    star2Achieved = achieved;
                    starThresholds[1].completedParticles.Play();
                    break;
                case 2:
                    star3Achieved = achieved;
                    starThresholds[2].completedParticles.Play();
                    break;
            }

            progressionSliderHandleCanvas.enabled = !star3Achieved;
        }

        /// <summary>
        /// Scales the four-second maximum by the share of the range still to travel, with the
        /// target clamped to maxValue. For example, moving from 10 to 25 with maxValue 20 covers 10
        /// of 20, which gives 2 seconds. A maxValue of 0 returns the full four seconds instead of
        /// dividing by zero.
        /// </summary>
        public float BarAnimationDuration(float originalValue, int currentValue, int maxValue)
        {
            if (maxValue == 0)
            {
                return sliderAnimationMaxDuration;
            }
            return sliderAnimationMaxDuration *  Math.Abs(Math.Min(currentValue, maxValue) - originalValue) / maxValue;
        }

        /// <summary>
        /// Animates from the slider's current value to currentValue. The number text jumps to the
        /// new value at once while the slider catches up.
        /// </summary>
        public void UpdateBar(int currentValue)
        {
            // Forces any running sequence to its end with its callbacks fired. Its sound then
            // stops and its reveals finish before the new sequence reuses the same objects.
            barAnimation?.Complete(true);

            barAnimation = DOTween.Sequence().PrependCallback(() =>

            {
                // The sound starts at time zero together with the joined slider tween, whose
                // target is clamped to the slider maximum. The appended callback stops the sound
                // once the fill ends, and SetLink ties the sequence's life to this object.
                BarSound.Play();
            }).Join(progressionSlider
                    .DOValue(Math.Min(currentValue, progressionSlider.maxValue), 
                        BarAnimationDuration(progressionSlider.value, currentValue, star3Threshold))).AppendCallback(() =>
            {
                
                BarSound.Stop();
            }).SetLink(this.gameObject).OnKill(() =>
            {
                barAnimation = null;
            });
            
            currentValueText.text = currentValueTextShadow.text = currentValue.ToString();

            // Each local keeps the flag's old value before the field takes the new one. A star is
            // therefore revealed only on the call that first crosses its threshold, and a lower
            // value clears the flag without any animation.
            var star1Achieved = this.star1Achieved;
            this.star1Achieved = currentValue >= star1Threshold;
            var star2Achieved = this.star2Achieved;
            this.star2Achieved = currentValue >= star2Threshold;
            var star3Achieved = this.star3Achieved;
            this.star3Achieved = maxZero || currentValue >= star3Threshold;
            if (this.star1Achieved && !star1Achieved)
            {
                // The star starts at zero scale and zero alpha right away, so it can grow and fade
                // in when its reveal begins.
                starThresholds[0].achievedStarRect.localScale = Vector3.zero;
                starThresholds[0].achievedStarGroup.alpha = 0;
                // The callback is appended after everything queued so far, and the Joins that
                // follow start with it. This reveal therefore begins only after the slider fill
                // and any earlier reveal. The closing callback waits for the longest joined tween,
                // 0.5 seconds here.
                barAnimation.AppendCallback(() =>
                {
                    RuntimeManager.PlayOneShot(starThresholds[0].starAchievedSound);
                    starThresholds[0].thresholdParticles.Play();
                    starThresholds[0].achievedStar.SetActive(true);
                }).Join(starThresholds[0].thresholdBackground.DOColor(achievedBackgroundColor,
                    SingleStarAnimationDuration)).Join(
                    starThresholds[0].thresholdLine.DOColor(achievedBackgroundColor, SingleStarAnimationDuration))
                    .Join(starThresholds[0].thresholdValue.DOColor(achievedTextColor,
                        SingleStarAnimationDuration)).Join(
                        starThresholds[0].achievedStarGroup.DOFade(1, 0.3f).SetEase(Ease.InSine))
                    .Join(starThresholds[0].achievedStarRect.DOScale(Vector3.one, SingleStarAnimationDuration)
                        .SetEase(Ease.OutBounce, 2)).AppendCallback(() =>
                    {
                        starThresholds[0].nonAchievedStar.SetActive(false);
                        starThresholds[0].starParticles.Play();
                        starThresholds[0].completedParticles.Play();
                    });
            }

            if (this.star2Achieved && !star2Achieved)
            {
                starThresholds[1].achievedStarRect.localScale = Vector3.zero;
                starThresholds[1].achievedStarGroup.alpha = 0;
                barAnimation.AppendCallback(() =>
                {
                    RuntimeManager.PlayOneShot(starThresholds[1].starAchievedSound);
                    starThresholds[1].thresholdParticles.Play();
                    starThresholds[1].achievedStar.SetActive(true);
                }).Join(starThresholds[1].thresholdBackground.DOColor(achievedBackgroundColor,
                    SingleStarAnimationDuration)).Join(
                    starThresholds[1].thresholdLine.DOColor(achievedBackgroundColor, SingleStarAnimationDuration))
                    .Join(starThresholds[1].thresholdValue.DOColor(achievedTextColor,
                        SingleStarAnimationDuration)).Join(
                        starThresholds[1].achievedStarGroup.DOFade(1, 0.3f).SetEase(Ease.InSine))
                    .Join(starThresholds[1].achievedStarRect.DOScale(Vector3.one, SingleStarAnimationDuration)
                        .SetEase(Ease.OutBounce, 2)).AppendCallback(() =>
                    {
                        starThresholds[1].nonAchievedStar.SetActive(false);
                        starThresholds[1].starParticles.Play();
                        // Reaching the second star replays the first star's completed particles as
                        // well, and the third star replays all three.
                        starThresholds[0].completedParticles.Play();
                        starThresholds[1].completedParticles.Play();
                    });
            }

            if (this.star3Achieved && !star3Achieved)
            {
                starThresholds[2].achievedStarRect.localScale = Vector3.zero;
                starThresholds[2].achievedStarGroup.alpha = 0;
                barAnimation.AppendCallback(() =>
                {
                    RuntimeManager.PlayOneShot(starThresholds[2].starAchievedSound);
                    starThresholds[2].thresholdParticles.Play();
                    starThresholds[2].achievedStar.SetActive(true);
                }).Join(starThresholds[2].thresholdBackground.DOColor(achievedBackgroundColor,
                    SingleStarAnimationDuration)).Join(
                    starThresholds[2].thresholdLine.DOColor(achievedBackgroundColor, SingleStarAnimationDuration))
                    .Join(starThresholds[2].thresholdValue.DOColor(achievedTextColor,
                        SingleStarAnimationDuration)).Join(
                        starThresholds[2].achievedStarGroup.DOFade(1, 0.3f).SetEase(Ease.InSine))
                    .Join(starThresholds[2].achievedStarRect.DOScale(Vector3.one, SingleStarAnimationDuration)
                        .SetEase(Ease.OutBounce, 2)).AppendCallback(() =>
                    {
                        starThresholds[2].nonAchievedStar.SetActive(false);
                        starThresholds[2].starParticles.Play();
                        starThresholds[0].completedParticles.Play();
                        starThresholds[1].completedParticles.Play();
                        starThresholds[2].completedParticles.Play();
                        // Matches the rule in SetStarState that the handle canvas is off once the
                        // third star is achieved.
                        progressionSliderHandleCanvas.enabled = false;
                    });
            }

            // In the closing part, the handle fades out if the third star is reached, and then
            // each star pulses to 1.3 in turn, the first one after a 0.4 second delay. Flash with
            // an even count of 2 ends on the start value, so each scale returns to where it began.
            barAnimation.AppendCallback(() =>
                {
                    // Reads the field when the callback runs, and by then the field holds the new
                    // value.
                    if (this.star3Achieved)
                    {
                        progressionSliderHandleGroup.DOFade(0, 1).Play();
                    }
                }).Join(starThresholds[0].achievedStarRect.DOScale(1.3f, SingleStarAnimationDuration)
                    .SetEase(Ease.Flash, 2f, 0f)
                    .SetDelay(0.4f))
                .Append(starThresholds[1].achievedStarRect.DOScale(1.3f, SingleStarAnimationDuration)
                    .SetEase(Ease.Flash, 2f, 0f))
                .Append(starThresholds[2].achievedStarRect.DOScale(1.3f, SingleStarAnimationDuration)
                    .SetEase(Ease.Flash, 2f, 0f));
            barAnimation.Play();
        }

        /// <summary>
        /// Rebuilds the bar at the slider's current value, truncated to int. It passes 0 as the
        /// third threshold when maxZero is set, so Initialize applies the substitution again.
        /// </summary>
        private void OnSettingsChanged()
        {
            barAnimation?.Complete(true);
            Initialize((int)progressionSlider.value, (int)progressionSlider.value, star1Threshold, star2Threshold,
                maxZero ? 0 : star3Threshold, true);
        }
    }
}
