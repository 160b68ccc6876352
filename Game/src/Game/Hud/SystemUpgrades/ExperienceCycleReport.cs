/*
 * Renders a per-research-type cycle report: a stacked progression slider measured against the next
 * tier or reward threshold, plus a three-column table comparing the current cycle with up to two
 * earlier ones. GetData builds three ExperienceCycleReportData entries from the wallet's current
 * balance and its history. DisplayData turns those entries into bar widths, a marker position,
 * headers and table rows. It runs again on enable, on every SparseFixedUpdate and when the rect
 * size changes, because bar widths depend on the slider's current width. ShownResearchType must be
 * set before the view is enabled, since OnEnable reads it for the color and for every lookup.
 */
using System;
using System.Linq;
using Game.Context;
using Game.Controller;
using Game.Score;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Utils;

namespace Game.Hud.SystemUpgrades
{
    public class ExperienceCycleReport : AbstractUiView
    {
        /// <summary>
        /// Cast and cached on first access. The cast throws if the game's wallet is not a
        /// CryptoCurrencyWallet. A null wallet leaves the cache empty, so the next access tries
        /// again.
        /// </summary>
        private CryptoCurrencyWallet cachedWallet;
        private CryptoCurrencyWallet currencyWallet
        {
            get
            {
                if (cachedWallet == null)
                    cachedWallet = (CryptoCurrencyWallet)Deps.GameControllers.Wallet;
                return cachedWallet;
            }
        }

        [SerializeField]
        GameObject scoreSubmissionDisabledText;

        [SerializeField]
        HighlightLocalizedText pointExplenationText;
        [SerializeField]
        GameObject pointsExplenation;
        [SerializeField]
        TextMeshProUGUI pointsExplenationNextTierName;
        [SerializeField]
        GameObject pointsExplenationNextTierCompleteIcon;
        [SerializeField]
        GameObject pointsExplenationNextTierPointsReward;
        

        [SerializeField]
        TextMeshProUGUI currentCycleNumber;


        [Header("Progression Slider")]
        [SerializeField]
        RectTransform progressionSlider;
        [SerializeField]
        RectTransform progressionSliderDelayed;
        [SerializeField]
        RectTransform progressionSliderOnTime;
        [SerializeField] 
        RectTransform progressionSliderRemaining;
        [SerializeField]
        RectTransform progressionSliderTierThreshold;
        [SerializeField] 
        TextMeshProUGUI progressionSliderTierThresholdValue;

        [Space]
        [SerializeField]
        TextMeshProUGUI progressionSliderOnTimeAmount;
        [SerializeField]
        TextMeshProUGUI progressionSliderDelayedAmount;
        [SerializeField]
        TextMeshProUGUI progressionSliderRemainingAmount;
        [SerializeField]
        TextMeshProUGUI progressionSliderNextTierName;
        [SerializeField]
        GameObject progressionSliderNextTierCompleteIcon;
        [SerializeField]
        GameObject progressionSliderNextTierPointsReward;

        [Header("Table Header")]
        [SerializeField]
        TextMeshProUGUI currentCycle;
        [SerializeField]
        TextMeshProUGUI previousCycle;
        [SerializeField]
        TextMeshProUGUI prePreviousCycle;
        
        [Header("Table Entries")]
        [SerializeField]
        ExperienceCycleReportTimesLine cycleStartTimesReportLine;
        [SerializeField]
        ExperienceCycleReportLine totalTrainsReportLine;
        [SerializeField]
        ExperienceCycleReportLine onTimeReportLine;
        [SerializeField]
        ExperienceCycleReportLine delayedReportLine;
        [SerializeField]
        ExperienceCycleReportLine remainingReportLine;


        [Header("Legend")]
        [SerializeField]
        GameObject onTimeLegend;
        [SerializeField]
        GameObject delayedLegend;
        [SerializeField]
        GameObject remainingLegend;
        [SerializeField] 
        TextMeshProUGUI onTimeTrainsLegendIcon;

        [Header("Localizations")]
        [SerializeField]
        CachedLocalizedString lsNumberIndicator;
        [SerializeField]
        CachedLocalizedString lsPointExplanation;

