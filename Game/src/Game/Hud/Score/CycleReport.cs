/*
 * Drives a score report panel: on Awake and on every SparseFixedUpdate it rebuilds a two-cycle
 * comparison table from the wallet's cycle balance history and redraws a stacked star-progression
 * bar from the current cycle balance. The table reads the last and second-to-last recorded cycles,
 * shows a fallback object when there is no history, and hides the older column and the change
 * column when only one cycle exists. The progression bar sizes three segments (on time, remaining,
 * delayed) against a threshold read once in Awake, so that threshold must be set before the first
 * UpdateStarProgression call. Apart from that threshold, both updates read shared game state and
 * keep nothing between calls.
 */
using Game.Controller;
using Game.Hud.Detail.NodePanel;
using Game.Hud.Detail;
using Game.Score;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using Utils;

namespace Game.Hud.Score {
    public class CycleReport : AbstractUiView {
        /// <summary>
        /// Set only in Awake and not refreshed afterwards: shown when the wallet reports cheating
        /// or any start setting grants infinite money or unlocks all tiers or upgrades.
        /// </summary>
        [SerializeField]
        GameObject scoreSubmissionDisabledText = null;
        [SerializeField]
        TextMeshProUGUI scoreText = null;

        [Header("Star progression")]
        [Space()]
        [SerializeField]
        TextMeshProUGUI progressionSliderDelayedAmount = null;
        [SerializeField]
        TextMeshProUGUI progressionSliderRemainingAmount = null;
        [SerializeField]
        TextMeshProUGUI progressionSliderOnTimeAmount = null;
        [SerializeField]
        TextMeshProUGUI progressionSliderStarThreshold = null;
        /// <summary>
        /// Only its width is read; every segment below is sized against that width minus 100.
        /// </summary>
        [SerializeField]
        RectTransform progressionSlider = null;
        /// <summary>
        /// Each segment is sized from the left edge with a cumulative total, so with non-negative
        /// values they overlap: the on-time bar is shortest, the remaining bar covers on time plus
        /// remaining, and the delayed bar reaches furthest.
        /// </summary>
        [SerializeField]
        RectTransform progressionSliderDelayed = null;
        [SerializeField]
        RectTransform progressionSliderRemaining = null;
        [SerializeField]
        RectTransform progressionSliderOnTime = null;
        [SerializeField]
        GameObject progressionSliderStar = null;

        [Space()]
        [SerializeField]
        GameObject delayedLegend = null;
        [SerializeField]
        GameObject remainingLegend = null;
        [SerializeField]
        GameObject onTimeLegend = null;

        [Space()]
        [SerializeField]
        GameObject cycleReportTable = null;
        [SerializeField]
        GameObject cycleReportTableUnavailable = null;

        [Header("Table Header")]
        [SerializeField]
        TextMeshProUGUI prePreviousCycle = null;
        [SerializeField]
        TextMeshProUGUI previousCycle = null;
        [SerializeField]
        TextMeshProUGUI change = null;

        [Header("Table Lines")]
        [SerializeField]
        CycleReportLine score = null;
        [SerializeField]
        CycleReportLine greenScore = null;
        [SerializeField]
        CycleReportLine redScore = null;
        [SerializeField]
        CycleReportLine operationalTurnover = null;
        [SerializeField]
        CycleReportLine rewards = null;
        [SerializeField]
        CycleReportLine penalties = null;
        [SerializeField]
        CycleReportLine upkeep = null;
        [SerializeField]
        CycleReportLine constructionTurnover = null;
        [SerializeField]
        CycleReportLine building = null;
        [SerializeField]
        CycleReportLine bulldozing = null;
        [SerializeField]
        CycleReportLine total = null;

        [Header("Localizations")]
        [SerializeField]
        CachedLocalizedString lsNumberIndicator = null;

        /// <summary>
        /// Green throughput needed for the star reward, read once in Awake; it is the denominator
        /// of every segment width.
        /// </summary>
        private int starThresholdValue = 0;

        /// <summary>
        /// Used as the older cycle when only one cycle is recorded, so every row compares against
        /// zeros.
        /// </summary>
        private static readonly CycleBalance zeroCycleBalance = new CycleBalance(0, 0, 0, 0, 0, 0);

