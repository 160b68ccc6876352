/*
 * Shows a tunnel's build length and, while the level editor is active, lets it be edited through a
 * text field. On each UI update, the label is refreshed, and unless an edit is in progress, the
 * field and the last valid length are reloaded from the tunnel. OnLengthChanged checks typed text
 * and reverts it when it is invalid. OnLengthEditEnded writes the parsed value to BuildLength.
 */
using Game.Context;
using Game.LevelEditor;
using Game.Railroad;
using TMPro;
using UnityEngine;
using Utils;

namespace Game.Hud.Detail.NodePanel
{
    public class TunnelDetail : NodeDetailPanel
    {
        public TextMeshProUGUI LengthLabel;
        public TextMeshProUGUI LengthUnitLabel;
        public TMP_InputField LengthField;

        public CachedLocalizedString LsLength;

        private Tunnel tunnel;
        /// <summary>
        /// Set once a valid value has been typed, so that UI updates do not overwrite the field in
        /// the middle of an edit. Cleared when the edit ends with a valid value.
        /// </summary>
        private bool lengthEditingInProgress;
        /// <summary>
        /// Last accepted length, written back into the field when typed text fails to parse.
        /// </summary>
        private int validLength;

        protected override void OnUiUpdate()
        {
            base.OnUiUpdate();
            if (tunnel == null)
                return;

            var isEditorActive = EditorController.IsEditorActive();
            
            LengthField.gameObject.SetActive(isEditorActive);
            LengthUnitLabel.gameObject.SetActive(isEditorActive);

            var textStationName = tunnel.BuildLength.ToString();
            // In the editor the number lives in the field, so the label shows only the caption.
            // Outside the editor it reads caption, length and metres.
            LengthLabel.text = isEditorActive
                ? LsLength.GetLocalizedString()
                : $"{LsLength.GetLocalizedString()} {textStationName} m";

            if (!lengthEditingInProgress)
            {
                LengthField.text = textStationName;
                validLength = tunnel.BuildLength;
            }
        }

        public void FocusTunnel()
        {
            if (tunnel == null) return;
            Ctx.Deps.HighlightController.Highlight(tunnel.BoardNode.GetBounds());
        }

        [JetBrains.Annotations.UsedImplicitly]
        public void OnLengthChanged()
        {
            if (tunnel == null)
                return;
            
            // nothing changed or check if just EOE fires again
            if (tunnel.Length.ToString().Equals(LengthField.text))
                return;
            
            var newLength = ParseAndCheckLength();

            // edited to incorrect type
            if (newLength == null)
            {
                LengthField.text = validLength.ToString();
                return;
            }

            // valid change -> currently not using Ops as too much overkill
            validLength = newLength.Value;
            lengthEditingInProgress = true;
        }

        [JetBrains.Annotations.UsedImplicitly]
        public void OnLengthEditEnded()
        {
            var newLength = ParseAndCheckLength();
            
            // edited to incorrect type
            if (newLength == null)
            {
                // When the final text is invalid, the field falls back to the tunnel's Length, and
                // lengthEditingInProgress keeps its current value.
                LengthField.text = tunnel.Length.ToString();
                return;
            }
            
            // currently not using Ops as too much overkill
            tunnel.BuildLength = newLength.Value;
            lengthEditingInProgress = false;
        }
        
        private int? ParseAndCheckLength()
        {
            // Accepts any int up to 99999, including negatives. For example, "120" gives 120,
            // while "abc" or "100000" gives null.
            if (!int.TryParse(LengthField.text, out var length) || length > 99999)
                return null;

            return length;
        }

        protected override void SetNode(Node node)
        {
            tunnel = (Tunnel)node;
        }
    }
}