        /// <summary>
        /// Selects whose points, color, tier and rewards are shown. DisplayData reads it on every
        /// refresh, so a change shows up at the next redraw.
        /// </summary>
        [HideInInspector]
        public ResearchController.ResearchType ShownResearchType;
        /// <summary>
        /// Cached in OnEnable and reused by DisplayData, so it follows a change of
        /// ShownResearchType only after the view is re-enabled.
        /// </summary>
        Color researchTypeColor;
        
        protected override void OnEnable()
        {
            base.OnEnable();
            scoreSubmissionDisabledText.SetActive(
            Deps.GameControllers.Wallet.HasCheated
                    || Deps.LevelController.StartSettings.InfiniteMoney
                    || Deps.LevelController.StartSettings.AllTiersUnlocked
                    || Deps.LevelController.StartSettings.AllUpgradesUnlocked);
            // The color is fetched before DisplayData, which embeds it as an HTML hex string in
            // the explanation text.
            researchTypeColor = Ctx.Deps.ResearchController.GetResearchTypeColor(ShownResearchType);
            onTimeTrainsLegendIcon.color = researchTypeColor;
            DisplayData(GetData());
        }

        protected override void SparseFixedUpdate()
        {
            base.SparseFixedUpdate();
            DisplayData(GetData());
        }

        /// <summary>
        /// Unity calls this when the RectTransform's size changes. Redrawing here keeps bar widths
        /// and the threshold marker in proportion to the new slider width.
        /// </summary>
        void OnRectTransformDimensionsChange()
        {
            DisplayData(GetData());
        }