        protected override void Awake() {
            base.Awake();
            scoreSubmissionDisabledText.SetActive(Deps.GameControllers.Wallet.HasCheated || Deps.LevelController.StartSettings.InfiniteMoney || Deps.LevelController.StartSettings.AllTiersUnlocked || Deps.LevelController.StartSettings.AllUpgradesUnlocked);

            // First throws InvalidOperationException unless some green throughput reward has
            // neither a star type nor a points amount, so such a reward must exist when this view
            // wakes.
            starThresholdValue = Context.Ctx.Deps.ResearchController.ThroughputRewards.First((reward) => reward.RequiredThroughputType == ResearchController.ResearchType.Green && !reward.RewardedStarType.HasValue && !reward.RewardedPointsAmount.HasValue).RequiredThroughput;
            progressionSliderStarThreshold.text = starThresholdValue.ToString();
            // Filling both parts here means the panel shows current values before the first sparse
            // update.
            UpdateTable();
            UpdateStarProgression();
        }

        /// <summary>
        /// Re-reads the wallet and redraws both parts each time the base class invokes this hook.
        /// </summary>
        protected override void SparseFixedUpdate() {
            base.SparseFixedUpdate();
            UpdateTable();
            UpdateStarProgression();
        }

        private void UpdateTable() {
            IList<CycleBalance> cycleBalances = Context.Ctx.Deps.GameControllers.Wallet.CycleBalancesHistory;
            // With no recorded cycle nothing can be compared, so the table is swapped for its
            // unavailable view and the rows are left untouched.
            if (cycleBalances.Count == 0) {
                cycleReportTable.SetActiveWithCheck(false);
                cycleReportTableUnavailable.SetActiveWithCheck(true);
                return;
            } else {
                cycleReportTable.SetActiveWithCheck(true);
                cycleReportTableUnavailable.SetActiveWithCheck(false);
            }

            CycleBalance previous, preprevious;
            bool displayOnlyOneCycle = false;
            // The history holds at least one entry here. With one cycle, that cycle is previous
            // and the older column compares against zeros; with more, the last two entries are
            // used, e.g. five cycles give indexes 4 and 3.
            switch (cycleBalances.Count) {
                case 0:
                    previous = preprevious = zeroCycleBalance;
                    break;

                case 1:
                    previous = cycleBalances.Last();
                    preprevious = zeroCycleBalance;
                    displayOnlyOneCycle = true;
                    break;

                default:
                    previous = cycleBalances.Last();
                    preprevious = cycleBalances[cycleBalances.Count - 2];
                    break;
            };

            // A single cycle has nothing to compare against, so the older column and the change
            // column are hidden.
            prePreviousCycle.gameObject.SetActive(!displayOnlyOneCycle);
            change.gameObject.SetActive(!displayOnlyOneCycle);

            lsNumberIndicator.FillLocalizedStringOnce((string s) => previousCycle.text = s, previous.Cycle);
            lsNumberIndicator.FillLocalizedStringOnce((string s) => prePreviousCycle.text = s, preprevious.Cycle);

            // The headline shows the maximum score reached, not the last cycle's score.
            scoreText.text = Utils.StringUtils.Score(Context.Ctx.Deps.GameControllers.Wallet.ScoreReachedMax);

            score.UpdateValues(previous.ScorePoints, preprevious.ScorePoints, displayOnlyOneCycle, false);
            // Missing primary or secondary points count as 0, so these rows always receive
            // numbers.
            greenScore.UpdateValues(previous.PrimaryPoints.HasValue ? previous.PrimaryPoints.Value : 0, preprevious.PrimaryPoints.HasValue ? preprevious.PrimaryPoints.Value : 0, displayOnlyOneCycle, false);
            redScore.UpdateValues(previous.SecondaryPoints.HasValue ? previous.SecondaryPoints.Value : 0, preprevious.SecondaryPoints.HasValue ? preprevious.SecondaryPoints.Value : 0, displayOnlyOneCycle, false);
            operationalTurnover.UpdateValues(previous.OperationalTurnover, preprevious.OperationalTurnover, displayOnlyOneCycle, true);
            rewards.UpdateValues(previous.Rewards, preprevious.Rewards, displayOnlyOneCycle, true);
            penalties.UpdateValues(previous.Penalties, preprevious.Penalties, displayOnlyOneCycle, true);
            upkeep.UpdateValues(previous.Upkeep, preprevious.Upkeep, displayOnlyOneCycle, true);
            constructionTurnover.UpdateValues(previous.ConstructionTurnover, preprevious.ConstructionTurnover, displayOnlyOneCycle, true);
            building.UpdateValues(previous.Building, preprevious.Building, displayOnlyOneCycle, true);
            bulldozing.UpdateValues(previous.Bulldozing, preprevious.Bulldozing, displayOnlyOneCycle, true);
            total.UpdateValues(previous.Total, preprevious.Total, displayOnlyOneCycle, true);
        }

