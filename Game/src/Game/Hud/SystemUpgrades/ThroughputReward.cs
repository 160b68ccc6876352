/*
 * Shows one throughput threshold marker in the system upgrades HUD: the required amount plus
 * either a colored point reward or a star reward. SetReward paints the marker from a
 * ResearchController.ThroughputReward and records what it drew. UpdateRewardStatus later compares
 * the reward's Granted flag and tier progress against that record and tweens the colors with
 * DOTween. Hovering disables a tooltip supplied by the caller and re-enables it on exit. SetReward
 * has to run before UpdateRewardStatus or any pointer event, since both read the stored reward and
 * tooltip.
 */
using DG.Tweening;
using Game.Context;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Game.Hud.SystemUpgrades
{
    public class ThroughputReward : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        [SerializeField]
        private Image thresholdBackground;

        [SerializeField]
        private Image thresholdLine;

        [SerializeField]
        private TextMeshProUGUI thresholdAmountText;

        [SerializeField]
        private TextMeshProUGUI thresholdAmountTextShadow;

        [SerializeField]
        private Tooltip pointsRewardTooltip;

        [SerializeField]
        private Tooltip starRewardTooltip;

        [Header("Point reward")]
        [SerializeField]
        private GameObject pointRewardSection;

        [SerializeField]
        private TextMeshProUGUI trainIcon;

        [SerializeField]
        private TextMeshProUGUI rewardAmountText;

        [Header("Star reward")]
        [SerializeField]
        private GameObject starRewardSection;

        [SerializeField]
        private GameObject starRewardIconUnreached;

        [SerializeField]
        private GameObject starRewardIconReached;

        [SerializeField]
        private Image starRewardBackground;

        /// <summary>
        /// Reward last passed to SetReward; UpdateRewardStatus reads Granted from this stored
        /// value.
        /// </summary>
        private ResearchController.ThroughputReward shownThroughputReward;

        /// <summary>
        /// Granted as it was when SetReward painted, so UpdateRewardStatus can tell an already
        /// drawn grant from a new one.
        /// </summary>
        private bool shownAsGranted;

        /// <summary>
        /// True once the threshold is drawn in the highlighted color, so the highlight tween is not
        /// started twice.
        /// </summary>
        private bool shownAsMaxGoalsReached;

        /// <summary>
        /// Sequence for the grant transition; its OnKill callback clears this field, and OnDestroy
        /// kills it.
        /// </summary>
        private Sequence rewardAnimation;

        /// <summary>
        /// Tooltip hidden while the pointer is over this marker.
        /// </summary>
        private Tooltip conflictingTooltip;
        
        public RectTransform RectTransform => (RectTransform)transform;

        public void SetReward(ResearchController.ThroughputReward throughputReward, Tooltip conflictingTooltip)
        {
            shownThroughputReward = throughputReward;
            shownAsGranted = shownThroughputReward.Granted;
            this.conflictingTooltip = conflictingTooltip;

            // Goals count as maxed when the tier maximum (queried with false) is at or below
            // current progress; for example, maximum 5 and progress 5 counts as reached.
            bool alreadyMaxGoals = Ctx.Deps.ResearchController.GetTierMaximum(
                       shownThroughputReward.RequiredThroughputType,
                       false
                   ) <= Ctx.Deps.ResearchController.GetCurrentTierProgress(shownThroughputReward.RequiredThroughputType);
            this.shownAsMaxGoalsReached = alreadyMaxGoals;

            if (shownThroughputReward.Granted)
            {
                // Granted: background and line share one color, highlighted when goals are maxed
                // and otherwise the research type color; the amount text is dimmed.
                var backgroundColor = thresholdBackground.color =
                    alreadyMaxGoals
                        ? Ctx.Deps.Colors.HighlightedColor
                        : Ctx.Deps.ResearchController.GetResearchTypeColor(shownThroughputReward.RequiredThroughputType);
                thresholdLine.color = backgroundColor;
                thresholdAmountText.color = Ctx.Deps.Colors.ContentDisabledColor;
            }
            else
            {
                // Not yet granted: the threshold is drawn disabled while the amount text keeps the
                // normal content color.
                thresholdBackground.color = thresholdLine.color = Ctx.Deps.Colors.ContentDisabledColor;
                thresholdAmountText.color = Ctx.Deps.Colors.SurfaceContentColor;
            }

            thresholdAmountText.text = thresholdAmountTextShadow.text = shownThroughputReward.RequiredThroughput.ToString();
            
            // A point reward needs both type and amount; otherwise a star type selects the star
            // layout, and with neither the sections keep their earlier state.
            if (throughputReward.RewardedPointsType.HasValue && throughputReward.RewardedPointsAmount.HasValue)
            {
                pointsRewardTooltip.enabled = true;
                starRewardTooltip.enabled = false;
                pointRewardSection.SetActiveWithCheck(true);
                starRewardSection.SetActiveWithCheck(false);

                trainIcon.color = rewardAmountText.color =
                    Ctx.Deps.ResearchController.GetResearchTypeColor(shownThroughputReward.RewardedPointsType.Value);
                // Interpolating the amount gives, for an amount of 3, the text "+3".
                rewardAmountText.text = $"+{shownThroughputReward.RewardedPointsAmount}";
            }
            else if (throughputReward.RewardedStarType.HasValue)
            {
                pointsRewardTooltip.enabled = false;
                starRewardTooltip.enabled = true;
                pointRewardSection.SetActiveWithCheck(false);
                starRewardSection.SetActiveWithCheck(true);

                if (shownThroughputReward.Granted)
                {
                    starRewardIconUnreached.SetActiveWithCheck(false);
                    starRewardIconReached.SetActiveWithCheck(true);
                    starRewardBackground.color = Ctx.Deps.Colors.ContentDefaultColor;
                }
                else
                {
                    starRewardIconUnreached.SetActiveWithCheck(true);
                    starRewardIconReached.SetActiveWithCheck(false);
                    starRewardBackground.color = Ctx.Deps.Colors.ContentDisabledColor;
                }
            }
        }

        private void OnDestroy()
        {
            // Stops a running tween so it no longer targets this object's images after
            // destruction.
            rewardAnimation?.Kill();
        }

        public void UpdateRewardStatus()
        {
            // Nothing is animated until the reward is granted.
            if(!shownThroughputReward.Granted)
                return;
            
            bool alreadyMaxGoals = Ctx.Deps.ResearchController.GetTierMaximum(
                                       shownThroughputReward.RequiredThroughputType,
                                       false
                                   ) <= Ctx.Deps.ResearchController.GetCurrentTierProgress(shownThroughputReward.RequiredThroughputType);
            
            // Already drawn as granted: the only remaining change is reaching the tier maximum,
            // which fades to the highlight color.
            if (this.shownAsGranted)
            {
                if (!this.shownAsMaxGoalsReached && alreadyMaxGoals)
                {
                    thresholdBackground.DOColor(Ctx.Deps.Colors.HighlightedColor, 0.5f).Play();
                    thresholdLine.DOColor(Ctx.Deps.Colors.HighlightedColor, 0.5f).Play();
                    this.shownAsMaxGoalsReached = true;
                }
                // already granted, nothing to update
                return;
            }
            
            // Newly granted: this uses the same color choice as SetReward, but here it is tweened
            // instead of set.
            var backgroundColor = alreadyMaxGoals
                        ? Ctx.Deps.Colors.HighlightedColor
                        : Ctx.Deps.ResearchController.GetResearchTypeColor(
                            shownThroughputReward.RequiredThroughputType
                        )
                ;
            
            // Completing with callbacks jumps any previous sequence to its end state before the
            // new one replaces it.
            rewardAnimation?.Complete(true);
            // Join runs every tween in parallel, so the whole transition takes 0.5 seconds.
            rewardAnimation = DOTween.Sequence()
                .OnKill(() => rewardAnimation = null)
                .Join(thresholdBackground.DOColor(backgroundColor, 0.5f))
                .Join(thresholdLine.DOColor(backgroundColor, 0.5f))
                .Join(thresholdAmountText.DOColor(Ctx.Deps.Colors.ContentDisabledColor, 0.5f))
            ;

            if (shownThroughputReward.RewardedStarType.HasValue)
            {
                // The icon swap runs instantly at the start, and the star background fades
                // alongside the threshold tweens.
                rewardAnimation.PrependCallback(() =>
                    {
                        starRewardIconUnreached.SetActive(false);
                        starRewardIconReached.SetActive(true);
                    })
                    .Join(starRewardBackground.DOColor(Ctx.Deps.Colors.ContentDefaultColor, 0.5f))
                    ;
            }

            rewardAnimation.Play();
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            // Prevents both tooltips from showing while this marker is hovered.
            conflictingTooltip.enabled = false;
        }
        
        public void OnPointerExit(PointerEventData eventData)
        {
            // Restores the other tooltip once the pointer leaves.
            conflictingTooltip.enabled = true;
        }
    }
}
