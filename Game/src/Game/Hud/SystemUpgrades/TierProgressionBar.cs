/*
 * Drives a horizontal progress bar that shows how far one research type has advanced toward its
 * tier maximum, with reward markers and tier 2 and tier 3 threshold markers placed along it.
 * Initialize rebuilds the whole bar and sets colors instantly; it runs on the subscribed events
 * and when a level starts. UpdateProgressionBar animates the slider to the new value and then
 * fades colors only for thresholds whose reached state flipped. The tier2Reached, tier3Reached and
 * maxGoalsReached flags carry state between these calls, so UpdateProgressionBar relies on
 * Initialize or an earlier update having set them.
 */
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Game.Context;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Utils;
using static Game.Context.Ctx;
using static Game.ResearchController;

namespace Game.Hud.SystemUpgrades
{
    public class TierProgressionBar : MonoBehaviour
    {
        /// <summary>
        /// Chooses which research type's maximum, progress, rewards, tier configuration and color
        /// this bar reads.
        /// </summary>
        [SerializeField] private ResearchController.ResearchType shownResearchType;

        [SerializeField] private Slider progressionSlider;
        [SerializeField] private Image progressionFillArea;
        [SerializeField] private Image progressionSliderHandle;
        [SerializeField] private Canvas progressionSliderHandleCanvas;
        /// <summary>
        /// The text and its shadow copy always get the same string, so both must be set together.
        /// </summary>
        [SerializeField] private TextMeshProUGUI activeTrainsText, activeTrainsTextShadow;
        [SerializeField] private Tooltip experienceCycleReportTooltip;

        [Header("Tier 1 (start)")]
        [SerializeField] private TextMeshProUGUI trainIcon;
        [SerializeField] private Image t1ThresholdBackground;
        [SerializeField] private TextMeshProUGUI t1ThresholdAmount;
        [SerializeField] private Tooltip cycleTooltip;

        [Header("Throughput Rewards")]
        [SerializeField] private ThroughputReward throughputRewardPrefab;
        /// <summary>
        /// Initialize destroys every child of this holder, so it should hold only generated reward
        /// markers.
        /// </summary>
        [SerializeField] private RectTransform troughputRewardsHolder;

        [Header("Tier 2 Threshold item")]
        [SerializeField] private RectTransform t2ThresholdItem;
        [SerializeField] private Image t2ThresholdBackground;
        [SerializeField] private TextMeshProUGUI t2ThresholdAmount, t2ThresholdAmountShadow;
        [SerializeField] private Image t2ThresholdLine;
        [SerializeField] private Image t2UpgradeGoalBackground;
        [SerializeField] private TextMeshProUGUI t2UpgradeGoalTierNumber;

        [Header("Tier 3 Threshold item")]
        [SerializeField] private RectTransform t3ThresholdItem;
        [SerializeField] private Image t3ThresholdBackground;
        [SerializeField] private TextMeshProUGUI t3ThresholdAmount, t3ThresholdAmountShadow;
        [SerializeField] private Image t3ThresholdLine;
        [SerializeField] private Image t3UpgradeGoalBackground;
        [SerializeField] private TextMeshProUGUI t3UpgradeGoalTierNumber;

        /// <summary>
        /// Last known reached states, compared in UpdateProgressionBar to pick which color
        /// transitions to animate.
        /// </summary>
        private bool tier2Reached, tier3Reached;
        private bool maxGoalsReached;
        /// <summary>
        /// Mirrors the reward markers spawned under the holder, so UpdateProgressionBar can refresh
        /// each one's status.
        /// </summary>
        private List<ThroughputReward> shownThroughputRewards = new();
        private Sequence progressionBarAnimation;
        private Color shownResearchTypeColor;

        /// <summary>
        /// Looked up on every access and null when the controller's dictionary has no entry for the
        /// shown type, in which case threshold markers are not placed or recolored.
        /// </summary>
        private SystemUpgradeTierConfiguration? tiersConfiguration
        {
            get
            {
                if (!Deps.ResearchController.UpgradeTiersConfigurations.ContainsKey(shownResearchType))
                {
                    return null;
                }
                return Deps.ResearchController.UpgradeTiersConfigurations[shownResearchType];
            }
        }

