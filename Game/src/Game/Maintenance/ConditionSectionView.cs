/*
 * Renders a node's condition inside a panel section as a filled bar, a rounded percentage, a
 * localized status word and an effect line. The whole section is hidden when there is no node or
 * the node has no condition. SetData stores the node and redraws at once. Refresh can be called
 * again later to redraw from that node's current values. The fill bar and the status word share
 * one color, taken from the maintenance overlay's colors profile and forced opaque, or white when
 * no profile is available.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Game;
using Game.Context;
using Game.Railroad;
using Utils;

namespace Game.Maintenance
{
    /// <summary>
    /// Displays a node's maintenance condition in the item's info panel.
    /// Shows a colored bar, percentage, and a status word + effect text so the
    /// player understands what each state means in terms of operations.
    /// </summary>
    public class ConditionSectionView : MonoBehaviour
    {
        [Header("Condition Display")]
        [SerializeField] private Image conditionFill;
        [SerializeField] private TextMeshProUGUI conditionPercentText;
        [SerializeField] private TextMeshProUGUI statusText;
        [SerializeField] private TextMeshProUGUI effectText;
        [SerializeField] private GameObject sectionRoot;

        [Header("Localization — Status")]
        [SerializeField] private CachedLocalizedString lsStatusHealthy;
        [SerializeField] private CachedLocalizedString lsStatusWorn;
        [SerializeField] private CachedLocalizedString lsStatusCritical;
        [SerializeField] private CachedLocalizedString lsStatusMalfunctioned;

        /// <summary>
        /// Node last passed to SetData; Refresh reads its condition and status on each call rather
        /// than keeping copies.
        /// </summary>
        private Node node;

        public void SetData(Node node)
        {
            this.node = node;
            Refresh();
        }

        public void SetVisible(bool visible)
        {
            sectionRoot.SetActive(visible);
        }

        public void Refresh()
        {
            if (node == null || !node.HasCondition)
            {
                SetVisible(false);
                return;
            }

            SetVisible(true);

            var condition = node.Condition;
            var status = node.MaintenanceStatus;
            // Condition is treated as a 0–1 fraction: 0.456 becomes 45.6, which rounds to 46 for
            // the label.
            var percent = Mathf.RoundToInt(condition * 100f);

            // Update fill bar — anchor the fill rect from left to (condition * parent width)
            var fillRect = conditionFill.rectTransform;
            fillRect.anchorMin = Vector2.zero;
            // Setting the max anchor's x to the condition fraction makes the bar span that share
            // of its parent's width. For example, 0.3 fills the left 30 percent. The zeroed
            // offsets keep the rect flush with its anchors.
            fillRect.anchorMax = new Vector2(condition, 1f);
            fillRect.offsetMin = Vector2.zero;
            fillRect.offsetMax = Vector2.zero;

            var color = GetMaintenanceColor(status, condition);
            conditionFill.color = color;

            conditionPercentText.text = $"{percent}%";

            statusText.text = GetStatusDisplayText(status);
            statusText.color = color;

            effectText.text = MaintenanceEffectText.GetEffectText(node);
            // The effect line is hidden when its text is null or empty, so no blank line appears
            // for states without an effect.
            effectText.gameObject.SetActive(!string.IsNullOrEmpty(effectText.text));
        }

        private static Color GetMaintenanceColor(MaintenanceStatus status, float condition)
        {
            var colorsProfile = Ctx.Deps.MaintenanceOverlayController?.ColorsProfile;
            if (colorsProfile == null)
                return Color.white;

            var color = colorsProfile.GetNodeColor(status, condition);
            color.a = 1f; // Always opaque for the fill bar
            return color;
        }

        private string GetStatusDisplayText(MaintenanceStatus status)
        {
            // Degraded is shown with the "worn" string. Any status outside the four handled values
            // gives an empty status word.
            return status switch
            {
                MaintenanceStatus.Healthy => lsStatusHealthy.GetLocalizedString(),
                MaintenanceStatus.Degraded => lsStatusWorn.GetLocalizedString(),
                MaintenanceStatus.Critical => lsStatusCritical.GetLocalizedString(),
                MaintenanceStatus.Malfunctioned => lsStatusMalfunctioned.GetLocalizedString(),
                _ => ""
            };
        }
    }
}
