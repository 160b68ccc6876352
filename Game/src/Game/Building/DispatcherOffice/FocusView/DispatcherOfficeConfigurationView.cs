/*
 * The scene component for the dispatcher configuration prefab, with no extra behaviour.
 */
using Game.Building.Office.FocusView;

namespace Game.Building.DispatcherOffice.FocusView
{
    public class DispatcherOfficeConfigurationView: ContractOfficeConfigurationView { }
}