        /// <summary>
        /// Subscribes Initialize directly to three events, while LevelStarted goes through
        /// OnLevelStarted to match the params signature; OnDestroy removes the same four handlers.
        /// </summary>
        private void Awake()
        {
            Deps.EventManager.StartingResearchStateChanged += Initialize;

            Deps.EventManager.GameModeChanged += Initialize;
            Deps.EventManager.SettingsChanged += Initialize;

            Deps.EventManager.StartListening(Deps.EventManager.LevelStarted, OnLevelStarted);

            // Cached once, so a color change for the research type shows only on objects created
            // afterwards.
            shownResearchTypeColor = Deps.ResearchController.GetResearchTypeColor(shownResearchType);

            progressionSliderHandleCanvas.overrideSorting = false;
        }

        private void OnDestroy()
        {
            Deps.EventManager.StartingResearchStateChanged -= Initialize;

            Deps.EventManager.GameModeChanged -= Initialize;
            Deps.EventManager.SettingsChanged -= Initialize;

            Deps.EventManager.StopListening(Deps.EventManager.LevelStarted, OnLevelStarted);

            // Kills any running sequence so its tweens stop touching UI objects being destroyed.
            progressionBarAnimation?.Kill();
        }

        private void OnLevelStarted(params object[] arg0)
        {
            Initialize();
        }

        public void Initialize()
        {
            // A maximum of 0 is replaced by 1 to avoid dividing by zero in the marker positions;
            // overrideZeroValue then counts the bar as full and pins every marker to the right
            // end.
            int maxAmount = Deps.ResearchController.GetTierMaximum(shownResearchType);
            bool overrideZeroValue = false;
            if (maxAmount == 0)
            {
                maxAmount = 1;
                overrideZeroValue = true;
            }

            int currentAmount = Deps.ResearchController.GetCurrentTierProgress(shownResearchType);

            // Must be set before InstantlySetTier2Status and InstantlySetTier3Status run, since
            // they read it to choose between the highlight color and the research color.
            maxGoalsReached = overrideZeroValue || currentAmount >= maxAmount;

            trainIcon.color = shownResearchTypeColor;

            if (maxGoalsReached)
            {
                progressionFillArea.color = t1ThresholdBackground.color = Deps.Colors.HighlightedColor;
                progressionSliderHandle.color = Deps.Colors.ContentPressedColor;
            }
            else
            {
                progressionFillArea.color = t1ThresholdBackground.color = shownResearchTypeColor;
                progressionSliderHandle.color = Deps.Colors.ContentDefaultColor;
            }

            // Markers from the previous call are removed before new ones are spawned, so repeated
            // initialization does not stack duplicates.
            ObjectUtils.DestroyChildren(troughputRewardsHolder);
            shownThroughputRewards.Clear();

            // Keeps rewards for this type that give exactly one of points or a star; a reward with
            // both or neither set is skipped.
            var possibleRewards = Deps.ResearchController.ThroughputRewards.Where(reward => reward.RequiredThroughputType == shownResearchType &&
                                ((reward.RewardedPointsAmount != null && reward.RewardedStarType == null) || (reward.RewardedPointsAmount == null && reward.RewardedStarType != null)));

            var progressionSliderWidth = ((RectTransform)progressionSlider.transform).rect.width;

            foreach (var reward in possibleRewards)
            {
                var newReward = Instantiate(throughputRewardPrefab, troughputRewardsHolder);
                newReward.SetReward(reward, experienceCycleReportTooltip);
                // Places the marker proportionally along the slider; e.g. width 600, maximum 30
                // and a requirement of 10 gives 10 * (600 / 30) = 200.
                var posX = overrideZeroValue ? progressionSliderWidth : reward.RequiredThroughput * (progressionSliderWidth / maxAmount);
                newReward.RectTransform.anchoredPosition = new Vector2(posX, 0);
                shownThroughputRewards.Add(newReward);
            }

            progressionSlider.maxValue = maxAmount;
            progressionSlider.value = currentAmount;

            // The counter is set to the final value at once, with no count-up animation.
            activeTrainsText.text = activeTrainsTextShadow.text = currentAmount.ToString();

            // When no configuration exists, the threshold markers keep their previous positions,
            // texts and colors, and the tier flags keep their previous values.
            if (tiersConfiguration != null)
            {
                //Setting up the Tier2 UnlockThreshold location 

                float t2UnlockThresholdXPos = (overrideZeroValue ? progressionSliderWidth : tiersConfiguration.Value.Tier2UnlockThreshold * (progressionSliderWidth / maxAmount)) + 200;
                // Uses the same proportional position as rewards plus a fixed 200-unit offset;
                // with width 600, maximum 30 and threshold 20 the x is 400 + 200 = 600. The y
                // position is kept.
                t2ThresholdItem.anchoredPosition = new Vector2(t2UnlockThresholdXPos, t2ThresholdItem.anchoredPosition.y);
                t2ThresholdAmount.text = t2ThresholdAmountShadow.text = tiersConfiguration.Value.Tier2UnlockThreshold.ToString();

                float t3UnlockThresholdXPos = (overrideZeroValue ? progressionSliderWidth : tiersConfiguration.Value.Tier3UnlockThreshold * (progressionSliderWidth / maxAmount)) + 200;
                t3ThresholdItem.anchoredPosition = new Vector2(t3UnlockThresholdXPos, t3ThresholdItem.anchoredPosition.y);
                t3ThresholdAmount.text = t3ThresholdAmountShadow.text = tiersConfiguration.Value.Tier3UnlockThreshold.ToString();

                //Manage Thresholds colors

                InstantlySetTier2Status(currentAmount >= tiersConfiguration.Value.Tier2UnlockThreshold);
                // Sets colors without animation, so opening or resetting the bar shows the end
                // state at once.
                InstantlySetTier3Status(currentAmount >= tiersConfiguration.Value.Tier3UnlockThreshold);
            }

        }

