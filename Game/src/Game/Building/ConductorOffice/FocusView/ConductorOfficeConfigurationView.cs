/*
 * Conductor office configuration view that adds nothing to its base class.
 */
using Game.Building.Office.FocusView;

#pragma warning disable CS0108
namespace Game.Building.ConductorOffice.FocusView
{
    public class ConductorOfficeConfigurationView : ContractOfficeConfigurationView
    {
    }
}
