/*
 * Shows one penalty log entry as a row of text fields. It runs the base row setup with the even
 * flag first, then fills in the time as hours and minutes, the train, type, extra info and points.
 */
using Game.Hud.LeftPanel;
using TMPro;
using UnityEngine;
using static Utils.StringUtils;

namespace Game.Score {
    public class PenalizationItem : AbstractListPanelItem<PenalizationLogEntry> {
        [SerializeField] private TextMeshProUGUI time;
        [SerializeField] private TextMeshProUGUI points;
        [SerializeField] private TextMeshProUGUI train;
        [SerializeField] private TextMeshProUGUI type;
        [SerializeField] private TextMeshProUGUI additional;

        public override void SetItem(PenalizationLogEntry item, bool even) {
            base.SetItem(item, even);
            time.text = item.Time.TimeHHMM();
            train.text = item.Train;
            type.text = item.Type;
            additional.text = item.AdditionalInfo;
            points.text = item.Points.ToString();
        }
    }
}
