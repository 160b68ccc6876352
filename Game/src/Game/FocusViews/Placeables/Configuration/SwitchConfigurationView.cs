/*
 * Fills the switch configuration panel by casting the placeable to SwitchConfigurationPlaceable
 * and passing its switch to the shared node panel, which handles the name, allocation state and
 * connector line.
 */
using Game.Placeables;
using Game.Placeables.Items;
using UnityEngine;

namespace Game.FocusViews.Placeables.Configuration
{
    public class SwitchConfigurationView : MovableBoardPlaceable
    {
        [SerializeField] private NodeConfigurationView nodeConfigurationView;

        private SwitchConfigurationPlaceable switchConfigurationPlaceable;
        
        public override void SetPlaceable(IPlaceable placeable)
        {
            base.SetPlaceable(placeable);

            switchConfigurationPlaceable = (SwitchConfigurationPlaceable)placeable;

            nodeConfigurationView.SetNode(switchConfigurationPlaceable.Swic);
        }
    }
}
