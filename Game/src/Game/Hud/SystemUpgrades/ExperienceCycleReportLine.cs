/*
 * Shows one table row of up to three nullable integers, for the current cycle and two earlier
 * ones, with "-" for missing values. ExperienceCycleReport fills one such row per figure on each
 * refresh.
 */
using TMPro;
using UnityEngine;

namespace Game.Hud.SystemUpgrades
{
    public class ExperienceCycleReportLine : MonoBehaviour
    {
        [SerializeField]
        TextMeshProUGUI currentValue;
        [SerializeField]
        TextMeshProUGUI previousValue;
        [SerializeField]
        TextMeshProUGUI prePreviousValue;

        /// <summary>
        /// historyCountAvailable counts the columns that have data: 1 hides both older cells and 2
        /// hides only the oldest. Hidden cells still receive their text.
        /// </summary>
        public void UpdateValues(int? current, int? previous, int? prePrevious, int historyCountAvailable = 1)
        {
            previousValue.gameObject.SetActiveWithCheck(historyCountAvailable > 1);
            prePreviousValue.gameObject.SetActiveWithCheck(historyCountAvailable > 2);
            currentValue.text = current.HasValue ? current.Value.ToString() : "-";
            previousValue.text = previous.HasValue ? previous.Value.ToString() : "-";
            prePreviousValue.text = prePrevious.HasValue ? prePrevious.Value.ToString() : "-";
        }
    }
}