        /// <summary>
        /// A reached threshold takes the highlight color when all goals are met and the research
        /// color otherwise; an unreached one takes disabled and surface colors. The flag is stored
        /// so the next update can detect a change.
        /// </summary>
        private void InstantlySetTier2Status(bool reached)
        {
            if (reached)
            {
                t2ThresholdBackground.color = t2ThresholdLine.color = maxGoalsReached ? Deps.Colors.HighlightedColor : shownResearchTypeColor;
                t2ThresholdAmount.color = Deps.Colors.ContentDisabledColor;

                t2UpgradeGoalBackground.color = Deps.Colors.ContentDefaultColor;
                t2UpgradeGoalTierNumber.color = Deps.Colors.ContentPanelSolidColor;
            }
            else
            {

                t2ThresholdBackground.color = t2ThresholdLine.color = t2UpgradeGoalBackground.color = Deps.Colors.ContentDisabledColor;
                t2UpgradeGoalTierNumber.color = t2ThresholdAmount.color = Deps.Colors.SurfaceContentColor;
            }

            tier2Reached = reached;
        }

        /// <summary>
        /// Same coloring rules as the tier 2 version, applied to the tier 3 marker.
        /// </summary>
        private void InstantlySetTier3Status(bool reached)
        {
            if (reached)
            {
                t3ThresholdBackground.color = t3ThresholdLine.color = maxGoalsReached ? Deps.Colors.HighlightedColor : shownResearchTypeColor;
                t3ThresholdAmount.color = Deps.Colors.ContentDisabledColor;

                t3UpgradeGoalBackground.color = Deps.Colors.ContentDefaultColor;
                t3UpgradeGoalTierNumber.color = Deps.Colors.ContentPanelSolidColor;
            }
            else
            {
                t3ThresholdBackground.color = t3ThresholdLine.color = t3UpgradeGoalBackground.color = Deps.Colors.ContentDisabledColor;
                t3UpgradeGoalTierNumber.color = t3ThresholdAmount.color = Deps.Colors.SurfaceContentColor;

            }

            tier3Reached = reached;
        }

