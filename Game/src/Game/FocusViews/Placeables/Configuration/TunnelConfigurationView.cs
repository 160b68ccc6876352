/*
 * Fills the tunnel configuration panel and lets the level editor change the tunnel length.
 * SetPlaceable shows the node panel, length and top speed, and shows the length input only when
 * the placeable reports the length as configurable. LengthEdited parses the input and stores a
 * valid value through the placeable. In every case it then rewrites the input and the label from
 * the stored length.
 */
using System;
using Game.Placeables;
using Game.Placeables.Items;
using Game.Railroad;
using TMPro;
using UIElements;
using UnityEngine;
using Utils;

namespace Game.FocusViews.Placeables.Configuration
{
    public class TunnelConfigurationView : MovableBoardPlaceable
    {
        [SerializeField] private NodeConfigurationView nodeConfigurationView;
        [SerializeField] private TextMeshProUGUI length;
        [SerializeField] private CustomInputField lengthInput;
        [SerializeField] private TextMeshProUGUI maxSpeed;
        
        private TunnelConfigurationPlaceable tunnelConfigurationPlaceable;

        public override void SetPlaceable(IPlaceable placeable)
        {
            base.SetPlaceable(placeable);

            tunnelConfigurationPlaceable = (TunnelConfigurationPlaceable)placeable;

            nodeConfigurationView.SetNode(tunnelConfigurationPlaceable.Tunnel);
            UpdateLength();
            lengthInput.gameObject.SetActiveWithCheck(tunnelConfigurationPlaceable.LengthConfigurable);
            maxSpeed.text = StringUtils.Kmph(Connection.Speeds[tunnelConfigurationPlaceable.Tunnel.MaxSpeedIdx]);
        }

        public void LengthEdited()
        {
            var length = ParseAndCheckLength(lengthInput.InputField.text);
            if (length == null)
            {
                UpdateLength();
                return;
            }
            tunnelConfigurationPlaceable.SetLength(length.Value);
            UpdateLength();
        }

        private void UpdateLength()
        {
            // The label copies the input text, so both show the same rounded length.
            lengthInput.InputField.text = $"{Math.Round(tunnelConfigurationPlaceable.Length)}";
            length.text = lengthInput.InputField.text + " m";
        }

        private int? ParseAndCheckLength(string input)
        {
            // Non-integer text or a value above 99999 yields null; "250" gives 250, while "123456"
            // gives null.
            if (!int.TryParse(input, out int result) || result > 99999)
            {
                return null;
            }
            return result;
        }
    }
}