        /// <summary>
        /// Expects three entries: index 0 for the current cycle, 1 and 2 for older ones. GetData
        /// always supplies all three, though entries 1 and 2 may be all-null defaults.
        /// </summary>
        void DisplayData(System.Collections.Generic.List<ExperienceCycleReportData> cycleData)
        {

            var tier = Deps.ResearchController.GetCurrentTier(ShownResearchType, true);
            var points = Deps.ResearchController.GetCurrentTierProgress(ShownResearchType);
            int? nextReward = Deps
                .ResearchController
                .ThroughputRewards
                .FirstOrDefault(reward => reward.RewardedStarType == ShownResearchType)
                ?.RequiredThroughput;

            // Tiers 0 to 2 target the next tier's unlock threshold, and tier 3 targets the tier
            // maximum. Any other tier value throws ArgumentOutOfRangeException, which aborts the
            // refresh.
            var nextTierThreshold = tier switch
            {
                0 => Deps.ResearchController.UpgradeTiersConfigurations[ShownResearchType].Tier1UnlockThreshold,
                1 => Deps.ResearchController.UpgradeTiersConfigurations[ShownResearchType].Tier2UnlockThreshold,
                2 => Deps.ResearchController.UpgradeTiersConfigurations[ShownResearchType].Tier3UnlockThreshold,
                3 => Deps.ResearchController.GetTierMaximum(ShownResearchType, true),
                _ => throw new ArgumentOutOfRangeException()
            };

            //relevant for the tier reward
            int? nextOptionalReward = Deps.ResearchController.ThroughputRewards
                .FirstOrDefault(reward =>
                    reward.RewardedPointsAmount > 0 & reward.RequiredThroughputType == ShownResearchType)
                ?.RequiredThroughput;

            // True when the first throughput reward for this research type sits exactly at the
            // tier threshold and has not been reached yet. For example, threshold 20, reward at 20
            // and 14 points gives true.
            bool isNextThresholdTargetCurrencyReward = nextReward != null 
                                                       && nextReward.Value == nextTierThreshold 
                                                       && nextReward.Value > points;

            // Applies only at tier 3, once nextReward has been reached, when a point-paying reward
            // lies above it; nextOptionalReward is the first reward with a positive
            // RewardedPointsAmount and a matching RequiredThroughputType. Comparisons against a
            // null nextReward are false, so this needs nextReward to exist. It cannot be true
            // together with the currency flag, which needs points below nextReward.
            bool isNextThresholdTargetTierReward = nextOptionalReward != null
                                                   && nextOptionalReward.Value > nextReward
                                                   && tier > 2
                                                   && points >= nextReward;

            lsPointExplanation.FillLocalizedStringOnce(s => pointExplenationText.Text = s, ColorUtility.ToHtmlStringRGB(researchTypeColor),
                nextTierThreshold);

            // Since the two flags never hold together, exactly one of the three indicators is
            // active on the slider and on the explanation: the tier name, the completion icon or
            // the points reward.
            progressionSliderNextTierName.gameObject.SetActiveWithCheck(!isNextThresholdTargetCurrencyReward && !isNextThresholdTargetTierReward);
            progressionSliderNextTierCompleteIcon.SetActiveWithCheck(!isNextThresholdTargetTierReward && isNextThresholdTargetCurrencyReward);
            progressionSliderNextTierPointsReward.SetActiveWithCheck(isNextThresholdTargetTierReward);

            pointsExplenationNextTierName.gameObject.SetActiveWithCheck(!isNextThresholdTargetCurrencyReward && !isNextThresholdTargetTierReward);
            pointsExplenationNextTierCompleteIcon.SetActiveWithCheck(!isNextThresholdTargetTierReward && isNextThresholdTargetCurrencyReward);
            pointsExplenationNextTierPointsReward.SetActiveWithCheck(isNextThresholdTargetTierReward);

            // The +1 keeps maxValue above the threshold, so the marker stays short of the slider's
            // right end and the divisor stays positive for non-negative thresholds. For example,
            // threshold 20 with PotentialMax 15 gives 21, and with PotentialMax 30 gives 30.
            float maxValue = cycleData[0].PotentialMax.HasValue
                ? Mathf.Max(cycleData[0].PotentialMax.Value, nextTierThreshold + 1f)
                : nextTierThreshold + 1f;
            // 50 units of the slider's width are left out of the scale. All bar widths and the
            // marker position are fractions of this value.
            float normalizedSliderWidth = progressionSlider.sizeDelta.x-50;

            // Bar widths are cumulative: on-time covers its own value, remaining covers on-time
            // plus remaining, and delayed covers all three, so the bars share a left edge and
            // nest. With maxValue 21 and width 550, values 7, 5 and 3 give widths of about 183.3,
            // 314.3 and 392.9. A null or zero value hides the bar and its legend, and counts as 0
            // in the later sums.
            int onTimeValue;
            if (cycleData[0].OnTime is not null && cycleData[0].OnTime.Value != 0)
            {
                onTimeLegend.SetActiveWithCheck(true);
                progressionSliderOnTime.gameObject.SetActiveWithCheck(true);
                onTimeValue = cycleData[0].OnTime.Value;
                progressionSliderOnTimeAmount.text = onTimeValue.ToString();
                progressionSliderOnTime.sizeDelta = new Vector2(onTimeValue / maxValue * normalizedSliderWidth,
                    progressionSliderOnTime.sizeDelta.y);
            }
            else
            {
                onTimeLegend.SetActiveWithCheck(false);
                progressionSliderOnTime.gameObject.SetActiveWithCheck(false);
                onTimeValue = 0;
            }

            int remainingValue;
            if (cycleData[0].Remaining is not null && cycleData[0].Remaining.Value != 0)
            {
                remainingLegend.SetActiveWithCheck(true);
                progressionSliderRemaining.gameObject.SetActiveWithCheck(true);
                remainingValue = cycleData[0].Remaining.Value;
                progressionSliderRemainingAmount.text = remainingValue.ToString();
                progressionSliderRemaining.sizeDelta = new Vector2((onTimeValue + remainingValue) / maxValue * normalizedSliderWidth,
                    progressionSliderRemaining.sizeDelta.y);
            }
            else
            {
                remainingLegend.SetActiveWithCheck(false);
                progressionSliderRemaining.gameObject.SetActiveWithCheck(false);
                remainingValue = 0;
            }

            int delayableValue;
            if (cycleData[0].Delayed is not null && cycleData[0].Delayed.Value != 0)
            {
                delayedLegend.SetActiveWithCheck(true);
                progressionSliderDelayed.gameObject.SetActiveWithCheck(true);
                delayableValue = cycleData[0].Delayed.Value;
                progressionSliderDelayedAmount.text = delayableValue.ToString();
                progressionSliderDelayed.sizeDelta = new Vector2((onTimeValue + remainingValue + delayableValue) / maxValue * normalizedSliderWidth,
                    progressionSliderDelayed.sizeDelta.y);
            }
            else
            {
                delayedLegend.SetActiveWithCheck(false);
                progressionSliderDelayed.gameObject.SetActiveWithCheck(false);
                delayableValue = 0;
            }

            

            // The marker, its label and the explanation stay visible while points are below the
            // tier threshold, or, in the tier-reward case, below that reward. Otherwise all three
            // are hidden.
            if (points < nextTierThreshold || (isNextThresholdTargetTierReward && points < nextOptionalReward.Value))
            {
                pointsExplenation.SetActiveWithCheck(true);
                progressionSliderTierThreshold.gameObject.SetActiveWithCheck(true);
                progressionSliderTierThresholdValue.gameObject.SetActiveWithCheck(true);
                if (isNextThresholdTargetTierReward)
                {
                    progressionSliderTierThresholdValue.text = nextOptionalReward.ToString();
                }
                else
                {
                    progressionSliderTierThresholdValue.text = nextTierThreshold.ToString();
                }

                if (!isNextThresholdTargetCurrencyReward && !isNextThresholdTargetTierReward && tier <= 2)
                {
                    // Only set for tiers 0 to 2; at tier 3 the threshold is the maximum and the
                    // name text is left as it is.
                    progressionSliderNextTierName.text = pointsExplenationNextTierName.text = tier switch
                    {
                        0 => "T1",
                        1 => "T2",
                        2 => "T3",
                        _ => throw new NotImplementedException("T3 max should not call to set text")
                    };
                }

                // The marker is placed at nextTierThreshold in both cases. For example, threshold
                // 20 with maxValue 21 and width 550 puts it at about 523.8.
                progressionSliderTierThreshold.anchoredPosition = new Vector2(nextTierThreshold / maxValue * normalizedSliderWidth,
                    progressionSliderTierThreshold.anchoredPosition.y);
            }
            else
            {
                pointsExplenation.SetActiveWithCheck(false);
                progressionSliderTierThreshold.gameObject.SetActiveWithCheck(false);
                progressionSliderTierThresholdValue.gameObject.SetActiveWithCheck(false);
            }

            // count includes the current cycle. No history gives 1 and shows only the current
            // column, one entry gives 2 and adds the previous column, and two or more give 3. The
            // same count goes to each table line so it can hide its unused columns.
            var count = currencyWallet.CycleBalancesHistory.Count()+1;
            previousCycle.gameObject.SetActiveWithCheck(count > 1);
            prePreviousCycle.gameObject.SetActiveWithCheck(count > 2);


            // The title and the current-column header use the same localized number format. Older
            // entries carry a null CycleNumber when they are padding defaults.
            lsNumberIndicator.FillLocalizedString(s => currentCycleNumber.text = s, cycleData[0].CycleNumber);
            lsNumberIndicator.FillLocalizedString(s => currentCycle.text = s, cycleData[0].CycleNumber);
            lsNumberIndicator.FillLocalizedString(s => previousCycle.text = s, cycleData[1].CycleNumber);
            lsNumberIndicator.FillLocalizedString(s => prePreviousCycle.text = s, cycleData[2].CycleNumber);

            cycleStartTimesReportLine.UpdateValues(
                GetCycleStartTime(cycleData[0].CycleNumber), 
                GetCycleStartTime(cycleData[1].CycleNumber), 
                GetCycleStartTime(cycleData[2].CycleNumber), 
                count);
            
            totalTrainsReportLine.UpdateValues(
                cycleData[0].PotentialMax, 
                cycleData[1].PotentialMax,
                cycleData[2].PotentialMax, 
                count);

            onTimeReportLine.UpdateValues(
                cycleData[0].OnTime,
                cycleData[1].OnTime,
                cycleData[2].OnTime, 
                count);

            delayedReportLine.UpdateValues(
                cycleData[0].Delayed,
                cycleData[1].Delayed,
                cycleData[2].Delayed, 
                count);

            remainingReportLine.UpdateValues(
                cycleData[0].Remaining,
                cycleData[1].Remaining,
                cycleData[2].Remaining, 
                count);
        }

