/*
 * Draws and animates a slider of happy passengers against the total number of transport demands.
 * It has one marker at the controller's diamond threshold and a second marker at the total.
 * Initialize lays out both markers and snaps every visual to the previous value. UpdateBar then
 * builds one DOTween sequence that slides the bar to the new value and appends the diamond reveal,
 * the full-bar highlight and a closing pulse. The sequence is kept in barAnimation so that a later
 * update or a settings change can complete it before anything is rebuilt. The threshold and the
 * total are read from the shared context each time they are used.
 */
using DG.Tweening;
using FMODUnity;
using Game.Context;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Game.TransportDemand
{
    public class HappyPassengerProgressionBar : MonoBehaviour
    {
        /// <summary>
        /// Length of the color, scale and pulse steps in the diamond and full-bar animations; the
        /// diamond's fade-in uses its own 0.3 seconds.
        /// </summary>
        public float DiamondAnimationDuration { get; private set; } = 0.5f;

        [Header("Current value")]
        [SerializeField] private Slider progressionSliderHappy;
        [SerializeField] private Canvas progressionSliderHandleCanvas;
        [SerializeField] private CanvasGroup progressionSliderHandleGroup;
        [SerializeField] private RectTransform progressionSliderRect;
        [SerializeField] private TextMeshProUGUI currentValueText;
        [SerializeField] private TextMeshProUGUI currentValueTextShadow;
        [SerializeField] private TransportDemandStatusIcon currentValueStatusIcon;
        [SerializeField] private TransportDemandStatusIcon happyStatusIcon;

        [Header("Diamond reward")]
        [SerializeField] private GameObject nonAchievedDiamond;
        [SerializeField] private GameObject achievedDiamond;
        [SerializeField] private RectTransform achievedDiamondRect;
        [SerializeField] private CanvasGroup achievedDiamondGroup;
        [SerializeField] private ParticleSystem diamondParticles;
        [SerializeField] private ParticleSystem completedParticles;
        [SerializeField] private EventReference diamondAchievedSound;

        [Header("Stars")]
        [SerializeField] private DemandProgressionState happyDemands;
        [SerializeField] private DemandProgressionState totalDemands;
        
        [Header("Sounds")]
        [SerializeField] private StudioEventEmitter BarSound;

        private int diamondThreshold => Ctx.Deps.TransportDemandsController.DiamondThreshold;
        private int totalNumberOfDemands => Ctx.Deps.TransportDemandsController.TotalNumberOfDemands;



        /// <summary>
        /// Running sequence, or null once DOTween kills it through the OnKill callback set in
        /// UpdateBar.
        /// </summary>
        private Sequence barAnimation;

        /// <summary>
        /// Stored only so OnSettingsChanged can pass it back into Initialize.
        /// </summary>
        private int happyAmount;

        /// <summary>
        /// Whether the threshold was reached at the last Initialize or UpdateBar; UpdateBar
        /// compares the new value against it, so the reveal plays only when a value crosses the
        /// threshold upward.
        /// </summary>
        private bool diamondAchieved = false;
        
        private Color notAchievedTextColor;
        private Color achievedTextColor;
        private Color notAchievedBackgroundColor;
        private Color achievedBackgroundColor;

        /// <summary>
        /// Seconds to slide across the whole bar; shorter moves get a proportional share, see
        /// BarAnimationDuration.
        /// </summary>
        private const float sliderAnimationMaxDuration = 4f;

        private void Awake()
        {
            SetColors();

            Ctx.Deps.EventManager.SettingsChanged += OnSettingsChanged;

            // Both icons are set to the fulfilled state here and nowhere else in this class.
            happyStatusIcon.SetStatus(TransportDemandStatus.Fulfilled);
            currentValueStatusIcon.SetStatus(TransportDemandStatus.Fulfilled);
        }

        /// <summary>
        /// Colors come from the shared palette and are read again on every Initialize, including
        /// the one OnSettingsChanged triggers.
        /// </summary>
        private void SetColors(){
            notAchievedTextColor = Ctx.Deps.Colors.SurfaceContentColor;
            achievedTextColor = Ctx.Deps.Colors.SurfaceMetalColor;

            notAchievedBackgroundColor = Ctx.Deps.Colors.ContentDisabledColor;
            achievedBackgroundColor = Ctx.Deps.Colors.ContentHighlightColor;
        }

        private void OnDestroy()
        {
            // Unsubscribing keeps the shared event manager from calling into a destroyed bar.
            Ctx.Deps.EventManager.SettingsChanged -= OnSettingsChanged;

            barAnimation?.Kill();
        }


        /// <summary>
        /// Snaps the bar to previousValue with no animation and then, if animateToCurrentState is
        /// set, animates it to currentValue; each visual it touches is assigned outright, so it can
        /// be called again to reset the bar.
        /// </summary>
        public void Initialize(int previousValue, int currentValue, int happyAmount, bool animateToCurrentState)
        {
            SetColors();
            this.happyAmount = happyAmount;

            float sliderWidth = progressionSliderHappy.transform.GetComponent<RectTransform>().rect.width;
            
            happyDemands.thresholdValueShadow.text = happyDemands.thresholdValue.text = diamondThreshold.ToString();
            // Places the diamond marker at the threshold's share of the slider width, shifted by
            // the slider's own x. Example: width 400, 20 demands and threshold 15 give 15 * 20 =
            // 300 plus that x.
            float thresholdXPosition = diamondThreshold * (sliderWidth / totalNumberOfDemands) + progressionSliderRect.anchoredPosition.x;
            happyDemands.thresholdRect.anchoredPosition = new Vector2(thresholdXPosition, happyDemands.thresholdRect.anchoredPosition.y);

            progressionSliderHappy.maxValue = totalNumberOfDemands;
            // Lets the handle's canvas use its own sorting order instead of inheriting its
            // parent's.
            progressionSliderHandleCanvas.overrideSorting = true;

            totalDemands.thresholdValueShadow.text = totalDemands.thresholdValue.text = totalNumberOfDemands.ToString();

            progressionSliderHappy.value = previousValue;
            currentValueTextShadow.text = currentValueText.text = previousValue.ToString();
            // Judged from previousValue, so a diamond already earned shows at once while a newly
            // earned one is left for UpdateBar to reveal.
            bool currentValueAchieved = previousValue >= diamondThreshold;

            progressionSliderHandleGroup.alpha = 1;
            happyDemands.thresholdBackground.color = happyDemands.lineBottom.color = currentValueAchieved ? achievedBackgroundColor : notAchievedBackgroundColor;
            happyDemands.thresholdValue.color = currentValueAchieved ? achievedTextColor : notAchievedTextColor;

            nonAchievedDiamond.SetActiveWithCheck(!currentValueAchieved);
            achievedDiamond.SetActiveWithCheck(currentValueAchieved);
            // The achieved diamond is reset to full scale and is visible only when already earned.
            achievedDiamondGroup.alpha = currentValueAchieved ? 1 : 0;
            achievedDiamondRect.localScale = Vector3.one;
            diamondAchieved = currentValueAchieved;

            if (currentValueAchieved)
            {
                completedParticles.Play();
            }


            if(animateToCurrentState)
                UpdateBar(currentValue);
        }

        /// <summary>
        /// Scales the maximum duration by the fraction of the bar to travel, with the target capped
        /// at maxValue. Example: from 5 to 15 of 20 gives 4 * 10 / 20 = 2 seconds; a target of 30
        /// is capped to 20, giving 3 seconds. A maxValue of 0 returns the full 4 seconds.
        /// </summary>
        public float BarAnimationDuration(float originalValue, int currentValue, int maxValue)
        {
            return maxValue == 0 ? sliderAnimationMaxDuration :  sliderAnimationMaxDuration * System.Math.Abs((System.Math.Min(currentValue, maxValue) - originalValue)) / (float)maxValue;
        }

        public void UpdateBar(int currentValue)
        {
            // Finishing the previous sequence with callbacks runs its pending steps, including the
            // sound stop, before the new one replaces it.
            barAnimation?.Complete(true);

            //prebuild tween - stops sound if kill with complete is called
            barAnimation = DOTween.Sequence()
                .PrependCallback(() => BarSound.Play())
                .Join(progressionSliderHappy.DOValue(Mathf.Min(currentValue, progressionSliderHappy.maxValue), BarAnimationDuration(progressionSliderHappy.value, currentValue, totalNumberOfDemands)))
                .AppendCallback(() => BarSound.Stop())
                .OnKill(() => barAnimation = null);

            // Both labels jump to the new value at once; only the slider is tweened.
            currentValueText.text = currentValueTextShadow.text = currentValue.ToString();

            // The old flag is saved before it is overwritten, because the reveal test below needs
            // both values.
            bool currentValueAchieved = diamondAchieved;
            diamondAchieved = currentValue >= diamondThreshold;

            if (diamondAchieved && !currentValueAchieved)
            {
                // Hides the achieved diamond first, so the appended fade and bounce grow it from
                // nothing.
                achievedDiamondRect.localScale = Vector3.zero;
                achievedDiamondGroup.alpha = 0;
                barAnimation
                    .AppendCallback(() => {
                        RuntimeManager.PlayOneShot(diamondAchievedSound);
                        happyDemands.thresholdParticles.Play();
                        achievedDiamond.SetActive(true);
                    })
                    .Join(happyDemands.thresholdBackground.DOColor(achievedBackgroundColor, DiamondAnimationDuration))
                    .Join(happyDemands.lineBottom.DOColor(achievedBackgroundColor, DiamondAnimationDuration))
                    .Join(happyDemands.thresholdValue.DOColor(achievedTextColor, DiamondAnimationDuration))
                    .Join(achievedDiamondGroup.DOFade(1, 0.3f).SetEase(Ease.InSine))
                    .Join(achievedDiamondRect.DOScale(Vector3.one, DiamondAnimationDuration).SetEase(Ease.OutBounce, 2))
                    .AppendCallback(() => {
                        nonAchievedDiamond.SetActive(false);
                        diamondParticles.Play();
                        completedParticles.Play();
                    });
            }

            // The full-bar highlight runs only when the value equals the total exactly.
            if(currentValue == totalNumberOfDemands)
            {
                barAnimation
                    .AppendCallback(() => {
                        totalDemands.thresholdParticles.Play();
                    })
                    .Join(totalDemands.thresholdBackground.DOColor(achievedBackgroundColor, DiamondAnimationDuration))
                    .Join(totalDemands.lineBottom.DOColor(achievedBackgroundColor, DiamondAnimationDuration))
                    .Join(totalDemands.thresholdValue.DOColor(achievedTextColor, DiamondAnimationDuration))
                    .Join(achievedDiamondGroup.DOFade(1, 0.3f).SetEase(Ease.InSine))
                    .Join(achievedDiamondRect.DOScale(Vector3.one, DiamondAnimationDuration).SetEase(Ease.OutBounce, 2));
            }

            // Closing step for every update: a full bar fades its handle out over one second, in a
            // tween of its own outside the sequence, and the diamond pulses to 1.3 scale after 0.4
            // seconds.
            barAnimation
                .AppendCallback(() => {
                    if(currentValue == totalNumberOfDemands)
                        progressionSliderHandleGroup.DOFade(0, 1).Play();
                })
                .Join(
                    achievedDiamondRect.DOScale(1.3f, DiamondAnimationDuration)
                        .SetEase(Ease.Flash, 2, 0)
                        .SetDelay(0.4f)
                );

            barAnimation.Play();
            
        }

        /// <summary>
        /// Rebuilds the bar at the slider's current value, truncated to an int, so colors and
        /// positions are applied again; since previous and current are equal, UpdateBar moves
        /// nothing and plays no diamond reveal.
        /// </summary>
        private void OnSettingsChanged()
        {
            barAnimation?.Complete(true);
            Initialize((int)progressionSliderHappy.value, (int)progressionSliderHappy.value, happyAmount, true);
        }

        [System.Serializable]
        private struct DemandProgressionState
        {
            public GameObject content;
            public TextMeshProUGUI thresholdValue;
            public TextMeshProUGUI thresholdValueShadow;
            public RectTransform thresholdRect;
            public Image thresholdBackground;
            public Image lineBottom;
            public ParticleSystem thresholdParticles;
        }
    }
}
