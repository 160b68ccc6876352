/*
 * The focus view for configuring a dispatcher office, supplying the dispatcher-specific
 * configuration panel.
 */
using Game.Building.Office.FocusView;
using Game.Placeables;

namespace Game.Building.DispatcherOffice.FocusView
{
    /// <summary>
    /// The focus view's Model is the office passed to ShowView by DispatcherOfficePlaceable.
    /// </summary>
    public class DispatcherOfficeConfigurationFocusView: OfficeConfigurationFocusView<DispatcherOffice>
    {
        protected override OfficeConfigurationPlaceable CreateConfigurationPlaceable() => new DispatcherOfficeConfigurationPlaceable(Model);
    }
}
