/*
 * Fills the auto block configuration panel from its placeable. The shared node panel gets the
 * block, then the length and top speed labels are written once, when the placeable is set.
 */
using System;
using Game.Placeables;
using Game.Placeables.Items;
using Game.Railroad;
using TMPro;
using UnityEngine;
using Utils;

namespace Game.FocusViews.Placeables.Configuration
{
    public class AutoBlockConfigurationView : MovableBoardPlaceable
    {
        [SerializeField] private NodeConfigurationView nodeConfigurationView;
        [SerializeField] private TextMeshProUGUI length;
        [SerializeField] private TextMeshProUGUI maxSpeed;

        private AutoBlockConfigurationPlaceable autoBlockConfigurationPlaceable;
        
        public override void SetPlaceable(IPlaceable placeable)
        {
            base.SetPlaceable(placeable);

            autoBlockConfigurationPlaceable = (AutoBlockConfigurationPlaceable)placeable;

            nodeConfigurationView.SetNode(autoBlockConfigurationPlaceable.AutoBlock);
            UpdateLength();
            // MaxSpeedIdx indexes Connection.Speeds, and Kmph formats the chosen value for
            // display.
            maxSpeed.text = StringUtils.Kmph(Connection.Speeds[autoBlockConfigurationPlaceable.AutoBlock.MaxSpeedIdx]);
        }

        private void UpdateLength()
        {
            // Math.Round rounds halves to even, so a length of 12.5 shows as "12 m".
            length.text = string.Format("{0} m", Math.Round(autoBlockConfigurationPlaceable.Length));
        }
    }
}