        private void UpdateStarProgression() { 
            // Usable bar length: the slider width minus 100.
            float width = progressionSlider.sizeDelta.x - 100;

            var currentCycleBalance = Context.Ctx.Deps.GameControllers.Wallet.CurrentCycleBalance;

            // Lifted nullable addition: each sum is null when either colour's value is null, and
            // then the bars below treat that quantity as absent.
            int? pointsOnTime = currentCycleBalance.PrimaryPoints + currentCycleBalance.SecondaryPoints;
            int? pointsAlreadyMissed = currentCycleBalance.PrimaryPointsMissed + currentCycleBalance.SecondaryPointsMissed;
            int? pointsPotentialMax = currentCycleBalance.PrimaryPointsPotentialMax + currentCycleBalance.SecondaryPointsPotentialMax;

            // Without a reported maximum, it is taken as collected plus missed, which makes
            // remaining come out as exactly 0.
            if (pointsPotentialMax == null && pointsOnTime != null && pointsAlreadyMissed != null)
                pointsPotentialMax = pointsOnTime + pointsAlreadyMissed;

            // Example: maximum 80, on time 30, missed 10 gives missable 50 and remaining 40; with
            // a threshold of 100 and a bar length of 400, the bars end at 120, 280 and 320.
            int? pointsMissableNow = pointsPotentialMax - pointsOnTime;
            int? pointsRemaining = pointsMissableNow - pointsAlreadyMissed;

            int onTime, remaining, delayed;

            // Null or zero hides the on-time bar and its legend, and onTime becomes 0 for the
            // cumulative widths below.
            if (pointsOnTime != null && pointsOnTime != 0) {
                onTimeLegend.SetActiveWithCheck(true);
                progressionSliderOnTime.gameObject.SetActiveWithCheck(true);
                onTime = pointsOnTime.Value;
                progressionSliderOnTimeAmount.text = onTime.ToString();
                progressionSliderOnTime.sizeDelta = new Vector2(Mathf.Min(onTime / (float)starThresholdValue, 1) * width, progressionSliderOnTime.sizeDelta.y);
            } else {
                onTimeLegend.SetActiveWithCheck(false);
                progressionSliderOnTime.gameObject.SetActiveWithCheck(false);
                onTime = 0;
            }

            if (pointsRemaining != null && pointsRemaining != 0) {      // They could be below 0 in case the cycle is over and all points where not collected
                remainingLegend.SetActiveWithCheck(true);
                progressionSliderRemaining.gameObject.SetActiveWithCheck(true);
                remaining = pointsRemaining.Value;
                progressionSliderRemainingAmount.text = remaining.ToString();
                // Cumulative width: this bar starts at the left edge too and ends at on time plus
                // remaining, clamped to the full length.
                progressionSliderRemaining.sizeDelta = new Vector2(Mathf.Min((onTime + remaining) / (float)starThresholdValue, 1) * width, progressionSliderRemaining.sizeDelta.y);
            } else {
                remainingLegend.SetActiveWithCheck(false);
                progressionSliderRemaining.gameObject.SetActiveWithCheck(false);
                remaining = 0;
            }

            if (pointsAlreadyMissed != null && pointsAlreadyMissed != 0) {      // They could be below 0 in case more points than what possible in the cycle are collected (it's possible to recollect points)
                delayedLegend.SetActiveWithCheck(true);
                progressionSliderDelayed.gameObject.SetActiveWithCheck(true);
                delayed = pointsAlreadyMissed.Value;
                progressionSliderDelayedAmount.text = delayed.ToString();
                // If the remaining bar was hidden, remaining is 0 here, so this bar ends at on
                // time plus delayed.
                progressionSliderDelayed.sizeDelta = new Vector2(Mathf.Min((onTime + remaining + delayed) / (float)starThresholdValue, 1) * width, progressionSliderDelayed.sizeDelta.y);
            } else {
                delayedLegend.SetActiveWithCheck(false);
                progressionSliderDelayed.gameObject.SetActiveWithCheck(false);
            }

            // The star marker stays visible until on-time points reach the threshold.
            progressionSliderStar.SetActiveWithCheck(onTime < starThresholdValue);
        }
    }
}
