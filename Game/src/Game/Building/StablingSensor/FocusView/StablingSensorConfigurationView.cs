/*
 * Binds the stabling sensor's configuration panel: when given its
 * StablingSensorConfigurationPlaceable, it hands that sensor to the embedded
 * NodeConfigurationView, which shows the node's settings.
 */
using Game.FocusViews.Placeables.Configuration;
using Game.Placeables;
using Game.Placeables.Items;
using UnityEngine;

namespace Game.Building.StablingSensor.FocusView
{
    public class StablingSensorConfigurationView : MovableBoardPlaceable
    {
        #region Unity fields

        [SerializeField] private NodeConfigurationView nodeConfigurationView;

        #endregion

        #region Fields

        private StablingSensorConfigurationPlaceable placeable;

        #endregion

        #region AddressablePlaceable

        public override void SetPlaceable(IPlaceable placeable)
        {
            base.SetPlaceable(placeable);
            // A direct cast, so any other placeable type throws here.
            this.placeable = (StablingSensorConfigurationPlaceable)placeable;
            nodeConfigurationView.SetNode(this.placeable.StablingSensor);
        }

        #endregion
    }
}
