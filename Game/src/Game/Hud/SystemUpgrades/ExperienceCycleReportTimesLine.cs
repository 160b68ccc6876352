/*
 * Shows one table row of cycle start times, for the current cycle and two earlier ones, formatted
 * with StringUtils.TimeHHMM, with "-" for missing values. ExperienceCycleReport fills it from
 * GetCycleStartTime.
 */
using System;
using TMPro;
using UnityEngine;
using Utils;

namespace Game.Hud.SystemUpgrades
{
    public class ExperienceCycleReportTimesLine : MonoBehaviour
    {
        [SerializeField]
        TextMeshProUGUI currentValue;
        [SerializeField]
        TextMeshProUGUI previousValue;
        [SerializeField]
        TextMeshProUGUI prePreviousValue;

        /// <summary>
        /// Follows the same column rule as the numeric row: historyCountAvailable 1 hides both
        /// older cells, 2 hides only the oldest, and 3 or more shows all.
        /// </summary>
        public void UpdateValues(TimeSpan? current, TimeSpan? previous, TimeSpan? prePrevious, int historyCountAvailable = 1)
        {
            previousValue.gameObject.SetActiveWithCheck(historyCountAvailable > 1);
            prePreviousValue.gameObject.SetActiveWithCheck(historyCountAvailable > 2);
            currentValue.text = current.HasValue ? StringUtils.TimeHHMM(current.Value) : "-";
            previousValue.text = previous.HasValue ? StringUtils.TimeHHMM(previous.Value) : "-";
            prePreviousValue.text = prePrevious.HasValue ? StringUtils.TimeHHMM(prePrevious.Value) : "-";
        }
    }
}
