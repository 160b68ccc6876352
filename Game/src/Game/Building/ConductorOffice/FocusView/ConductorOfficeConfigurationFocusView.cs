/*
 * Focus view for configuring a conductor office; its only addition creates the conductor-specific
 * configuration placeable from the viewed model.
 */
using Game.Building.Office.FocusView;
using UnityEngine;

namespace Game.Building.ConductorOffice.FocusView
{
    public class ConductorOfficeConfigurationFocusView : OfficeConfigurationFocusView<global::Game.Building.ConductorOffice.ConductorOffice>
    {
        protected override OfficeConfigurationPlaceable CreateConfigurationPlaceable()
        {
            return new ConductorOfficeConfigurationPlaceable(Model);
        }
    }
}
