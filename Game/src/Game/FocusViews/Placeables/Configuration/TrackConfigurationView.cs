/*
 * Fills the track configuration panel once per SetPlaceable call: the node panel, the rounded
 * length in metres and the top speed.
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
    public class TrackConfigurationView : MovableBoardPlaceable
    {
        [SerializeField] private NodeConfigurationView nodeConfigurationView;
        [SerializeField] private TextMeshProUGUI length;
        [SerializeField] private TextMeshProUGUI maxSpeed;

        private TrackConfigurationPlaceable trackConfigurationPlaceable;
        
        public override void SetPlaceable(IPlaceable placeable)
        {
            base.SetPlaceable(placeable);

            trackConfigurationPlaceable = (TrackConfigurationPlaceable)placeable;

            nodeConfigurationView.SetNode(trackConfigurationPlaceable.Track);
            // Math.Round rounds halves to even, so a 12.5 m track shows as "12 m".
            length.text = string.Format("{0} m", Math.Round(trackConfigurationPlaceable.Track.Length));
            // MaxSpeedIdx selects an entry of Connection.Speeds, which Kmph formats for display.
            maxSpeed.text = StringUtils.Kmph(Connection.Speeds[trackConfigurationPlaceable.Track.MaxSpeedIdx]);
        }
    }
}