        /// <summary>
        /// Projects start times from the current cycle's start in whole cycle periods. For example,
        /// cycle 3 with current ordinal 5 and a 10-minute period gives CurrentCycleStart minus 20
        /// minutes. A null cycle number, as in padding entries, yields null and the table shows
        /// "-".
        /// </summary>
        TimeSpan? GetCycleStartTime(int? cycleNumber)
        {
            if (cycleNumber is null)
                return null;
            var timeSincePreviousCycle = Deps
                .GameControllers
                .TimeController
                .CyclePeriod
                .Multiply(cycleNumber.Value
                          - Deps.GameControllers.TimeController.CurrentCycleOrdinal);
            return Deps.GameControllers.TimeController.CurrentCycleStart + timeSincePreviousCycle;
        }


        /// <summary>
        /// Always returns three entries: the current cycle, the last history entry and the
        /// second-to-last one. Missing history is padded with default structs whose properties are
        /// all null, so DisplayData can index 0 to 2 without checks. The newest history entry is
        /// taken to be the list's last.
        /// </summary>
        System.Collections.Generic.List<ExperienceCycleReportData> GetData() =>
            new System.Collections.Generic.List<ExperienceCycleReportData>()
            {
                new(currencyWallet.CurrentCycleBalance, ShownResearchType),
                currencyWallet.CycleBalancesHistory.Count switch
                {
                    0 => default,
                    1 => new ExperienceCycleReportData(currencyWallet.CycleBalancesHistory.Last(), ShownResearchType),
                    2 => new ExperienceCycleReportData(currencyWallet.CycleBalancesHistory.Last(), ShownResearchType),
                    _ => new ExperienceCycleReportData(currencyWallet.CycleBalancesHistory.Last(), ShownResearchType)
                },
                currencyWallet.CycleBalancesHistory.Count switch
                {
                    0 => default,
                    1 => default,
                    2 => new ExperienceCycleReportData(currencyWallet.CycleBalancesHistory[^2], ShownResearchType),
                    _ => new ExperienceCycleReportData(currencyWallet.CycleBalancesHistory[^2],ShownResearchType)
                },
            };