        public void UpdateProgressionBar()
        {
            // Each spawned reward marker refreshes its own status before the bar animates.
            shownThroughputRewards.ForEach(reward => reward.UpdateRewardStatus());

            // Fills the cycle tooltip with the cycle length in whole minutes and the formatted
            // start and end times of the current cycle.
            cycleTooltip.LocalizationParameters = new object[3]{
                (int)Deps.GameControllers.TimeController.CyclePeriod.TotalMinutes,
                StringUtils.TimeHHMM(Deps.GameControllers.TimeController.CurrentCycleStart),
                StringUtils.TimeHHMM(Deps.GameControllers.TimeController.CurrentCycleStart + Deps.GameControllers.TimeController.CyclePeriod) };

            // Same zero-maximum handling as Initialize; a maximum of 0 counts as all goals met.
            int maxAmount = Deps.ResearchController.GetTierMaximum(shownResearchType);
            bool overrideZeroValue = false;
            if (maxAmount == 0)
            {
                maxAmount = 1;
                overrideZeroValue = true;
            }

            int currentAmount = Deps.ResearchController.GetCurrentTierProgress(shownResearchType);

            // Jumps any running sequence to its end values, so tween targets and colors settle
            // before the new one is built.
            progressionBarAnimation?.Complete(); // Needed in case the animation is still ongoing

            // The slider tween is joined at time 0 and lasts 2 seconds; each color group below is
            // appended, so it starts only after everything already in the sequence finishes.
            progressionBarAnimation = DOTween.Sequence()
                .Join(progressionSlider.DOValue(currentAmount, 2f))
                .OnKill(() =>
                {
                    // Clearing the field lets the null-conditional calls skip a sequence that has
                    // already been killed.
                    progressionBarAnimation = null;
                });

            activeTrainsText.text = activeTrainsTextShadow.text = currentAmount.ToString(); //Do not use DOText, it does not work with dynamic localization strings

            // Previous flags are captured before the flags are overwritten, so only the
            // transitions are detected.
            bool previousTier2Reached = tier2Reached;
            bool previousTier3Reached = tier3Reached;
            bool previousMaxGoalsReached = maxGoalsReached;

            // With no tier configuration both flags become false, which fades out markers that
            // were previously shown as reached.
            tier2Reached = tiersConfiguration != null && currentAmount >= tiersConfiguration.Value.Tier2UnlockThreshold;
            tier3Reached = tiersConfiguration != null && currentAmount >= tiersConfiguration.Value.Tier3UnlockThreshold;
            maxGoalsReached = overrideZeroValue || currentAmount >= maxAmount;

            // Fades tier 2 to the research color after the slider tween ends; if the max-goals
            // group also runs, it is appended later and changes these pieces to the highlight
            // color.
            if (tier2Reached && !previousTier2Reached)
            {
                progressionBarAnimation
                    .Append(t2ThresholdBackground.DOColor(shownResearchTypeColor, .5f))
                    .Join(t2ThresholdLine.DOColor(shownResearchTypeColor, .5f))
                    .Join(t2ThresholdAmount.DOColor(Deps.Colors.ContentDisabledColor, .5f))

                    .Join(t2UpgradeGoalBackground.DOColor(Deps.Colors.ContentDefaultColor, .5f))
                    .Join(t2UpgradeGoalTierNumber.DOColor(Deps.Colors.ContentPanelSolidColor, .5f));
            }
            else if (!tier2Reached && previousTier2Reached)
            {
                // Reverts tier 2 to disabled colors when progress drops back below its threshold.
                progressionBarAnimation
                    .Append(t2ThresholdBackground.DOColor(Deps.Colors.ContentDisabledColor, .5f))
                    .Join(t2ThresholdLine.DOColor(Deps.Colors.ContentDisabledColor, .5f))

                    .Join(t2UpgradeGoalBackground.DOColor(Deps.Colors.ContentDisabledColor, .5f))
                    .Join(t2UpgradeGoalTierNumber.DOColor(Deps.Colors.SurfaceContentColor, .5f))
                    .Join(t2ThresholdAmount.DOColor(Deps.Colors.SurfaceContentColor, .5f));
            }

            // Tier 3 transitions are appended after any tier 2 group, so on a large jump the two
            // fades run one after the other.
            if (tier3Reached && !previousTier3Reached)
            {
                progressionBarAnimation
                    .Append(t3ThresholdBackground.DOColor(shownResearchTypeColor, .5f))
                    .Join(t3ThresholdLine.DOColor(shownResearchTypeColor, .5f))
                    .Join(t3ThresholdAmount.DOColor(Deps.Colors.ContentDisabledColor, .5f))

                    .Join(t3UpgradeGoalBackground.DOColor(Deps.Colors.ContentDefaultColor, .5f))
                    .Join(t3UpgradeGoalTierNumber.DOColor(Deps.Colors.ContentPanelSolidColor, .5f));
            }
            else if (!tier3Reached && previousTier3Reached)
            {
                progressionBarAnimation
                    .Append(t3ThresholdBackground.DOColor(Deps.Colors.ContentDisabledColor, .5f))
                    .Join(t3ThresholdLine.DOColor(Deps.Colors.ContentDisabledColor, .5f))
                    .Join(t3UpgradeGoalBackground.DOColor(Deps.Colors.ContentDisabledColor, .5f))
                    .Join(t3UpgradeGoalTierNumber.DOColor(Deps.Colors.SurfaceContentColor, .5f))
                    .Join(t3ThresholdAmount.DOColor(Deps.Colors.SurfaceContentColor, .5f));
            }

            // On first reaching the maximum, the fill, handle and all three threshold markers fade
            // to the highlight color last, overriding the tier fades appended before.
            if (maxGoalsReached && !previousMaxGoalsReached)
            {
                progressionBarAnimation
                    .Append(progressionFillArea.DOColor(Deps.Colors.HighlightedColor, .5f))
                    .Join(progressionSliderHandle.DOColor(Deps.Colors.ContentPressedColor, .5f))

                    .Join(t2ThresholdBackground.DOColor(Deps.Colors.HighlightedColor, .5f))
                    .Join(t2ThresholdLine.DOColor(Deps.Colors.HighlightedColor, .5f))

                    .Join(t3ThresholdBackground.DOColor(Deps.Colors.HighlightedColor, .5f))
                    .Join(t3ThresholdLine.DOColor(Deps.Colors.HighlightedColor, .5f))

                    .Join(t1ThresholdBackground.DOColor(Deps.Colors.HighlightedColor, .5f));
            }
            else if (!maxGoalsReached && previousMaxGoalsReached)
            {
                // On losing the maximum, each threshold returns to the research color or the
                // disabled color based on its newly computed reached flag.
                progressionBarAnimation
                    .Append(progressionFillArea.DOColor(shownResearchTypeColor, .5f))
                    .Join(progressionSliderHandle.DOColor(Deps.Colors.ContentDefaultColor, .5f))

                    .Join(t2ThresholdBackground.DOColor(tier2Reached ? shownResearchTypeColor : Deps.Colors.ContentDisabledColor, .5f))
                    .Join(t2ThresholdLine.DOColor(tier2Reached ? shownResearchTypeColor : Deps.Colors.ContentDisabledColor, .5f))

                    .Join(t3ThresholdBackground.DOColor(tier3Reached ? shownResearchTypeColor : Deps.Colors.ContentDisabledColor, .5f))
                    .Join(t3ThresholdLine.DOColor(tier3Reached ? shownResearchTypeColor : Deps.Colors.ContentDisabledColor, .5f))

                    .Join(t1ThresholdBackground.DOColor(shownResearchTypeColor, .5f));
            }

            // Starts the sequence once all groups are appended.
            progressionBarAnimation.Play();
        }

    }
}
