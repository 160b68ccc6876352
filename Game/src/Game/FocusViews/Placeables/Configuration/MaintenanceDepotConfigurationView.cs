/*
 * Binds a maintenance-depot configuration placeable to its prefab: when the placeable is set, its
 * depot goes to the node configuration view and, if one is wired, to the depot panel.
 */
using Game.Maintenance;
using Game.Placeables;
using Game.Placeables.Items;
using Game.Railroad;
using UnityEngine;
using Utils;

namespace Game.FocusViews.Placeables.Configuration
{
    public class MaintenanceDepotConfigurationView : MovableBoardPlaceable
    {
        [SerializeField]
        private NodeConfigurationView nodeConfigurationView;

        [SerializeField]
        private Game.Maintenance.MaintenanceDepotPanel depotPanel;

        private MaintenanceDepotConfigurationPlaceable placeable;

        public override void SetPlaceable(IPlaceable placeable)
        {
            base.SetPlaceable(placeable);
            // The cast throws for any other placeable type, so only this view's own placeable may
            // be set.
            this.placeable = (MaintenanceDepotConfigurationPlaceable)placeable;

            nodeConfigurationView.SetNode(this.placeable.Depot);
            // The depot panel is optional in the prefab, while nodeConfigurationView is used
            // unchecked and must be assigned.
            if (depotPanel != null)
            {
                depotPanel.Initialize(this.placeable.Depot);
            }
        }
    }
}