        /// <summary>
        /// Per-cycle figures for one research type, taken from a CycleBalance. Any value may be
        /// null, and a default instance has all of them null.
        /// </summary>
        private struct ExperienceCycleReportData
        {
            /// <summary>
            /// 1-based
            /// </summary>
            public int? CycleNumber { get; set; }
            public int? PotentialMax { get; set; }
            public int? OnTime { get; set; }
            public int? Delayed { get; set; }
            public int? Remaining { get; set; }

            public ExperienceCycleReportData(CycleBalance cycleBalance, ResearchController.ResearchType researchType)
            {
                CycleNumber = cycleBalance.Cycle;
                // Green, Red and Blue read the primary, secondary and tertiary point fields
                // respectively. Any other type leaves the points null, so only the cycle number is
                // filled.
                switch (researchType)
                {
                    case ResearchController.ResearchType.Green:
                        OnTime = cycleBalance.PrimaryPoints;
                        Delayed = cycleBalance.PrimaryPointsMissed;
                        PotentialMax = cycleBalance.PrimaryPointsPotentialMax;
                        break;
                    case ResearchController.ResearchType.Red:
                        OnTime = cycleBalance.SecondaryPoints;
                        Delayed = cycleBalance.SecondaryPointsMissed;
                        PotentialMax = cycleBalance.SecondaryPointsPotentialMax;
                        break;
                    case ResearchController.ResearchType.Blue:
                        OnTime = cycleBalance.TertiaryPoints;
                        Delayed = cycleBalance.TertiaryPointsMissed;
                        PotentialMax = cycleBalance.TertiaryPointsPotentialMax;
                        break;
                    default:
                        OnTime = null;
                        Delayed = null;
                        PotentialMax = null;
                        break;
                }

                // When no potential maximum is recorded, it falls back to on-time plus delayed,
                // which makes Remaining 0.
                if (PotentialMax == null && OnTime != null && Delayed != null)
                        PotentialMax = OnTime + Delayed;


                // Lifted nullable arithmetic: if any operand is null the result is null. For
                // example, max 20, on-time 12 and delayed 3 give 5.
                Remaining = PotentialMax - OnTime - Delayed;
            }
        }
    }
}
